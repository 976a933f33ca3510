/*
 * Inflates the home screen, then fills three RecyclerViews from JSON feeds fetched on background
 * threads through the shared GetFeedItems helper. Contests are shown in a horizontal list and
 * articles in a vertical list cut to three items, each attached on the UI thread. Promotions are
 * downloaded into mPromotionsList, and only when that list is non-empty does a second background
 * pass over it start. Each fetch blocks on `.Result` inside a Task.Run worker, so the UI thread is
 * never held waiting.
 */
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using JallaTra.Core.Models;
using System;
using System.Collections.Generic;
using System.Net.Http;
using AndroidX.Fragment.App;
using JallaTra.Core.Data;
using System.Threading.Tasks;
using IxroRia.Promotions;
using IxroRia.Articles;
using Android.App;
using Android.Content;

namespace IxroRia.Home
{
    public class HomeFragment : AndroidX.Fragment.App.Fragment
    {
        /// <summary>
        /// The camel-case resolver lets camelCase JSON keys bind to the PascalCase properties of
        /// EBFeedItem for every deserialization in GetFeedItems.
        /// </summary>
        private static readonly JsonSerializerSettings DefaultSerializerSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };

        RecyclerView mPromotionRecycler;
        RecyclerView mArticleRecycler;
        RecyclerView mContestRecyclerView;
        /// <summary>
        /// Starts empty. OnViewCreated replaces it with the downloaded promotions, and
        /// getPromoArticlesAsync reads it later.
        /// </summary>
        private List<EBFeedItem> mPromotionsList = new List<EBFeedItem>();

        public override View OnCreateView(Android.Views.LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Passing false for attachToRoot uses the container only for layout parameters,
            // because the fragment manager inserts the returned view itself.
            var view = inflater.Inflate(Resource.Layout.home_layout, container, false);

            return view;
        }

        public override async void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);  
            mPromotionRecycler = view.FindViewById<RecyclerView>(Resource.Id.promotions_layout);
            mArticleRecycler = view.FindViewById<RecyclerView>(Resource.Id.articles_layout);
            mContestRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.contest_feed_layout);
           
            // These two tasks are not awaited, so they run alongside the promotions download and
            // may finish in any order.
            Task.Run(() => getContests());
            Task.Run(() => getArticles());

            // Awaited without blocking the UI thread; it finishes before the count check, so
            // mPromotionsList already holds the downloaded items when it is tested.
            mPromotionsList = await Task.Run(() => getPromoItems());
            if (mPromotionsList.Count > 0)
            {
                Task.Run(() => getPromoArticles());
            }
        }

        void getContests()
        {
            string url = Utils.ServerUrl("https://s3.amazonaws.com/example-bucket/mobile-contest-index.json");
            // `.Result` blocks only this worker thread. A failed download yields an empty list, so
            // the count check skips binding.
            List<EBFeedItem> feedItemsList = GetFeedItems(url).Result;
            if (feedItemsList != null && feedItemsList.Count > 0)
            {
                PromotionsAdapter promoAdapter = new PromotionsAdapter(feedItemsList);
                // Gives a horizontal, non-reversed strip.
                LinearLayoutManager layoutManager = new LinearLayoutManager(Activity, LinearLayoutManager.Horizontal, false);
                // The adapter and layout manager are built on the worker thread, but attaching
                // them to the view must happen on the UI thread; a fragment left meanwhile has no
                // Activity and nothing to show.
                Activity?.RunOnUiThread(() =>
                { 
                    mContestRecyclerView.SetAdapter(promoAdapter);
                    mContestRecyclerView.SetLayoutManager(layoutManager);
                });
            }
        }

        /// <summary>
        /// Any exception from the request, the body read or the parse is caught, and the
        /// still-empty list is returned instead. Callers therefore see no items rather than an
        /// error.
        /// </summary>
        async Task<List<EBFeedItem>> GetFeedItems(string url)
        {
            List<EBFeedItem> feedItemsList = new List<EBFeedItem>();
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    HttpResponseMessage response = await client.GetAsync(url);
                    
                    var jsonResponse = await response.Content.ReadAsStringAsync();
                                        
                    Console.WriteLine("result = " + jsonResponse);

                    feedItemsList = JsonConvert.DeserializeObject<List<EBFeedItem>>(jsonResponse, DefaultSerializerSettings);

                    return feedItemsList;
                }
                catch (Exception)
                {
                    return feedItemsList;
                }
            }
        }

        /// <summary>
        /// Because this method is async void, callers cannot await it or observe when the list is
        /// bound.
        /// </summary>
        public async void getArticles()
        {
            await Task.Run(() => { getArticlesAsync(); });
        }

        void getArticlesAsync()
        {
            string url = Utils.ServerUrl("https://s3.amazonaws.com/example-bucket/wp-index.json");
            List<EBFeedItem> feedItemsList = GetFeedItems(url).Result;
            // Keeps only the first three items. For example, with 5 items, RemoveRange(3, 2) drops
            // indexes 3 and 4.
            if (feedItemsList.Count > 3)
            {
                feedItemsList.RemoveRange(3, feedItemsList.Count - 3);
            }
            // The adapter receives this fragment as well as the trimmed list.
            ArticleRecyclerAdapter articleAdapter = new ArticleRecyclerAdapter(feedItemsList, this);
            // With no orientation argument, the layout manager lays items out vertically.
            LinearLayoutManager layoutManager = new LinearLayoutManager(Activity);
            // This runs on a worker thread, so the RecyclerView is only touched inside
            // RunOnUiThread; a fragment left meanwhile has no Activity and nothing to show.
            Activity?.RunOnUiThread(() =>
            {
                mArticleRecycler.SetAdapter(articleAdapter);
                mArticleRecycler.SetLayoutManager(layoutManager);
            });
        }

        private List<EBFeedItem> getPromoItems()
        {
            string url = Utils.ServerUrl("https://s3.amazonaws.com/example-bucket/promotions-index.json");
            // Blocks the calling thread. OnViewCreated runs this through Task.Run and awaits the
            // result, so the UI thread stays free.
            return GetFeedItems(url).Result;
        }

        public async void getPromoArticles()
        {
            await Task.Run(() => { getPromoArticlesAsync(); });
        }

        /// <summary>
        /// Reads mPromotionsList, which OnViewCreated assigns before it starts this pass.
        /// </summary>
        void getPromoArticlesAsync()
        {
            for (int i = 0; i < mPromotionsList.Count; i++)
            {
                EBFeedItem currentItem = mPromotionsList[i];
            }

            Activity?.RunOnUiThread(() =>
            {
            });
        }
    }
}
