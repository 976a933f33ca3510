/*
 * Shows one game's betting cards in a list split into four tabs, and turns swipes on those cards
 * into picks. NewInstance puts the game JSON into the arguments, and OnCreate reads it back into
 * mGame. OnViewCreated then wires the tab buttons, draws the header and starts getData on a
 * background thread. getData fetches the game's bets and retries once after re-authenticating. On
 * the UI thread it then sets tab visibility through setupScroll and shows the cards for
 * mCurrentBetType. Tab clicks and getData both rebuild the list through setUpBetsList, whose touch
 * helper reports swipes to SwipeFinished, which can chain into ShowOtherMarketOffer; these paths
 * share myData, mGame, mCard and mCurrentBetType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.Navigation;
using AndroidX.RecyclerView.Widget;
using EBTouchHelper;
using IxroRia.Classes.UI.Games;
using IxroRia.SharpBets;
using IxroRia.Utilities;
using Firebase.Analytics;
using Newtonsoft.Json;
using JallaTra.Core.Data;
using JallaTra.Core.Models;
using Square.Picasso;

namespace IxroRia.Classes.UI.Games
{
    /// <summary>
    /// Implementing ISwipeCallback lets setUpBetsList hand this fragment to the touch helper, so
    /// each finished swipe on a row arrives in SwipeFinished.
    /// </summary>
    public class GameDetailFragment : AndroidX.Fragment.App.Fragment, ISwipeCallback
    {
        /// <summary>
        /// Holds the bets response most recently stored by getData. Until it is set, each tab
        /// handler skips its filtering and shows an empty list.
        /// </summary>
        private EBBetData myData;
        private RecyclerView mRecyclerView;
        private RecyclerView.LayoutManager mLayoutManager;
        private GameDetailAdapter mAdapter;
        private List<EBGame> mGames;
        private ItemTouchHelper mItemTouchHelper;
        private Button mGameLinesBtn;
        private Button mGamePropsBtn;
        private Button mPlayerPropsBtn;
        private Button mTeamProps;
        /// <summary>
        /// Visible while a pick is being created and hidden afterwards; it is always toggled
        /// through RunOnUiThread because callers may be off the UI thread.
        /// </summary>
        public ProgressBar mProgressBar;
        /// <summary>
        /// Card of the latest swipe; the Make Bet handler in ShowOtherMarketOffer reads it again to
        /// place the pick on the moved market.
        /// </summary>
        private EBCard mCard;
        private ImageView mHomeLogo;
        private ImageView mAwayLogo;
        private TextView mGameTimeInfo;
        private TextView mTeamInfo;
        private FirebaseAnalytics mFirebaseAnalytics;
        /// <summary>
        /// Starts as the game passed in the arguments, is replaced by the server's first game when
        /// data loads or a tab is tapped, and by the swiped game in SwipeFinished.
        /// </summary>
        public EBGame mGame;
        /// <summary>
        /// Upper-cased group names from the latest response, reordered by setupScroll. The card
        /// filters only check that it is non-empty; they look up bucket names in TabBuckets
        /// instead.
        /// </summary>
        private readonly List<string> mBetTypes = new List<string>();
        // The bucket each tab shows, by mCurrentBetType: lines, game props, team props, player props.
        private static readonly string[] TabBuckets = { "GAME LINES", "GAME PROPS", "TEAM PROPS", "PLAYER PROPS" };
        public static readonly string GAME_DATA_KEY = "GAME_DATA_KEY";
        private readonly SettingsManager _settingsManager = new SettingsManager();
        /// <summary>
        /// Index into TabBuckets for the selected tab. It defaults to 0, so the first load from
        /// getData shows the GAME LINES bucket.
        /// </summary>
        private int mCurrentBetType;
        /// <summary>
        /// Camel-cased property names are used when a row is serialized for the tutorial fragment
        /// in SwipeFinished.
        /// </summary>
        public static JsonSerializerSettings DefaultSerializerSettings = new JsonSerializerSettings
        {
            ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
        };

        /// <summary>
        /// The game travels as a JSON string in the fragment arguments, so it is rebuilt with the
        /// fragment; OnCreate deserializes it under the same key.
        /// </summary>
        public static GameDetailFragment NewInstance(string data)
        {
            var gameDetailFragment = new GameDetailFragment();
            var bundle = new Bundle();
            bundle.PutString(GAME_DATA_KEY, data);
            gameDetailFragment.Arguments = bundle;
            return gameDetailFragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // An analytics SelectContent event with item name "GameDetail" is logged each time the
            // fragment is created.
            mFirebaseAnalytics = FirebaseAnalytics.GetInstance(Activity);
            var bundle = new Bundle();
            bundle.PutString(FirebaseAnalytics.Param.ItemName, "GameDetail");
            mFirebaseAnalytics.LogEvent(FirebaseAnalytics.Event.SelectContent, bundle);

            // OnCreate expects the argument written by NewInstance; everything below, including
            // getData's request path and the header, reads mGame.
            var data = Arguments.GetString(GAME_DATA_KEY, null);
            mGame = JsonConvert.DeserializeObject<EBGame>(data);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_game_details_page, container, false);
            // Postponing here keeps the screen from animating in until the first list is set up,
            // whether by getData or by a tab click.
            PostponeEnterTransition();
            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            mRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.linesRv);
            mGameLinesBtn = view.FindViewById<Button>(Resource.Id.GameLinesBtn);
            mGamePropsBtn = view.FindViewById<Button>(Resource.Id.GamePropsBtn);
            mPlayerPropsBtn = view.FindViewById<Button>(Resource.Id.PlayerPropsBtn);
            mTeamProps = view.FindViewById<Button>(Resource.Id.TeamPropsBtn);
            mProgressBar = view.FindViewById<ProgressBar>(Resource.Id.progressBar);
            // getData blocks on network calls through .Result, so it runs on a pool thread and
            // returns to the UI thread itself. The handlers and header below are set up while it
            // is still running.
            Task.Run(() => { getData(); });
            // The Team Props tab highlights itself in offWhite, resets the other three to
            // primaryText and sets index 2. It then shows the first game's cards whose upper-cased
            // bucket equals TabBuckets[2], "TEAM PROPS"; for example, a card with bucket "Team
            // Props" matches.
            mTeamProps.Click += delegate(object sender, EventArgs args)
            {
                mTeamProps.SetTextColor(ColorHelper.GetColor(
                    Android.App.Application.Context, Resource.Color.offWhite));
                mPlayerPropsBtn.SetTextColor(ColorHelper.GetColor(
                    Android.App.Application.Context, Resource.Color.primaryText));
                mGamePropsBtn.SetTextColor(ColorHelper.GetColor(
                    Android.App.Application.Context, Resource.Color.primaryText));
                mGameLinesBtn.SetTextColor(ColorHelper.GetColor(
                    Android.App.Application.Context, Resource.Color.primaryText));
                mCurrentBetType = 2;

                var betsData = new List<EBMyBetData>();

                var cardBags = new List<EBCard>();

                // Without a loaded response this whole block is skipped, and the empty betsData
                // still replaces the list.
                if (myData?.data?.games != null && myData.data.games.Count > 0)
                {
                    mGame = myData.data.games[0];
                    // The filter runs only after setupScroll has filled mBetTypes; until then
                    // cardBags stays the empty list created above.
                    if (mBetTypes?.Count > 0)
                    {
                        cardBags = myData.data.games[0]?.cards.Where(arg =>
                            arg.bucket.ToUpper().Equals(TabBuckets[mCurrentBetType])).ToList();
                    }

                    // The ?. above yields null when the first game itself is null, and this check
                    // skips the loop in that case.
                    if (cardBags != null)
                    {
                        foreach (var card in cardBags)
                        {
                            var bet = new EBMyBetData { thisBet = card, thisGame = mGame };
                            betsData.Add(bet);
                        }
                    }
                }

                setUpBetsList(betsData);
            };

            // Same flow as the Team Props tab, with index 0 selecting the "GAME LINES" bucket.
            mGameLinesBtn.Click += delegate(object sender, EventArgs args)
            {
                mTeamProps.SetTextColor(ColorHelper.GetColor(
                    Android.App.Application.Context, Resource.Color.primaryText));
                mPlayerPropsBtn.SetTextColor(ColorHelper.GetColor(
                    Android.App.Application.Context, Resource.Color.primaryText));
                mGamePropsBtn.SetTextColor(ColorHelper.GetColor(
                    Android.App.Application.Context, Resource.Color.primaryText));
                mGameLinesBtn.SetTextColor(ColorHelper.GetColor(
                    Android.App.Application.Context, Resource.Color.offWhite));
                mCurrentBetType = 0;
                var betsData = new List<EBMyBetData>();

                var cardBags = new List<EBCard>();

                if (myData?.data?.games != null && myData.data.games.Count > 0)
                {
                    mGame = myData.data.games[0];
                    if (mBetTypes?.Count > 0)
                    {
                        cardBags = myData.data.games[0]?.cards.Where(arg =>
                            arg.bucket.ToUpper().Equals(TabBuckets[mCurrentBetType])).ToList();
                    }

                    if (cardBags != null)
                    {
                        foreach (var card in cardBags)
                        {
                            var bet = new EBMyBetData { thisBet = card, thisGame = mGame };
                            betsData.Add(bet);
                        }
                    }
                }

                setUpBetsList(betsData);
            };
            // Same flow with index 1, the "GAME PROPS" bucket.
            mGamePropsBtn.Click += delegate(object sender, EventArgs args)
            {
                mTeamProps.SetTextColor(ColorHelper.GetColor(
                    Android.App.Application.Context, Resource.Color.primaryText));
                mPlayerPropsBtn.SetTextColor(ColorHelper.GetColor(
                    Android.App.Application.Context, Resource.Color.primaryText));
                mGamePropsBtn.SetTextColor(ColorHelper.GetColor(
                    Android.App.Application.Context, Resource.Color.offWhite));
                mGameLinesBtn.SetTextColor(ColorHelper.GetColor(
                    Android.App.Application.Context, Resource.Color.primaryText));
                mCurrentBetType = 1;

                var cardBags = new List<EBCard>();
                var betsData = new List<EBMyBetData>();
                if (myData != null && myData.data != null && myData.data.games != null && myData.data.games.Count > 0)
                {
                    mGame = myData.data.games[0];
                    if (mBetTypes.Count > 0)
                    {
                        cardBags = myData.data.games[0]?.cards.Where(arg =>
                            arg.bucket.ToUpper().Equals(TabBuckets[mCurrentBetType])).ToList();
                    }

                    foreach (var card in cardBags)
                    {
                        var bet = new EBMyBetData { thisBet = card, thisGame = mGame };
                        betsData.Add(bet);
                    }
                }

                setUpBetsList(betsData);
            };
            // Same flow with index 3, the "PLAYER PROPS" bucket.
            mPlayerPropsBtn.Click += delegate(object sender, EventArgs args)
            {
                mTeamProps.SetTextColor(ColorHelper.GetColor(
                    Android.App.Application.Context, Resource.Color.primaryText));
                mPlayerPropsBtn.SetTextColor(ColorHelper.GetColor(
                    Android.App.Application.Context, Resource.Color.offWhite));
                mGamePropsBtn.SetTextColor(ColorHelper.GetColor(
                    Android.App.Application.Context, Resource.Color.primaryText));
                mGameLinesBtn.SetTextColor(ColorHelper.GetColor(
                    Android.App.Application.Context, Resource.Color.primaryText));
                mCurrentBetType = 3;

                var betsData = new List<EBMyBetData>();
                var cardBags = new List<EBCard>();
                if (myData != null && myData.data != null && myData.data.games != null && myData.data.games.Count > 0)
                {
                    mGame = myData.data.games[0];
                    if (mBetTypes.Count > 0)
                    {
                        cardBags = myData.data.games[0]?.cards.Where(arg =>
                            arg.bucket.ToUpper().Equals(TabBuckets[mCurrentBetType])).ToList();
                    }

                    foreach (var card in cardBags)
                    {
                        var bet = new EBMyBetData();
                        bet.thisBet = card;
                        bet.thisGame = mGame;
                        betsData.Add(bet);
                    }
                }

                setUpBetsList(betsData);
            };

            mHomeLogo = view.FindViewById<ImageView>(Resource.Id.gameFragmentHomeLogo);
            mAwayLogo = view.FindViewById<ImageView>(Resource.Id.gameFragmentAwayLogo);
            mGameTimeInfo = view.FindViewById<TextView>(Resource.Id.gameFragmentTimeInfo);
            mTeamInfo = view.FindViewById<TextView>(Resource.Id.gameFragmentTeamInfo);
            // The header is drawn from the argument game right away, without waiting for getData,
            // so it does not depend on the network response.
            setTeamLogos();
            setGameInfo();
        }

        /// <summary>
        /// The request path is built from the lower-cased sport and the game's xid. For example,
        /// sport "NBA" and xid "42" give "games/nba/42", which is the path used both for the first
        /// request and for the retry.
        /// </summary>
        private void getData()
        {
            var task = Task.Run(() => { return DataManager.Manager.getBets($"games/{mGame.sport.ToLower()}/{mGame.xid}"); });
            Android.Util.Log.Debug(Class.SimpleName, $"path: games/{mGame.sport.ToLower()}/{mGame.xid}");

            // Blocks this pool thread until getBets completes; the UI thread is not held.
            myData = task.Result;

            // The retry below needs the host activity's token and login methods, so the activity
            // is cast to TabActivity here.
            var main = (TabActivity)Activity;
            // Any status other than 200 triggers a token refresh, a login when stored credentials
            // exist, and one retry of the same path. There is no null check before reading status.
            if (myData.status != 200)
            {
                // The fresh token is stored on DataManager.Manager before any login, so both the
                // login and the retry run after it is set.
                DataManager.Manager.obreRaUser = Task.Run(() => { return main.getObreRaToken(); }).Result;
                // Login is attempted only when both the stored username and password are non-null.
                var username = _settingsManager.Read<string>("USERNAME");
                var password = _settingsManager.Read<string>("PASSWORD");
                if (username != null && password != null)
                {
                    // Wait makes the login finish before the retry request is sent.
                    Task.Run(() => { return main.login(username, password); }).Wait();
                }

                // Only one retry is made, and its response replaces myData whatever its status.
                myData = Task.Run(() => { return DataManager.Manager.getBets(
                    $"games/{mGame.sport.ToLower()}/{mGame.xid}"); }).Result;
            }

            // Activity?. skips the whole UI update when the fragment is no longer attached to an
            // activity.
            Activity?.RunOnUiThread(() =>
            {
                // setupScroll must run before the filter below, which runs only once mBetTypes
                // holds the server's groups.
                setupScroll();

                var cardBags = new List<EBCard>();
                var betsData = new List<EBMyBetData>();
                if (myData?.data?.games != null && myData.data.games.Count > 0)
                {
                    mGame = myData.data.games[0];
                    if (mBetTypes.Count > 0)
                    {
                        // Cards are matched by upper-cased bucket name against the current
                        // tab's name in TabBuckets, whatever groups the server sent and in
                        // whatever order.
                        cardBags = myData.data.games[0]?.cards.Where(arg =>
                            arg.bucket.ToUpper().Equals(TabBuckets[mCurrentBetType])).ToList();
                    }

                    // Each card is paired with the current game so that the adapter and the swipe
                    // handler get both.
                    betsData.AddRange(cardBags.Select(card => new EBMyBetData { thisBet = card, thisGame = mGame }));
                }

                // An empty result leaves the list unset, but the postponed enter transition is
                // still started so the screen shows.
                if (betsData.Count > 0)
                {
                    setUpBetsList(betsData);
                }
                else
                {
                    StartPostponedEnterTransition();
                }
            });
        }

        /// <summary>
        /// This replaces the adapter, layout manager and touch helper on every tab change. The
        /// previous ItemTouchHelper is detached before a fresh one is attached.
        /// </summary>
        private void setUpBetsList(List<EBMyBetData> betsData)
        {
            // The adapter receives this fragment alongside the rows.
            mAdapter = new GameDetailAdapter(Activity, betsData, this);

            mRecyclerView.SetAdapter(mAdapter);
            // A new vertical LinearLayoutManager is created on every call, so the list starts
            // again from the top after each tab change.
            mLayoutManager = new LinearLayoutManager(Activity, LinearLayoutManager.Vertical, false);
            mRecyclerView.SetLayoutManager(mLayoutManager);
            // The helper is built with the preferred sport, and its swipeCallback is pointed at
            // this fragment so swipes reach SwipeFinished.
            var callback = new EBTouchHelper.EBTouchHelper(Activity, DataManager.Manager.PreferredSport);
            callback.swipeCallback = this;
            mItemTouchHelper?.AttachToRecyclerView(null);
            mItemTouchHelper = new ItemTouchHelper(callback);
            mItemTouchHelper.AttachToRecyclerView(mRecyclerView);
            // This pairs with PostponeEnterTransition in OnCreateView. The enter transition stays
            // held until a list, or getData's empty result, is first shown.
            StartPostponedEnterTransition();
        }

        /// <summary>
        /// Fills mBetTypes from the response groups and sets the visibility of three of the four
        /// tab buttons; the Game Lines button is never changed here.
        /// </summary>
        private void setupScroll()
        {
            // Clearing first means a repeated load never duplicates entries.
            mBetTypes.Clear();
            // When the response or its groups are missing, mBetTypes stays empty, the button
            // visibility stays as it was, and the card filters never run.
            if (myData != null && myData.data != null && myData.data.groups != null)
            {
                foreach (var bucket in myData.data.groups)
                {
                    // Upper-casing lets later Contains checks compare against fixed upper-case
                    // names. For example, groups "Game Props" and "Player Props" give ["GAME
                    // PROPS", "PLAYER PROPS"].
                    mBetTypes.Add(bucket.bucket.ToUpper());
                }

                // Each tab button is shown when its group came. The tabs find their buckets by
                // name (TabBuckets), so the reorders below do not decide what a tab shows. Remove
                // is a no-op when the name is absent, so the insert can add a bucket the server
                // never sent.
                if (mBetTypes.Contains("GAME PROPS") && mBetTypes.Count > 1)
                {
                    // Continuing that example: GAME PROPS is present and Count is 2, so the Remove
                    // does nothing and the Insert gives ["GAME LINES", "GAME PROPS", "PLAYER
                    // PROPS"].
                    mGamePropsBtn.Visibility = ViewStates.Visible;
                    mBetTypes.Remove("GAME LINES");
                    mBetTypes.Insert(0, "GAME LINES");
                }
                else
                {
                    // A response whose only group is GAME PROPS has Count 1, so the Game Props tab
                    // is hidden even though its bucket exists.
                    mGamePropsBtn.Visibility = ViewStates.Gone;
                }

                // "GAME PROPS" is moved to index 1. This assumes index 0 is already filled; with
                // an empty list Insert(1, ...) would throw, but Count > 1 rules that out here.
                if (mBetTypes.Contains("PLAYER PROPS") && mBetTypes.Count > 1)
                {
                    // In the example, PLAYER PROPS is present, so GAME PROPS is removed and put
                    // back at index 1, which leaves the order unchanged; TEAM PROPS is absent, so
                    // that tab is hidden.
                    mPlayerPropsBtn.Visibility = ViewStates.Visible;
                    mBetTypes.Remove("GAME PROPS");
                    mBetTypes.Insert(1, "GAME PROPS");
                }
                else
                {
                    mPlayerPropsBtn.Visibility = ViewStates.Gone;
                }

                // "TEAM PROPS" and "PLAYER PROPS" are never moved; their tabs match them by name.
                if (mBetTypes.Contains("TEAM PROPS") && mBetTypes.Count > 1)
                {
                    mTeamProps.Visibility = ViewStates.Visible;
                }
                else
                {
                    mTeamProps.Visibility = ViewStates.Gone;
                }
            }
        }

        /// <summary>
        /// Called by the touch helper when a swipe ends. It shows the progress bar and records the
        /// swiped card and game for ShowOtherMarketOffer, and then either refuses, places a pick or
        /// asks the user to log in.
        /// </summary>
        async public void SwipeFinished(int pos, EBCard card, EBMarket firstBet, EBMarket secondBet, EBGame game, int direction)
        {
            Activity.RunOnUiThread(() =>
            {
                mProgressBar.Visibility = ViewStates.Visible;
            });
            mCard = card;
            mGame = game;
            // A swipe on the card that matches DataManager.Manager.currentSharpBet, with the same
            // game id and card id, is refused.
            var mine = DataManager.Manager.currentSharpBet;
            if (mine?.game?.id == game?.id && mine?.card?.id == card.id)
            {
                // Rebinding the swiped row redraws it in its normal position instead of leaving it
                // swiped away.
                mAdapter.NotifyItemChanged(pos);
                showErrorMessage("Sharp Bets cannot be updated");
            }
            else
            {
                if (Utils.isUserLoggedin())
                {
                    // The swipe direction picks the side: Right places firstBet and Left places
                    // secondBet. Any other value places nothing.
                    if (direction == ItemTouchHelper.Right)
                    {
                        // CreatePick runs inside Task.Run and is awaited, so the outcome is
                        // handled after the request returns; the Left branch below uses the same
                        // four outcomes with secondBet.
                        var result = await Task.Run(async () => { return await Utils.CreatePick(firstBet, mCard, mGame); });
                        // A null result or a 200 only rebinds the row. A returned market means the
                        // line moved, and the user is offered that market instead.
                        if (result == null)
                            mAdapter?.NotifyItemChanged(pos);
                        else if (result.market != null)
                        {
                            ShowOtherMarketOffer(result.market, pos);
                        }
                        else if (result.status == 200)
                        {
                            mAdapter?.NotifyItemChanged(pos);
                        }
                        else
                        {
                            showErrorMessage(result.message);
                        }
                    }

                    if (direction == ItemTouchHelper.Left)
                    {
                        var result = await Task.Run(async () => { return await Utils.CreatePick(secondBet, mCard, mGame); });

                        if (result == null)
                            mAdapter?.NotifyItemChanged(pos);
                        else if (result.market != null)
                        {
                            ShowOtherMarketOffer(result.market, pos);
                        }
                        else if (result.status == 200)
                        {
                            mAdapter?.NotifyItemChanged(pos);
                        }
                        else
                        {
                            showErrorMessage(result.message);
                        }
                    }
                }
                else
                {
                    Toast.MakeText(Activity, "user is not logged in", ToastLength.Short).Show();
                    // The dialog variable is declared before the builder so that the Cancel
                    // delegate can capture it; it is assigned by Create before the button can be
                    // tapped.
                    AlertDialog dialog = null;
                    var builder = new AlertDialog.Builder(Activity);
                    builder.SetTitle("");
                    builder.SetMessage("You must be logged in to make picks.");
                    builder.SetPositiveButton("Login", delegate(object sender, DialogClickEventArgs args)
                    {
                        // Tapping Login starts MainActivity on top of the current screen.
                        var intent = new Intent(Activity, typeof(MainActivity));

                        StartActivity(intent);
                    });
                    builder.SetNegativeButton("Cancel", delegate(object sender, DialogClickEventArgs args)
                    {
                        dialog?.Dismiss();
                    });
                    dialog = builder.Create();
                    dialog.Show();
                }

                // Reached after a pick attempt or after the login prompt is shown.
                Activity.RunOnUiThread(() =>
                {
                    mProgressBar.Visibility = ViewStates.Gone;
                });

                // When the SHOW_TUTORIAL setting is true, the swiped row is serialized and opened
                // in a tutorial fragment in mFrameLayout. It is added to the back stack so Back
                // removes it, and it appears after any pick attempt or login prompt.
                if (_settingsManager.Read<bool>("SHOW_TUTORIAL"))
                {
                    var tutorialFragment = new SharpBetTutorialFragment(
                        JsonConvert.SerializeObject(mAdapter?.GetItemAt(pos),
                            DefaultSerializerSettings));
                    FragmentManager.BeginTransaction().Add(Resource.Id.mFrameLayout, tutorialFragment).AddToBackStack(null).Commit();
                }
            }
        }

        /// <summary>
        /// Offers the market returned when a line moved. Make Bet places a pick on it with the last
        /// swiped card and game and handles the result the same way SwipeFinished does, so a
        /// further move opens another offer. The chain ends on success, an error or Cancel.
        /// </summary>
        private void ShowOtherMarketOffer(EBMarket market, int pos)
        {
            AlertDialog dialog = null;
            var builder = new AlertDialog.Builder(Activity);
            builder.SetTitle("Market Changed");
            builder.SetMessage("Market has moved. Would you like to take " + market?.line + "?");
            builder.SetPositiveButton("Make Bet", async delegate (object sender, DialogClickEventArgs args) {

                // The request starts before the progress bar is shown and is awaited below.
                var task = Task.Run(async () => { return await Utils.CreatePick(market, mCard, mGame); });

                Activity.RunOnUiThread(() =>
                {
                    mProgressBar.Visibility = ViewStates.Visible;
                });

                var result = await task;

                Activity.RunOnUiThread(() =>
                {
                    mProgressBar.Visibility = ViewStates.Gone;
                });

                if (result == null)
                    mAdapter?.NotifyItemChanged(pos);
                else if (result.market != null)
                {
                    ShowOtherMarketOffer(result.market, pos);
                }
                else if (result.status == 200)
                {
                    mAdapter?.NotifyItemChanged(pos);
                }
                else
                {
                    showErrorMessage(result.message);
                }
            });
            builder.SetNegativeButton("Cancel", delegate (object sender, DialogClickEventArgs args) {
                dialog?.Dismiss();
            });
            // Creating and showing the dialog goes through RunOnUiThread, because this method is
            // also reached after awaits in the swipe and Make Bet handlers.
            Activity.RunOnUiThread(() =>
            {
                dialog = builder.Create();
                dialog.Show();
            });
        }

        /// <summary>
        /// The message may be null; the dialog still shows with its Error title and Ok button.
        /// </summary>
        private void showErrorMessage(string message = null)
        {
            AlertDialog alert = null;
            var builder = new AlertDialog.Builder(Activity);

            builder.SetTitle("Error");
            builder.SetMessage(message);
            builder.SetNeutralButton("Ok", delegate (object sender, DialogClickEventArgs args) {
                alert?.Dismiss();
            });
            alert = builder.Create();
            alert.Show();
        }

        private void setTeamLogos()
        {
            // Picasso loads each logo URL asynchronously into its view, so the images can appear
            // after the screen does.
            Picasso.With(Activity).Load(mGame.home.logo).Into(mHomeLogo);
            Picasso.With(Activity).Load(mGame.away.logo).Into(mAwayLogo);
        }

        private void setGameInfo()
        {
            // The team line reads "away @ home", using each team's hashtag.
            mTeamInfo.Text = mGame.away.hashtag + " @ " + mGame.home.hashtag;
            // TryParse's return value is ignored, so an unparsable date leaves default(DateTime)
            // and that value is formatted. ToLocalTime treats a parsed value of unspecified kind
            // as UTC.
            DateTime.TryParse(mGame.date, out var utcDate);
            // The pattern gives the abbreviated weekday, month/day without leading zeros, a
            // 12-hour time and an AM/PM marker.
            mGameTimeInfo.Text = utcDate.ToLocalTime().ToString("ddd M/d h:mm tt");
        }

        public override void OnResume()
        {
            base.OnResume();
            // Redraws all rows when the fragment resumes, for example after returning from the
            // login screen; before the first list is built, mAdapter is null and nothing happens.
            mAdapter?.NotifyDataSetChanged();
        }
    }
}
