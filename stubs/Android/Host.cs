// Stand-in for the Android host: the UI thread and its message queue, the activity stack, overlays and the log.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using Android.Content;

namespace Android.App
{
    // Something drawn above the activity: a dialog, a popup window, a bottom sheet.
    public interface IOverlay
    {
        Android.Views.View ContentView { get; }
        string Describe();
        bool Choose(string text);
        void Cancel();
    }

    // The device's side: the UI thread, the activities, what was shown, and what the user is asked.
    public static class Host
    {
        sealed class UiContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Host.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Run(() => d(state));
            public override void OperationStarted() => Interlocked.Increment(ref sOperations);
            public override void OperationCompleted() => Interlocked.Decrement(ref sOperations);
            public override SynchronizationContext CreateCopy() => this;
        }

        const int SettleMs = 50, LearnMs = 500, HorizonMs = 5000;
        static int sForeign;
        static readonly object sLock = new object();
        static readonly Queue<Action> sQueue = new Queue<Action>();
        static readonly List<(long Due, Action Action)> sDelayed = new List<(long, Action)>();
        static Thread sThread;
        static bool sRunning;
        static int sOperations;
        static long sSkew;

        public static readonly List<Activity> Activities = new List<Activity>();
        public static readonly List<IOverlay> Overlays = new List<IOverlay>();
        public static readonly List<string> Toasts = new List<string>();
        public static readonly List<string> Browser = new List<string>();
        public static readonly List<Exception> Crashes = new List<Exception>();
        public static Android.Locations.Location LastLocation;
        internal static readonly HashSet<string> Granted = new HashSet<string>();
        internal static readonly HashSet<string> Denied = new HashSet<string>();

        public static Activity Top => Activities.LastOrDefault();
        public static bool IsUiThread => Thread.CurrentThread == sThread;
        internal static long Uptime => Environment.TickCount64 + Interlocked.Read(ref sSkew);

        static void Start()
        {
            lock (sLock)
            {
                if (sThread != null) return;
                // The app blocks pool threads on network results: enough of them from the start, as a phone's runtime has.
                ThreadPool.GetMinThreads(out int workers, out int io);
                ThreadPool.SetMinThreads(Math.Max(workers, 64), io);
                sForeign = Busy();
                DiagnosticListener.AllListeners.Subscribe(new HttpWatch());
                sThread = new Thread(Loop) { IsBackground = true, Name = "main" };
                sThread.Start();
            }
        }

        public static void Post(Action action) => PostDelayed(action, 0);

        public static void PostDelayed(Action action, long delayMillis)
        {
            Start();
            lock (sLock)
            {
                if (delayMillis <= 0) sQueue.Enqueue(action);
                else sDelayed.Add((Uptime + delayMillis, action));
                Monitor.PulseAll(sLock);
            }
        }

        // Runs the action on the UI thread and waits for it (a minute at most); its exception is rethrown here.
        public static void Run(Action action)
        {
            if (IsUiThread) { action(); return; }
            Exception error = null;
            var done = new ManualResetEventSlim();
            Post(() => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } });
            if (!done.Wait(60000)) throw new TimeoutException("the UI thread has been blocked for a minute");
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        public static T Run<T>(Func<T> func)
        {
            T result = default;
            Run(() => { result = func(); });
            return result;
        }

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new UiContext());
            while (true)
            {
                Action next;
                lock (sLock)
                {
                    while (true)
                    {
                        if (sQueue.Count > 0) { next = sQueue.Dequeue(); break; }
                        int i = NextDelayed();
                        if (i >= 0 && sDelayed[i].Due <= Uptime) { next = sDelayed[i].Action; sDelayed.RemoveAt(i); break; }
                        Monitor.Wait(sLock, i < 0 ? 1000 : (int)Math.Clamp(sDelayed[i].Due - Uptime, 1, 1000));
                    }
                    sRunning = true;
                }
                try { next(); }
                catch (Exception e) { Crash(e); }
                finally { lock (sLock) sRunning = false; }
            }
        }

        static int NextDelayed()
        {
            int best = -1;
            for (int i = 0; i < sDelayed.Count; i++)
                if (best < 0 || sDelayed[i].Due < sDelayed[best].Due) best = i;
            return best;
        }

        public static void Crash(Exception e)
        {
            lock (Crashes) Crashes.Add(e);
            Android.Util.Log.Error("AndroidRuntime", "FATAL EXCEPTION: main\n" + e);
        }

        // Counts the HTTP requests in flight: a thread blocked on one is the app's, however long it waits.
        static int sHttp;
        sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener") listener.Subscribe(this, (name, a, b) => true);
            }
            public void OnNext(KeyValuePair<string, object> e)
            {
                if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref sHttp);
                else if (e.Key == "System.Net.Http.HttpRequestOut.Stop") Interlocked.Decrement(ref sHttp);
            }
            public void OnCompleted() { }
            public void OnError(Exception error) { }
        }

        static bool UiQuiet()
        {
            if (Volatile.Read(ref sHttp) > 0) return false;
            lock (sLock)
            {
                if (sQueue.Count > 0 || sRunning || Volatile.Read(ref sOperations) > 0) return false;
                int i = NextDelayed();
                return i < 0 || sDelayed[i].Due > Uptime;
            }
        }

        // Pool threads at work, this one left out.
        static int Busy()
        {
            ThreadPool.GetAvailableThreads(out int free, out _);
            ThreadPool.GetMaxThreads(out int max, out _);
            return max - free - (Thread.CurrentThread.IsThreadPoolThread ? 1 : 0);
        }

        // Waits until the UI thread (queue, async work started there) and the thread pool (no queued or finished work items,
        // no busy thread beyond those that are not the app's) have been quiet for a moment; delayed posts due within a few
        // seconds are then run at once (the device's clock jumps). Pool threads that stay busy without any work item
        // finishing for half a second are taken as not the app's (a test runner's), as are those busy when the host started.
        public static void WaitIdle(int timeoutMs = 15000)
        {
            if (IsUiThread) throw new InvalidOperationException("WaitIdle on the UI thread");
            Start();
            var clock = Stopwatch.StartNew();
            long quietSince = -1, completed = -1;
            while (clock.ElapsedMilliseconds < timeoutMs)
            {
                long done = ThreadPool.CompletedWorkItemCount;
                int busy = Busy();
                if (busy < sForeign) sForeign = busy;
                long quiet = quietSince < 0 ? 0 : clock.ElapsedMilliseconds - quietSince;
                if (!UiQuiet() || done != completed || ThreadPool.PendingWorkItemCount > 0) quietSince = -1;
                else if (quietSince < 0) quietSince = clock.ElapsedMilliseconds;
                else if (busy <= sForeign ? quiet >= SettleMs : quiet >= LearnMs)
                {
                    sForeign = Math.Max(sForeign, busy);
                    lock (sLock)
                    {
                        int i = NextDelayed();
                        if (i < 0 || sDelayed[i].Due > Uptime + HorizonMs) return;
                        Interlocked.Add(ref sSkew, Math.Max(0, sDelayed[i].Due - Uptime));
                        Monitor.PulseAll(sLock);
                    }
                    quietSince = -1;
                }
                completed = done;
                Thread.Sleep(2);
            }
            Android.Util.Log.Warn("Host", "not idle after " + timeoutMs + " ms");
        }

        // Opens an activity the way a launcher or StartActivity does: the current one is paused, then stopped.
        public static Activity Launch(Intent intent) => Run(() =>
        {
            var previous = Top;
            if (previous != null) Move(previous, 3);
            var activity = (Activity)Activator.CreateInstance(intent.Component);
            activity.Intent = intent;
            Activities.Add(activity);
            activity.PerformCreate();
            Move(activity, 4);
            if (previous != null) Move(previous, 2);
            return activity;
        });

        // Activity states: 1 created, 2 stopped, 3 started (paused), 4 resumed, 0 destroyed.
        static void Move(Activity a, int state)
        {
            if (a.mState < 3 && state >= 3 && a.mState > 0) a.PerformStart();
            if (a.mState == 3 && state == 4) a.PerformResume();
            if (a.mState == 4 && state < 4) a.PerformPause();
            if (a.mState == 3 && state < 3) a.PerformStop();
            if (state == 0 && a.mState > 0) a.PerformDestroy();
        }

        internal static void StartActivity(Intent intent)
        {
            if (intent.Action == Intent.ActionView)
            {
                lock (Browser) Browser.Add(intent.Data?.ToString());
                Android.Util.Log.Info("ActivityManager", "START act=" + intent.Action + " dat=" + intent.Data + " (browser)");
                return;
            }
            Android.Util.Log.Info("ActivityManager", "START cmp=" + intent.Component?.FullName);
            Post(() => Launch(intent));
        }

        internal static void Finish(Activity activity) => Post(() =>
        {
            int i = Activities.IndexOf(activity);
            if (i < 0) return;
            Move(activity, 3);
            Activities.RemoveAt(i);
            lock (Overlays) Overlays.RemoveAll(o => Owner(o) == activity);
            if (Top != null) Move(Top, 4);
            Move(activity, 0);
        });

        // The overlays on screen, bottom first: the top activity's (another activity's window hides its own), then the system's
        // permission dialog, an activity of its own above the app.
        public static List<IOverlay> Visible
        {
            get
            {
                lock (Overlays)
                    return Overlays.Where(o => Owner(o) == null || Owner(o) == Top).OrderBy(o => o is AndroidX.Core.App.ActivityCompat.PermissionDialog).ToList();
            }
        }

        static Activity Owner(IOverlay o) => (o is Dialog d ? d.Context : o.ContentView?.Context) as Activity;

        public static void Show(IOverlay overlay) { lock (Overlays) { Overlays.Remove(overlay); Overlays.Add(overlay); } }
        public static void Hide(IOverlay overlay) { lock (Overlays) Overlays.Remove(overlay); }

        internal static void Toast(string text)
        {
            lock (Toasts) Toasts.Add(text);
            Android.Util.Log.Info("Toast", text);
        }

        // Clears the device: activities, overlays, what was shown, permissions, location, log and the data folder.
        public static void Reset()
        {
            if (sThread != null) WaitIdle();
            Run(() =>
            {
                lock (sLock) { sQueue.Clear(); sDelayed.Clear(); }
                Activities.Clear(); Overlays.Clear(); Toasts.Clear(); Browser.Clear(); Crashes.Clear();
                Granted.Clear(); Denied.Clear();
                LastLocation = null;
                Android.Util.Log.Clear();
                Android.Preferences.SharedPreferences.Wipe();
            });
        }
    }
}

namespace Android.OS
{
    public class Handler : Java.Lang.Object
    {
        /// <summary>
        /// Every Handler here posts to the one UI queue, and PostDelayed always returns true. An
        /// Android Handler posts to the looper it was made on and returns false when that looper is
        /// quitting.
        /// </summary>
        public bool PostDelayed(Action action, long delayMillis) { Android.App.Host.PostDelayed(action, delayMillis); return true; }
    }

    public sealed class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> mMap = new Dictionary<string, object>();
        public Bundle() { }
        internal Bundle(Bundle other) { foreach (var p in other.mMap) mMap[p.Key] = p.Value; }
        internal void Put(string key, object value) => mMap[key] = value;
        internal T Get<T>(string key, T defaultValue) => mMap.TryGetValue(key, out var v) && v is T t ? t : defaultValue;
        public bool ContainsKey(string key) => mMap.ContainsKey(key);
        public void PutString(string key, string value) => Put(key, value);
        public void PutInt(string key, int value) => Put(key, value);
        public void PutBoolean(string key, bool value) => Put(key, value);
        public string GetString(string key) => Get<string>(key, null);
        public string GetString(string key, string defaultValue) => Get(key, defaultValue);
        public int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public override string ToString() => "Bundle[{" + string.Join(", ", mMap.Select(p => p.Key + "=" + p.Value)) + "}]";
    }

    public enum BuildVersionCodes { O = 26, R = 30 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// SdkInt is fixed at R, whatever the code runs on. On Android it reports the device's
            /// API level, so version checks here behave as on an API 30 device.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.R;
        }
    }

    public sealed class VibrationEffect : Java.Lang.Object
    {
        public const int DefaultAmplitude = -1;
        internal long Millis;
        /// <summary>
        /// The amplitude is dropped and neither argument is checked. Android's CreateOneShot throws
        /// for a duration that is not positive, or for an amplitude outside 1 to 255 other than
        /// DefaultAmplitude.
        /// </summary>
        public static VibrationEffect CreateOneShot(long milliseconds, int amplitude) => new VibrationEffect { Millis = milliseconds };
    }

    public class Vibrator : Java.Lang.Object
    {
        internal static readonly Vibrator Instance = new Vibrator();
        public void Vibrate(VibrationEffect vibe) => Vibrate(vibe.Millis);
        /// <summary>
        /// Vibrate only adds a log line with the duration; on Android the device vibrates.
        /// </summary>
        public void Vibrate(long milliseconds) => Android.Util.Log.Info("Vibrator", "vibrate " + milliseconds + " ms");
    }
}

namespace Android.Util
{
    // Logcat: one buffer the device prints with its `log` command.
    public static class Log
    {
        static readonly List<string> sLines = new List<string>();

        public static IReadOnlyList<string> Lines { get { lock (sLines) return sLines.ToList(); } }
        internal static void Clear() { lock (sLines) sLines.Clear(); }

        /// <summary>
        /// Each Log method returns 0 here, while android.util.Log returns the number of bytes
        /// written.
        /// </summary>
        static int Write(char level, string tag, string msg)
        {
            lock (sLines) sLines.Add(level + "/" + tag + ": " + msg);
            return 0;
        }

        public static int Debug(string tag, string msg) => Write('D', tag, msg);
        public static int Info(string tag, string msg) => Write('I', tag, msg);
        internal static int Warn(string tag, string msg) => Write('W', tag, msg);
        public static int Error(string tag, string msg) => Write('E', tag, msg);
        public static int Error(string tag, string format, params object[] args) => Write('E', tag, string.Format(format, args));
    }
}
