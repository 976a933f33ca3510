/*
 * Checks the leaderboard tab and the profile screen its rows open, against the stub server's users
 * and bets. Every test starts through OpenLeaderboard; Choose opens a selector and picks a menu
 * entry by title; Board joins each visible row's rank, username, record and score so a whole table
 * compares in one assertion. Some tests alter the signed-in session's code or stop the server part
 * way, to check renewal and opening a profile offline.
 */
using Android.App;
using Android.Content.Res;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Xunit;

namespace IxroRia.Tests
{
    public class ProfileTests : DeviceTest
    {
        // sharpshooter on the leaderboard tab (the tab screen's popups answered).
        void OpenLeaderboard()
        {
            OpenTabScreen("sharpshooter", "lockitin1");
            Phone.Nav("navigation_leaderboard");
        }

        void Choose(string selector, string title)
        {
            Phone.Tap(selector);
            Phone.Menu(title);
        }

        int Rows(string list) => Host.Run(() => ((RecyclerView)Phone.FindView(list)).ChildCount);

        /// <summary>
        /// Text(id, i) reads the i-th view with that id, giving strings such as "1 sharpshooter
        /// 10-1 7.59"; only laid-out rows are read.
        /// </summary>
        string[] Board() => Enumerable.Range(0, Rows("leaderboard_recyclerview"))
            .Select(i => string.Join(" ", new[] { "rank", "username", "win_loss", "score" }.Select(id => Text(id, i)))).ToArray();

        /// <summary>
        /// The colour read is compared with resource colours to tell rows apart.
        /// </summary>
        int Colour(string id, int row) => ((TextView)Phone.FindView(id, row)).CurrentTextColor;

        [Fact]
        public void LeaderboardRanksByTypeAndLockStreaksAndRowOpensProfile()
        {
            OpenLeaderboard();
            // The default type ranks all bets by score from high to low: 7.59, -0.09, -1.09,
            // -3.44.
            Assert.Equal(new[] { "1 sharpshooter 10-1 7.59", "2 hoopsjunkie 1-1 -0.09", "3 underdogdan 2-3 -1.09", "4 parlayqueen 1-4 -3.44" }, Board());
            Phone.Tap("leaderboard_type_select");
            Assert.Contains("All Bets\nMoneyline\nSpread\nTotal\nGame Props\nPlayer Props\nFutures\nLock Bets", Phone.Screen());
            Phone.Menu("Futures");
            Assert.Equal("Futures", Text("leaderboard_type_select"));
            // Futures keeps only users with futures bets, so two rows remain and the ranks restart
            // at 1.
            Assert.Equal(new[] { "1 sharpshooter 1-0 1.50", "2 underdogdan 0-1 -1.00" }, Board());
            Choose("leaderboard_type_select", "Lock Bets");
            // Lock Bets shows a streak count in place of the win-loss record: 3, 1, 1, 0.
            Assert.Equal(new[] { "1 sharpshooter 3 1.65", "2 underdogdan 1 0.91", "3 parlayqueen 1 0.56", "4 hoopsjunkie 0 0.00" }, Board());
            int normal = ResourceTable.Color(Resource.Color.text_color), ended = ResourceTable.Color(Resource.Color.header_item_light_color);
            // The row with a zero streak uses the header colour in both columns, while rows with a
            // non-zero streak keep the normal text colour.
            Assert.Equal(new[] { normal, normal, ended, ended }, new[] { Colour("win_loss", 0), Colour("score", 2), Colour("win_loss", 3), Colour("score", 3) });
            // In the lock ranking, row 1 is underdogdan, so that profile opens.
            Phone.Tap("username", 1);
            Assert.Contains("== UserProfileActivity ==", Phone.Screen());
            Assert.Equal("underdogdan", Text("username"));
        }

        [Fact]
        public void ProfileShowsUserRecordStreakAndListsAndBackGetsGuestToken()
        {
            OpenLeaderboard();
            // In the default ranking row 2 is underdogdan, and the profile shows the same 2-3
            // record and -1.09 score.
            Phone.Tap("username", 2);
            Assert.Equal("underdogdan", Text("username"));
            Assert.Contains("avatar_view AppCompatImageView [https://s3.amazonaws.com/profile-images-example/user_3.jpg]", Phone.Screen());
            Assert.Equal(new[] { "2 - 3", "-1.09", "1" }, new[] { Text("mRecord_tv"), Text("overall_record"), Text("streak_tv") });
            Assert.Equal("All (2-3) -1.09", Text("recordText"));
            // Five settled bets match the 2-3 record, listed from HOU @ ATL to DAL @ CHI.
            Assert.Equal(5, Rows("recyclerview_header"));
            Assert.Equal("HOU @ ATL Moneyline", Text("bet_description", 0));
            Assert.Equal("DAL @ CHI Moneyline", Text("bet_description", 4));
            Choose("my_bets_sport_selector", "UNRESOLVED");
            Assert.Equal("BOS @ SEA Moneyline", Text("bet_description", 0));
            // Unresolved bets have no record, so the record line is removed.
            Assert.DoesNotContain("recordText", Phone.Screen());
            Choose("my_bets_sport_selector", "NFL");
            // The sport filter narrows both the record and the list: NFL is 1-2 over three bets.
            Assert.Equal("NFL (1-2) -1", Text("recordText"));
            Assert.Equal(3, Rows("recyclerview_header"));
            Phone.Tap("settings_back_button");
            Assert.Contains("== MainActivity ==", Phone.Screen());
            // A user_id of 0 after the back button means the signed-in session has been replaced
            // by a guest one.
            Assert.Equal(0, DataManager.Manager.obreRaUser.data.user_id);
        }

        [Fact]
        public void ProfileRenewsExpiredSessionForOpenBetsAndOpensWithServerGone()
        {
            OpenLeaderboard();
            Phone.Tap("username", 2);
            // Changing the session code forces the next bets request to renew it; the open bet
            // appearing proves the renewed request succeeded.
            DataManager.Manager.obreRaUser.data.code = "expired";
            Choose("my_bets_sport_selector", "UNRESOLVED");
            Assert.Equal("BOS @ SEA Moneyline", Text("bet_description", 0));
            Phone.Back();
            // With the server stopped, the profile still opens from the leaderboard row and shows
            // the name without crashing.
            StubServer.ServerApp.Stop();
            Phone.Tap("username", 2);
            var screen = Phone.Screen();
            Assert.Contains("username TextView \"underdogdan\"", screen);
            Assert.DoesNotContain("crash:", screen);
        }

        [Fact]
        public void AdviceAuthorWithNoGroupsOpensProfileWithSignInPrompt()
        {
            OpenLeaderboard();
            Phone.Nav("navigation_games");
            Phone.Tap("Miami Tides"); // today's NFL game; rookie_ray advises its spread
            Phone.Tap("bet_description", 1);
            Phone.Tap("username", 0);
            // An author with no groups gets the sign-in dialog in place of a bet list, and the
            // profile stays open with no rows.
            Assert.Contains("[dialog] You must be logged in to see my bets page.", Phone.Screen());
            Phone.Button("Ok");
            Assert.Equal("rookie_ray", Text("username"));
            Assert.Equal(0, Rows("recyclerview_header"));
        }

        [Fact]
        public void FollowUserPicksShowsLeaderboardWhoseRowsOpenProfiles()
        {
            OpenLeaderboard();
            Phone.Nav("navigation_more");
            Phone.Tap("follow_user_picks_link");
            Assert.Contains("== FeedActivity ==", Phone.Screen());
            // The feed screen reuses the leaderboard rows, and its Back returns to the feed rather
            // than the tab screen.
            Assert.Equal("4 parlayqueen 1-4 -3.44", Board()[3]);
            Phone.Tap("username", 3);
            Assert.Equal("parlayqueen", Text("username"));
            Phone.Back();
            Assert.Contains("== FeedActivity ==", Phone.Screen());
        }

        [Fact]
        public void StreakListEndsAtTheLastLockLoss()
        {
            OpenLeaderboard();
            Phone.Tap("username", 2); // underdogdan: lock win HOU @ ATL after lock loss NRU @ STT
            Choose("my_bets_sport_selector", "STREAK");
            // The streak list stops at the last lock loss, so only the later lock win counts; the
            // record text keeps its space after the dash.
            Assert.Equal("Streak (1- 0) 0.91", Text("recordText"));
            Assert.Equal(1, Rows("recyclerview_header"));
            Assert.Equal("HOU @ ATL Moneyline", Text("bet_description", 0));
        }
    }
}
