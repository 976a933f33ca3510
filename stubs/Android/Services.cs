// Stand-in for location, Play services, Firebase, Crashlytics, the rating prompt and Xamarin.Essentials: device services the app calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.Locations
{
    public class Location : Java.Lang.Object
    {
        public Location(string provider) { }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class Address : Java.Lang.Object
    {
        public Address(Java.Util.Locale locale) { }
        public string AdminArea { get; set; }
    }

    // Reverse geocoding with no network: the US state (or DC) whose centre is nearest.
    public sealed class Geocoder : Java.Lang.Object
    {
        static readonly (string Name, double Lat, double Lon)[] sStates =
        {
            ("Alabama", 32.8, -86.8), ("Alaska", 64.2, -152.5), ("Arizona", 34.3, -111.7), ("Arkansas", 34.9, -92.4),
            ("California", 37.2, -119.5), ("Colorado", 39.0, -105.5), ("Connecticut", 41.6, -72.7), ("Delaware", 39.0, -75.5),
            ("District of Columbia", 38.9, -77.0), ("Florida", 28.6, -82.4), ("Georgia", 32.7, -83.4), ("Hawaii", 20.3, -156.4),
            ("Idaho", 44.4, -114.6), ("Illinois", 40.0, -89.2), ("Indiana", 39.9, -86.3), ("Iowa", 42.1, -93.5),
            ("Kansas", 38.5, -98.4), ("Kentucky", 37.5, -85.3), ("Louisiana", 31.1, -92.0), ("Maine", 45.4, -69.2),
            ("Maryland", 39.1, -76.8), ("Massachusetts", 42.3, -71.8), ("Michigan", 44.3, -85.4), ("Minnesota", 46.3, -94.3),
            ("Mississippi", 32.7, -89.7), ("Missouri", 38.4, -92.5), ("Montana", 47.0, -109.6), ("Nebraska", 41.5, -99.8),
            ("Nevada", 39.3, -116.6), ("New Hampshire", 43.7, -71.6), ("New Jersey", 40.2, -74.7), ("New Mexico", 34.4, -106.1),
            ("New York", 42.9, -75.5), ("North Carolina", 35.6, -79.4), ("North Dakota", 47.5, -100.5), ("Ohio", 40.3, -82.8),
            ("Oklahoma", 35.6, -97.5), ("Oregon", 43.9, -120.6), ("Pennsylvania", 40.9, -77.8), ("Rhode Island", 41.7, -71.5),
            ("South Carolina", 33.9, -80.9), ("South Dakota", 44.4, -100.2), ("Tennessee", 35.9, -86.4), ("Texas", 31.5, -99.3),
            ("Utah", 39.3, -111.7), ("Vermont", 44.1, -72.7), ("Virginia", 37.5, -78.9), ("Washington", 47.4, -120.5),
            ("West Virginia", 38.6, -80.6), ("Wisconsin", 44.6, -89.9), ("Wyoming", 43.0, -107.6)
        };

        readonly Java.Util.Locale mLocale;
        public Geocoder(Context context, Java.Util.Locale locale) { mLocale = locale; }

        /// <summary>
        /// Unlike Android's Geocoder, which asks a platform geocoding service and can return
        /// several addresses, this gives at most one Address, holding only AdminArea, for the table
        /// entry nearest by flat distance with longitude scaled by cos(latitude); any point on
        /// Earth matches some entry, and maxResults 0 gives an empty list.
        /// </summary>
        public IList<Address> GetFromLocation(double latitude, double longitude, int maxResults)
        {
            double cos = Math.Cos(latitude * Math.PI / 180);
            return sStates.OrderBy(s => Math.Pow(s.Lat - latitude, 2) + Math.Pow((s.Lon - longitude) * cos, 2)).Take(Math.Min(maxResults, 1))
                .Select(s => new Address(mLocale) { AdminArea = s.Name }).ToList();
        }
    }
}

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();
        /// <summary>
        /// Reports Success for every context, where Google Play services checks the device.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;
        public bool IsUserResolvableError(int errorCode) => false;
        public string GetErrorString(int errorCode) => errorCode == ConnectionResult.Success ? "SUCCESS" : "UNKNOWN_ERROR_CODE";
    }
}

namespace Android.Gms.Location
{
    public class FusedLocationProviderClient : Java.Lang.Object
    {
        /// <summary>
        /// Returns Host.LastLocation instead of the fused provider's last fix from the device.
        /// </summary>
        public Task<Android.Locations.Location> GetLastLocationAsync() => Task.FromResult(Host.LastLocation);
    }

    public static class LocationServices
    {
        public static FusedLocationProviderClient GetFusedLocationProviderClient(Context context) => new FusedLocationProviderClient();
    }
}

namespace Firebase.Analytics
{
    // Events, screens and the user id go to the log (tag FA).
    public sealed class FirebaseAnalytics : Java.Lang.Object
    {
        public static class Event
        {
            public const string SelectContent = "select_content";
        }

        public static class Param
        {
            public const string ItemName = "item_name";
        }

        static readonly FirebaseAnalytics sInstance = new FirebaseAnalytics();
        public static FirebaseAnalytics GetInstance(Context context) => sInstance;
        public void LogEvent(string name, Bundle parameters) => Android.Util.Log.Info("FA", "event " + name + " " + parameters);
        public void SetCurrentScreen(Activity activity, string screenName, string screenClassOverride) =>
            Android.Util.Log.Info("FA", "screen " + screenName + " (" + (screenClassOverride ?? activity.GetType().Name) + ")");
        public void SetUserId(string id) => Android.Util.Log.Info("FA", "user id " + id);
    }
}

namespace Crashlytics
{
    public static class Crashlytics
    {
        public static void LogException(Java.Lang.Throwable throwable) => Android.Util.Log.Error("Crashlytics", throwable.Message);
    }
}

namespace AuditApp.Common
{
    public abstract class AuditBase
    {
        public TimeSpan TimeUntilPrompt { get; set; }
        public int UsesUntilPrompt { get; set; }
        public TimeSpan RemindLaterTimeToWait { get; set; }
        public string PromptTitle { get; set; }
        public string RemindLaterButtonText { get; set; }
        public string DontRemindButtonText { get; set; }
        public event EventHandler AppStoreNotFound;
        protected void OnAppStoreNotFound() => AppStoreNotFound?.Invoke(this, EventArgs.Empty);
    }

    public abstract class PlaystoreAuditBase : AuditBase
    {
        public string ReviewAppStoreButtonText { get; set; }
    }
}

namespace AuditApp.Android
{
    // The rating prompt: uses and the first use's time are kept in the default preferences (audit_uses, audit_first_use,
    // audit_remind_after as Unix ms, audit_dont_remind); the prompt opens once both thresholds are reached.
    public sealed class AndroidPlaystoreAudit : Common.PlaystoreAuditBase
    {
        public static AndroidPlaystoreAudit Instance { get; } = new AndroidPlaystoreAudit();

        public void Run(global::Android.Content.Context context)
        {
            var prefs = global::Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(context);
            long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            int uses = prefs.GetInt("audit_uses", 0) + 1;
            long first = prefs.GetLong("audit_first_use", now);
            prefs.Edit().PutInt("audit_uses", uses).PutLong("audit_first_use", first).Commit();
            if (prefs.GetBoolean("audit_dont_remind", false) || uses < UsesUntilPrompt || now - first < (long)TimeUntilPrompt.TotalMilliseconds
                || now < prefs.GetLong("audit_remind_after", 0)) return;
            new global::Android.App.AlertDialog.Builder(context)
                .SetTitle(PromptTitle)
                .SetPositiveButton(ReviewAppStoreButtonText, (s, e) => OnAppStoreNotFound())
                .SetNeutralButton(RemindLaterButtonText, (s, e) => prefs.Edit().PutLong("audit_remind_after", now + (long)RemindLaterTimeToWait.TotalMilliseconds).Commit())
                .SetNegativeButton(DontRemindButtonText, (s, e) => prefs.Edit().PutBoolean("audit_dont_remind", true).Commit())
                .Show();
        }
    }
}

namespace Xamarin.Essentials
{
    public static class Platform
    {
        /// <summary>
        /// Both methods do nothing, whereas Xamarin.Essentials keeps track of the activity for
        /// later calls and completes pending permission requests.
        /// </summary>
        public static void Init(Activity activity, Bundle bundle) { }
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults) { }
    }
}
