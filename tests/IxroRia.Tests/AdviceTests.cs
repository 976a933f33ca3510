/*
 * Drives the app's bet breakdown screen to check advice: showing it, posting it, flagging it, and
 * the sign-in prompt for a user without groups. Three tests start from OpenBreakdown, which signs
 * in through the DeviceTest helpers and opens sharpshooter's open spread pick. The fourth reaches
 * a breakdown from the games list instead. Asserts read the screen dump from Phone.Screen and,
 * where the server must have stored something, the app's own data through DataManager.Manager.
 */
using Xunit;

namespace IxroRia.Tests
{
    public class AdviceTests : DeviceTest
    {
        // sharpshooter's open NFL spread pick (card 10501) opened from My Bets.
        void OpenBreakdown()
        {
            OpenTabScreen("sharpshooter", "lockitin1");
            Phone.Nav("navigation_my_bets");
            // Row 1 because open bets are listed soonest first and row 0 is today's MLB moneyline.
            // Card 10501 is game 105's second card (105 × 100 + 1), which the server builds as the
            // spread, after the moneyline.
            Phone.Tap("bet_description", 1);
        }

        [Fact]
        public void BreakdownShowsGameBetAndAdviceAndAdviceTapOpensDetail()
        {
            OpenBreakdown();
            Assert.Contains("== BetBreakdownActivity ==", Phone.Screen());
            // The header and the first bet row both come from the opened card's game, away team
            // first.
            Assert.Equal("CHI @ NYK", Text("tv_team_info"));
            Assert.Equal("CHI @ NYK Spread", Text("bet_description", 0));
            Assert.Equal("CHI defense is healthy again; I like the points.", Text("advice", 0));
            Assert.Equal("parlayqueen", Text("username", 1));
            // Tapping the first advice opens its detail screen, which is expected to list this
            // card's single advice.
            Phone.Tap("advice", 0);
            Assert.Equal("CHI @ NYK", Text("team_name"));
            Assert.Contains("advice_recycler_view RecyclerView (1 rows)", Phone.Screen());
        }

        [Fact]
        public void PostAdviceCountsTextEnablesPostAndReturns()
        {
            OpenBreakdown();
            Phone.Tap("fab_add_advice");
            // Post stays disabled until text is typed.
            Assert.Contains("bu_create_advice_post Button \"Post\" (disabled)", Phone.Screen());
            Phone.Type("txt_create_advice", "Points value");
            // The counter shows typed characters over the limit: "Points value" is 12 characters.
            Assert.Equal("12/1500", Text("tv_create_advice_count"));
            Phone.Tap("bu_create_advice_post");
            Assert.Contains("== BetBreakdownActivity ==", Phone.Screen());
            // Reads the card's advice back through DataManager, proving the post reached the
            // server under the signed-in username.
            Assert.Contains(DataManager.Manager.getAdvice(10501).data, a => a.content == "Points value" && a.user.username == "sharpshooter");
            // A post refused for a run-out token renews it, signs in again and posts.
            Phone.Tap("fab_add_advice");
            Phone.Type("txt_create_advice", "Still like it");
            // The code is overwritten only after the text is typed, so only the post call meets
            // the expired token.
            DataManager.Manager.obreRaUser.data.code = "expired";
            Phone.Tap("bu_create_advice_post");
            Assert.Contains("== BetBreakdownActivity ==", Phone.Screen());
            Assert.Contains(DataManager.Manager.getAdvice(10501).data, a => a.content == "Still like it");
        }

        [Fact]
        public void FlagAdviceConfirmsThenCompletesAndARepeatFails()
        {
            OpenBreakdown();
            // The first flag on this advice asks for confirmation, then reports completion.
            Phone.Tap("flag_icon", 0);
            Assert.Contains("[dialog] Flag Message", Phone.Screen());
            Phone.Button("Yes");
            Assert.Contains("[dialog] Complete", Phone.Screen());
            Phone.Button("Ok");
            // Flagging the same advice a second time is expected to end in the generic error
            // dialog.
            Phone.Tap("flag_icon", 0);
            Phone.Button("Yes");
            Assert.Contains("[dialog] Something went wrong. Please try again later.", Phone.Screen());
        }

        [Fact]
        public void AddAdviceAsksUserWithNoGroupsToSignIn()
        {
            OpenTabScreen("rookie_ray", "rookie123", popup: false);
            Phone.Tap("Miami Tides"); // today's NFL game on the games list
            Phone.Tap("bet_description", 0);
            Phone.Tap("fab_add_advice");
            // rookie_ray has no groups, so the app treats the user as not signed in; Login leads
            // back to MainActivity.
            Assert.Contains("Must be logged in to leave advice.", Phone.Screen());
            Phone.Button("Login");
            Assert.Contains("== MainActivity ==", Phone.Screen());
        }
    }
}
