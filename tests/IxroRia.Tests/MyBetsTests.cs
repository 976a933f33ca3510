/*
 * Checks the My Bets tab: the open and closed lists, the record line under each sport and type
 * filter, lock bets, futures, locking a pick, and the sign-in prompt. OpenMyBets signs in and
 * opens the tab, Choose picks a title from a selector's menu, and Rows counts the rows of the bets
 * list. The expected records follow the server's Record. Only resolved picks count as wins or
 * losses, and the net adds o / 100 units for a win at +o, 100 / o for a win at -o, and -1 for each
 * loss.
 */
using Android.App;
using AndroidX.RecyclerView.Widget;
using Xunit;

namespace IxroRia.Tests
{
    public class MyBetsTests : DeviceTest
    {
        void OpenMyBets(string user, string password, bool popup = true)
        {
            OpenTabScreen(user, password, popup);
            Phone.Nav("navigation_my_bets");
        }

        void Choose(string selector, string title)
        {
            Phone.Tap(selector);
            Phone.Menu(title);
        }

        /// <summary>
        /// Counts the child views the RecyclerView has laid out, which the tests take as its rows.
        /// </summary>
        int Rows => Host.Run(() => ((RecyclerView)Phone.FindView("my_bets_recyclerview")).ChildCount);

        [Fact]
        public void OpenBetsSoonestFirstWithOverallRecordAndFuturesCard()
        {
            OpenMyBets("sharpshooter", "lockitin1");
            // The open list still carries the overall record of all the user's picks. Its games
            // run soonest first: today's MLB game, tomorrow's NFL game, then a futures card.
            Assert.Equal("Overall (10-1) +7.59", Text("user_record"));
            Assert.Equal("ATL @ BKN Moneyline", Text("bet_description", 0));
            Assert.Equal("CHI @ NYK Spread", Text("bet_description", 1));
            Assert.Equal("CHAMPIONSHIP WINNER", Text("contest_title", 2));
        }

        [Fact]
        public void ClosedBetsRecordLineForAllSportsOneSportAndOneType()
        {
            OpenMyBets("sharpshooter", "lockitin1");
            Choose("open_closed_bets_select", "Closed Bets");
            // Same counts as Overall, since Record counts only resolved picks either way; closed
            // games run newest first.
            Assert.Equal("All Sports (10-1) +7.59", Text("user_record"));
            Assert.Equal(12, Rows);
            Assert.Equal("DAL @ BOS Moneyline", Text("bet_description", 0));
            Assert.Equal("BOS -280", Text("bet_taken", 0));
            Choose("sport_select_select", "NFL");
            Assert.Equal("NFL (8-1) +6.29", Text("user_record"));
            Choose("type_select_select", "Spread");
            // NFL spreads hold one win at -110 (+0.91), one loss (-1) and one push (0), giving 1-1
            // and -0.09. The push is the newest of the three.
            Assert.Equal("NFL spread (1-1) -0.09", Text("user_record"));
            Assert.Equal(new[] { "PUSH", "LOSS -100", "WIN +91" }, Enumerable.Range(0, Rows).Select(i => Text("win_loss_tv", i)));
        }

        [Fact]
        public void LockBetsListOnlyLockPicks()
        {
            OpenMyBets("sharpshooter", "lockitin1");
            Choose("open_closed_bets_select", "Lock Bets");
            // Five lock rows against a 3-1 record, so one of them counts as neither a win nor a
            // loss.
            Assert.Equal("All Sports (3-1) +0.65", Text("user_record"));
            Assert.Equal(5, Rows);
        }

        [Fact]
        public void ClosedFuturesCardShowsPickAndOpensFutureBreakdown()
        {
            OpenMyBets("sharpshooter", "lockitin1");
            Choose("open_closed_bets_select", "Closed Bets");
            Choose("type_select_select", "Futures");
            // A +150 winner nets 150 / 100 = 1.5 units.
            Assert.Equal("All Sports futures (1-0) +1.5", Text("user_record"));
            Assert.Equal("Boston Harbors", Text("team_name", 0));
            Assert.Equal("WIN +150", Text("bet_results", 0));
            Phone.Tap("contest_title", 0);
            Assert.Contains("== FutureBetBreakdownActivity ==", Phone.Screen());
            Assert.Equal(new[] { "Division winner", "Boston Harbors", "+150", "+150" },
                new[] { "future_description", "future_name", "future_line", "future_payout" }.Select(id => Text(id)));
        }

        [Fact]
        public void LockAsksThenLocksAndTheAnimationGoes()
        {
            OpenMyBets("sharpshooter", "lockitin1");
            Phone.Tap("lock_bet_button", 0);
            Assert.Contains("[dialog] Lock bet", Phone.Screen());
            Phone.Button("Yes");
            var screen = Phone.Screen();
            // After Yes the button must turn green, with neither the blue icon nor the animation
            // view left on screen, and no crash.
            Assert.Contains("lock_bet_button AppCompatImageView [@drawable/ic_locked_green]", screen);
            Assert.DoesNotContain("ic_locked_blue", screen);
            Assert.DoesNotContain("lock_animation_image", screen);
            Assert.DoesNotContain("crash:", screen);
            Assert.True(DataManager.Manager.sharpPicks);
        }

        [Fact]
        public async Task LockRefusedByServerShowsError()
        {
            OpenMyBets("sharpshooter", "lockitin1");
            // Another phone of the same user locks the NFL pick; this screen still offers its locks.
            var pick = DataManager.Manager.myUnresolved.data.games.First(g => g.id == 105).cards
                .SelectMany(c => c.markets).First(m => m.user_picks?.Count > 0).user_picks[0];
            // Uses SERVER_URL and the signed-in user's code as key, so the server takes the
            // request as coming from the same user.
            using (var http = new HttpClient())
                (await http.PostAsync($"{Environment.GetEnvironmentVariable("SERVER_URL")}/picks/{pick.id}/lock?key={DataManager.Manager.obreRaUser.data.code}", null))
                    .EnsureSuccessStatusCode();
            // The screen was not refreshed, so the lock button is still offered, and the server's
            // refusal shows as the error dialog.
            Phone.Tap("lock_bet_button", 0);
            Phone.Button("Yes");
            Assert.Contains("[dialog] Error\n  Bet could not be locked at this time.", Phone.Screen());
        }

        [Fact]
        public void UserWithNoGroupsGetsSignInPrompt()
        {
            OpenMyBets("rookie_ray", "rookie123", popup: false);
            // A user without groups is not let into My Bets and is offered Login, which returns to
            // MainActivity.
            Assert.Contains("[dialog] You must be logged in to see my bets page", Phone.Screen());
            Phone.Button("Login");
            Assert.Contains("== MainActivity ==", Phone.Screen());
        }
    }
}
