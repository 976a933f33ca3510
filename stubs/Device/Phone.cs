// Stand-in for the phone: the host's part (launch, a finger, the system's answers) and a text picture of the screen.
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.BottomNavigation;

namespace Device
{
    public class Phone
    {
        static readonly Assembly sApp = typeof(IxroRia.TabActivity).Assembly;
        static readonly bool sUrlGiven = Environment.GetEnvironmentVariable("SERVER_URL") != null;
        int mToasts, mBrowser, mCrashes;
        static View Content => Host.Top?.FindViewById(16908290);

        public Phone()
        {
            ResourceTable.Load(sApp);
            if (!(Console.Out is Logcat)) Console.SetOut(new Logcat());
        }

        // The app's Console output goes to the log, as Xamarin sends it to logcat.
        sealed class Logcat : System.IO.TextWriter
        {
            readonly StringBuilder mLine = new StringBuilder();
            public override Encoding Encoding => Encoding.UTF8;

            public override void Write(char value)
            {
                lock (mLine)
                {
                    if (value != '\n') { mLine.Append(value); return; }
                    Android.Util.Log.Info("mono-stdout", mLine.ToString().TrimEnd('\r'));
                    mLine.Clear();
                }
            }
        }

        // Starts a freshly seeded server in-process; the app is pointed at it unless SERVER_URL was set by the user.
        public static string StartServer()
        {
            var url = StubServer.ServerApp.Start();
            if (!sUrlGiven) Environment.SetEnvironmentVariable("SERVER_URL", url);
            return url;
        }

        public void Reset()
        {
            Host.Reset();
            mToasts = mBrowser = mCrashes = 0;
        }

        // The activity marked MainLauncher, as the launcher's icon starts it.
        public void Launch()
        {
            var main = sApp.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Do(() => Host.Launch(new Intent(Application.Context, main)));
        }

        // An exception the app lets through is a crash, as on a device: it is logged and shown, and the phone goes on.
        // The screen shows the toasts, browser pages and crashes of the last action.
        void Do(Action action)
        {
            lock (Host.Toasts) mToasts = Host.Toasts.Count;
            lock (Host.Browser) mBrowser = Host.Browser.Count;
            lock (Host.Crashes) mCrashes = Host.Crashes.Count;
            Host.Run(() => { try { action(); } catch (Exception e) { Host.Crash(e); } });
            Host.WaitIdle();
        }

        // What a finger can reach: the top overlay's content when one is open, else the top activity.
        View Root()
        {
            var overlay = Host.Visible.LastOrDefault();
            if (overlay != null)
                return overlay.ContentView ?? throw new InvalidOperationException("a dialog is open: answer it with `button TEXT` or `back`");
            return Content ?? throw new InvalidOperationException("no activity on screen");
        }

        public View FindView(string id, int row = -1) => Host.Run(() => ViewDump.Find(Root(), id, row))
            ?? throw new InvalidOperationException("no visible view " + id + (row < 0 ? "" : " in row " + row));

        public bool Tap(string id, int row = -1)
        {
            var v = FindView(id, row);
            bool done = false;
            Do(() => done = ViewDump.Tap(v));
            return done;
        }

        public void Type(string id, string text)
        {
            var v = FindView(id) as TextView ?? throw new InvalidOperationException(id + " takes no text");
            Do(() => v.Text = text);
        }

        public bool Swipe(string list, int row, string direction)
        {
            var rv = FindView(list) as RecyclerView ?? throw new InvalidOperationException(list + " is not a list");
            int dir = direction == "left" ? ItemTouchHelper.Left : direction == "right" ? ItemTouchHelper.Right : throw new ArgumentException("left or right");
            bool done = false;
            Do(() => done = rv.SwipeRow(row, dir));
            return done;
        }

        // A dialog's button or a popup menu's item, on the topmost overlay that has it.
        public void Button(string text)
        {
            bool done = false;
            Do(() => done = Enumerable.Reverse(Host.Visible).Any(o => o.Choose(text)));
            if (!done) throw new InvalidOperationException("no button or menu item " + text);
        }

        public void Menu(string title) => Button(title);

        public void Nav(string id)
        {
            var item = ResourceTable.Id("id", id);
            var nav = Host.Run(() => ViewDump.All(Content).OfType<BottomNavigationView>().FirstOrDefault()) ?? throw new InvalidOperationException("no bottom navigation");
            if (Host.Run(() => nav.Menu.FindItem(item)) == null) throw new InvalidOperationException("no navigation item " + id);
            Do(() => nav.SelectedItemId = item);
        }

        public void Back() => Do(() =>
        {
            var overlay = Host.Visible.LastOrDefault();
            if (overlay != null) overlay.Cancel();
            else Host.Top?.OnBackPressed();
        });

        public void Permission(bool allow) => Button(allow ? "allow" : "deny");

        public void Location(double latitude, double longitude) =>
            Host.LastLocation = new Android.Locations.Location("gps") { Latitude = latitude, Longitude = longitude };

        // A tap on a marketing notification: the tab screen with the notification's data.
        public void Notify(string url)
        {
            var intent = new Intent(Application.Context, typeof(IxroRia.TabActivity));
            intent.PutExtra("isMarketing", "true");
            intent.PutExtra("url", url);
            Do(() => Host.Launch(intent));
        }

        public string Log() => string.Join("\n", Android.Util.Log.Lines);

        public string Screen() => Host.Run(() =>
        {
            var sb = new StringBuilder();
            var top = Host.Top;
            sb.AppendLine("== " + (top == null ? "home screen" : top.GetType().Name) + " ==");
            if (Content != null) sb.Append(ViewDump.Dump(Content));
            foreach (var o in Host.Visible)
            {
                sb.AppendLine(o.Describe());
                if (o.ContentView != null) sb.Append(string.Concat(ViewDump.Dump(o.ContentView).Split('\n').Where(l => l != "").Select(l => "  " + l + "\n")));
            }
            lock (Host.Toasts) foreach (var t in Host.Toasts.Skip(mToasts)) sb.AppendLine("toast: " + t);
            lock (Host.Browser) foreach (var u in Host.Browser.Skip(mBrowser)) sb.AppendLine("browser: " + u);
            lock (Host.Crashes) foreach (var e in Host.Crashes.Skip(mCrashes)) sb.AppendLine("crash: " + e.GetType().Name + ": " + e.Message);
            return sb.ToString();
        });
    }
}
