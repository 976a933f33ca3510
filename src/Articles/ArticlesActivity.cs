/*
 * Sets the articles layout and, on a first creation only, puts an ArticlesParentFragment into its
 * container.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using AndroidX.AppCompat.App;
using IxroRia.Classes;

namespace IxroRia.Articles
{
    /// <summary>
    /// Hosts the articles screen: a tab per sport.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class ArticlesActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_articles);
            // On recreation the fragment manager restores the earlier fragment by itself, so
            // adding one again would stack a second copy.
            if (savedInstanceState == null)
            {
                SupportFragmentManager.BeginTransaction().Replace(Resource.Id.articles_container, new ArticlesParentFragment()).Commit();
            }
        }
    }
}
