using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.App;

namespace IxroRia
{
    /// <summary>
    /// The launcher: sign in or sign up. The sign-in form goes on the back stack, so its back button
    /// returns here. Each sign-up form opens in a MainActivity of its own (FORM_KEY), with terms buttons
    /// that only that form wires up; its back button returns here.
    /// </summary>
    [Activity(MainLauncher = true, ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/Theme.AppCompat.Light.NoActionBar")]
    public class MainActivity : AppCompatActivity
    {
        public const string FORM_KEY = "FORM";
        private const string NEW_USER_FORM = "new_user";

        private View mSignInButtons;
        private View mTermsButtons;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_main);
            mSignInButtons = FindViewById(Resource.Id.sign_in_buttons);
            mTermsButtons = FindViewById(Resource.Id.terms_buttons);
            FindViewById(Resource.Id.show_login_button).Click += (c, e) => Show(new LoginFragment());
            FindViewById(Resource.Id.show_new_user_button).Click += (c, e) => StartActivity(new Android.Content.Intent(this, typeof(MainActivity)).PutExtra(FORM_KEY, NEW_USER_FORM));
            SupportFragmentManager.BackStackChanged += OnBackStackChanged;
            if (Intent?.GetStringExtra(FORM_KEY) == NEW_USER_FORM)
            {
                SupportFragmentManager.BeginTransaction().Replace(Resource.Id.sign_in_container, new NewUserFragment()).Commit();
                mSignInButtons.Visibility = ViewStates.Gone;
                mTermsButtons.Visibility = ViewStates.Visible;
            }
        }

        private void Show(AndroidX.Fragment.App.Fragment fragment)
        {
            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.sign_in_container, fragment).AddToBackStack(null).Commit();
        }

        private void OnBackStackChanged(object sender, EventArgs e)
        {
            var shown = SupportFragmentManager.FindFragmentById(Resource.Id.sign_in_container);
            mSignInButtons.Visibility = shown == null ? ViewStates.Visible : ViewStates.Gone;
        }
    }
}
