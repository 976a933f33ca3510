/*
 * Shows the articles of one sport. OnViewCreated sets up a vertical list, then on a worker thread
 * downloads the articles feed through GetFeedItems, keeps the items whose sport equals mSport
 * ignoring case, and hands them to an ArticleRecyclerAdapter back on the UI thread. GetFeedItems
 * is also used by ContestsFragment and turns any download or parse failure into an empty list, so
 * the screen then shows no rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using JallaTra.Core.Models;

namespace IxroRia.Articles
{
    /// <summary>
    /// One sport's page of the articles screen: the articles feed items tagged with that sport.
    /// </summary>
    public class ArticleListFragment : AndroidX.Fragment.App.Fragment
    {
        /// <summary>
        /// Camel-case names match EBFeedItem's lower-case properties; one instance serves every
        /// GetFeedItems call.
        /// </summary>
        private static readonly JsonSerializerSettings DefaultSerializerSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };

        /// <summary>
        /// Set by ArticleFragmentPagerAdapter to the sport's hashtag; if it stays null,
        /// string.Equals matches only items whose sport is also null.
        /// </summary>
        public string mSport;
        RecyclerView mArticleRecycler;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_article_list, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            mArticleRecycler = view.FindViewById<RecyclerView>(Resource.Id.article_list);
            mArticleRecycler.SetLayoutManager(new LinearLayoutManager(Activity));
            // Activity is read on the UI thread before the worker starts, because the worker needs
            // it to post the adapter back to the UI thread.
            var activity = Activity;
            Task.Run(async () =>
            {
                var items = (await GetFeedItems("https://s3.amazonaws.com/example-bucket/wp-index.json"))
                    .Where(item => string.Equals(item.sport, mSport, StringComparison.OrdinalIgnoreCase)).ToList();
                activity.RunOnUiThread(() => mArticleRecycler.SetAdapter(new ArticleRecyclerAdapter(items, this)));
            });
        }

        /// <summary>
        /// Downloads and parses one feed; any failure gives an empty list.
        /// </summary>
        public static async Task<List<EBFeedItem>> GetFeedItems(string url)
        {
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    // The feed URL goes through Utils.ServerUrl before it is fetched.
                    var json = await client.GetStringAsync(Utils.ServerUrl(url));
                    // A body that is the JSON literal null deserializes to null, which also
                    // becomes an empty list.
                    return JsonConvert.DeserializeObject<List<EBFeedItem>>(json, DefaultSerializerSettings) ?? new List<EBFeedItem>();
                }
                catch (Exception)
                {
                    return new List<EBFeedItem>();
                }
            }
        }
    }
}
