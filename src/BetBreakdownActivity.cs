/*
 * Shows the breakdown of a single bet. The activity reads a JSON-encoded bet from its launching
 * intent and deserializes it with camel-case property settings. It hands the result to a fragment
 * placed in the main fragment container. It also reports the screen name to Firebase Analytics and
 * sets slide transitions for entering and leaving.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using IxroRia.BetBreakdown;
using Newtonsoft.Json;
using JallaTra.Core.Models;

namespace IxroRia
{
    [Activity(Name = "com.rotogrinders.SharpSide.BetBreakdownActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class BetBreakdownActivity : AppCompatActivity
    {
        public static readonly string DATA_KEY = "DATA_KEY";

        /// <summary>
        /// Public so other code holding the activity can reach the progress ring; it stays null
        /// until OnCreate has set the layout.
        /// </summary>
        public Android.Widget.ProgressBar mProgressBar;

        public static JsonSerializerSettings DefaultSerializerSettings = new JsonSerializerSettings
        {
            ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
        };

        Firebase.Analytics.FirebaseAnalytics mFirebaseAnalytics;
        
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            mFirebaseAnalytics = Firebase.Analytics.FirebaseAnalytics.GetInstance(this);

            RunOnUiThread(() => {
                mFirebaseAnalytics.SetCurrentScreen(this, "BetBreakdown", "BetBreakdown");
            });

            this.Window.EnterTransition = new Android.Transitions.Slide();
            this.Window.ExitTransition = new Android.Transitions.Slide();

            SetContentView(Resource.Layout.activity_bet_breakdown);
            SupportActionBar.Hide();

            // The extra is read under the literal string, which equals DATA_KEY's value, so
            // callers that put the extra under DATA_KEY are matched.
            var betData = JsonConvert.DeserializeObject<EBMyBetData>(this.Intent.GetStringExtra("DATA_KEY"), DefaultSerializerSettings);

            mProgressBar = FindViewById<Android.Widget.ProgressBar>(Resource.Id.progress_ring);

            var frag = new BetBreakdownFragment(betData);

            
            // Replace swaps out whatever the container holds, and no back-stack entry is added, so
            // Back leaves the activity instead of first removing the fragment.
            SupportFragmentManager.BeginTransaction().SetTransition(Android.Resource.Transition.SlideBottom).Replace(Resource.Id.mainFragment, frag).Commit();

            
        }
    }
}
