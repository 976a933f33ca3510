/*
 * Opens one feed item: OnCreate reads the item's JSON from the DATA_OBJECT_KEY extra, deserializes
 * it into an EBFeedItem with camel-case property names, and puts its title and content into the
 * two text views of the detail layout.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using AndroidX.AppCompat.App;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using JallaTra.Core.Models;

namespace IxroRia.Articles
{
    /// <summary>
    /// Shows one feed item (title and body), passed as JSON in the DATA_OBJECT_KEY extra.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class ArticleDetailActivity : AppCompatActivity
    {
        public static readonly string DATA_OBJECT_KEY = "DATA_OBJECT_KEY";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_article_detail);
            // The JSON is written by ArticleRecyclerAdapter with default settings, and
            // EBFeedItem's lower-case property names are the same under either naming.
            var item = JsonConvert.DeserializeObject<EBFeedItem>(Intent.GetStringExtra(DATA_OBJECT_KEY),
                new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() });
            FindViewById<TextView>(Resource.Id.article_detail_title).Text = item.title;
            FindViewById<TextView>(Resource.Id.article_detail_body).Text = item.content;
        }
    }
}
