/*
 * Shows a leaderboard chosen by bet type. The current type starts as "All Bets" and is kept across
 * recreation through OnSaveInstanceState. It can be changed from a popup menu, where the chosen
 * item's title becomes the new type. LoadLeaderboard sets the button text, turns the type into the
 * server's type and a streak flag, fetches the board on a worker thread, and puts a
 * LeaderBoardAdapter on the list from the UI thread. Each menu choice reloads.
 */
namespace IxroRia.Classes.UI.Leaderboards
{
    using System.Threading.Tasks;
    using Android.OS;
    using Android.Views;
    using Android.Widget;
    using AndroidX.Fragment.App;
    using AndroidX.RecyclerView.Widget;
    using Firebase.Analytics;
    using JallaTra.Core.Models;

    /// <summary>
    /// The leaderboard for the bet type chosen from game_type_popup; "Lock Bets" ranks by streak.
    /// </summary>
    public class LeaderboardFragment : Fragment
    {
        public static readonly string CURRENT_BET_TYPE_KEY = "CURRENT_BET_TYPE_KEY";

        private RecyclerView mRecyclerView;
        private Button mTypeSelect;
        private string mCurrentBetType = "All Bets";

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_leaderboard, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            FirebaseAnalytics.GetInstance(this.Activity).SetCurrentScreen(this.Activity, "Leaderboard", "Leaderboard");

            // A saved type wins over the default; on first creation the Bundle is null and "All
            // Bets" stays.
            this.mCurrentBetType = savedInstanceState?.GetString(CURRENT_BET_TYPE_KEY) ?? this.mCurrentBetType;
            this.mRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.leaderboard_recyclerview);
            this.mRecyclerView.SetLayoutManager(new LinearLayoutManager(this.Activity));
            this.mTypeSelect = view.FindViewById<Button>(Resource.Id.leaderboard_type_select);
            this.mTypeSelect.Click += (sender, args) =>
            {
                // A new popup is built on each tap.
                var menu = new PopupMenu(this.Activity, this.mTypeSelect);
                menu.Inflate(Resource.Menu.game_type_popup);
                menu.MenuItemClick += (o, e) =>
                {
                    // The title text itself becomes the type, so the menu titles must match the
                    // strings LoadLeaderboard tests for.
                    this.mCurrentBetType = e.Item.TitleFormatted.ToString();
                    this.LoadLeaderboard();
                };
                menu.Show();
            };
            this.LoadLeaderboard();
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            outState.PutString(CURRENT_BET_TYPE_KEY, this.mCurrentBetType);
        }

        private void LoadLeaderboard()
        {
            this.mTypeSelect.Text = this.mCurrentBetType;
            // "Lock Bets" asks for the "all" board with the streak flag set, not for its own type.
            var streak = this.mCurrentBetType == "Lock Bets";
            // Menu titles map to the server's types the way My Bets does it: "Game Props" is "game-props".
            var type = streak || this.mCurrentBetType == "All Bets" ? "all" : this.mCurrentBetType.ToLower().Replace(' ', '-');
            // Activity is read on the UI thread so the worker can post back to it.
            var activity = this.Activity;
            Task.Run(() =>
            {
                // A null answer becomes an empty EBLeaderboard, so the adapter is given an object
                // here even when the fetch returns nothing.
                var leaderboard = DataManager.Manager.getLeaderboard(type, streak) ?? new EBLeaderboard();
                activity.RunOnUiThread(() => this.mRecyclerView.SetAdapter(new LeaderBoardAdapter(activity, leaderboard, streak)));
            });
        }
    }
}
