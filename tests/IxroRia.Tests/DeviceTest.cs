using Device;
using Xunit;

namespace IxroRia.Tests
{
    // The app keeps process-wide state, so every test runs in this one collection, each from a
    // cleared device and a freshly seeded server.
    [CollectionDefinition("device", DisableParallelization = true)]
    public class DeviceCollection { }

    [Collection("device")]
    public abstract class DeviceTest : IDisposable
    {
        protected readonly Phone Phone = new Phone();

        protected DeviceTest()
        {
            Environment.SetEnvironmentVariable("DEVICE_DATA_DIR", Path.Combine(Path.GetTempPath(), "ixroria-tests"));
            StubServer.ServerApp.Stop();
            Phone.Reset();
            Phone.StartServer();
            DataManager.Manager.obreRaUser = null;
        }

        public void Dispose() => Phone.Reset();

        protected string Text(string id, int row = -1) => ((Android.Widget.TextView)Phone.FindView(id, row)).Text;

        protected void SignIn(string user, string password)
        {
            Phone.Launch();
            Phone.Tap("show_login_button");
            Phone.Type("username_et", user);
            Phone.Type("password_et", password);
            Phone.Tap("loginBtn");
        }

        // Signs in, denies the location permission and closes the record-since-last-login popup.
        protected void OpenTabScreen(string user, string password, bool popup = true)
        {
            SignIn(user, password);
            Phone.Permission(false);
            if (popup) Phone.Tap("popup_ok");
        }
    }
}
