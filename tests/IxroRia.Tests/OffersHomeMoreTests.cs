/*
 * Drives the offers, home and more tabs against the stub server and checks what each screen shows.
 * Open gives most tests the same start: a fixed location, sign-in, location permission granted,
 * the tab screen's popup closed, then one bottom navigation item selected. Other tests rewrite or
 * stop the stub server first to reach empty feeds, failed fetches and tabs left early. Results are
 * read from rendered views, the screen dump and the device log, and view access runs through
 * Host.Run.
 */
using Android.App;
using AndroidX.RecyclerView.Widget;
using AndroidX.ViewPager.Widget;
using Google.Android.Material.BottomNavigation;
using StubServer;
using Xunit;

namespace IxroRia.Tests
{
    public class OffersHomeMoreTests : DeviceTest
    {
        // Signed in from a phone in Pennsylvania; the tab screen's popups answered.
        void Open(string nav)
        {
            // Location is set before sign-in; the offers test expects the state this location
            // resolves to once permission is granted.
            Phone.Location(40.9, -77.8);
            SignIn("sharpshooter", "lockitin1");
            Phone.Permission(true);
            Phone.Tap("popup_ok");
            Phone.Nav(nav);
        }

        /// <summary>
        /// ChildCount counts the child views the RecyclerView has laid out, not the adapter's
        /// items, so it is the number of rows on screen.
        /// </summary>
        int Rows(string list) => Host.Run(() => ((RecyclerView)Phone.FindView(list)).ChildCount);

        [Fact]
        public void OffersShowSavedStateCardsAndStateSheet()
        {
            Open("navigation_offers");
            // The state saved by Open picks the Pennsylvania offer, so the card shows that offer's
            // image, title and bullet text.
            Assert.Equal("pa", Text("state_text"));
            Assert.Contains("offer_img AppCompatImageView [https://media.example/offers/pa-1.png]", Phone.Screen());
            Assert.Equal("$250 deposit match", Text("offer_title"));
            Assert.Equal("• 100% match\n• Playthrough 5x\n", Text("offer_content"));
            // One pager page means that state has exactly one offer.
            Assert.Equal(1, Host.Run(() => ((ViewPager)Phone.FindView("base_viewPager")).Adapter.Count));
            Phone.Tap("location_icon");
            // The sheet lists the four state codes in this order, and each code is also the tap
            // target used below.
            Assert.Contains("[bottom sheet]\n  state_root_layout LinearLayout\n    TextView \"nj\"\n    TextView \"pa\"\n    TextView \"in\"\n    TextView \"co\"", Phone.Screen());
            Phone.Tap("in");
            Assert.Equal("in", Text("state_text"));
            Assert.Equal("No-sweat first bet up to $1,000", Text("offer_title"));
            // Tapping the state text opens the same sheet as the location icon.
            Phone.Tap("state_text");
            Phone.Tap("co");
            Assert.Equal("$200 in bonus bets", Text("offer_title"));
            // Exactly one log line carries the offers payload, so the two state changes must not
            // download or log the list again.
            Assert.Single(Phone.Log().Split('\n'), l => l.Contains("{\"stateOffers\""));
        }

        [Fact]
        public void HomeShowsContestsFirstThreeArticlesAndOpensAnArticle()
        {
            Open("navigation_more");
            // Home is reached from the more tab through the settings link.
            Phone.Tap("settings_link");
            Assert.Equal("Weekly Pick'em Challenge", Text("promotion_title", 0));
            Assert.Equal(2, Rows("contest_feed_layout"));
            Assert.Contains("promotion_image AppCompatImageView [https://media.example/contests/ladder.png]", Phone.Screen());
            // The article list shows three rows; the log check confirms the article feed itself
            // was received.
            Assert.Equal(3, Rows("articles_layout"));
            Assert.Contains("Free pick Friday", Phone.Log());
            Phone.Tap("article_title", 1);
            Assert.Contains("== ArticleDetailActivity ==", Phone.Screen());
            Assert.Equal("Pitching matchups that move totals", Text("article_detail_title"));
            Assert.Equal("Tom Ace has allowed two runs in his last three starts.", Text("article_detail_body"));
        }

        [Fact]
        public void MoreOpensArticlesBySportAndPrivacyPolicy()
        {
            Open("navigation_more");
            Phone.Tap("article_details_link");
            // NFL is the selected tab when the sport picker opens, and it shows two articles.
            Assert.Contains("sport_picker_tabs TabLayout [NFL]\n    TextView \"NFL\"\n    TextView \"MLB\"\n    TextView \"NBA\"\n    TextView \"NCAAF\"", Phone.Screen());
            Assert.Equal(2, Rows("article_list"));
            Phone.Tap("MLB");
            Assert.Equal(1, Rows("article_list"));
            Phone.Tap("article_title", 0);
            Assert.Equal("Pitching matchups that move totals", Text("article_detail_title"));
            // The first Back leaves the article detail and the second leaves the list, returning
            // to the more tab for the privacy link.
            Phone.Back();
            Phone.Back();
            Phone.Tap("privacy_policy_link");
            Assert.Contains("== ArticleDetailActivity ==", Phone.Screen());
            Assert.Equal("Privacy Policy", Text("article_detail_title"));
        }

        [Fact]
        public void ScreensAndEventsReachAnalytics()
        {
            OpenTabScreen("sharpshooter", "lockitin1");
            Phone.Tap("home_team", 0);
            Phone.Back();
            Phone.Nav("navigation_my_bets");
            // This path goes from a bet to its breakdown and then to add-advice, so three screen
            // names are logged before the two Backs.
            Phone.Tap("bet_description", 0);
            Phone.Tap("fab_add_advice");
            Phone.Back();
            Phone.Back();
            Phone.Nav("navigation_leaderboard");
            Phone.Tap("username", 1);
            var log = Phone.Log();
            // Each action must leave an analytics line prefixed "I/FA: ": select_content events
            // for the games list and game detail, and one screen line per screen opened.
            foreach (var line in new[] { "event select_content Bundle[{item_name=MainGames}]", "event select_content Bundle[{item_name=GameDetail}]",
                "screen MyBets", "screen BetBreakdown", "screen AddAdvice", "screen Leaderboard", "screen Profile" })
                Assert.Contains("I/FA: " + line, log);
        }

        [Fact]
        public void EmptyFeedsShowStateNotAvailableAndNoPrivacyPolicy()
        {
            // Both files are replaced before Open so the first downloads already get an empty
            // offers list and an empty policy array.
            ServerApp.SetFile("statesportsbettingoffers", "{\"stateOffers\":[]}");
            ServerApp.SetFile("app-privacy-policy.json", "[]");
            Open("navigation_offers");
            Assert.Contains("toast: state not available", Phone.Screen());
            Phone.Nav("navigation_more");
            Phone.Tap("privacy_policy_link");
            var screen = Phone.Screen();
            // With no policy to show, the tap must leave the tab screen in front without a crash
            // line.
            Assert.StartsWith("== TabActivity ==", screen);
            Assert.DoesNotContain("crash:", screen);
        }

        // Offers, then Home, left in the same moment they open, before their downloads answer.
        [Fact]
        public void LeavingOffersOrHomeBeforeTheirDownloadsCrashesNothing()
        {
            Open("navigation_games");
            var nav = (BottomNavigationView)Phone.FindView("nav_view");
            // Both selections happen in one UI-thread run, so offers is replaced before its
            // download can answer.
            Host.Run(() => { nav.SelectedItemId = Resource.Id.navigation_offers; nav.SelectedItemId = Resource.Id.navigation_more; });
            Host.WaitIdle();
            // Home opens and is backed out of in one run; WaitIdle then lets the late responses
            // arrive with both screens gone.
            Host.Run(() => { Phone.FindView("settings_link").PerformClick(); Host.Top.OnBackPressed(); });
            Host.WaitIdle();
            var screen = Phone.Screen();
            Assert.DoesNotContain("crash:", screen);
            Assert.Contains("privacy_policy_link", screen);
        }

        [Fact]
        public void FailedOffersFetchHidesProgressBarAndLogsTheEvent()
        {
            OpenTabScreen("sharpshooter", "lockitin1");
            // The server stops after the tab screen has loaded, so only the offers fetch fails.
            ServerApp.Stop();
            Phone.Nav("navigation_offers");
            Assert.DoesNotContain("progress_bar", Phone.Screen());
            var sport = DataManager.Manager.PreferredSport.Hashtag;
            // Only the event prefix and the fixed fields are checked; the sport comes from the
            // preferred sport, and the logged-in and premium flags other than is_premium_user are
            // left open.
            Assert.Contains(Phone.Log().Split('\n'), l => l.StartsWith("I/FA: event OffersFragment_")
                && l.Contains("{sport=" + sport + ", site=Sportsbook, logged_in=") && l.Contains(", is_premium_user=True, is_lhqx_premium_user="));
        }
    }
}
