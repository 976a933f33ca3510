/*
 * Lists contests. After setting up a vertical list, it downloads the contest feed on a worker
 * thread through ArticleListFragment.GetFeedItems and shows every item with a PromotionsAdapter
 * from the UI thread. Unlike the articles list, nothing is filtered by sport.
 */
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using IxroRia.Articles;
using IxroRia.Promotions;

namespace IxroRia.Contests
{
    /// <summary>
    /// The contests feed as a list of promotion cards.
    /// </summary>
    public class ContestsFragment : AndroidX.Fragment.App.Fragment
    {
        RecyclerView mContestRecyclerView;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_contests, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            mContestRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.contests_recyclerview);
            mContestRecyclerView.SetLayoutManager(new LinearLayoutManager(Activity));
            var activity = Activity;
            Task.Run(async () =>
            {
                // A failed download gives an empty list, so the screen shows no cards rather than
                // an error.
                var items = await ArticleListFragment.GetFeedItems("https://s3.amazonaws.com/example-bucket/mobile-contest-index.json");
                activity.RunOnUiThread(() => mContestRecyclerView.SetAdapter(new PromotionsAdapter(items)));
            });
        }
    }
}
