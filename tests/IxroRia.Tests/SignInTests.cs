/*
 * Covers the sign-in form against the stub server. A wrong password and an unreachable server both
 * end on the Login Failed dialog over the launcher screen. The right password opens the tab screen
 * and stores the signed-in user, and a relaunch must read the username back into the form.
 */
using Xunit;

namespace IxroRia.Tests
{
    public class SignInTests : DeviceTest
    {
        [Fact]
        public void WrongPasswordShowsLoginFailed()
        {
            SignIn("sharpshooter", "wrong");
            var screen = Phone.Screen();
            Assert.Contains("Login Failed", screen);
            Phone.Button("Ok");
            Assert.DoesNotContain("Login Failed", Phone.Screen());
            Assert.Contains("== MainActivity ==", Phone.Screen());
        }

        [Fact]
        public void RightPasswordOpensTabScreenAndIsPrefilledNextTime()
        {
            SignIn("sharpshooter", "lockitin1");
            Assert.Contains("== TabActivity ==", Phone.Screen());
            Assert.Equal("sharpshooter", DataManager.Manager.obreRaUser.data.user.username);
            // Denying permission and closing the popup clears the tab screen before the relaunch.
            Phone.Permission(false);
            Phone.Tap("popup_ok");
            Phone.Launch();
            Phone.Tap("show_login_button");
            Assert.Equal("sharpshooter", Text("username_et"));
        }

        [Fact]
        public void NoServerReachableShowsLoginFailed()
        {
            StubServer.ServerApp.Stop();
            SignIn("sharpshooter", "lockitin1");
            Assert.Contains("[dialog] Login Failed", Phone.Screen());
        }
    }
}
