using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.App;

namespace IxroRia
{
    /// <summary>
    /// The launcher: sign in or sign up. Each form goes on the back stack, so its back button returns
    /// here. The terms buttons, which NewUserFragment wires up, show only with the sign-up form.
    /// </summary>
    [Activity(MainLauncher = true, ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/Theme.AppCompat.Light.NoActionBar")]
    public class MainActivity : AppCompatActivity
    {
        private View mSignInButtons;
        private View mTermsButtons;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_main);
            mSignInButtons = FindViewById(Resource.Id.sign_in_buttons);
            mTermsButtons = FindViewById(Resource.Id.terms_buttons);
            FindViewById(Resource.Id.show_login_button).Click += (c, e) => Show(new LoginFragment());
            FindViewById(Resource.Id.show_new_user_button).Click += (c, e) => Show(new NewUserFragment());
            SupportFragmentManager.BackStackChanged += OnBackStackChanged;
        }

        private void Show(AndroidX.Fragment.App.Fragment fragment)
        {
            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.sign_in_container, fragment).AddToBackStack(null).Commit();
        }

        private void OnBackStackChanged(object sender, EventArgs e)
        {
            var shown = SupportFragmentManager.FindFragmentById(Resource.Id.sign_in_container);
            mSignInButtons.Visibility = shown == null ? ViewStates.Visible : ViewStates.Gone;
            mTermsButtons.Visibility = shown is NewUserFragment ? ViewStates.Visible : ViewStates.Gone;
        }
    }
}
