/*
 * Shows one sport's games for a chosen date in a RecyclerView and lets the user place picks by
 * swiping a game card. OnResume and the date arrows start getData on a worker thread under
 * mLoadLock; getData fetches the games, stores them in mCleanData and posts setupAdapter to the UI
 * thread. Each global layout calls OnGlobalLayout until the list's first rows exist, and it then
 * fades startup overlays off those rows; OnAnimationEnd hides the overlays and counts finished
 * animations in shared preferences. Swipes reach SwipeFinished, which calls Utils.CreatePick and
 * may go on through ShowOtherMarketOffer while the offered line keeps moving.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Newtonsoft.Json;
using JallaTra.Core.Data;
using JallaTra.Core.Models;
using IxroRia.SharpBets;
using IxroRia.Utilities;
using Fragment = AndroidX.Fragment.App.Fragment;
using System.Linq;
using Android.Content;
using Android.Preferences;
using Android.Util;
using Android.Views.Animations;
using Android.Widget;
using AndroidX.Navigation;
using Firebase.Analytics;
using IxroRia.CrashInfo;

namespace IxroRia.Classes.UI.Games
{
    public class MainGamesFragment : Fragment, EBTouchHelper.ISwipeCallback, ViewTreeObserver.IOnGlobalLayoutListener, Animation.IAnimationListener
    {

        // The sport's id also goes into Arguments, so a fragment the system recreates through the
        // empty constructor finds its sport again in OnCreate.
        public static MainGamesFragment NewInstance(ISport sport)
        {
            var bundle = new Bundle();
            bundle.PutInt(SPORT_ID_KEY, (int)sport.Id);
            return new MainGamesFragment()
            {
                sport = sport,
                Arguments = bundle
            };
        }
        private const string SPORT_ID_KEY = "SPORT_ID_KEY";
        /// <summary>
        /// Source of the stored USERNAME and PASSWORD used for the re-login in getData, and of the
        /// SHOW_TUTORIAL flag read after each swipe.
        /// </summary>
        protected readonly ISettingsManager SettingsManager = new SettingsManager();
        /// <summary>
        /// Games for the loaded date. The adapter receives this list, so OnItemClick indexes it by
        /// adapter position; it is null when a load returns no games, and OnDestroy clears it.
        /// </summary>
        private List<EBGame> mCleanData = new List<EBGame>();
        private bool mIsFirstVisit = true;
        private bool mLoginFirst = true;
        private readonly AuthUtils _authUtils = new AuthUtils();

        /// <summary>
        /// Projections that getPitchers appends to on each load for sport id 2 and that
        /// cleanOptimal then filters and fills in.
        /// </summary>
        public List<ILegacyProjection> mOptimalList = new List<ILegacyProjection>();
        /// <summary>
        /// Response of the latest getBets call; getData replaces it on every load.
        /// </summary>
        private EBBetData mBetData;
        // Loads run one at a time, so a quick date change or a resume cannot mix two loads'
        // mBetData, mCleanData and mOptimalList; the last to run reads the date the label shows.
        private readonly object mLoadLock = new object();
        /// <summary>
        /// Kept so setupAdapter can detach the previous helper before attaching a new one;
        /// otherwise each reload would add another swipe handler to the same list.
        /// </summary>
        private AndroidX.RecyclerView.Widget.ItemTouchHelper touchHelper;

        private RecyclerView mCurrentGamesRecyclerView;
        private RecyclerView.LayoutManager mCurrentGamesLayoutManager;
        private MainGameAdapter mCurrentGamesAdapter;
        /// <summary>
        /// The last swiped card and game, stored by SwipeFinished and read again by the Make Bet
        /// button in ShowOtherMarketOffer when a moved line is accepted.
        /// </summary>
        public EBCard mCard;
        public EBGame mGame;
        private Button mLogOutBtn;

        public ProgressBar mProg;
        public bool mShowCurrentBets = true;
        private Task<bool> mCheckData;

        private RelativeLayout mStartupLayout1, mStartupLayout2;
        private ISharedPreferences mPrefs;
        private int mAnimCount;

        /// <summary>
        /// Day whose games are loaded; getData formats it as yyyy-MM-dd, and the arrows move it by
        /// one or seven days.
        /// </summary>
        private DateTime date;
        private TextView mDateText;
        private ImageView mRightArrow;
        private ImageView mLeftArrow;
        private TextView mNoGamestext;

        private TextView mStartUpValues_1;
        private TextView mStartUpValues_2;

        private ISport sport;

        private FirebaseAnalytics mFirebaseAnalytics;

        public MainGamesFragment() { }

        /// <summary>
        /// Camel-case serializer settings, used only for the data handed to the tutorial fragment.
        /// </summary>
        private static readonly JsonSerializerSettings DefaultSerializerSettings = new JsonSerializerSettings
        {
            ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
        };

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Log.Debug(Class.SimpleName, "OnCreate");
            mPrefs = PreferenceManager.GetDefaultSharedPreferences(Activity);
            Log.Info(Class.SimpleName, $"shouldShowAnimation set to {mIsFirstVisit}");

            //get firebaseanalytics
            mFirebaseAnalytics = FirebaseAnalytics.GetInstance(Activity);

            //record log
            var bundle = new Bundle();
            bundle.PutString(FirebaseAnalytics.Param.ItemName, "MainGames");
            mFirebaseAnalytics.LogEvent(FirebaseAnalytics.Event.SelectContent, bundle);

            // The ShouldReloadMainFragment preference is true from creation until OnViewCreated
            // sets it false, and OnDestroy sets it true again; Commit writes it synchronously.
            mPrefs.Edit().PutBoolean("ShouldReloadMainFragment", true).Commit();

            // On first creation NewInstance has already set sport; after the system recreates the
            // fragment it is null, so it is looked up from the id kept in Arguments.
            sport ??= DataManager.Manager.GetSport(Arguments.GetInt(SPORT_ID_KEY));
            date = System.DateTime.Now;
            // Before the season has begun, the first load shows the season's start day instead of
            // today.
            if (date < sport.SeasonStart)
            {
                date = sport.SeasonStart;
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.FragmentMainScreenOdds, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            Log.Debug(Class.SimpleName, "OnViewCreated");

            mCurrentGamesRecyclerView = (RecyclerView)view.FindViewById(Resource.Id.main_screen_recyclerview_games);
            mStartUpValues_1 = (TextView)view.FindViewById(Resource.Id.startup_text_line);
            mStartUpValues_2 = (TextView)view.FindViewById(Resource.Id.startup_text_line2);
            mStartupLayout1 = (RelativeLayout)view.FindViewById(Resource.Id.startup_layout);
            mStartupLayout2 = (RelativeLayout)view.FindViewById(Resource.Id.startup_layout_2);
            mProg = (ProgressBar)view.FindViewById(Resource.Id.matchup_progress);
            mDateText = (TextView)view.FindViewById(Resource.Id.date);
            mNoGamestext = (TextView)view.FindViewById(Resource.Id.fragment_main_screen_no_games);
            mRightArrow = (ImageView)view.FindViewById(Resource.Id.main_screen_txt_view_right);
            mLeftArrow = (ImageView)view.FindViewById(Resource.Id.main_screen_txt_vew_left);

            // The layout manager is null until setupAdapter runs, so layout passes before then do
            // nothing; the listener stays until a pass finds row 0 or row 1.
            mCurrentGamesRecyclerView.ViewTreeObserver.AddOnGlobalLayoutListener(this);
            mPrefs.Edit().PutBoolean("ShouldReloadMainFragment", false).Commit();
        }

        public override void OnResume()
        {
            base.OnResume();
            // Redraws any existing rows at once, while the fresh load started below is still
            // running.
            mCurrentGamesAdapter?.NotifyDataSetChanged();
            // Handlers are added here and removed in OnPause, so resuming again does not stack
            // them and make one tap start several loads.
            mRightArrow.Click += OnClickNextDate;
            mLeftArrow.Click += OnClickPreviousDate;
            UpdateDateLabel();
            // Loads run off the UI thread; the lock queues them behind any load still running.
            Task.Run(() => { lock (mLoadLock) return getData(); });
        }

        public override void OnPause()
        {
            base.OnPause();
            mRightArrow.Click -= OnClickNextDate;
            mLeftArrow.Click -= OnClickPreviousDate;
        }

        private void SetNoGamesText()
        {
            // Called from getData's worker thread, so view changes are posted to the UI thread.
            // The text shows only when mCleanData is null; an empty list hides it.
            Activity.RunOnUiThread(() =>
            {
                if (mCurrentGamesRecyclerView.Visibility == ViewStates.Visible)
                {
                    mNoGamestext.Visibility = mCleanData == null ? ViewStates.Visible : ViewStates.Gone;
                }
            });

        }


        public void OnGlobalLayout()
        {
            try
            {

                // Number of startup animation ends recorded so far; any value above zero halves
                // the durations below.
                var animationCount = PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context).GetInt(Constants.ANIMATION_VIEW_COUNT, 0);

                // FindViewByPosition returns null until that row has been laid out, and the
                // null-conditional covers a layout manager that doesn't exist yet.
                if (mCurrentGamesLayoutManager?.FindViewByPosition(0) != null)
                {
                    var heightInPixels = mCurrentGamesLayoutManager.FindViewByPosition(0).Height;
                    var cur_holder = mCurrentGamesRecyclerView.GetChildViewHolder(mCurrentGamesLayoutManager.FindViewByPosition(0)) as MainGameAdapterViewHolder;
                    mStartUpValues_1.Text = GetBetValue(cur_holder, true);
                    mStartupLayout1.SetMinimumHeight(heightInPixels);
                    mDateText.Visibility = ViewStates.Visible;
                    mRightArrow.Visibility = ViewStates.Visible;
                    mLeftArrow.Visibility = ViewStates.Visible;
                    mCurrentGamesRecyclerView.SetBackgroundResource(Resource.Color.primary_background);
                    mStartupLayout1.Visibility = ViewStates.Visible;
                    var view = mCurrentGamesLayoutManager.FindViewByPosition(0);
                    var translate = AnimationUtils.LoadAnimation(Activity, Resource.Animation.startup_translate_away_from_view_1);
                    // Halving applies after the first recorded view, e.g. a 600 ms translate then
                    // runs in 300 ms.
                    if (animationCount > 0)
                    {
                        translate.Duration = translate.Duration / 2;
                    }

                    view?.StartAnimation(translate);
                    // Removed once row 0 is seen; the row 1 block below still runs in this same
                    // call.
                    mCurrentGamesRecyclerView.ViewTreeObserver.RemoveOnGlobalLayoutListener(this);
                }

                if (mCurrentGamesLayoutManager?.FindViewByPosition(1) != null)
                {
                    var heightInPixels = mCurrentGamesLayoutManager.FindViewByPosition(1).Height;
                    var cur_holder = mCurrentGamesRecyclerView.GetChildViewHolder(mCurrentGamesLayoutManager.FindViewByPosition(1)) as MainGameAdapterViewHolder;
                    mStartUpValues_2.Text = GetBetValue(cur_holder, false);
                    mStartupLayout2.SetMinimumHeight(heightInPixels);
                    mStartupLayout2.RequestLayout();
                    mCurrentGamesRecyclerView.SetBackgroundResource(Resource.Color.primary_background);
                    mStartupLayout2.Visibility = ViewStates.Visible;
                    var view = mCurrentGamesLayoutManager.FindViewByPosition(1);
                    var animation =
                        AnimationUtils.LoadAnimation(Activity, Resource.Animation.startup_translate_away_from_view_2) as AnimationSet;
                    // The listener goes on each child of the set, not on the set, so
                    // OnAnimationEnd runs once per child; row 0's translate gets no listener.
                    foreach (var a in animation.Animations)
                    {
                        a.SetAnimationListener(this);
                    }
                    if (animationCount > 0)
                    {
                        animation.Duration = animation.Duration / 2;
                    }

                    view?.StartAnimation(animation);
                    mCurrentGamesRecyclerView.ViewTreeObserver.RemoveOnGlobalLayoutListener(this);
                }
            }
            catch (Exception e)
            {
                // The exception is logged instead of propagating out of the layout callback.
                IxroRia.Analytics.EventLogger.Logger.logEvent(Logging.GetStackTrace(e, Class.SimpleName));

            }
        }

        public void OnAnimationEnd(Animation animation)
        {
            //After animation, hide the start up views.
            if (animation.StartOffset == 0)
            {
                mStartupLayout1.Visibility = ViewStates.Gone;
                mStartupLayout2.Visibility = ViewStates.Gone;
                animation.SetAnimationListener(null);
            }
            animation.StartOffset = 0;
            var prefs = PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);
            var currentCount = prefs.GetInt(Constants.ANIMATION_VIEW_COUNT, 0);
            // Apply stores the count asynchronously; OnGlobalLayout reads it the next time the
            // overlays appear.
            prefs.Edit().PutInt(Constants.ANIMATION_VIEW_COUNT, currentCount + 1).Apply();
        }

        public void OnAnimationRepeat(Animation animation)
        {
            // Clears the offset so that each repeat starts without delay.
            animation.StartOffset = 0;
        }

        public void OnAnimationStart(Animation animation)
        {
        }
        private void OnItemClick(object sender, int position)
        {
            // The preferred sport is recorded even for sport id 10, which then returns without
            // opening details.
            DataManager.Manager.PreferredSport = sport;
            if (sport.Id == 10L)
            {
                return;
            }
            // The game goes to the detail screen as JSON in the navigation bundle under
            // GAME_DATA_KEY.
            string jsonData = JsonConvert.SerializeObject(mCleanData[position]);
            GameDetailFragment.NewInstance(jsonData);
            Bundle bundle = new Bundle();
            bundle.PutString(GameDetailFragment.GAME_DATA_KEY, jsonData);
            Navigation.FindNavController(View).Navigate(Resource.Id.gameDetailFragment, bundle);
        }

        // loads all data and sets up adapters
        private bool getData()
        {

            // getData runs on a worker thread, so this and every other view change here are posted
            // to the UI thread.
            Activity.RunOnUiThread(() => mProg.Visibility = ViewStates.Visible);

            // Credentials are read up front for the re-login that follows a failed fetch.
            var username = SettingsManager.Read<string>("USERNAME");
            var password = SettingsManager.Read<string>("PASSWORD");

            //update bets...
            Task.Run(() => DataManager.Manager.updateUnresolvedBets()).Wait();
            //...get bets.
            var betTask = Task.Run(() => DataManager.Manager.getBets($"sports/{sport.Hashtag.ToLower()}/games", date.ToString("yyyy-MM-dd")));
            // For sport id 2, pitcher projections load on this thread while betTask runs.
            if (sport.Id == 2) getPitchers();
            mBetData = betTask.Result;
            // Any status other than 200 triggers one refresh: a new token, a login when both
            // credentials are stored, and a second fetch whose result is kept whatever its status.
            if (mBetData.status != 200L)
            {
                DataManager.Manager.obreRaUser = Task.Run(() => Utils.getObreRaToken()).Result;
                if (username != null && password != null)
                {
                    Task.Run(() => _authUtils.login(username, password)).Wait();
                }

                betTask = Task.Run(() => DataManager.Manager.getBets($"sports/{sport.Hashtag.ToLower()}/games", date.ToString("yyyy-MM-dd")));

                if (sport.Id == 2) getPitchers();

                mBetData = betTask.Result;
            }


            // When the response has no games list, mCleanData becomes null, which SetNoGamesText
            // treats as no games and the adapter receives as is.
            if (mBetData?.data?.games != null)
            {
                mCleanData = mBetData.data.games;
                SetNoGamesText();
                Log.Debug(Class.SimpleName, "Data present, populating adapter");
            }
            else
            {
                mCleanData = null;
                SetNoGamesText();
                Log.Debug(Class.SimpleName, "Data not present, adapter is empty");
            }
            // With no Activity, the adapter isn't rebuilt.
            Activity?.RunOnUiThread(setupAdapter);

            return true;

        }

        /// <summary>
        /// Fetches projections with the "mlb-pitcher" key for the sport with id 2, using an empty
        /// array when the result is null, adds them to mOptimalList and runs cleanOptimal.
        /// Exceptions are written to the console and rethrown into the calling load task.
        /// </summary>
        private void getPitchers()
        {
            try
            {

                var baseball = DataManager.Manager.GetSport(2L);
                var baseballPit = Task.Run(() => DataManager.Manager.UpdateProjections(baseball, "mlb-pitcher")).Result ?? new ILegacyProjection[] { };
                if (mOptimalList != null)
                {
                    mOptimalList?.AddRange(baseballPit);
                    cleanOptimal();

                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }

        }

        /// <summary>
        /// Filters a copy, not mOptimalList itself, so the list is never changed while it is being
        /// enumerated. Nulls and projections with no salary for the preferred site are dropped; the
        /// rest get ptsPerSalary, projection and deviationFloat for that site. The copy then
        /// replaces mOptimalList.
        /// </summary>
        public void cleanOptimal()
        {
            List<ILegacyProjection> remove = new List<ILegacyProjection>();
            List<ILegacyProjection> optimal = mOptimalList.ToList();
            foreach (ILegacyProjection p in optimal)
            {

                if (p == null)
                {
                    remove.Add(p);
                    continue;
                }


                if (p.schedule.GetSalary(DataManager.Manager.PreferredSite.Id) == null)
                {
                    remove.Add(p);
                    continue;
                }
                p.ptsPerSalary = p.getPtsPerSalary(DataManager.Manager.PreferredSite.Id);
                p.projection = p.getProjection(DataManager.Manager.PreferredSite.Id);
                p.deviationFloat = p.getDeviationFloat(DataManager.Manager.PreferredSite.Id);
            }
            // Removals happen after the loop, since removing from optimal inside the foreach would
            // break its enumeration.
            foreach (ILegacyProjection p in remove)
            {
                optimal.Remove(p);
            }

            mOptimalList = optimal;
        }

        /// <summary>
        /// This must run on the UI thread. Each call builds a new adapter, layout manager and
        /// ItemTouchHelper for the current mCleanData, which may be null, and detaches the
        /// previous ItemTouchHelper.
        /// </summary>
        private void setupAdapter()
        {
            Log.Debug(Class.SimpleName, "setupAdapter");

            mCurrentGamesAdapter = new MainGameAdapter(this, mCleanData, sport);
            // Only the new adapter is subscribed; the old one is dropped along with its handler.
            mCurrentGamesAdapter.ItemClick += OnItemClick;
            mCurrentGamesRecyclerView.SetAdapter(mCurrentGamesAdapter);
            mCurrentGamesLayoutManager = new LinearLayoutManager(Activity);
            mCurrentGamesRecyclerView.SetLayoutManager(mCurrentGamesLayoutManager);

            var callback = new EBTouchHelper.EBTouchHelper(Activity, sport);
            // Routes each finished swipe to SwipeFinished on this fragment.
            callback.swipeCallback = this;
            touchHelper?.AttachToRecyclerView(null);
            touchHelper = new ItemTouchHelper(callback);
            touchHelper.AttachToRecyclerView(mCurrentGamesRecyclerView);
            mProg.Visibility = ViewStates.Gone;
        }

        //runs when swipe bet is made
        public async void SwipeFinished(int pos, EBCard card, EBMarket firstBet, EBMarket secondBet, EBGame game, int direction)
        {
            try
            {
                mCard = card;
                mGame = game;

                Activity.RunOnUiThread(() => mProg.Visibility = ViewStates.Visible);
                if (Utils.isUserLoggedin())
                {
                    switch (direction)
                    {
                        case ItemTouchHelper.Right:
                            var returnStatus = await Task.Run(() => Utils.CreatePick(firstBet, mCard, mGame));
                            if (returnStatus != null)
                            {
                                if (returnStatus.market != null) //market has been updated
                                {
                                    ShowOtherMarketOffer(returnStatus.market, pos);

                                }
                                else if (returnStatus.status == 200)
                                {
                                    mCurrentGamesAdapter?.NotifyItemChanged(pos);

                                }
                                else
                                {
                                    showErrorMessage(returnStatus.message);
                                }
                            }
                            else
                            {
                                mCurrentGamesAdapter?.NotifyItemChanged(pos); //!no return so just notify of change
                            }

                            break;
                        case ItemTouchHelper.Left:
                            var errMsg = await Task.Run(() => Utils.CreatePick(secondBet, mCard, mGame));
                            if (errMsg != null)
                            {
                                if (errMsg.market != null)
                                {
                                    ShowOtherMarketOffer(errMsg.market, pos);

                                }
                                else if (errMsg.status == 200)
                                {
                                    mCurrentGamesAdapter?.NotifyItemChanged(pos);

                                }
                                else
                                {
                                    showErrorMessage(errMsg.message);
                                }
                            }
                            else
                            {
                                mCurrentGamesAdapter?.NotifyItemChanged(pos); //!no return so just notify of change
                            }

                            break;
                    }
                }
                else
                {
                    Toast.MakeText(Activity, "user is not logged in", ToastLength.Short)
                        .Show();

                    AlertDialog dialog = null;
                    var builder = new AlertDialog.Builder(Activity);
                    builder.SetTitle("");
                    builder.SetMessage("You must be logged in to make picks.");
                    builder.SetPositiveButton("Login", (sender, args) =>
                    {
                        var intent = new Intent(Activity, typeof(MainActivity));
                        StartActivity(intent);
                    });

                    builder.SetNegativeButton("Cancel", (sender, args) => dialog?.Dismiss());
                    dialog = builder.Create();
                    dialog.Show();
                }
            }
            catch (Exception e)
            {
                IxroRia.Analytics.EventLogger.Logger.logEvent(Logging.GetStackTrace(e, this.Class.SimpleName));
                showErrorMessage("Bet could not be made at this time");
            }
            // Runs after every branch, including the error path: hides the spinner, redraws all
            // rows, and may show the tutorial.
            Activity.RunOnUiThread(() => mProg.Visibility = ViewStates.Gone);

            mCurrentGamesAdapter?.NotifyDataSetChanged();

            if (SettingsManager.Read<bool>("SHOW_TUTORIAL"))
            {
                // The tutorial receives the swiped game and card as camel-case JSON.
                var tutorialFragment = new SharpBetTutorialFragment(JsonConvert.SerializeObject(new EBMyBetData { thisGame = game, thisBet = card }, DefaultSerializerSettings));
                Activity.SupportFragmentManager.BeginTransaction().Add(Resource.Id.main_content, tutorialFragment).AddToBackStack(null)
                    .Commit();
            }


        }

        /// <summary>
        /// Offers the moved line. Make Bet places a pick on the new market with the stored mCard
        /// and mGame; if the line has moved again, this method calls itself, so offers repeat until
        /// a pick goes through, fails or is cancelled. The dialog is built inside RunOnUiThread, so
        /// callers need not be on the UI thread.
        /// </summary>
        private void ShowOtherMarketOffer(EBMarket market, int pos)
        {
            AlertDialog dialog = null;
            var builder = new AlertDialog.Builder(Activity);
            builder.SetTitle("Market Changed");
            builder.SetMessage("Market has moved. Would you like to take " + market?.line + "?");
            builder.SetPositiveButton("Make Bet", async (sender, args) =>
            {
                var task1 = Task.Run(() => Utils.CreatePick(market, mCard, mGame));
                Activity.RunOnUiThread(() => mProg.Visibility = ViewStates.Visible);
                var returnStatus = await task1;
                Activity.RunOnUiThread(() => mProg.Visibility = ViewStates.Gone);
                if (returnStatus != null)
                {
                    if (returnStatus.market != null)
                    {
                        ShowOtherMarketOffer(returnStatus.market, pos);
                    }
                    else if (returnStatus.status == 200)
                    {
                        mCurrentGamesAdapter?.NotifyItemChanged(pos);
                    }
                    else
                    {
                        showErrorMessage(returnStatus.message);
                    }
                }
                else
                {
                    mCurrentGamesAdapter?.NotifyItemChanged(pos); //!no return so we just call for change
                }
            });
            builder.SetNegativeButton("Cancel", (sender, args) => dialog?.Dismiss());
            Activity.RunOnUiThread(() =>
            {
                dialog = builder.Create();
                dialog.Show();
            });
        }
        public override void OnDestroyView()
        {
            base.OnDestroyView();
            Log.Debug(Class.SimpleName, "OnDestroyView");
        }

        /// <summary>
        /// Builds and shows the dialog directly, so the caller must be on the UI thread. alert is
        /// assigned before the dialog is shown, so the Ok handler never sees it null.
        /// </summary>
        private void showErrorMessage(string message = null)
        {
            AlertDialog alert = null;
            var builder = new AlertDialog.Builder(Activity);
            builder.SetTitle("Error");
            builder.SetMessage(message);
            builder.SetNeutralButton("Ok", (sender, args) => alert.Dismiss());
            alert = builder.Create();
            alert.Show();
        }


        public override void OnDestroy()
        {
            base.OnDestroy();
            Log.Debug(Class.SimpleName, "OnDestroy");
            // Drops the loaded games and sets the reload preference back to true.
            mCleanData?.Clear();
            mCleanData = null;
            mPrefs.Edit().PutBoolean("ShouldReloadMainFragment", true).Commit();
        }

        public void OnClickNextDate(object sender, EventArgs args)
        {
            // Sport ids 1 and 7 step a week at a time, e.g. from one Saturday to the next; all
            // other sports step one day.
            if (sport.Id == 1L || sport.Id == 7L)
            {
                date = date.AddDays(7);
            }
            else
            {
                date = date.AddDays(1);
            }
            UpdateDateLabel();
            // The label is updated before the load starts. Each tap queues its own load on
            // mLoadLock, and a load reads date when it runs, so a quick series of taps ends on the
            // last date chosen.
            mStartupLayout1.Visibility = ViewStates.Gone;
            Task.Run(() => { lock (mLoadLock) return getData(); });
        }
        public void OnClickPreviousDate(object sender, EventArgs args)
        {
            // Mirrors OnClickNextDate, going back seven days for sport ids 1 and 7 and one day for
            // the rest.
            if (sport.Id == 1L || sport.Id == 7L)
            {
                date = date.AddDays(-7);
            }
            else
            {
                date = date.AddDays(-1);
            }
            UpdateDateLabel();
            mStartupLayout1.Visibility = ViewStates.Gone;
            Task.Run(() => { lock (mLoadLock) return getData(); });
        }

        private void UpdateDateLabel()
        {
            // Sport ids 1 and 7 show "Week" plus the number that getSportWeekFromDate gives for
            // the date, and need sport to be a concrete Sport for the cast; other sports show
            // abbreviated weekday, month and two-digit day.
            if (sport.Id == 1L || sport.Id == 7L)
            {
                var week = DataManager.Manager.getSportWeekFromDate(date, (Sport)sport);
                Activity.RunOnUiThread(() => mDateText.Text = "Week " + week);
            }
            else
            {
                Activity.RunOnUiThread(() => mDateText.Text = date.ToString("ddd MMM dd"));
            }
        }
        /// <summary>
        /// Returns "" and leaves the holder unchanged when there are fewer than two markets. If the
        /// first market's team is the home team, the two markets swap, so market is the other one.
        /// Both are stored on the holder as firstBet and secondBet. isHome true gives market's
        /// text, or the away_team and away_line text for sports other than ids 1, 3 and 7.
        /// </summary>
        private string GetBetValue(RecyclerView.ViewHolder viewHolder, bool isHome)
        {
            MainGameAdapterViewHolder cur_holder = (MainGameAdapterViewHolder)viewHolder;
            string startTextValue = "";
            EBMarket market = cur_holder.myBet.markets.ElementAtOrDefault(0);
            EBMarket oppMarket = cur_holder.myBet.markets.ElementAtOrDefault(1);

            if (cur_holder.myBet.markets.Count >= 2)
            {
                if (market.team != null && market.team.id == cur_holder.ebGame.home.id)
                {
                    market = cur_holder.myBet.markets[1];
                    oppMarket = cur_holder.myBet.markets[0];
                }

                cur_holder.firstBet = market;
                cur_holder.secondBet = oppMarket;
                if (sport.Id == 1L || sport.Id == 3L || sport.Id == 7L)
                {
                    string theCurrOppValue;
                    // A value without a minus sign gets a plus prefix, so 3.5 becomes "+3.5" and 0
                    // becomes "+0", while -3.5 stays as it is.
                    if (!oppMarket.value.ToString().Contains("-"))
                    {
                        theCurrOppValue = "+" + oppMarket.value;
                    }
                    else
                    {
                        theCurrOppValue = oppMarket.value.ToString();
                    }
                    string theCurrValue;
                    if (!market.value.ToString().Contains("-"))
                    {
                        theCurrValue = "+" + market.value;
                    }
                    else
                    {
                        theCurrValue = market.value.ToString();
                    }
                    if (isHome == true)
                    {
                        startTextValue = "Take\n" + market.team?.hashtag + " " + theCurrValue + "\n" + market.payout;
                    }
                    else
                    {
                        startTextValue = "Take\n" + oppMarket?.team?.hashtag + " " + theCurrOppValue + "\n" + oppMarket.payout;
                    }
                }
                else
                {
                    if (isHome)
                    {
                        startTextValue = "Take\n" + cur_holder.away_team.Text + " " + cur_holder.away_line.Text;
                    }
                    else
                    {
                        startTextValue = "Take\n" + cur_holder.home_team.Text + " " + cur_holder.home_line.Text;
                    }
                }
            }
            return startTextValue;
        }
    }
}
