/*
 * Covers the sign-up form. SignUp fills the name, the email and a fixed password, then submits. A
 * valid new name opens the tab screen with a signed-in user who has groups, while a taken name
 * gives a distinct already-taken message. A bad name, an email without an at sign, or a stopped
 * server must all give the general error on the launcher screen.
 */
using Android.App;
using Xunit;

namespace IxroRia.Tests
{
    public class SignUpTests : DeviceTest
    {
        void SignUp(string user, string email)
        {
            Phone.Type("username_input", user);
            Phone.Type("email_input", email);
            Phone.Type("password_input", "secret1");
            Phone.Tap("create_user_button");
        }

        [Fact]
        public void NewUserOpensTabScreenSignedIn()
        {
            Phone.Launch();
            Phone.Tap("show_new_user_button");
            SignUp("newbie", "newbie@mail.example");
            Assert.Contains("== TabActivity ==", Phone.Screen());
            var user = DataManager.Manager.obreRaUser.data.user;
            Assert.Equal("newbie", user.username);
            Assert.NotEmpty(user.groups);
        }

        [Fact]
        public void TakenNameShowsAlreadyTaken()
        {
            Phone.Launch();
            Phone.Tap("show_new_user_button");
            SignUp("sharpshooter", "other@mail.example");
            var screen = Phone.Screen();
            Assert.Contains("[dialog] Error Creating Account", screen);
            Assert.Contains("Username or Email already taken", screen);
            Phone.Button("Try Again");
            Assert.DoesNotContain("[dialog]", Phone.Screen());
        }

        [Theory]
        [InlineData("has space", "ok@mail.example", true)]
        [InlineData("good_name", "no-at-sign", true)]
        [InlineData("good_name", "ok@mail.example", false)]
        public void RefusedOrUnsentSignUpShowsErrorCreatingAccount(string user, string email, bool serverUp)
        {
            // Only the valid-input case stops the server, so its error can come only from the
            // failed request.
            if (!serverUp) StubServer.ServerApp.Stop();
            Phone.Launch();
            Phone.Tap("show_new_user_button");
            SignUp(user, email);
            var screen = Phone.Screen();
            Assert.StartsWith("== MainActivity ==", screen);
            Assert.Contains("[dialog] Error Creating Account", screen);
            Assert.DoesNotContain("already taken", screen);
        }

        [Fact]
        public void TermsButtonsOpenTheirPages()
        {
            Phone.Launch();
            Phone.Tap("show_new_user_button");
            // Back from the form must restore the launcher buttons before the form is opened
            // again.
            Phone.Back();
            Assert.Contains("show_new_user_button", Phone.Screen());
            Phone.Tap("show_new_user_button");
            Phone.Tap("terms_of_use_button");
            Phone.Tap("terms_of_service_button");
            // The browser list is locked while read; the terms-of-use button records the
            // privacy-policy address and the terms-of-service button the terms address, in tap
            // order.
            lock (Host.Browser)
                Assert.Equal(new[] { "https://app.example/static/privacy-policy", "https://app.example/static/terms" }, Host.Browser);
        }
    }
}
