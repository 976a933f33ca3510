/*
 * Builds a menu screen whose text entries each open another screen. Two entries start activities,
 * three replace the main frame's fragment and add that change to the back stack, and one fetches
 * the privacy policy. The policy tap starts GetPrivacyPolicy, which runs GetFeedItem on the thread
 * pool to download a JSON list of feed items and deserialize it. It then serializes the first item
 * back to JSON and passes it in an Intent extra to ArticleDetailActivity. GetFeedItem returns an
 * empty list on any exception, so the caller's empty check covers both a failed request and an
 * empty response.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using IxroRia.Articles;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using JallaTra.Core.Models;

namespace IxroRia.More
{
    public class MoreListFragment : Fragment
    {
        /// <summary>
        /// Passed only when GetFeedItem reads the response; the SerializeObject call in
        /// GetPrivacyPolicy uses Json.NET's default settings.
        /// </summary>
        private static JsonSerializerSettings DefaultSerializerSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // attachToRoot is false because the fragment manager adds the returned view to the
            // container itself.
            var view = inflater.Inflate(Resource.Layout.fragment_more, container, false);
            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            var articlesTextView = view.FindViewById<TextView>(Resource.Id.textView_articles);
            articlesTextView.Click += delegate (object sender, System.EventArgs args)
            {
                Intent intent = new Intent(Activity, typeof(ArticlesActivity));
                StartActivity(intent);
            };
            var feedTextView = view.FindViewById<TextView>(Resource.Id.textView_feed);
            feedTextView.Click += delegate (object sender, System.EventArgs args)
            {
                Intent intent = new Intent(Activity, typeof(Feed.FeedActivity));
                StartActivity(intent);
            };
            var contestTextView = view.FindViewById<TextView>(Resource.Id.textView_contests);
            contestTextView.Click += delegate (object sender, System.EventArgs args)
            {
                // Replacing mainframe and adding the transaction to the back stack makes Back
                // return to this list; the null name leaves the entry unnamed.
                FragmentManager.BeginTransaction().SetAllowOptimization(true).SetReorderingAllowed(true).AddToBackStack(null).Replace(Resource.Id.mainframe,
                new Contests.ContestsFragment()).Commit();
            };
            var privacyPolicyTextView = view.FindViewById<TextView>(Resource.Id.textView_privacy_policy);
            privacyPolicyTextView.Click += delegate (object sender, System.EventArgs args)
            {
                GetPrivacyPolicy();
            };
            var leaderboardTextView = view.FindViewById<TextView>(Resource.Id.textView_leaderboard);
            leaderboardTextView.Click += delegate (object sender, System.EventArgs args)
            {
                FragmentManager.BeginTransaction().SetAllowOptimization(true).SetReorderingAllowed(true).AddToBackStack(null).Replace(Resource.Id.mainframe, new Classes.UI.Leaderboards.LeaderboardFragment()).Commit();
            };

            var vegasTextView = view.FindViewById<TextView>(Resource.Id.textView_vegasinsider);
            vegasTextView.Click += delegate (object sender, System.EventArgs args)
            {
                FragmentManager.BeginTransaction().SetAllowOptimization(true).SetReorderingAllowed(true).AddToBackStack(null)
                .Replace(Resource.Id.mainframe, new VegasInsiderContest.VegasInsiderParentFragment()).Commit();
            };
        }

        async void GetPrivacyPolicy()
        {
            string url = Utils.ServerUrl("https://policy.example/app-privacy-policy.json");

            // The request runs on the thread pool and is awaited, so the UI thread is not blocked
            // while it runs.
            var result = await Task.Run(() =>
            {
                // Task.Run unwraps the task that the async GetFeedItem returns, so result is the
                // list itself and not a nested task.
                return GetFeedItem(url);
            });

            // An empty or missing policy leaves the user on this screen with no message; a screen
            // left while the request ran opens nothing.
            if (result == null || result.Count == 0 || Activity == null)
            {
                return;
            }

            // Only the first item is passed on, turned into a JSON string because an Intent extra
            // carries the string, not the model object.
            var itemJson = JsonConvert.SerializeObject(result[0]);
            Intent intent = new Intent(Activity, typeof(ArticleDetailActivity));
            intent.PutExtra(ArticleDetailActivity.DATA_OBJECT_KEY, itemJson);
            Activity.StartActivity(intent);
        }

        private async Task<List<EBFeedItem>> GetFeedItem(string url)
        {
            // Starts empty, so a caught exception hands back an empty list rather than null.
            List<EBFeedItem> feedItemsList = new List<EBFeedItem>();

            using (var httpClient = new HttpClient())
            {
                try
                {
                    // The status code is not read: an error response's body is still parsed, and a
                    // body that isn't a JSON list makes the deserializer throw, which ends in the
                    // catch below.
                    var httpResponse = await httpClient.GetAsync(url);

                    var result = await httpResponse.Content.ReadAsStringAsync();
                    Log.Info(Class.SimpleName, "result = " + result);

                    // A body of JSON null gives a null list, which GetPrivacyPolicy stops on just
                    // as it does for an empty one.
                    feedItemsList = JsonConvert.DeserializeObject<List<EBFeedItem>>(result, DefaultSerializerSettings);
                    return feedItemsList;

                }
                catch (System.Exception e)
                {
                    // Network and parse failures are only logged; the caller sees an empty list.
                    Log.Debug(Class.SimpleName, "err = " + e);
                    return feedItemsList;
                }
            }
        }
    }
}
