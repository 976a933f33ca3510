namespace IxroRia.Classes.UI.More
{
    using System;
    using System.Threading.Tasks;
    using Android.Content;
    using Android.OS;
    using Android.Views;
    using Android.Widget;
    using AndroidX.Fragment.App;
    using AndroidX.Navigation;
    using IxroRia.Articles;
    using IxroRia.Feed;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Serialization;
    using JallaTra.Core.Models;

    /// <summary>
    /// This is the more menu.
    /// </summary>
    public class MoreListFragment : Fragment
    {
        private static JsonSerializerSettings DefaultSerializerSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
        };

        /// <summary>
        /// Fires when this fragment is created.
        /// </summary>
        /// <param name="inflater">The inflator parameter.</param>
        /// <param name="container">The container parameter.</param>
        /// <param name="savedInstanceState">The instance parameter.</param>
        /// <returns>A view.</returns>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var root = inflater.Inflate(
                global::IxroRia.Resource.Layout.FragmentMoreList,
                container,
                false);

            return root;
        }

        /// <summary>
        /// Fires when the underlying view is created.
        /// </summary>
        /// <param name="view">The view parameter.</param>
        /// <param name="savedInstanceState">The instance parameter.</param>
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            view.FindViewById<TextView>(Resource.Id.article_details_link).Click +=
                (sender, args) =>
            {
                var articleIntent =
                    new Intent(this.Activity, typeof(ArticlesActivity));

                this.StartActivity(articleIntent);
            };

            view.FindViewById<TextView>(Resource.Id.follow_user_picks_link).Click +=
                (sender, args) =>
            {
                var feedIntent =
                    new Intent(this.Activity, typeof(FeedActivity));

                this.StartActivity(feedIntent);
            };

            view.FindViewById<TextView>(Resource.Id.privacy_policy_link).Click +=
                (sender, args) =>
            {
                this.GetPrivacyPolicy();
            };

            view.FindViewById<TextView>(Resource.Id.settings_link).Click +=
                (sender, args) =>
                {
                    var nav = Navigation.FindNavController(this.Activity, Resource.Id.nav_host_fragment);
                    nav.Navigate(Resource.Id.action_home_fragment);
                };
        }

        private async void GetPrivacyPolicy()
        {
            var url = Utils.ServerUrl("https://www.policy.example/app-privacy-policy.json");
            var articleItemsList = new System.Collections.Generic.List<EBFeedItem>();

            // The download and parse run on the thread pool and the UI thread waits for them
            // without blocking; the rest resumes on the UI thread.
            articleItemsList = await Task.Run(() => this.GetFeedItem(url));

            // A failed request yields an empty list and a body of "null" deserializes to null;
            // both count as zero and the tap does nothing, as it does once the screen has been
            // left while the download ran.
            var count = articleItemsList?.Count ?? 0;

            if (count == 0 || this.Activity == null)
            {
                return;
            }

            // Only the first item is shown; it is re-serialized with default settings because the
            // detail activity takes the item as a JSON string extra.
            var itemString = JsonConvert.SerializeObject(articleItemsList[0]);

            var articleIntent =
                new Intent(this.Activity, typeof(ArticleDetailActivity));

            articleIntent.PutExtra(ArticleDetailActivity.DATA_OBJECT_KEY, itemString);
            this.Activity.StartActivity(articleIntent);
        }


        /// <summary>
        /// Never throws: network, HTTP-content and JSON errors are logged and an empty list is
        /// returned. A non-success status is not checked, so its body is parsed like any other.
        /// </summary>
        private async Task<System.Collections.Generic.List<EBFeedItem>> GetFeedItem(string url)
        {
            var feedItemsList = new System.Collections.Generic.List<EBFeedItem>();

            using (var httpClient = new System.Net.Http.HttpClient())
            {
                try
                {
                    var response = await httpClient.GetAsync(url);
                    var result = await response.Content.ReadAsStringAsync();

                    // Logs the whole response body at info level on every call.
                    Android.Util.Log.Info(this.Class.SimpleName, "result = " + result);

                    // Camel-case resolver matches JSON keys such as "title" to model properties
                    // regardless of their C# casing.
                    feedItemsList = JsonConvert.DeserializeObject
                        <System.Collections.Generic.List<EBFeedItem>>(result, DefaultSerializerSettings);

                    return feedItemsList;
                }
                catch (Exception err)
                {
                    Android.Util.Log.Debug(this.Class.SimpleName, "err = " + err);
                    return feedItemsList;
                }
            }
        }
    }
}
