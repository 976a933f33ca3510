/*
 * Runs the app's main tabbed screen. On creation it checks Google Play Services, creates the
 * notification channel and asks for fine location permission. It then waits for a token fetch and
 * a login with stored credentials, and only after that inflates the layout and connects the bottom
 * navigation bar to the navigation controller. A launch intent with an "isMarketing" extra opens a
 * web view on its "url" extra. A background task counts the user's resolved picks since the last
 * stored login time and shows the record in a popup on the UI thread. On each resume, once
 * permission is granted and no state is stored, the device's last location is reverse-geocoded
 * into a state value that is saved in settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Threading.Tasks;

using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;

namespace IxroRia
{
    /// <summary>
    /// Not the launcher activity, so an explicit intent must start it; OnCreate reads that intent's
    /// extras. The screen is locked to portrait and the theme has no action bar.
    /// </summary>
    [Android.App.Activity(MainLauncher = false, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Theme = "@style/Theme.AppCompat.Light.NoActionBar")]
    public class TabActivity : AppCompatActivity
    {
        /// <summary>
        /// Key/value store shared by every flow here. Keys read or written include USERNAME,
        /// PASSWORD, STATE, LASTLOGIN, LOCATIONUNSUB and push topic identifiers.
        /// </summary>
        protected readonly JallaTra.Core.Data.ISettingsManager SettingsManager = new SettingsManager();

        /// <summary>
        /// Channel id passed to NotificationChannel; notifications must post with this same id to
        /// appear in the channel created here.
        /// </summary>
        internal static readonly string CHANNEL_ID = "my_notification_channel";
        internal static readonly int NOTIFICATION_ID = 100;

        /// <summary>
        /// Assigned in OnCreate before its first await, so it is already set when OnResume calls
        /// GetLocation.
        /// </summary>
        private Android.Gms.Location.FusedLocationProviderClient fusedLocationProviderClient;
        /// <summary>
        /// Request code passed to RequestPermissions. OnRequestPermissionsResult receives it back
        /// but forwards every result without checking the code.
        /// </summary>
        public static readonly int MY_PERMISSIONS_REQUEST_LOCATION = 99;
        private List<JallaTra.Core.Models.EBMyBetData> myUnresolvedBets;
        private JallaTra.Core.Models.EBAdviceObject mAdviceData;
        private JallaTra.Core.Models.EBBetData myData;
        List<JallaTra.Core.Models.EBGame> myCleanData = new List<JallaTra.Core.Models.EBGame>();
        private string ipAddress = "";
        private string msgText;
        private Android.Widget.PopupWindow mPopupWindow;
        /// <summary>
        /// Runs on every OnCreate. The system keeps an existing channel with the same id, so
        /// repeated calls do not create duplicates.
        /// </summary>
        void CreateNotificationChannel()
        {
            if (Android.OS.Build.VERSION.SdkInt < Android.OS.BuildVersionCodes.O)
            {
                // Notification channels are new in API 26 (and not a part of the
                // support library). There is no need to create a notification 
                // channel on older versions of Android.
                return;
            }

            // The channel name comes from resources through null-conditional access, so the name
            // is null if the context or its resources are missing.
            var channel = new Android.App.NotificationChannel(CHANNEL_ID,
                                                                this.ApplicationContext?.Resources?.GetString(Resource.String.channel_name),
                                                                Android.App.NotificationImportance.Default)
            {
                Description = "Firebase Cloud Messages appear in this channel"
            };
            // Overwrites the Default importance given in the constructor, so the channel is
            // registered with Max.
            channel.Importance = Android.App.NotificationImportance.Max;

            var notificationManager = (Android.App.NotificationManager)this.GetSystemService(Android.App.Activity.NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }


        /// <summary>
        /// Stores a status message in msgText and returns true only when Play Services reports
        /// Success. Finish only schedules the activity to close; the caller still runs to the end.
        /// </summary>
        public bool IsPlayServicesAvailable()
        {
            int resultCode = Android.Gms.Common.GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            if (resultCode != Android.Gms.Common.ConnectionResult.Success)
            {
                // For resolvable errors the message is the library's own error text. Any other
                // failure gets the unsupported-device text and closes the activity.
                if (Android.Gms.Common.GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                    msgText = Android.Gms.Common.GoogleApiAvailability.Instance.GetErrorString(resultCode);
                else
                {
                    msgText = "This device is not supported";
                    Finish();
                }
                return false;
            }
            else
            {
                msgText = "Google Play Services is available.";
                return true;
            }
        }

        /// <summary>
        /// Credential login helper used by both Login and GetResolvedBets.
        /// </summary>
        private IxroRia.Utilities.AuthUtils _authUtils = new IxroRia.Utilities.AuthUtils();

        /// <summary>
        /// This is async void, so Android does not wait for it. Everything after the await resumes
        /// later on the UI thread. OnResume can therefore run before SetContentView, and no view
        /// exists until the login calls have finished.
        /// </summary>
        protected override async void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Must run before Xamarin.Essentials APIs are used and before permission results are
            // forwarded to it in OnRequestPermissionsResult.
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);

            // The return value is ignored. The only effects are msgText and, for unsupported
            // devices, Finish.
            IsPlayServicesAvailable();

            CreateNotificationChannel();

            fusedLocationProviderClient = Android.Gms.Location.LocationServices.GetFusedLocationProviderClient(this);


            // Location permission is requested only when Play Services reports Success. This
            // second check also writes the outcome to the log.
            if (IsGooglePlayServicesInstalled())
            {
                // When permission is missing, this starts the request and returns false. The
                // location itself is read later, in OnResume.
                CheckLocationPermission();
            }

            // Awaited before SetContentView, so the screen stays empty until the token fetch and
            // the stored-credential login complete.
            await Login();

            // Set our view from the "main" layout resource
            SetContentView(Resource.Layout.Main);


            // The navigation host is part of the Main layout, so this lookup must come after
            // SetContentView.
            var navController = AndroidX.Navigation.Navigation.FindNavController(this, Resource.Id.nav_host_fragment);
            var bottomNavigationView = FindViewById<Google.Android.Material.BottomNavigation.BottomNavigationView>(Resource.Id.nav_view);

            // From here on, selecting a tab in the bottom bar navigates through the controller.
            AndroidX.Navigation.UI.NavigationUI.SetupWithNavController(bottomNavigationView, navController);

            // The instance methods getObreRaToken and login send this field. Before this line it
            // is still the empty string.
            ipAddress = GetIPAddress();

            Android.Content.Intent intent = this.Intent;
            bool isMarketingNotification = false;
            string url = "";
            if (intent != null)
            {
                Android.OS.Bundle bundle = intent.Extras;
                // Only the presence of the isMarketing key matters, not its value. If the "url"
                // extra is missing, url becomes null and is passed on as is.
                if (bundle != null && bundle.ContainsKey("isMarketing"))
                {
                    isMarketingNotification = true;
                    url = (bundle.GetString("url"));
                }
            }
            if (isMarketingNotification)
            {
                StartWebViewActivity(url);
            }

            // Started without waiting. GetResolvedBets blocks on network calls on a pool thread,
            // catches its own exceptions and returns to the UI thread only to show the popup.
            Task.Run(() => GetResolvedBets());

            // TimeSpan(4, 0, 0, 0) is four days. The rating prompt therefore waits four days and
            // four uses, and "remind later" waits another four days.
            AuditApp.Android.AndroidPlaystoreAudit.Instance.TimeUntilPrompt = new TimeSpan(4, 0, 0, 0);
            AuditApp.Android.AndroidPlaystoreAudit.Instance.UsesUntilPrompt = 4;
            AuditApp.Android.AndroidPlaystoreAudit.Instance.RemindLaterTimeToWait = new TimeSpan(4, 0, 0, 0);

            // Customize button text and prompt text
            AuditApp.Android.AndroidPlaystoreAudit.Instance.PromptTitle = "If you enjoy using SharpSide would you mind taking 30 seconds to rate it?";
            AuditApp.Android.AndroidPlaystoreAudit.Instance.RemindLaterButtonText = "Remind me Later";
            AuditApp.Android.AndroidPlaystoreAudit.Instance.DontRemindButtonText = "No Thanks";
            AuditApp.Android.AndroidPlaystoreAudit.Instance.ReviewAppStoreButtonText = "Rate SharpSide";

            AuditApp.Android.AndroidPlaystoreAudit.Instance.AppStoreNotFound += (sender, e) =>
            {
                Android.Widget.Toast.MakeText(this, "Cannot find appstore", Android.Widget.ToastLength.Long).Show();
            };
            // All prompt settings and the handler must be assigned before Run, which uses them.
            AuditApp.Android.AndroidPlaystoreAudit.Instance.Run(this);
        }

        bool firstTime = true;
        /// <summary>
        /// Runs on every return to the foreground, including after a permission dialog closes.
        /// GetLocation only does work while permission is granted and no STATE is stored, so
        /// geocoding happens once.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            GetLocation();
        }


        /// <summary>
        /// Navigates up through the controller, then also calls the base method, whose result is
        /// returned.
        /// </summary>
        public override bool OnSupportNavigateUp()
        {
            AndroidX.Navigation.NavController navController = AndroidX.Navigation.Navigation.FindNavController(this, Resource.Id.nav_host_fragment);
            navController.NavigateUp();
            return base.OnSupportNavigateUp();
        }

        /// <summary>
        /// Fetches a token into the shared DataManager first, then logs in when both stored
        /// credentials exist. It tags analytics with the user id from whichever token object
        /// DataManager holds afterwards.
        /// </summary>
        private async Task Login()
        {
            string username = this.SettingsManager.Read<string>("USERNAME");
            string password = this.SettingsManager.Read<string>("PASSWORD");
            DataManager.Manager.obreRaUser = await Task.Run(() => IxroRia.Utilities.Utils.getObreRaToken());

            // Login is skipped if either credential is missing, which is the case until some login
            // has stored both.
            if (username != null && password != null)
            {
                await Task.Run(() => _authUtils.login(username, password));
            }

            if (DataManager.Manager.obreRaUser != null)
            {
                // Only the token object itself is null-checked here, so its data must be present.
                string myUserId = DataManager.Manager.obreRaUser.data.user_id.ToString();
                Firebase.Analytics.FirebaseAnalytics mFirebaseAnalytics = Firebase.Analytics.FirebaseAnalytics.GetInstance(this);
                mFirebaseAnalytics.SetUserId(myUserId);
            }
        }
        /// <summary>
        /// NewTask is set on the intent, and the url travels under the shared web-view key from
        /// Constants.
        /// </summary>
        public void StartWebViewActivity(string url)
        {
            Android.Content.Intent webIntent = new Android.Content.Intent(this, typeof(WebViewActivity));
            webIntent.SetFlags(Android.Content.ActivityFlags.NewTask);

            webIntent.PutExtra(Constants.DataKeys.Intent.WebView.Url, url);
            this.StartActivity(webIntent);
        }

        /// <summary>
        /// Posts a JSON body holding only ip_address and deserializes the response body into a
        /// token. The status code is not checked, so an error body is still deserialized. Any
        /// exception returns null.
        /// </summary>
        public async Task<JallaTra.Core.Models.EBTokenObject> getObreRaToken()
        {
            string url = Utils.ServerUrl("https://api.sportsapp.example");

            // The camelCase resolver leaves "ip_address" unchanged because it already starts in
            // lower case.
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(new { ip_address = ipAddress }, DefaultSerializerSettings);
            // A new client is created per call and disposed with the using block once the response
            // is read.
            using (System.Net.Http.HttpClient httpClient = new System.Net.Http.HttpClient())
            {
                System.Net.Http.HttpContent httpContent = new System.Net.Http.StringContent(json, System.Text.Encoding.UTF8, "application/json");

                try
                {
                    System.Net.Http.HttpResponseMessage response = await httpClient.PostAsync(url, httpContent);
                    string result = await response.Content.ReadAsStringAsync();

                    return Newtonsoft.Json.JsonConvert.DeserializeObject<JallaTra.Core.Models.EBTokenObject>(result, DefaultSerializerSettings);
                }
                catch (Exception)
                {
                    return null;
                }
            }

        }
        /// <summary>
        /// Resolves the local host name and returns the text of the first address, IPv4 or IPv6, in
        /// the order DNS returned them.
        /// </summary>
        public static string GetIPAddress()
        {
            string Hostname = System.Net.Dns.GetHostName();

            System.Net.IPAddress[] addresses = System.Net.Dns.GetHostAddresses(Hostname);

            string IpAddress = string.Empty;

            if (addresses != null && addresses[0] != null)
            {
                IpAddress = addresses[0].ToString();        // First available IP Address IPv4 or IPv6.
            }
            else
            {
                IpAddress = null;
            }
            return IpAddress;
        }

        /// <summary>
        /// Has two gates: fine location permission must be granted, and no STATE may be stored yet.
        /// Once GetLastLocationFromDevice stores a state, later resumes stop here.
        /// </summary>
        private void GetLocation()
        {
            if (AndroidX.Core.Content.ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessFineLocation) != Android.Content.PM.Permission.Granted)
            {
                return;
            }


            string state = this.SettingsManager.Read<string>("STATE");
            if (state != null)
            {
                return;
            }

            // Not awaited. The method runs on the UI thread up to its first await, and its
            // continuation returns there, so its Toast call is on the UI thread.
            GetLastLocationFromDevice();
        }


        #region Locations
        /// <summary>
        /// Forwards results so pending Xamarin.Essentials permission requests complete. No location
        /// retry happens here; the next OnResume calls GetLocation again.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// Reads the fused provider's last known location. With a fix, it reverse-geocodes the
        /// location into a state and stores it under STATE. Without one, it shows a toast.
        /// </summary>
        private async Task GetLastLocationFromDevice()
        {
            // The last known location can be null when the device has no recent fix.
            Android.Locations.Location location = await fusedLocationProviderClient.GetLastLocationAsync();

            if (location == null)
            {
                Android.Widget.Toast.MakeText(this, @"Location data not available. Go to notification settings to manually subscribe to location push alerts.", Android.Widget.ToastLength.Long).Show();
            }
            else
            {
                // GetState calls the blocking Geocoder, so it runs on a pool thread.
                var state = await Task.Run(() => GetState(location.Latitude, location.Longitude));
                // GetState already lowercases the value. Storing any non-null value stops
                // GetLocation from running again.
                this.SettingsManager.Write<string>("STATE", state.ToLower());


                bool? disableLocationSub = this.SettingsManager.Read<bool>("LOCATIONUNSUB");
            }
        }
        /// <summary>
        /// Builds the topic "alerts-rg-location-" plus the lowercased state, so "ny" gives
        /// "alerts-rg-location-ny". It returns early when there is no push manager, no push device
        /// or an existing subscription. Otherwise it subscribes, passing the current user id when
        /// one exists, and stores the boolean result under the topic identifier.
        /// </summary>
        private void subscribeToLocationPush(string state)
        {

            JallaTra.Core.Push.PushTopic location_push;
            var topic = $"{"alerts-rg-location-" + state.ToLower()}";
            var pushMgr = JallaTra.Core.Push.PushManager.Manager;
            if (pushMgr != null)
            {
                if (pushMgr.getPushDevice() != null)
                {
                    location_push = new JallaTra.Core.Push.PushTopic(topic, "Location " + state);
                    // An existing subscription to the topic ends the method, so the same topic is
                    // never subscribed twice.
                    var subscription = pushMgr.GetSubscriptionForTopic(location_push);
                    if (subscription != null)
                    {
                        return;
                    }
                    string my_id = null;
                    if (DataManager.Manager.thisUser != null)
                    {
                        my_id = DataManager.Manager.thisUser.data.results.id.ToString();
                    }

                    // The continuation runs on a pool thread. Reading task.Result rethrows a
                    // faulted subscription as an AggregateException inside the continuation.
                    pushMgr.SubscribeToTopic(location_push.Identifier, my_id, null).ContinueWith(task =>
                    {
                        bool result = task.Result;
                        this.SettingsManager.Read<bool?>(location_push.Identifier);
                        this.SettingsManager.Write<bool>(location_push.Identifier, result);
                        this.SettingsManager.Read<bool?>(location_push.Identifier);
                    });
                }
            }

        }
        /// <summary>
        /// Asks the Geocoder for at most one address, takes the first, maps its AdminArea through
        /// LocationUtils and lowercases the result. The call blocks while geocoding.
        /// </summary>
        private string GetState(double latitude, double longitude)
        {
            List<Android.Locations.Address> list = new List<Android.Locations.Address>();

            Android.Locations.Geocoder geocoder = new Android.Locations.Geocoder(this, Java.Util.Locale.Default);
            Android.Locations.Address myAddress = geocoder.GetFromLocation(latitude, longitude, 1)[0];

            return IxroRia.Utilities.LocationUtils.GetStateAbreviation(myAddress.AdminArea).ToString().ToLower();
        }

        /// <summary>
        /// Returns true when fine location is already granted. Otherwise it starts a request and
        /// returns false right away; the outcome arrives later through OnRequestPermissionsResult.
        /// </summary>
        public bool CheckLocationPermission()
        {
            if (AndroidX.Core.Content.ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessFineLocation) != Android.Content.PM.Permission.Granted)
            {
                // Permission is not granted
                // Should we show an explanation?
                if (AndroidX.Core.App.ActivityCompat.ShouldShowRequestPermissionRationale(this, Android.Manifest.Permission.AccessFineLocation))
                {
                    // The rationale dialog requests permission only from its OK button. Closing
                    // the dialog any other way makes no request.
                    new AndroidX.AppCompat.App.AlertDialog.Builder(this)
                            .SetTitle("Allow JallaTra to access this device's location?")
                            .SetMessage("We use this data to subscribe you to push notifications relevant to your location. Your location will only be used once.")
                            .SetPositiveButton("OK", (sender, args) => {
                                // Request the permission
                                AndroidX.Core.App.ActivityCompat.RequestPermissions(this,
                                             new String[] { Android.Manifest.Permission.AccessFineLocation },
                                             MY_PERMISSIONS_REQUEST_LOCATION);
                            })
                            .Create()
                            .Show();
                }
                else
                {
                    // Request the permission
                    AndroidX.Core.App.ActivityCompat.RequestPermissions(this, new String[] { Android.Manifest.Permission.AccessFineLocation }, MY_PERMISSIONS_REQUEST_LOCATION);
                }

                return false;
            }
            else
            {
                // Permission has already been granted
                return true;
            }
        }
        #endregion


        /// <summary>
        /// Posts the credentials, the device IP and any code from the current token. On success it
        /// replaces the shared token and stores both credentials for the next launch. An error body
        /// or any exception returns false and leaves the stored state untouched.
        /// </summary>
        public async Task<bool> login(string username, string password_text)
        {
            string url = Utils.ServerUrl("https://api.sportsapp.example");

            JallaTra.Core.Models.EBLogin mLogin = new JallaTra.Core.Models.EBLogin();

            JallaTra.Core.Models.EBLoginUser loginUser = new JallaTra.Core.Models.EBLoginUser();
            mLogin.user = loginUser;

            mLogin.user.username = username;
            mLogin.user.password = password_text;
            mLogin.ip_address = ipAddress;
            // The code is copied only when a token and its data exist; otherwise it keeps its
            // default value.
            if (DataManager.Manager.obreRaUser != null)
            {
                if (DataManager.Manager.obreRaUser.data != null)
                {
                    mLogin.code = DataManager.Manager.obreRaUser.data.code;
                }
            }


            string json = Newtonsoft.Json.JsonConvert.SerializeObject(mLogin, DefaultSerializerSettings);

            using (System.Net.Http.HttpClient httpClient = new System.Net.Http.HttpClient())
            {
                System.Net.Http.HttpContent httpContent = new System.Net.Http.StringContent(json, System.Text.Encoding.UTF8, "application/json");

                try
                {
                    System.Net.Http.HttpResponseMessage response = await httpClient.PostAsync(url, httpContent);
                    string result = await response.Content.ReadAsStringAsync();
                    // A case-sensitive substring test over the raw body. The word "error" anywhere
                    // in it, even inside a value, counts as a failed login.
                    if (result.Contains("error"))
                    {
                        return false;
                    }
                    var obreRaToken = Newtonsoft.Json.JsonConvert.DeserializeObject<JallaTra.Core.Models.EBTokenObject>(result, DefaultSerializerSettings);


                    // The shared token replaced here is what GetResolvedBets and the analytics
                    // tagging in Login read.
                    DataManager.Manager.obreRaUser = obreRaToken;
                    this.SettingsManager.Write<string>("USERNAME", username);
                    this.SettingsManager.Write<string>("PASSWORD", password_text);

                    return true;
                }
                catch (Exception)
                {
                }

                return false;
            }
        }
        /// <summary>
        /// Blocks the calling thread on each network result. Wrapping the calls in Task.Run keeps
        /// their continuations off any captured UI context. A status other than 200 triggers a
        /// token refresh, a login with stored credentials and exactly one retry.
        /// </summary>
        public void getUser(long user_id)
        {
            JallaTra.Core.Models.EBUserRoot mObreRaUser = Task.Run(() => DataManager.Manager.getUser(user_id)).Result;

            if (mObreRaUser.status != 200)
            {
                DataManager.Manager.obreRaUser = Task.Run(() => getObreRaToken()).Result;
                string username = this.SettingsManager.Read<string>("USERNAME");
                string password = this.SettingsManager.Read<string>("PASSWORD");
                if (username != null && password != null)
                {
                    Task.Run(() => login(username, password)).Wait();
                }
                mObreRaUser = Task.Run(() => DataManager.Manager.getUser(user_id)).Result;
            }
            if (mObreRaUser.data.records.Count > 0)
            {
                var temp = mObreRaUser.data.records[0];
            }
        }

        /// <summary>
        /// Logs whether the saved bundle contains the leaderboard's bet-type key after the base
        /// class has saved state. Nothing is added to the bundle here.
        /// </summary>
        protected override void OnSaveInstanceState(Android.OS.Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            System.Console.Write("contains key CURRENT_BET_TYPE_KEY: " + outState.ContainsKey(Classes.UI.Leaderboards.LeaderboardFragment.CURRENT_BET_TYPE_KEY));
        }

        /// <summary>
        /// Makes the same Play Services check as IsPlayServicesAvailable but only logs the result,
        /// without setting msgText or finishing the activity.
        /// </summary>
        bool IsGooglePlayServicesInstalled()
        {
            int queryResult = Android.Gms.Common.GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            if (queryResult == Android.Gms.Common.ConnectionResult.Success)
            {
                Android.Util.Log.Info("MainActivity", "Google Play Services is installed on this device.");
                return true;
            }

            if (Android.Gms.Common.GoogleApiAvailability.Instance.IsUserResolvableError(queryResult))
            {
                string errorString = Android.Gms.Common.GoogleApiAvailability.Instance.GetErrorString(queryResult);
                Android.Util.Log.Error("MainTabActivity", "There is a problem with Google Play Services on this device: {0} - {1}", queryResult, errorString);
            }
            return false;
        }

        //Resolved Picks
        void GetResolvedBets()
        {
            // Without a stored LASTLOGIN the cut-off is now, so on a first run only games that
            // started less than four hours ago, or later, are counted.
            DateTime lastLogin = DateTime.Now;

            // The stored text is UTC. AssumeUniversal parses it as UTC and returns local time, so
            // a value written at 18:00 UTC on a UTC+2 device comes back as 20:00, which compares
            // correctly with DateTime.Now.
            string lastLoginString = this.SettingsManager.Read<string>("LASTLOGIN");
            if (lastLoginString != null)
                lastLogin = DateTime.Parse(lastLoginString, null, System.Globalization.DateTimeStyles.AssumeUniversal);

            // The new timestamp is written before any fetch, so the next run measures from this
            // run even if the fetch fails.
            this.SettingsManager.Write<string>("LASTLOGIN", DateTime.Now.ToUniversalTime().ToString("yyyy-MM-dd HH:mm"));

            try
            {
                // Users with no groups get no popup. A missing token or user throws and is caught
                // below.
                if (DataManager.Manager.obreRaUser.data.user.groups.Count <= 0)
                {
                    return;
                }
                JallaTra.Core.Models.EBBetData resolvedData = DataManager.Manager.getAllResolvedBets(DataManager.Manager.obreRaUser.data.user.id);
                // A status other than 200 triggers a token refresh, a login with stored
                // credentials and exactly one retry.
                if (resolvedData.status != 200)
                {
                    DataManager.Manager.obreRaUser = Task.Run(() => IxroRia.Utilities.Utils.getObreRaToken()).Result;
                    string username = this.SettingsManager.Read<string>("USERNAME");
                    string password = this.SettingsManager.Read<string>("PASSWORD");
                    if (username != null && password != null)
                    {
                        Task.Run(() => _authUtils.login(username, password)).Wait();
                    }
                    resolvedData = DataManager.Manager.getAllResolvedBets(DataManager.Manager.obreRaUser.data.user.id);
                }

                // The lock pick is the one with weight 2. If several exist, the last one met in
                // the game, card, market and pick order wins.
                JallaTra.Core.Models.EBGame lockBetGame = null;
                JallaTra.Core.Models.EBCard lockBetCard = null;
                JallaTra.Core.Models.EBMarket lockBetMarket = null;
                JallaTra.Core.Models.EBUserPick lockBetPick = null;


                List<JallaTra.Core.Models.EBUserPick> userPicks;
                userPicks = new List<JallaTra.Core.Models.EBUserPick>();

                if (resolvedData?.data?.games != null)
                {

                    // Cards and markets must be non-null; only user_picks is allowed to be null.
                    foreach (JallaTra.Core.Models.EBGame game in resolvedData?.data?.games)
                    {
                        foreach (JallaTra.Core.Models.EBCard card in game.cards)
                        {
                            foreach (JallaTra.Core.Models.EBMarket market in card.markets)
                            {
                                if (market.user_picks != null)
                                {
                                    foreach (JallaTra.Core.Models.EBUserPick up in market.user_picks)
                                    {
                                        if (up.weight == 2)
                                        {
                                            lockBetGame = game;
                                            lockBetCard = card;
                                            lockBetMarket = market;
                                            lockBetPick = up;
                                        }
                                        // Attaches each pick to its game so the filter below can
                                        // read the game's date.
                                        up.game = game;
                                        userPicks.Add(up);
                                    }
                                }
                            }
                        }
                    }
                }
                // Keeps picks whose game date plus four hours is later than lastLogin. With
                // lastLogin at 20:00, a 17:00 game (21:00) is kept and a 15:00 game (19:00) is
                // dropped. A date that cannot be parsed throws into the catch.
                userPicks = userPicks.Where(arg =>
                {
                    if (arg.game.date == null)
                        return false;
                    return DateTime.Parse(arg.game?.date).AddHours(4) > lastLogin;
                }).ToList();
                // Sorts by the pick's own date, newest first; the order does not change the
                // counts.
                userPicks = userPicks.OrderByDescending(arg => arg?.date).ToList();



                if (userPicks.Count < 1)
                    return;

                // Checked on the filtered picks, while the lockBet variables were set from every
                // pick before filtering.
                bool hasLockBet = userPicks.Any(pick => pick.weight == 2);

                int wins = 0;
                int losses = 0;
                int ties = 0;

                foreach (JallaTra.Core.Models.EBUserPick pick in userPicks)
                {
                    // The sign of result decides the bucket: above zero is a win, below zero a
                    // loss, zero a tie. A null result matches none of the three comparisons and is
                    // not counted.
                    if (pick.movement.result > 0)
                        wins++;
                    else if (pick.movement.result < 0)
                        losses++;
                    else if (pick.movement.result == 0)
                        ties++;
                }
                // The streak is the correct count of the first streak entry, or zero if there is
                // none. It is passed to the popup as lockWins.
                long current_streak = 0;
                if (DataManager.Manager.obreRaUser.data.user.streak?.Count > 0)
                {
                    current_streak = DataManager.Manager.obreRaUser.data.user.streak[0].correct;
                }
                //Make a pop up window displaying records
                RunOnUiThread(() =>
                {
                    // Views must be touched on the UI thread. The record reads wins-losses-ties,
                    // so 3 wins, 1 loss and 0 ties shows "3-1-0".
                    setPopUpWindow(lockBetGame, lockBetCard, lockBetMarket, lockBetPick, wins + "-" + losses + "-" + ties, "Your overall record since last login", hasLockBet, current_streak);
                });
            }
            catch (Exception e)
            {
                // Any failure is only written to debug output, and no popup appears.
                System.Diagnostics.Debug.WriteLine(e);
            }
        }

        /// <summary>
        /// Inflates the record layout into a full-screen, focusable popup and fills the record, the
        /// game line and the lock and streak texts. The texts depend on hasLockBet, on the streak
        /// count and on whether the lock pick pushed.
        /// </summary>
        void setPopUpWindow(JallaTra.Core.Models.EBGame thisGame, JallaTra.Core.Models.EBCard thisBet, JallaTra.Core.Models.EBMarket lockBetMarket, JallaTra.Core.Models.EBUserPick lockBetPick, string record, string record_text, bool hasLockBet, long lockWins)
        {
            View inflatedPopUp = LayoutInflater.Inflate(Resource.Layout.pop_up_tab_record, null);
            mPopupWindow = new Android.Widget.PopupWindow(inflatedPopUp, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent, true);

            TextView gameSport = inflatedPopUp.FindViewById<TextView>(Resource.Id.popup_sport);
            TextView betDate = inflatedPopUp.FindViewById<TextView>(Resource.Id.popup_time);
            TextView betDescription = inflatedPopUp.FindViewById<TextView>(Resource.Id.popup_text);
            TextView title = inflatedPopUp.FindViewById<TextView>(Resource.Id.popup_record_text);
            TextView subTitle = inflatedPopUp.FindViewById<TextView>(Resource.Id.popup_record_subtext);
            TextView lockSubtitle = inflatedPopUp.FindViewById<TextView>(Resource.Id.popup_lock_text);
            TextView okButton = inflatedPopUp.FindViewById<TextView>(Resource.Id.popup_ok);


            title.Text = record;

            // Treated as a push when there is no lock pick, no movement or result, or a result of
            // zero.
            bool pushed = lockBetPick == null || lockBetPick.movement == null || lockBetPick.movement.result == null || lockBetPick.movement.result == 0;
            if (thisGame != null)
            {
                DateTime theDate;
                // If parsing fails, theDate stays at DateTime.MinValue. The text shows the
                // abbreviated weekday, month/day and the time on a 12-hour clock.
                DateTime.TryParse(thisGame.date, out theDate);
                // The sport must be non-null whenever a lock game exists.
                gameSport.Text = thisGame.sport.ToUpper();
                betDate.Text = theDate.ToLocalTime().ToString("ddd M/d h:mm tt");

                betDescription.Text = thisBet?.description;
            }
            if (hasLockBet)
            {
                // With a lock pick, a positive streak shows the pushed or won text in green, and a
                // zero streak invites a new lock bet.
                if (lockWins > 0)
                {
                    if (pushed)
                    {
                        lockSubtitle.Text = "Your Lock Bet Pushed";
                        lockSubtitle.SetTextColor(ColorHelper.GetColor(this, Resource.Color.greenAccent));
                    }
                    else
                    {
                        lockSubtitle.Text = "Your Lock Bet Won!";
                        lockSubtitle.SetTextColor(ColorHelper.GetColor(this, Resource.Color.greenAccent));
                    }
                    subTitle.Text = "Your streak is at " + lockWins;
                }
                else
                {
                    subTitle.Text = "Make a lock bet & start a new streak!";
                }

            }
            else
            {
                betDescription.Text = thisBet?.description;


                // Without a lock pick, lockSubtitle shows "lost" only when a lock pick object was
                // still passed in; otherwise it is blank.
                if (lockWins > 0)
                {
                    subTitle.Text = "Your streak is at " + lockWins;
                    lockSubtitle.Text = "Your Lock Bet won";
                }
                else
                {
                    lockSubtitle.Text = lockBetPick != null ? "Your Lock Bet lost" : "";
                    subTitle.Text = "Make a lock bet & start a new streak!";
                }

            }

            // Dismisses through the field, which always refers to the most recently created popup.
            okButton.Click += delegate (object sender, EventArgs args)
            {
                mPopupWindow.Dismiss();
            };
            // Anchored to the bottom navigation view's window and centered with no offset. The
            // view exists because GetResolvedBets only starts after SetContentView.
            mPopupWindow.ShowAtLocation(FindViewById<View>(Resource.Id.nav_view), GravityFlags.Center, 0, 0);
        }
        /// <summary>
        /// Dismisses whichever popup mPopupWindow currently refers to.
        /// </summary>
        void PopupOk_Click(object sender, EventArgs args)
        {
            mPopupWindow.Dismiss();
        }

        /// <summary>
        /// Sets shouldShowAnimation to true in the default shared preferences. Commit writes
        /// synchronously, before the method returns.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            var settings = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(this);
            var editor = settings.Edit();
            editor.PutBoolean("shouldShowAnimation", true);
            editor.Commit();
            Android.Util.Log.Info(this.Class.SimpleName, "shouldShowAnimation set to true");
        }

        /// <summary>
        /// Static, so it is ready before any instance method uses it even though it is declared
        /// last. PascalCase property names are serialized in camelCase; names already starting in
        /// lower case are left unchanged.
        /// </summary>
        private static Newtonsoft.Json.JsonSerializerSettings DefaultSerializerSettings = new Newtonsoft.Json.JsonSerializerSettings
        {
            ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
        };
    }
}
