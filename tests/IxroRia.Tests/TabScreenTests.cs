/*
 * Checks what the tab screen does on start: the record popup and bottom navigation after sign-in,
 * a notification that opens a web view with a guest session, location permission denied and then
 * granted, a rating prompt seeded through saved settings, and a session code renewed after the
 * server restarts.
 */
using IxroRia.Classes.Data;
using Xunit;

namespace IxroRia.Tests
{
    public class TabScreenTests : DeviceTest
    {
        [Fact]
        public void SignedInStartShowsRecordPopupAndBottomNavigation()
        {
            SignIn("sharpshooter", "lockitin1");
            Phone.Permission(false);
            // The popup shows the record as wins-losses-pushes and the current streak.
            Assert.Equal("2-0-0", Text("popup_record_text"));
            Assert.Equal("Your streak is at 3", Text("popup_record_subtext"));
            Phone.Tap("popup_ok");
            Assert.DoesNotContain("popup_record_text", Phone.Screen());
            Phone.Nav("navigation_leaderboard");
            Assert.NotNull(Phone.FindView("leaderboard_recyclerview"));
            Phone.Nav("navigation_games");
            Assert.NotNull(Phone.FindView("sport_tabs"));
        }

        [Fact]
        public void NotificationOnSignedOutPhoneOpensWebViewWithGuestToken()
        {
            Phone.Notify("https://promo.example/week1");
            Assert.Contains("web_view WebView [https://promo.example/week1]", Phone.Screen());
            var guest = DataManager.Manager.obreRaUser.data;
            Assert.Equal(0, guest.user_id);
            Assert.Empty(guest.user.groups);
        }

        [Fact]
        public void LocationDeniedThenRationaleThenAllowedSavesState()
        {
            var settings = new SettingsManager();
            Phone.Location(40.2, -74.6);
            SignIn("sharpshooter", "lockitin1");
            Phone.Permission(false);
            // Denying permission stores no state.
            Assert.Null(settings.Read<string>("STATE"));
            SignIn("sharpshooter", "lockitin1");
            // The second sign-in asks again with a rationale dialog; granting then saves the state
            // resolved from the location.
            Assert.Contains("[dialog] Allow JallaTra to access this device's location?", Phone.Screen());
            Phone.Button("OK");
            Phone.Permission(true);
            Assert.Equal("nj", settings.Read<string>("STATE"));
        }

        [Fact]
        public void RatingPromptShowsOnceDue()
        {
            var settings = new SettingsManager();
            // Three uses and a first use five days back make the rating prompt due on this start.
            settings.Write("audit_uses", 3);
            settings.Write("audit_first_use", DateTimeOffset.UtcNow.AddDays(-5).ToUnixTimeMilliseconds());
            SignIn("sharpshooter", "lockitin1");
            Phone.Permission(false);
            Assert.Contains("would you mind taking 30 seconds to rate it?", Phone.Screen());
            Phone.Button(((AuditApp.Common.PlaystoreAuditBase)AuditApp.Android.AndroidPlaystoreAudit.Instance).ReviewAppStoreButtonText);
            // With no app store on the device, the review button ends in this toast.
            Assert.Contains("toast: Cannot find appstore", Phone.Screen());
        }

        [Fact]
        public void StaleTokenIsRenewedAndTheGamesLoad()
        {
            OpenTabScreen("sharpshooter", "lockitin1");
            var stale = DataManager.Manager.obreRaUser.data.code;
            // After the server starts again, the tap must end with a new session code for the same
            // user and one games row loaded.
            Device.Phone.StartServer();
            Phone.Tap("main_screen_txt_view_right");
            Assert.NotEqual(stale, DataManager.Manager.obreRaUser.data.code);
            Assert.Equal("sharpshooter", DataManager.Manager.obreRaUser.data.user.username);
            Assert.Contains("RecyclerView (1 rows)", Phone.Screen());
        }
    }
}
