// Stand-in for Android.App, Android.Content, Android.Net, Android.Transitions, Android.Preferences and AndroidX.AppCompat/Core: activities, intents, dialogs, preferences, permissions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
        }
    }

    public static class Resource
    {
        public static class Transition
        {
            public const int SlideBottom = 17760261;
        }
    }
}

namespace Android.Provider
{
    public static class Settings { }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }
    public enum ScreenOrientation { Portrait = 1 }
}

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        readonly string mText;
        Uri(string text) { mText = text; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public override string ToString() => mText;
    }
}

namespace Android.Transitions
{
    public abstract class Transition : Java.Lang.Object { }
    public class Slide : Transition { }
    public class AutoTransition : Transition { }
}

namespace Android.Views
{
    public class Window : Java.Lang.Object
    {
        internal Window() { }
        public Android.Transitions.Transition EnterTransition { get; set; }
        public Android.Transitions.Transition ExitTransition { get; set; }
    }
}

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification", VibratorService = "vibrator";
        static readonly Res.Resources sResources = new Res.Resources();
        public Res.Resources Resources => sResources;
        public Context ApplicationContext => Application.Context;

        /// <summary>
        /// Only the notification and vibrator names resolve in this stub, and every other name
        /// gives null. Android returns a service for each name it defines.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) =>
            name == NotificationService ? NotificationManager.Instance : name == VibratorService ? Vibrator.Instance : (Java.Lang.Object)null;

        public virtual void StartActivity(Intent intent) => Host.StartActivity(intent);
    }

    public class ContextWrapper : Context { }

    [Flags]
    public enum ActivityFlags { NewTask = 268435456 }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        Bundle mExtras;

        public Intent(Context packageContext, Type type) { Component = type; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public string Action { get; }
        public Android.Net.Uri Data { get; }
        internal Type Component { get; }
        public Bundle Extras => mExtras == null ? null : new Bundle(mExtras);

        /// <summary>
        /// The flags are ignored in this stub and the intent comes back unchanged. Android stores
        /// them on the intent, so NewTask has no effect here.
        /// </summary>
        public Intent SetFlags(ActivityFlags flags) => this;

        public Intent PutExtra(string name, string value)
        {
            (mExtras ??= new Bundle()).PutString(name, value);
            return this;
        }

        public string GetStringExtra(string name) => mExtras?.GetString(name);
    }

    public class DialogClickEventArgs : EventArgs
    {
        /// <summary>
        /// The which value is dropped in this stub. Xamarin's DialogClickEventArgs carries it as
        /// Which, so handlers here cannot tell the buttons apart.
        /// </summary>
        public DialogClickEventArgs(int which) { }
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutLong(string key, long value);
        ISharedPreferencesEditor PutFloat(string key, float value);
        ISharedPreferencesEditor Remove(string key);
        bool Commit();
        void Apply();
    }

    public interface ISharedPreferences
    {
        bool Contains(string key);
        string GetString(string key, string defValue);
        bool GetBoolean(string key, bool defValue);
        int GetInt(string key, int defValue);
        long GetLong(string key, long defValue);
        float GetFloat(string key, float defValue);
        ISharedPreferencesEditor Edit();
    }
}

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        /// <summary>
        /// The context is ignored, and every caller gets the same JSON-backed store named
        /// default_preferences. Android keeps shared preferences as XML files in the app's data
        /// folder.
        /// </summary>
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) => SharedPreferences.Get("default_preferences");
    }

    // One JSON file per preferences name under $DEVICE_DATA_DIR/shared_prefs (default ./.device), values grouped by type.
    sealed class SharedPreferences : ISharedPreferences
    {
        static readonly Dictionary<string, SharedPreferences> sOpen = new Dictionary<string, SharedPreferences>();
        static readonly string[] sTypes = { "string", "boolean", "int", "long", "float" };
        readonly string mFile;
        readonly Dictionary<string, object> mValues = new Dictionary<string, object>();

        static string Folder => Path.Combine(Environment.GetEnvironmentVariable("DEVICE_DATA_DIR") is string d && d != "" ? d : Path.GetFullPath(".device"), "shared_prefs");

        SharedPreferences(string file)
        {
            mFile = file;
            if (!File.Exists(file)) return;
            using var doc = JsonDocument.Parse(File.ReadAllText(file));
            foreach (var group in doc.RootElement.EnumerateObject())
                foreach (var p in group.Value.EnumerateObject())
                    mValues[p.Name] = group.Name switch
                    {
                        "string" => p.Value.GetString(),
                        "boolean" => p.Value.GetBoolean(),
                        "int" => p.Value.GetInt32(),
                        "long" => p.Value.GetInt64(),
                        _ => (object)p.Value.GetSingle()
                    };
        }

        internal static SharedPreferences Get(string name)
        {
            lock (sOpen)
            {
                var file = Path.Combine(Folder, name + ".json");
                if (!sOpen.TryGetValue(file, out var prefs)) sOpen[file] = prefs = new SharedPreferences(file);
                return prefs;
            }
        }

        internal static void Wipe()
        {
            lock (sOpen)
            {
                sOpen.Clear();
                if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
            }
        }

        T Read<T>(string key, T defValue)
        {
            lock (mValues)
                return !mValues.TryGetValue(key, out var v) ? defValue : v is T t ? t : throw new InvalidCastException(key + " is a " + v.GetType().Name + ", not a " + typeof(T).Name);
        }

        public bool Contains(string key) { lock (mValues) return mValues.ContainsKey(key); }
        public string GetString(string key, string defValue) => Read(key, defValue);
        public bool GetBoolean(string key, bool defValue) => Read(key, defValue);
        public int GetInt(string key, int defValue) => Read(key, defValue);
        public long GetLong(string key, long defValue) => Read(key, defValue);
        public float GetFloat(string key, float defValue) => Read(key, defValue);
        public ISharedPreferencesEditor Edit() => new Editor(this);

        void Save(Dictionary<string, object> changes)
        {
            lock (mValues)
            {
                foreach (var c in changes)
                    if (c.Value == null) mValues.Remove(c.Key);
                    else mValues[c.Key] = c.Value;
                var doc = new Dictionary<string, Dictionary<string, object>>();
                foreach (var p in mValues)
                {
                    var type = sTypes[p.Value is string ? 0 : p.Value is bool ? 1 : p.Value is int ? 2 : p.Value is long ? 3 : 4];
                    if (!doc.TryGetValue(type, out var group)) doc[type] = group = new Dictionary<string, object>();
                    group[p.Key] = p.Value;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(mFile));
                File.WriteAllText(mFile, JsonSerializer.Serialize(doc, new JsonSerializerOptions { WriteIndented = true }));
            }
        }

        sealed class Editor : ISharedPreferencesEditor
        {
            readonly SharedPreferences mPrefs;
            readonly Dictionary<string, object> mChanges = new Dictionary<string, object>();
            internal Editor(SharedPreferences prefs) { mPrefs = prefs; }
            ISharedPreferencesEditor Put(string key, object value) { mChanges[key] = value; return this; }
            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
            public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);
            public ISharedPreferencesEditor PutFloat(string key, float value) => Put(key, value);
            public ISharedPreferencesEditor Remove(string key) => Put(key, null);
            /// <summary>
            /// Commit writes the whole file at once and always reports true, and Apply also runs
            /// synchronously. On Android, Apply queues the disk write in the background, and Commit
            /// returns false when the write fails.
            /// </summary>
            public bool Commit() { mPrefs.Save(mChanges); return true; }
            public void Apply() => Commit();
        }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public string Name { get; set; }
        public string Theme { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    // Only for the files that name it; the app's fragments are AndroidX ones.
    public class Fragment : Java.Lang.Object { }

    public class Application : ContextWrapper
    {
        public static Context Context { get; } = new Application();
    }

    public class Activity : ContextWrapper
    {
        FrameLayout mContent;
        internal int mState;

        public Intent Intent { get; set; }
        public Activity Parent => null;
        public Window Window { get; } = new Window();
        public LayoutInflater LayoutInflater => LayoutInflater.From(this);
        internal View DecorView => mContent;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnSaveInstanceState(Bundle outState) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Permission[] grantResults) { }
        public virtual void OnBackPressed() => Finish();

        public void Finish() => Host.Finish(this);

        public void SetContentView(int layoutResID)
        {
            mContent = new FrameLayout(this) { Id = 16908290 };
            LayoutInflater.Inflate(layoutResID, mContent, true);
            OnContentChanged();
        }

        internal virtual void OnContentChanged() { }
        public View FindViewById(int id) => mContent?.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => mContent?.FindViewById<T>(id);

        public void RunOnUiThread(Action action)
        {
            if (Host.IsUiThread) action();
            else Host.Post(action);
        }

        /// <summary>
        /// Empty in this stub, so no transition animation plays. Android applies the given enter
        /// and exit animations to the next activity switch.
        /// </summary>
        public void OverridePendingTransition(int enterAnim, int exitAnim) { }

        /// <summary>
        /// OnCreate always gets null here, and the bundle PerformStop passes to OnSaveInstanceState
        /// is thrown away, so state never survives recreation. Android hands the saved bundle back
        /// to OnCreate.
        /// </summary>
        internal virtual void PerformCreate() { OnCreate(null); mState = 1; }
        internal virtual void PerformStart() => mState = 3;
        internal virtual void PerformResume() { OnResume(); mState = 4; }
        internal virtual void PerformPause() => mState = 3;
        internal virtual void PerformStop() { mState = 2; OnSaveInstanceState(new Bundle()); }
        internal virtual void PerformDestroy() { OnDestroy(); mState = 0; }
    }

    public enum NotificationImportance { Default = 3, Max = 5 }

    public class NotificationChannel : Java.Lang.Object
    {
        internal readonly string Id, Name;
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }
        public string Description { get; set; }
        public NotificationImportance Importance { get; set; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        internal static readonly NotificationManager Instance = new NotificationManager();
        /// <summary>
        /// Only logs the channel in this stub. Android registers it, so notifications posted to
        /// that id use its name and importance.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel) =>
            Android.Util.Log.Info("NotificationManager", "channel " + channel.Id + " (" + channel.Name + ", " + channel.Importance + ")");
    }

    public class Dialog : Java.Lang.Object, IOverlay
    {
        View mContentView;
        bool mCancelable = true;

        public Dialog(Context context) { Context = context; }
        public Context Context { get; }
        View IOverlay.ContentView => mContentView;
        public void SetContentView(int layoutResID) => mContentView = LayoutInflater.From(Context).Inflate(layoutResID, null, false);
        public T FindViewById<T>(int id) where T : View => mContentView?.FindViewById<T>(id);
        public void SetCancelable(bool flag) => mCancelable = flag;

        public void Show() => Host.Show(this);
        public void Dismiss() => Host.Hide(this);
        /// <summary>
        /// Here Cancel does nothing when the dialog is not cancelable. On Android, SetCancelable
        /// only governs back presses and outside touches, and Cancel always dismisses.
        /// </summary>
        public void Cancel() { if (mCancelable) Dismiss(); }
        internal virtual string Describe() => "[" + GetType().Name + "]";
        internal virtual bool Choose(string text) => false;
        string IOverlay.Describe() => Describe();
        bool IOverlay.Choose(string text) => Choose(text);
    }

    // What both AlertDialog builders collect, and the buttons' behaviour: a press runs the handler, then closes.
    sealed class AlertParams
    {
        internal string Title, Message;
        internal bool Cancelable = true;
        internal readonly (string Text, EventHandler<DialogClickEventArgs> Handler)[] Buttons = new (string, EventHandler<DialogClickEventArgs>)[3];

        internal static string Describe(AlertParams p) =>
            "[dialog]" + (string.IsNullOrEmpty(p.Title) ? "" : " " + p.Title) + (string.IsNullOrEmpty(p.Message) ? "" : "\n  " + p.Message.Replace("\n", "\n  ")) +
            "\n  " + string.Join(" ", new[] { 2, 1, 0 }.Where(i => p.Buttons[i].Text != null).Select(i => "[" + p.Buttons[i].Text + "]"));

        internal static bool Choose(AlertParams p, Dialog dialog, string text)
        {
            int i = Array.FindIndex(p.Buttons, b => string.Equals(b.Text, text, StringComparison.OrdinalIgnoreCase));
            if (i < 0) return false;
            p.Buttons[i].Handler?.Invoke(dialog, new DialogClickEventArgs(-1 - i));
            dialog.Dismiss();
            return true;
        }
    }

    public class AlertDialog : Dialog
    {
        readonly AlertParams mParams;
        AlertDialog(Context context, AlertParams p) : base(context) { mParams = p; SetCancelable(p.Cancelable); }
        internal override string Describe() => AlertParams.Describe(mParams);
        internal override bool Choose(string text) => AlertParams.Choose(mParams, this, text);

        public class Builder : Java.Lang.Object
        {
            readonly Context mContext;
            readonly AlertParams mParams = new AlertParams();
            public Builder(Context context) { mContext = context; }
            public Builder SetTitle(string title) { mParams.Title = title; return this; }
            public Builder SetMessage(string message) { mParams.Message = message; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { mParams.Buttons[0] = (text, handler); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { mParams.Buttons[1] = (text, handler); return this; }
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { mParams.Buttons[2] = (text, handler); return this; }
            public AlertDialog Create() => new AlertDialog(mContext, mParams);

            public AlertDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }
        }
    }
}

namespace AndroidX.AppCompat.App
{
    public abstract class ActionBar : Java.Lang.Object
    {
        public abstract void Hide();
        public abstract void SetHomeButtonEnabled(bool enabled);
        public abstract void SetDisplayHomeAsUpEnabled(bool showHomeAsUp);
        public abstract void SetDisplayShowTitleEnabled(bool showTitle);
    }

    sealed class ToolbarActionBar : ActionBar
    {
        /// <summary>
        /// These do nothing in this stub, so hiding the bar or changing its home button and title
        /// has no effect, unlike Android's action bar.
        /// </summary>
        public override void Hide() { }
        public override void SetHomeButtonEnabled(bool enabled) { }
        public override void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) { }
        public override void SetDisplayShowTitleEnabled(bool showTitle) { }
    }

    public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
        public ActionBar SupportActionBar { get; } = new ToolbarActionBar();
        /// <summary>
        /// The toolbar is ignored in this stub. Android makes it the activity's action bar, which
        /// SupportActionBar then controls.
        /// </summary>
        public void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar) { }
        public virtual bool OnSupportNavigateUp() => false;
    }

    public class AppCompatDialog : Dialog
    {
        public AppCompatDialog(Context context) : base(context) { }
    }

    public class AlertDialog : AppCompatDialog
    {
        readonly AlertParams mParams;
        AlertDialog(Context context, AlertParams p) : base(context) { mParams = p; SetCancelable(p.Cancelable); }
        internal override string Describe() => AlertParams.Describe(mParams);
        internal override bool Choose(string text) => AlertParams.Choose(mParams, this, text);

        public class Builder : Java.Lang.Object
        {
            readonly Context mContext;
            readonly AlertParams mParams = new AlertParams();
            public Builder(Context context) { mContext = context; }
            public Builder SetTitle(string title) { mParams.Title = title; return this; }
            public Builder SetMessage(string message) { mParams.Message = message; return this; }
            public Builder SetCancelable(bool cancelable) { mParams.Cancelable = cancelable; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { mParams.Buttons[0] = (text, handler); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { mParams.Buttons[1] = (text, handler); return this; }
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { mParams.Buttons[2] = (text, handler); return this; }
            public AlertDialog Create() => new AlertDialog(mContext, mParams);

            public AlertDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }
        }
    }
}

namespace AndroidX.AppCompat.Content.Res
{
    public static class AppCompatResources { }
}

namespace Google.Android.Material.BottomSheet
{
    public class BottomSheetDialog : AndroidX.AppCompat.App.AppCompatDialog
    {
        public BottomSheetDialog(Context context) : base(context) { }
        internal override string Describe() => "[bottom sheet]";
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        readonly string mText;
        Toast(string text) { mText = text; }
        /// <summary>
        /// The duration is ignored in this stub. Android shows a short or long toast to match it.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
        public void Show() => Host.Toast(mText);
    }

    public class PopupWindow : Java.Lang.Object, IOverlay
    {
        readonly bool mFocusable;
        /// <summary>
        /// Width and height are ignored here, and ShowAtLocation ignores gravity and offsets.
        /// Android sizes and places the popup by them.
        /// </summary>
        public PopupWindow(View contentView, int width, int height, bool focusable) { ContentView = contentView; mFocusable = focusable; }
        public View ContentView { get; }
        public void ShowAtLocation(View parent, GravityFlags gravity, int x, int y) => Host.Show(this);
        public void Dismiss() => Host.Hide(this);

        string IOverlay.Describe() => "[popup]";
        bool IOverlay.Choose(string text) => false;
        void IOverlay.Cancel() { if (mFocusable) Dismiss(); }
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) =>
            Host.Granted.Contains(permission) ? Permission.Granted : Permission.Denied;

        public static int GetColor(Context context, int id) => Android.Content.Res.ResourceTable.Color(id);
        public static Android.Graphics.Drawables.Drawable GetDrawable(Context context, int id) => context.Resources.GetDrawable(id);
    }
}

namespace AndroidX.Core.Graphics
{
    public static class ColorUtils { }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission) =>
            Host.Denied.Contains(permission) && !Host.Granted.Contains(permission);

        // The system's dialog, an activity of its own: the app's activity is paused while it shows, and on the answer
        // gets OnRequestPermissionsResult and is resumed.
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            if (permissions.All(Host.Granted.Contains)) Host.Post(() => Answer(activity, permissions, requestCode, false));
            else Host.Post(() =>
            {
                bool paused = activity == Host.Top && activity.mState == 4;
                if (paused) activity.PerformPause();
                Host.Show(new PermissionDialog(activity, permissions, requestCode, paused));
            });
        }

        static void Answer(Activity activity, string[] permissions, int requestCode, bool resume)
        {
            activity.OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => Host.Granted.Contains(p) ? Permission.Granted : Permission.Denied).ToArray());
            if (resume && activity == Host.Top && activity.mState == 3) activity.PerformResume();
        }

        internal sealed class PermissionDialog : IOverlay
        {
            readonly Activity mActivity;
            readonly string[] mPermissions;
            readonly int mRequestCode;
            readonly bool mResume;

            internal PermissionDialog(Activity activity, string[] permissions, int requestCode, bool resume)
            {
                mActivity = activity; mPermissions = permissions; mRequestCode = requestCode; mResume = resume;
            }

            public View ContentView => null;

            public string Describe() => "[permission] Allow this app to " +
                string.Join(", ", mPermissions.Select(p => p == Android.Manifest.Permission.AccessFineLocation ? "access this device's location" : p)) + "?\n  [Deny] [Allow]";

            public bool Choose(string text)
            {
                bool allow = string.Equals(text, "allow", StringComparison.OrdinalIgnoreCase);
                if (!allow && !string.Equals(text, "deny", StringComparison.OrdinalIgnoreCase)) return false;
                foreach (var p in mPermissions) (allow ? Host.Granted : Host.Denied).Add(p);
                Host.Hide(this);
                Host.Post(() => Answer(mActivity, mPermissions, mRequestCode, mResume));
                return true;
            }

            public void Cancel() => Choose("deny");
        }
    }
}
