/*
 * Checks that launching the app shows the launcher screen with both the sign-in and sign-up
 * buttons.
 */
using Xunit;

namespace IxroRia.Tests
{
    public class StartTests : DeviceTest
    {
        [Fact]
        public void LauncherShowsSignInAndSignUp()
        {
            Phone.Launch();
            var screen = Phone.Screen();
            Assert.Contains("== MainActivity ==", screen);
            Assert.Contains("show_login_button", screen);
            Assert.Contains("show_new_user_button", screen);
        }
    }
}
