using Android.App;
using Android.Content.PM;
using Android.OS;
using AndroidX.AppCompat.App;
using IxroRia.Classes.UI.Leaderboards;

namespace IxroRia.Feed
{
    /// <summary>
    /// "Follow user picks": the leaderboard, whose rows open each user's profile and picks.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class FeedActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_feed);
            if (savedInstanceState == null)
            {
                SupportFragmentManager.BeginTransaction().Replace(Resource.Id.feed_container, new LeaderboardFragment()).Commit();
            }
        }
    }
}
