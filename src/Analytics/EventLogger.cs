/*
 * Sends analytics events to Firebase through one shared EventLogger, reached via the Logger
 * property. Each logEvent call reads the preferred sport and site, the login state and two premium
 * flags from DataManager.Manager, puts them in a Bundle with any string pairs the caller passes,
 * then logs the event and writes a debug line.
 */
namespace IxroRia.Analytics
{
    using System.Collections.Generic;
    using Android.App;
    using Android.OS;
    using Android.Util;
    using Firebase.Analytics;
    using JallaTra.Core.Models;

    public class EventLogger
	{

		public const string SPORT_KEY = "sport";
		public const string SITE_KEY = "site";
        public const string LOGGED_IN_KEY = "logged_in";
		public const string PREMIUM_KEY = "is_premium_user";
		public const string LHQX_PREMIUM_KEY = "is_lhqx_premium_user";
	    
        /// <summary>
        /// Created on the first read of Logger and reused after that; the private constructor makes
        /// Logger the only way to get an instance.
        /// </summary>
        private static EventLogger Instance;
        EventLogger() { }
        
        public static EventLogger Logger
        {
            get
            {
                if (Instance == null)
                {
                    Instance = new EventLogger();
                }
                return Instance;
            }
        }

	    public void logEvent(string event_name, List<string> otherkeys = null, List<string> othervalues = null ) 
        {
            var firebaseBundle = new Bundle();
            string preferredSport = DataManager.Manager.PreferredSport.Hashtag;
            string preferredSite = DataManager.Manager.PreferredSite.Name;
            bool isLoggedIn = DataManager.Manager.thisUser != null;
			bool isPremiumUser = DataManager.Manager.hasAnyIncentives();
			bool isLHQXPremiumUser = DataManager.Manager.hasLHQproductBySiteAndSport((int)DataManager.Manager.PreferredSite.Id, (int)DataManager.Manager.PreferredSport.Id);
           
            firebaseBundle.PutString(SPORT_KEY, preferredSport);
            firebaseBundle.PutString(SITE_KEY, preferredSite);
            firebaseBundle.PutBoolean(LOGGED_IN_KEY,isLoggedIn);
            firebaseBundle.PutBoolean(PREMIUM_KEY,isPremiumUser);
			firebaseBundle.PutBoolean(LHQX_PREMIUM_KEY, isLHQXPremiumUser);
            // Extra pairs are matched by position, so othervalues needs at least as many entries
            // as otherkeys; for example, keys ["tab"] with values ["scores"] add tab=scores. No
            // pairs are added when either list is null. They are written after the standard keys,
            // so passing a key such as "sport" replaces its standard value.
            if (otherkeys != null)
            {
                for (int i = 0; i < otherkeys.Count; i++)
                {
                    if (othervalues != null)
                    {
                        firebaseBundle.PutString(otherkeys[i], othervalues[i]);
                    }
                }
            }
	        
            FirebaseAnalytics.GetInstance(Application.Context).LogEvent(event_name, firebaseBundle);
		    Log.Debug("Event Logger", event_name+" logged in Firebase");
	    }

	    public void setCurrentScreen(Activity activity, string screen_name)
        {
			// The null argument passes no screen class override, so only the activity and the
			// screen name are reported.
			FirebaseAnalytics.GetInstance(Application.Context).SetCurrentScreen(activity, screen_name, null);
	    }

	}


}
