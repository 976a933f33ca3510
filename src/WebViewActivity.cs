/*
 * Sets its layout, then loads the URL string read from the launching intent's extra into the
 * WebView.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Webkit;
using AndroidX.AppCompat.App;

namespace IxroRia
{
    /// <summary>
    /// Shows the page whose URL comes in the Constants.DataKeys.Intent.WebView.Url extra.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class WebViewActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_web_view);
            // SetContentView must run first. Before it there is no view hierarchy, so FindViewById
            // would find no WebView to load into.
            FindViewById<WebView>(Resource.Id.web_view).LoadUrl(Intent.GetStringExtra(Constants.DataKeys.Intent.WebView.Url));
        }
    }
}
