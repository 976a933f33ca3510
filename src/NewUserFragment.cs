/*
 * Runs the account-creation screen. Once the layout is inflated, OnViewCreated wires the back
 * button, the create-account button and two buttons that open legal pages. Creating an account
 * calls the registration helper on a background thread with the three text fields and reads the
 * response body. The result counts as a success only when the status is successful and the body
 * does not mention errors. On success it sets a tutorial flag in settings and starts the tab
 * activity with custom animations; otherwise it shows an alert that names a cause only for
 * duplicates.
 */
using System;
using Android.Widget;
using AndroidX.Fragment.App;
using Android.OS;
using Android.Views;
using IxroRia.Utilities;
using Android.Util;
using Android.App;
using Android.Content;
using Android.Runtime;
using System.Threading.Tasks;
using System.Net.Http;
using Android.Net;
using Newtonsoft.Json;

namespace IxroRia
{
    public class NewUserFragment : AndroidX.Fragment.App.Fragment
    {
        TextView mTermsText;

        public NewUserFragment()
        {

        }

        private AuthUtils _authUtils = new AuthUtils();
        private SettingsManager _settingsManager = new SettingsManager();

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_new_user, container,false);
            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            mTermsText = view.FindViewById<TextView>(Resource.Id.terms_of_use_text);

            // The click handler captures these fields and reads their Text when the button is
            // tapped, not when the view is created.
            var username_et = view.FindViewById<EditText>(Resource.Id.username_input);
            var email_et = view.FindViewById<EditText>(Resource.Id.email_input);
            var password_et = view.FindViewById<EditText>(Resource.Id.password_input);

            view.FindViewById(Resource.Id.back_button).Click += (c, e) => {
                Activity.OnBackPressed();
            };

            view.FindViewById(Resource.Id.create_user_button).Click += async delegate {
                // Task.Run keeps the registration call off the UI thread; the awaits resume on the
                // UI thread's context, so the dialog and activity calls below run there.
                var task = Task.Run(() => {
                    return _authUtils.register(username_et.Text, email_et.Text, password_et.Text);
                });

                // After this await the task has completed, so the later task.Result reads return
                // at once instead of blocking.
                var responseString = await (await task).Content.ReadAsStringAsync();
                bool success;
                // A refused or unsent request, or any response mentioning "errors", is a failure.
                if (!task.Result.IsSuccessStatusCode || responseString.Contains("errors"))
                {
                    success = false;
                } else
                {
                    success = true;
                }

                // This logs the response object's ToString, not the body read above.
                Log.Debug(this.Class.SimpleName, "Registered: " + task.Result?.ToString());

                if (success)
                {
                    // The flag is written as true before navigating; the tab activity is started
                    // on top, and this fragment's activity is not finished here.
                    _settingsManager.Write("SHOW_TUTORIAL", true);
                    var intent = new Intent(Activity, typeof(TabActivity));
                    StartActivity(intent);
                    Activity.OverridePendingTransition(Resource.Animation.activity_open_rotate, Resource.Animation.activity_close_translate);
                }
                else
                {
                    // Any failure without "Duplicate" in the body leaves the message empty, so the
                    // dialog shows only its title and button.
                    String message = "";
                    if (responseString.Contains("Duplicate"))
                    {
                        message = "Username or Email already taken";
                    }

                    // Alert a problem
                    Android.App.AlertDialog dialog = null;
                    var builder = new Android.App.AlertDialog.Builder(Activity);
                    builder.SetTitle("Error Creating Account");
                    builder.SetMessage(message);
                    builder.SetNegativeButton("Try Again", (sender, args) =>
                    {
                        dialog.Dismiss();
                    });
                    dialog = builder.Create();
                    dialog.Show();

                }
            };

            // These two buttons are looked up in the host activity's view tree, not in the
            // fragment's view, so the activity layout must contain them for the subscription to
            // succeed.
            this.Activity.FindViewById<Button>(Resource.Id.terms_of_use_button).Click += (object sender, EventArgs args) =>
            {
                // Opens the privacy-policy page in whichever app handles the view action.
                var uri = Android.Net.Uri.Parse("https://app.example/static/privacy-policy");
                var intent = new Intent(Intent.ActionView, uri);
                Activity.StartActivity(intent);
            };


            this.Activity.FindViewById<Button>(Resource.Id.terms_of_service_button).Click += (object sender, EventArgs args) =>
            {
                // Opens the terms page the same way.
                var uri = Android.Net.Uri.Parse("https://app.example/static/terms");
                var intent = new Intent(Intent.ActionView, uri);
                Activity.StartActivity(intent);
            };
        }

        private static JsonSerializerSettings DefaultSerializerSettings = new JsonSerializerSettings
        {
            ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
        };

    }
}
