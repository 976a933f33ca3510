using IxroRia.Utilities;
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

        [Fact]
        public async Task RegisterRefusesBadUsernameAndEmailBeforeSending()
        {
            var auth = new AuthUtils();
            var name = await auth.register("has space", "a@b.example", "secret1");
            Assert.Equal("Username Not Valid", await name.Content.ReadAsStringAsync());
            Assert.False(name.IsSuccessStatusCode);
            var email = await auth.register("good_name", "no-at-sign", "secret1");
            Assert.Equal("Email Not Valid", await email.Content.ReadAsStringAsync());
        }
    }
}
