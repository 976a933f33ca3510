/*
 * Checks the games list and game detail screens against the seeded server. It covers day and week
 * paging per sport, swiping to pick a side, the moved-line and refused-pick dialogs, the refusal
 * to change a lock bet, and the win/loss amount the game detail adapter computes. Row finds a
 * coming game by its home team, InList reads a text inside one given list, and Dialog gathers
 * whatever dialogs are showing. Every test but the last starts signed in through OpenTabScreen and
 * moves between days or weeks by tapping sport names and the arrow ids.
 */
using System.Runtime.CompilerServices;
using Android.App;
using Android.Views;
using Android.Widget;
using JallaTra.Core.Models;
using Xunit;

namespace IxroRia.Tests
{
    public class GamesTests : DeviceTest
    {
        const string List = "main_screen_recyclerview_games";

        // A coming NFL game's row by its home team, such as tomorrow's game 105 (CHI @ NYK): in this
        // week's list, or next week's when the week ends before the game.
        int Row(string home)
        {
            // Checks the whole screen dump first, so the tap to the next week happens only when
            // the team is not already shown.
            if (!Phone.Screen().Contains(home)) Phone.Tap("main_screen_txt_view_right");
            for (int i = 0; ; i++) if (Text("home_team", i) == home) return i;
        }

        string InList(string list, string id)
        {
            // Finds the list first and searches inside it, so a view with the same id elsewhere on
            // screen is not read instead.
            var rv = Phone.FindView(list);
            return Host.Run(() => ((TextView)ViewDump.Find(rv, id, 0)).Text);
        }

        /// <summary>
        /// Joins the descriptions of every visible dialog, so asserts can match a title or a
        /// message anywhere in it.
        /// </summary>
        string Dialog() => string.Concat(Host.Visible.Select(o => o.Describe()));

        [Fact]
        public void GamesShowDaysWithPitchersWeeksAndNoGames()
        {
            OpenTabScreen("sharpshooter", "lockitin1");
            Phone.Tap("MLB");
            // MLB pages by day, and the header is today's local date as DateTime.Now formats it.
            Assert.Equal(DateTime.Now.ToString("ddd MMM dd"), Text("date"));
            // Row 0 is today's first MLB game: team names, pitchers and moneylines, the total as
            // "o8 (-110)", and the user's existing pick "BKN -125".
            Assert.Equal(new[] { "Atlanta Peaches", "Ken Slider", "+105", "Brooklyn Bridges", "Tom Ace", "-125", "o8 (-110)", "BKN -125" },
                new[] { "away_team", "awayPitcher", "awayLine", "home_team", "homePitcher", "homeLine", "overTotal", "bet_taken" }.Select(id => Text(id, 0)));
            var rv = Phone.FindView(List);
            // The prompt line sits in the list's grandparent view, outside the rows, so it is
            // looked up from there.
            Assert.Equal("Take\nAtlanta Peaches +105", Host.Run(() => ((View)rv.Parent.Parent).FindViewById<TextView>(Resource.Id.startup_text_line).Text));
            Phone.Tap("main_screen_txt_view_right");
            Assert.Equal(DateTime.Now.AddDays(1).ToString("ddd MMM dd"), Text("date"));
            Assert.Equal("San Francisco Fog", Text("home_team", 0));
            Phone.Tap("NCAAF");
            // NCAAF pages by week. The header reads "Week N", so Substring(5) is N, and two taps
            // forward must show week N + 2, which has no games.
            int week = int.Parse(Text("date").Substring(5));
            Phone.Tap("main_screen_txt_view_right");
            Phone.Tap("main_screen_txt_view_right");
            Assert.Equal("Week " + (week + 2), Text("date"));
            Assert.Equal("No games scheduled", Text("fragment_main_screen_no_games"));
        }

        [Fact]
        public void SwipePicksASideOnRowDetailBreakdownAndAdvice()
        {
            OpenTabScreen("sharpshooter", "lockitin1");
            Phone.Tap("MLB");
            // A right swipe takes the away side and a left swipe the home side, on each list in
            // this test. The first swipe also brings up the tutorial card, which the later swipes
            // must not show.
            Phone.Swipe(List, 0, "right");
            Assert.Equal("ATL +105", Text("bet_taken", 0));
            Assert.Equal("ATL @ BKN Moneyline", Text("tutorial_card"));
            Phone.Tap("tutorial_got_it_button");
            Phone.Tap("home_team", 0);
            Phone.Swipe("linesRv", 0, "left");
            Assert.Equal("BKN -125", Text("bet_taken", 0));
            Assert.DoesNotContain("tutorial_card", Phone.Screen());
            // The same game is then swiped from its bet breakdown and from the advice detail, and
            // each swipe switches the pick to the other side.
            Phone.Tap("bet_description", 0);
            Phone.Swipe("rv_articles", 0, "left");
            Assert.Equal("ATL +105", Text("bet_taken", 0));
            Phone.Tap("advice", 0);
            Phone.Swipe("game_recyclerview", 0, "right");
            Assert.Equal("BKN -125", InList("game_recyclerview", "bet_taken"));
            // No dialog may be left open after the swipes.
            Assert.Empty(Host.Visible);
        }

        [Fact]
        public void GameDetailShowsHeaderAndTabsAndRefusesChangingTheLockBet()
        {
            OpenTabScreen("parlayqueen", "queen2024");
            Assert.DoesNotContain("make_premium", Phone.Screen());
            // Tomorrow's NYK game, found by Row even if it falls in next week's list.
            Phone.Tap("home_team", Row("New York Knights"));
            Assert.Equal("CHI @ NYK", Text("gameFragmentTeamInfo"));
            Assert.Equal(new[] { "CHI @ NYK Moneyline", "CHI @ NYK Spread", "CHI @ NYK Total" }, Enumerable.Range(0, 3).Select(i => Text("bet_description", i)));
            // Row 2 is the total card, which still names both teams.
            Assert.Equal(new[] { "CHI", "NYK" }, new[] { Text("away_team", 2), Text("home_team", 2) });
            foreach (var (tab, card) in new[] { ("GamePropsBtn", "First team to score"), ("TeamPropsBtn", "NYK team total points"), ("PlayerPropsBtn", "M. Hill receiving yards") })
            {
                Phone.Tap(tab);
                Assert.Equal(card, Text("bet_description", 0));
            }
            Phone.Tap("TeamPropsBtn");
            // On the team props card the team is shown in the away_team view.
            Assert.Equal("NYK", Text("away_team", 0));
            Phone.Tap("GameLinesBtn");
            // Swiping a game line here would change parlayqueen's lock bet on this game, so the
            // test expects the refusal dialog.
            Phone.Swipe("linesRv", 0, "left");
            Assert.Contains("Error", Dialog());
            Assert.Contains("Sharp Bets cannot be updated", Dialog());
        }

        [Fact]
        public void GameDetailTabsFindTheirGroupsWhenSomeAreMissing()
        {
            OpenTabScreen("sharpshooter", "lockitin1");
            Phone.Tap("NBA");
            Phone.Tap("main_screen_txt_view_right");
            Phone.Tap("home_team", 0);
            // This NBA game has no team props cards. The server's groups list only buckets that
            // cards use, ordered by BucketOrder, so that tab is absent, and the player props tab
            // must still open the player cards.
            Assert.DoesNotContain("TeamPropsBtn", Phone.Screen());
            Phone.Tap("PlayerPropsBtn");
            Assert.Equal("S. Dunk points", Text("bet_description", 0));
        }

        [Fact]
        public void MakePremiumOpensTheBetSlipOfThePick()
        {
            OpenTabScreen("sharpshooter", "lockitin1");
            Phone.Tap("MLB");
            // make_premium on row 0 opens the bet slip for the user's BKN -125 pick on today's MLB
            // game.
            Phone.Tap("make_premium", 0);
            Assert.Equal(new[] { "ATL @ BKN Moneyline", "BKN -125", "-125" }, new[] { "bet_slip_description", "bet_slip_line", "bet_slip_payout" }.Select(id => Text(id)));
        }

        [Fact]
        public void MovedLineOffersTheNewMarketAndMakeBetTakesIt()
        {
            OpenTabScreen("sharpshooter", "lockitin1");
            int row = Row("New York Knights");
            // Before the swipe the away spread reads +2.5. The server applies the game's seeded
            // line move on this first pick and answers with the new market, which the app offers
            // as +3.5.
            Assert.Equal("+2.5 (-110)", Text("awaySpread", row));
            Phone.Swipe(List, row, "right");
            Assert.Contains("Market Changed", Dialog());
            Assert.Contains("take +3.5 (-110)?", Dialog());
            // Accepting places the pick on the moved line, and the row then shows it.
            Phone.Button("Make Bet");
            Assert.Equal("CHI +3.5 (-110)", Text("bet_taken", row));
            // A left swipe takes the home spread of the Seattle game; in My Bets it becomes the
            // third open row.
            Phone.Swipe(List, Row("Seattle Pines"), "left");
            Phone.Nav("navigation_my_bets");
            Assert.Equal("SEA +1.5 (-110)", Text("bet_taken", 2));
        }

        [Fact]
        public void RefusedPickShowsTheServersMessage()
        {
            OpenTabScreen("sharpshooter", "lockitin1");
            Phone.Tap("MLB");
            // Steps back one day to an MLB game that has already started, so the server refuses
            // the pick and the app shows its message.
            Phone.Tap("main_screen_txt_vew_left");
            Phone.Swipe(List, 0, "right");
            Assert.Contains("Error", Dialog());
            Assert.Contains("This game has already started", Dialog());
        }

        [Fact]
        public void UserWithNoGroupsIsAskedToSignIn()
        {
            OpenTabScreen("rookie_ray", "rookie123", popup: false);
            // rookie_ray has no groups, so a swipe asks for sign-in instead of sending a pick.
            Phone.Swipe(List, 0, "right");
            Assert.Contains("You must be logged in to make picks.", Dialog());
            Phone.Button("Login");
            Assert.Contains("== MainActivity ==", Phone.Screen());
        }

        [Fact]
        public void WinLossCountsOnAHundredUnitStake()
        {
            // GetUninitializedObject builds the adapter without running its constructor, so
            // getWinLoss can be called on its own through reflection.
            var adapter = RuntimeHelpers.GetUninitializedObject(typeof(DataManager).Assembly.GetType("IxroRia.GameDetailAdapter"));
            int WinLoss(long? result, double odds) => (int)adapter.GetType().GetMethod("getWinLoss").Invoke(adapter, new object[] { new EBMovement { result = result, odds = odds } });
            // Units on a 100 stake. A +150 win pays 150. A -110 win pays 100 × 100 / 110 ≈ 90.9,
            // which is expected as 91, so the value is rounded, not truncated. A loss costs 100 at
            // any odds, and a push or an unresolved result gives 0.
            Assert.Equal(150, WinLoss(1, 150));
            Assert.Equal(91, WinLoss(1, -110));
            Assert.Equal(-100, WinLoss(-1, -110));
            Assert.Equal(0, WinLoss(0, 150));
            Assert.Equal(0, WinLoss(null, -110));
        }
    }
}
