/*
 * Shows one bet's breakdown: the game's team logos and start time, a one-row swipeable list
 * holding the bet, and a list of advice posts loaded in the background. OnViewCreated wires the
 * views, starts GetData on a worker task and attaches the bet adapter. GetData fills the advice
 * list on the UI thread once its data arrives. A finished swipe on the bet row reaches
 * SwipeFinished, which places a pick and, when the server reports a moved market, hands off to
 * ShowOtherMarketOffer, which can chain itself. Tapping an advice item opens its detail fragment,
 * and the add button opens CreateAdviceActivity with the bet as camel-case JSON.
 */
using Android.OS;
using AndroidX.Fragment.App;
using System;
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using EBTouchHelper;
using Square.Picasso;
using JallaTra.Core.Models;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Android.Content;
using JallaTra.Core.Data;
using AndroidX.AppCompat.App;
using IxroRia.Utilities;
using Google.Android.Material.FloatingActionButton;
using IxroRia.BetBreakdown;
using IxroRia.Classes.BetBreakdown;

namespace IxroRia.BetBreakdown
{


    /// <summary>
    /// Implements ISwipeCallback so that the touch helper attached to the bet list reports finished
    /// swipes to SwipeFinished.
    /// </summary>
    public class BetBreakdownFragment : AndroidX.Fragment.App.Fragment, ISwipeCallback
    {
        /// <summary>
        /// The bet shown here. It is the only row of the bet list, it supplies the id used to fetch
        /// advice, and it is the payload sent to CreateAdviceActivity.
        /// </summary>
        public EBMyBetData myBet;
        /// <summary>
        /// Camel-case property names are applied when myBet is serialized into the intent extra for
        /// CreateAdviceActivity.
        /// </summary>
        public static JsonSerializerSettings DefaultSerializerSettings = new JsonSerializerSettings()
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };
        private EBUserPick pickToDelete;
        

        public EBGame thisGame;
        public ProgressBar progressBar;
        private RecyclerView mAdviceRecyclerView, mBetRecyclerView;
        private GameDetailAdapter mBetAdapter;
        private RecyclerView.LayoutManager mBetLayoutManager, mAdviceLayoutManager;
        /// <summary>
        /// Assigned by GetData on a worker thread. OnItemClick indexes into its data list, so a tap
        /// resolves against the most recently loaded response.
        /// </summary>
        private EBAdviceObject adviceData;
        private ImageView mHomeLogo;
        private ImageView mAwayLogo;
        private TextView mGameTimeInfo;
        private TextView mTeamInfo;
        private SettingsManager _settingsManager = new SettingsManager();
        private AuthUtils _authUtils = new AuthUtils();
        private FloatingActionButton mAddAdviceFab;

        /// <summary>
        /// Takes the game from the bet so that the logo and header methods can read thisGame
        /// directly.
        /// </summary>
        public BetBreakdownFragment(EBMyBetData betData)
        {

            myBet = betData;
            thisGame = betData.thisGame;
        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_bet_breakdown, container, false);
        }


        
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {

            base.OnViewCreated(view, savedInstanceState);
            progressBar = view.FindViewById<ProgressBar>(Resource.Id.progressBar);
            mHomeLogo = view.FindViewById<ImageView>(Resource.Id.im_home_logo);
            mAwayLogo = view.FindViewById<ImageView>(Resource.Id.im_away_logo);
            mGameTimeInfo = view.FindViewById<TextView>(Resource.Id.txt_game_time_details);
            mTeamInfo = view.FindViewById<TextView>(Resource.Id.tv_team_info);

            mAddAdviceFab = view.FindViewById<FloatingActionButton>(Resource.Id.fab_add_advice);

            // These calls need no loaded data because they read only thisGame, which the
            // constructor already set.
            setTeamLogos();
            setGameInfo();
       



            // The bet adapter takes a list, so the single bet is wrapped in a one-element list,
            // and its only row is position 0.
            List<EBMyBetData> picks = new List<EBMyBetData>();
            picks.Add(myBet);


            mBetRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.rv_articles);
            mAddAdviceFab.Click += (c, e) =>
            {
                // Posting advice needs a session. Without one, a dialog offers to open
                // MainActivity instead.
                if (Utils.isUserLoggedin())
                {
                    var myBetJson = JsonConvert.SerializeObject(myBet, DefaultSerializerSettings);
                    Intent intent = new Intent(Activity, typeof(CreateAdviceActivity));
                    intent.PutExtra(CreateAdviceActivity.DATA_KEY, myBetJson);
                    Activity.StartActivity(intent);
                    
                }
                else
                {
                    // dialog is declared before the builder so that the Cancel handler can capture
                    // it. Create assigns it before the dialog is shown and can be clicked.
                    AlertDialog dialog = null;
                    AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
                    builder.SetTitle("");
                    builder.SetMessage("Must be logged in to leave advice.");
                    builder.SetPositiveButton("Login",
                    new EventHandler<DialogClickEventArgs>((sender, args) =>
                    {
                        Intent intent = new Intent(Activity, typeof(MainActivity));
                        StartActivity(intent);
                        
                    }));

                    builder.SetNegativeButton("Cancel",
                    new EventHandler<DialogClickEventArgs>((sender, args) =>
                    {
                        dialog.Dismiss();
                    }));
                    dialog = builder.Create();
                    dialog.Show();
                }
            };




            mBetAdapter = new GameDetailAdapter(Activity, picks, this, false);
            mBetLayoutManager = new LinearLayoutManager(Activity, LinearLayoutManager.Vertical, false);
            // The helper is built with DataManager's preferred sport. Its swipeCallback is set to
            // this fragment so that finished swipes reach SwipeFinished.
            EBTouchHelper.EBTouchHelper gameDetailTouchHelper = new EBTouchHelper.EBTouchHelper(Activity, DataManager.Manager.PreferredSport);
            gameDetailTouchHelper.swipeCallback = this;
            ItemTouchHelper helper = new ItemTouchHelper(gameDetailTouchHelper);
            helper.AttachToRecyclerView(mBetRecyclerView);

            // The advice layout manager is only attached in GetData, together with the adapter,
            // once the advice data has arrived.
            mAdviceLayoutManager = new LinearLayoutManager(Activity, LinearLayoutManager.Vertical, false);
            mAdviceRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.rv_odds);


            // GetData runs on a thread-pool task so its blocking waits on network calls stay off
            // the UI thread. The bet list is attached right away without waiting for it.
            Task.Run(GetData);
            mBetRecyclerView.SetAdapter(mBetAdapter);
            mBetRecyclerView.SetLayoutManager(mBetLayoutManager);

        }

        /// <summary>
        /// Fetches advice for myBet's bet id and blocks this worker thread on each call. Every view
        /// change goes back to the UI thread through RunOnUiThread.
        /// </summary>
        private void GetData() {
            Activity.RunOnUiThread(() =>
             {
                 progressBar.Visibility = ViewStates.Visible;
             });


            this.adviceData = Task.Run(() => DataManager.Manager.getAdvice(myBet.thisBet.id)).Result;
            // Any status other than 200 triggers recovery: a fresh token is fetched, stored
            // credentials are used to log in again, and the request is repeated once. The second
            // response is used whatever its status.
            if (this.adviceData.status != 200)
            {
                DataManager.Manager.obreRaUser = Task.Run(() => Utils.getObreRaToken()).Result;


                var username = _settingsManager.Read<string>("USERNAME");
                var password = _settingsManager.Read<string>("PASSWORD");

                // If either stored value is missing, login is skipped, but the retry still runs
                // with the new token.
                if (username != null && password != null)
                {

                    Task.Run(() => _authUtils.login(username, password)).Wait();
                   
                }

                this.adviceData = Task.Run(() => DataManager.Manager.getAdvice(myBet.thisBet.id)).Result;

               
            }

            
            Activity.RunOnUiThread(() =>
            {

                progressBar.Visibility = ViewStates.Gone;
                // A new adapter is built from the response's data list on each load, and its item
                // clicks go to OnItemClick.
                var adviceAdapter = new AdviceAdapter(this.adviceData.data, true, Activity);
                adviceAdapter.ItemClick += OnItemClick;
                mAdviceRecyclerView.SetAdapter(adviceAdapter);
                mAdviceRecyclerView.SetLayoutManager(mAdviceLayoutManager);
            });

        }
        /// <summary>
        /// Called when a swipe on the bet row ends. A left swipe places a pick on firstBet and a
        /// right swipe on secondBet; any other direction places nothing. The CreatePick result is
        /// read as follows: null or status 200 refreshes the row, a non-null market offers the
        /// moved line, and anything else shows the server's message.
        /// </summary>
        public async void SwipeFinished(int pos, EBCard card, EBMarket firstBet, EBMarket secondBet, EBGame game, int direction)
        {

            Activity.RunOnUiThread(() =>
            {
                progressBar.Visibility = ViewStates.Visible;
            });


            // Without a session, no pick is attempted and a login prompt is shown instead.
            if (Utils.isUserLoggedin())
            {
             

                if (direction == ItemTouchHelper.Left)
                {
                    EBError result = await Task.Run(() => Utils.CreatePick(firstBet, card, game));
                    if (result == null)
                    {

                        mBetAdapter?.NotifyItemChanged(pos);

                    }
                    else if (result.market != null)
                    {
                        ShowOtherMarketOffer(result.market, pos);

                    }
                    else if (result.status == 200)
                    {


                        mBetAdapter?.NotifyItemChanged(pos);

                    }
                    else
                    {

                        showErrorMessage(result.message);
                    }
                }

                if (direction == ItemTouchHelper.Right)
                {
                    EBError result = await Task.Run(() => Utils.CreatePick(secondBet, card, game));
                    if (result == null)
                    {

                        mBetAdapter?.NotifyItemChanged(pos);

                    }
                    else if (result.market != null)
                    {
                        ShowOtherMarketOffer(result.market, pos);

                    }
                    else if (result.status == 200)
                    {


                        mBetAdapter?.NotifyItemChanged(pos);

                    }
                    else
                    {

                        showErrorMessage(result.message);
                    }
                }
            }
            else
            {
                AlertDialog dialog = null;
                AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
                builder.SetTitle("You must be logged in to take bets");
                builder.SetMessage("");
                builder.SetPositiveButton("Login",
                new EventHandler<DialogClickEventArgs>((sender, args) =>
                {
                    Intent intent = new Intent(Activity, typeof(MainActivity));
                    StartActivity(intent);
                }));

                builder.SetNegativeButton("Cancel",
                new EventHandler<DialogClickEventArgs>((sender, args) =>
                {
                    dialog.Dismiss();
                }));
                dialog = builder.Create();
                dialog.Show();
            }

                // On every path, including the logged-out one, the spinner is hidden and the whole
                // bet list is refreshed, which also rebinds the swiped row.
                Activity.RunOnUiThread(() =>
                {
                    progressBar.Visibility = ViewStates.Gone;
                });
                mBetAdapter.NotifyDataSetChanged();
        }
        /// <summary>
        /// Asks whether to bet at the moved market's line. Accepting places the pick on that market
        /// for myBet's own bet and game rather than the swiped card's, then handles the reply the
        /// way SwipeFinished does. A further moved market opens this dialog again, so repeated
        /// moves chain one dialog after another.
        /// </summary>
        private void ShowOtherMarketOffer(EBMarket market, int pos)
        {


            AlertDialog dialog = null;
            AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
            builder.SetTitle("Market Changed");
            // market?.line keeps a null market from throwing. In that case the concatenation adds
            // nothing, and the question ends right after "take".
            builder.SetMessage("Market has moved. Would you like to take " + market?.line + "?");
            builder.SetPositiveButton("Make Bet",

            async (sender, args) =>
            {

                Activity.RunOnUiThread(() =>
                {
                    progressBar.Visibility = ViewStates.Visible;
                });
                var errorObject = await Task.Run(() => Utils.CreatePick(market, myBet.thisBet, myBet.thisGame));

                Activity.RunOnUiThread(() =>
                {

                    progressBar.Visibility = ViewStates.Gone;
                });

                if (errorObject == null)
                {

                    mBetAdapter?.NotifyItemChanged(pos);

                }
                else
                {
                    if (errorObject.market != null)
                    {
                        ShowOtherMarketOffer(errorObject.market, pos);

                    }
                    else if (errorObject.status == 200)
                    {


                        mBetAdapter?.NotifyItemChanged(pos);

                    }
                    else
                    {

                        showErrorMessage(errorObject.message);

                    }
                }
                

            }
            );

            builder.SetNegativeButton("Cancel",
            (sender, args) =>
            {
                dialog?.Dismiss();
            });

            // Creating and showing the dialog go through RunOnUiThread, so this method works from
            // whatever thread the awaited pick resumes on. dialog is assigned there before Cancel
            // can use it.
            Activity.RunOnUiThread(() =>
            {
                dialog = builder.Create();
                dialog.Show();

            });


            
        }


        /// <summary>
        /// A null message yields a dialog with only the "Error" title and the Ok button.
        /// </summary>
        private void showErrorMessage(string message = null)
        {
            AlertDialog alert = null;
            AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
            builder.SetTitle("Error");
            builder.SetMessage(message);
            builder.SetNeutralButton("Ok", (sender, args) =>
            {
                alert.Dismiss();
            });
            alert = builder.Create();
            alert.Show();
        }

        /// <summary>
        /// position indexes adviceData.data, the same list the advice adapter was built from. The
        /// detail fragment replaces game_detail_frame_layout and is added to the back stack, so
        /// Back returns here.
        /// </summary>
        private void OnItemClick(object sender, int position)
        {
            AdviceDetailFragment fragment = new AdviceDetailFragment(myBet.thisGame, this.adviceData.data[position], myBet);
            Activity.SupportFragmentManager
           .BeginTransaction()
           .SetTransition(Android.Resource.Transition.SlideBottom)
           .Replace(Resource.Id.game_detail_frame_layout, fragment)
           .AddToBackStack(null)
           .Commit();
        }


        /// <summary>
        /// Logo URLs come from Utils, and Picasso loads each one into its ImageView.
        /// </summary>
        private void setTeamLogos()
        {
            var team_image = Utils.GetHomeTeamLogoUrl(thisGame);

            Picasso.With(Activity).Load(team_image).Into(mHomeLogo);

            team_image = Utils.GetAwayTeamLogoUrl(thisGame);

            Picasso.With(Activity).Load(team_image).Into(mAwayLogo);

        }

        /// <summary>
        /// The header reads "away @ home" using each team's hashtag. If the date string fails to
        /// parse, TryParse leaves gametime at DateTime.MinValue, and that value is formatted
        /// instead. The format gives the weekday abbreviation, month/day without leading zeros, and
        /// 12-hour time with AM/PM, after conversion to local time.
        /// </summary>
        private void setGameInfo()
        {
            mTeamInfo.Text = thisGame.away.hashtag + " @ " + thisGame.home.hashtag;

            DateTime gametime;
            DateTime.TryParse(thisGame.date, out gametime);

            mGameTimeInfo.Text = gametime.ToLocalTime().ToString("ddd M/d h:mm tt");
        }

    }
}
