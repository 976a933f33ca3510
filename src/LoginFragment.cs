/*
 * Shows a login form whose username and password fields are pre-filled from stored settings, and
 * checks the entered credentials when the login button is pressed. The check runs through
 * AuthUtils on a thread-pool thread. A successful login sets a tutorial flag and opens TabActivity
 * with a slide transition. A failed login shows a dismissible dialog instead.
 */
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using JallaTra.Core.Data;
using JallaTra.Core.Models;
using IxroRia.Utilities;

namespace IxroRia
{
    public class LoginFragment : AndroidX.Fragment.App.Fragment
    {
        ProgressBar mProgressBar;
        /// <summary>
        /// Holds the stored value read in OnViewCreated; it does not track later edits to the text
        /// box.
        /// </summary>
        string username;
        string password;

        protected readonly ISettingsManager SettingsManager = new SettingsManager();
        AuthUtils _authUtils = new AuthUtils();

        public LoginFragment() { }

        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Android.Views.View view = inflater.Inflate(Resource.Layout.fragment_login, container, false);
            return view;
        }

        public override void OnViewCreated(Android.Views.View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            username = SettingsManager.Read<string>("USERNAME");
            password = SettingsManager.Read<string>("PASSWORD");

            mProgressBar = view.FindViewById<ProgressBar>(Resource.Id.progressBar);
            var username_et = view.FindViewById<EditText>(Resource.Id.username_et);
            var password_et = view.FindViewById<EditText>(Resource.Id.password_et);
            // Read returns null when no value was stored, and the field is then left empty.
            if (username != null)
            {
                username_et.Text = username;
            }
            if (password != null)
            {
                password_et.Text = password;
            }

            view.FindViewById(Resource.Id.loginBtn).Click += async (c, e) => {

                // Task.Run moves the login call off the UI thread, so the button handler awaits it
                // rather than blocking.
                var authSuccess = await Task.Run(() => _authUtils.login(username_et.Text, password_et.Text));
                if (authSuccess)
                {
                    // The flag is set on every successful login, not only the first.
                    SettingsManager.Write<bool>("SHOW_TUTORIAL", true);
                    Intent activity = new Intent(Activity, typeof(TabActivity));
                    StartActivity(activity);
                    // This comes after StartActivity so that the slide animation applies to that
                    // transition.
                    Activity.OverridePendingTransition(Resource.Animation.slide_in_right, Resource.Animation.slide_out_left);
                }
                else
                {
                    var builder = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
                    builder.SetTitle("Login Failed");
                    builder.SetCancelable(true);
                    builder.SetNeutralButton("Ok", delegate { });
                    builder.Show();
                }
            };
            view.FindViewById(Resource.Id.backBtn).Click += (c, e) => {
                
                // The back button uses the host activity's own back handling.
                Activity.OnBackPressed();
            };
        }
    }
}
