/*
 * Shows the detail screen for one game, with one bet row and one advice row, and lets the user
 * place a pick by swiping the bet row. The constructor wraps the given bet data and advice into
 * one-element lists. OnViewCreated builds both RecyclerViews from those lists, attaches a swipe
 * helper to the bet list and fills the header. The swipe helper reports back through
 * SwipeFinished, which calls Utils.CreatePick on a background task and handles the result. A null
 * or status-200 result refreshes the row, a returned market opens a confirmation dialog that can
 * repeat, and any other result shows an error dialog. AdviceViewHolder holds the views of one
 * advice row and forwards its clicks by position.
 */
using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using JallaTra.Core.Data;
using JallaTra.Core.Models;
using Square.Picasso;
using IxroRia.Utilities;
using System.Collections.Generic;
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace IxroRia.Classes.BetBreakdown {
    /// <summary>
    /// Implementing the swipe callback lets the touch helper built in OnViewCreated call
    /// SwipeFinished on this fragment.
    /// </summary>
    public class AdviceDetailFragment : AndroidX.Fragment.App.Fragment, EBTouchHelper.ISwipeCallback {
        private EBMyBetData mBetData;
        public EBGame game;
        private EBCard card;
        private AndroidX.RecyclerView.Widget.RecyclerView mBetRecyclerView;
        private GameDetailAdapter mGameDetailAdapter;
        private AndroidX.RecyclerView.Widget.RecyclerView.LayoutManager mGameLayoutManager;
        private AndroidX.RecyclerView.Widget.RecyclerView mAdviceRecyclerView;
        private AndroidX.RecyclerView.Widget.RecyclerView.LayoutManager mAdviceLayoutManager;
        private ProgressBar progressBar;
        private ImageView mHomeLogo;
        private ImageView mAwayLogo;
        private TextView mGameTimeInfo;
        private TextView mTeamInfo;
        /// <summary>
        /// The adapters take lists, so the single bet and advice are held here. They must be filled
        /// by the constructor before OnViewCreated builds the adapters.
        /// </summary>
        private List<EBMyBetData> mBetDataList = new List<EBMyBetData>();
        private List<EBAdvice> mAdviceList = new List<EBAdvice>();

        /// <summary>
        /// The bet data is kept both in the list and in mBetData, because ShowOtherMarketOffer
        /// reads thisBet and thisGame from mBetData when it retries a pick.
        /// </summary>
        public AdviceDetailFragment(EBGame game, EBAdvice advice, EBMyBetData data) {
            mBetDataList.Add(data);
            mAdviceList.Add(advice);
            this.game = game;
            mBetData = data;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) {
            // attachToRoot is false because the fragment machinery adds the returned view to the
            // container itself.
            return inflater.Inflate(Resource.Layout.fragment_game_detail, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState) {
            ///Header Elements
            base.OnViewCreated(view, savedInstanceState);
            mBetRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.game_recyclerview);
            mGameDetailAdapter = new GameDetailAdapter(this.Activity, mBetDataList, this);
            mGameLayoutManager = new LinearLayoutManager(this.Activity);
            mBetRecyclerView.SetLayoutManager(mGameLayoutManager);
            mBetRecyclerView.SetAdapter(mGameDetailAdapter);
            // The swipe helper is built with the preferred sport from DataManager. Setting
            // swipeCallback to this makes every finished swipe end in SwipeFinished.
            EBTouchHelper.EBTouchHelper swipeController = new EBTouchHelper.EBTouchHelper(this.Activity, DataManager.Manager.PreferredSport);
            swipeController.swipeCallback = this;
            new ItemTouchHelper(swipeController).AttachToRecyclerView(mBetRecyclerView);

            mAdviceRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.advice_recycler_view);
            mAdviceLayoutManager = new LinearLayoutManager(this.Activity);
            mAdviceRecyclerView.SetLayoutManager(mAdviceLayoutManager);
            mAdviceRecyclerView.SetAdapter(new AdviceAdapter(mAdviceList, false, this.Activity));
            progressBar = view.FindViewById<ProgressBar>(Resource.Id.progressBar1);
            mHomeLogo = view.FindViewById<ImageView>(Resource.Id.home_logo);
            mAwayLogo = view.FindViewById<ImageView>(Resource.Id.away_logo);
            mGameTimeInfo = view.FindViewById<TextView>(Resource.Id.game_time_info);
            mTeamInfo = view.FindViewById<TextView>(Resource.Id.team_name);

            // These run last because they write into the logo and text fields found just above.
            setTeamLogos();
            setGameInfo();
        }

        /// <summary>
        /// Being async void, callers cannot await this method. A Left swipe uses firstBet and a
        /// Right swipe uses secondBet. Any other direction skips both branches, but still hides the
        /// spinner and refreshes the list.
        /// </summary>
        public async void SwipeFinished(int pos, EBCard card, EBMarket firstBet, EBMarket secondBet, EBGame game, int direction) {
            this.Activity.RunOnUiThread(() => {
                progressBar.Visibility = ViewStates.Visible;
            });


            if (Utils.isUserLoggedin()) {
                if (direction == ItemTouchHelper.Left) {
                    // CreatePick runs on the thread pool so the call does not block the caller's
                    // thread while it waits.
                    var res = await Task.Run(() => Utils.CreatePick(firstBet, card, game));
                    // The checks run in this order: null, then a returned market (which wins over
                    // any status), then status 200; anything else shows the result's message.
                    if (res == null) {
                        mGameDetailAdapter?.NotifyItemChanged(pos);
                    } else if (res.market != null) {
                        ShowOtherMarketOffer(res.market, pos);
                    } else if (res.status == 200) {
                        mGameDetailAdapter?.NotifyItemChanged(pos);
                    } else {
                        showErrorMessage(res.message);
                    }
                }

                if (direction == ItemTouchHelper.Right) {
                    var res = await Task.Run(() => Utils.CreatePick(secondBet, card, game));
                    if (res == null) {
                        mGameDetailAdapter?.NotifyItemChanged(pos);
                    } else if (res.market != null) {
                        ShowOtherMarketOffer(res.market, pos);
                    } else if (res.status == 200) {
                        mGameDetailAdapter?.NotifyItemChanged(pos);
                    } else {
                        showErrorMessage(res.message);
                    }
                }
            } else {
                //Util user is not logedIn
                AlertDialog? dialog = null;
                // The dialog variable is declared first so the Cancel handler can capture it. It
                // is assigned below, before the dialog is shown and can be clicked.
                var builder = new AlertDialog.Builder(this.Activity);
                builder.SetTitle("You must be logged in to take bets");
                builder.SetMessage("");

                builder.SetPositiveButton("Login", (sender, args) => {
                    // Login starts MainActivity as a new activity.
                    var intent = new Intent(this.Activity, typeof(MainActivity));
                    StartActivity(intent);
                });

                builder.SetNegativeButton("Cancel", (sender, args) => {
                    dialog.Dismiss();
                });
                dialog = builder.Create();
                dialog.Show();
            }

            this.Activity.RunOnUiThread(() => {
                progressBar.Visibility = ViewStates.Gone;
            });

            // Rebinds every row, including rows that neither branch above notified.
            mGameDetailAdapter.NotifyDataSetChanged();
        }

        /// <summary>
        /// Retries the pick with the moved market, using the card and game stored in mBetData
        /// rather than the ones passed to the swipe.
        /// </summary>
        private void ShowOtherMarketOffer(EBMarket market, int pos) {
            AlertDialog? dialog = null;
            var builder = new AlertDialog.Builder(this.Activity);
            builder.SetTitle("Market Changed");
            // If market is null, concatenation turns it into an empty string, giving "Would you
            // like to take ?".
            builder.SetMessage("Market has moved. Would you like to take " + market?.line + "?");

            // The spinner is shown before the background call and hidden after it, before the
            // result is checked.
            builder.SetPositiveButton("Make Bet", async (sender, args) => {
                this.Activity.RunOnUiThread(() => {
                    progressBar.Visibility = ViewStates.Visible;
                });

                var res = await Task.Run(() => Utils.CreatePick(market, mBetData.thisBet, mBetData.thisGame));

                this.Activity.RunOnUiThread(() => {
                    progressBar.Visibility = ViewStates.Gone;
                });

                if (res == null) {
                    mGameDetailAdapter?.NotifyItemChanged(pos);
                    return;
                }
                if (res.market != null) {
                    // A further moved market opens another dialog. This can repeat until a call
                    // returns null, succeeds or fails.
                    ShowOtherMarketOffer(res.market, pos);
                    return;
                }

                if (res.status == 200) {
                    mGameDetailAdapter?.NotifyItemChanged(pos);
                } else {
                    showErrorMessage(res.message);
                }
            });

            builder.SetNegativeButton("Cancel", (sender, args) => {
                if(dialog != null) { dialog.Dismiss(); }
            });

            // The dialog is created and shown on the UI thread, because this method is also
            // reached after an await inside the Make Bet handler. The Cancel handler reads the
            // dialog variable when clicked, after this assignment.
            this.Activity.RunOnUiThread(() => {
                dialog = builder.Create();
                dialog.Show();
            });
        }


        /// <summary>
        /// With the default null message, the dialog shows only the title and the Ok button.
        /// </summary>
        private void showErrorMessage(string message = null) {
            AlertDialog? alert = null;
            var builder = new AlertDialog.Builder(this.Activity);
            builder.SetTitle("Error");
            builder.SetMessage(message);
            builder.SetNeutralButton("Ok", (sender, args) => {
                alert.Dismiss();
            });
            alert = builder.Create();
            alert.Show();
        }

        private void setTeamLogos() {
            // Picasso loads each logo URL and puts the image into its view once it arrives.
            Picasso.With(Activity).Load(Utils.GetHomeTeamLogoUrl(game)).Into(mHomeLogo);
            Picasso.With(Activity).Load(Utils.GetAwayTeamLogoUrl(game)).Into(mAwayLogo);
        }

        private void setGameInfo() {
            // The away hashtag comes first, then " @ ", then the home hashtag.
            mTeamInfo.Text = game.away.hashtag + " @ " + game.home.hashtag;
            // The boolean result is ignored. If parsing fails, gameDate stays DateTime.MinValue,
            // and that value is what gets formatted below.
            DateTime.TryParse(game.date, out DateTime gameDate);
            // The pattern gives the abbreviated weekday, month/day without leading zeros, then
            // 12-hour time with an AM/PM marker.
            mGameTimeInfo.Text = gameDate.ToLocalTime().ToString("ddd M/d h:mm tt");
        }
    }

    public class AdviceViewHolder : AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder {
        public ImageView avatarImage;
        public TextView username;
        public TextView timeStamp;
        public ImageView flagIcon;
        public TextView advice;
        /// <summary>
        /// The constructor does not set this field.
        /// </summary>
        public EBUser user;

        public AdviceViewHolder(View itemView, Action<int> listener) : base(itemView) {
            avatarImage = itemView.FindViewById<ImageView>(Resource.Id.user_profile_pic);
            username = itemView.FindViewById<TextView>(Resource.Id.username);
            timeStamp = itemView.FindViewById<TextView>(Resource.Id.time_stamp);
            flagIcon = itemView.FindViewById<ImageView>(Resource.Id.flag_icon);
            advice = itemView.FindViewById<TextView>(Resource.Id.advice);
            // LayoutPosition is read when the click happens, so the listener gets the row's
            // current position even if rows have moved since binding.
            itemView.Click += (sender, e) => listener (LayoutPosition);
        }
    }
}
