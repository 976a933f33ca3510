/*
 * Lists a user's bets in a RecyclerView and lets a popup menu switch between all resolved bets,
 * the current winning streak, unresolved bets, or resolved bets after a preferred sport is chosen.
 * A menu choice first sets three flags and the selector text, then starts a load. Each load
 * fetches on a thread-pool thread, flattens each game's cards into one row per card, sorts the
 * rows by game date and installs a fresh adapter and layout manager. Every load checks the
 * selector text or a flag before touching the list, so a load replaced by a later choice is
 * dropped. The fetch helpers retry once after getting a new token and logging in again with stored
 * credentials, and SetRecordText picks the summary label from the same flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using IxroRia.Analytics;
using IxroRia.CrashInfo;
using IxroRia.Utilities;
using JallaTra.Core.Models;
using Newtonsoft.Json;

namespace IxroRia.UserProfile
{
    public class UserBetsFragment : Fragment
    {
        private RecyclerView mRecyclerView;
        private GameDetailAdapter mAdapter;
        private RecyclerView.LayoutManager mLayoutManager;
        private TextView mSportSelector;
        /// <summary>
        /// The profile owner whose bets are loaded; when Android recreates the fragment,
        /// OnCreateView restores it from the arguments.
        /// </summary>
        private EBUser mUser;
        private TextView mRecordText;

        /// <summary>
        /// The menu handler sets these so that at most one is true. getResolved also overwrites
        /// currentAll, and getBets overwrites currentStreak from its lockbets argument.
        /// </summary>
        private bool currentAll = true;
        private bool currentStreak = false;
        private bool currentUnresolved = false;

        /// <summary>
        /// Used only on the retry path, to read the stored USERNAME and PASSWORD and log in again
        /// after a non-200 response.
        /// </summary>
        private SettingsManager _settingsManager = new SettingsManager();
        private AuthUtils _authUtils = new AuthUtils();

        public static readonly string CURRENT_SPORT_KEY = "CURRENT_SPORT_KEY";

        /// <summary>
        /// The fragment needs the user passed in. It is also kept as JSON in the arguments, from which
        /// a fragment that Android recreates with the parameterless constructor reads it back.
        /// </summary>
        public UserBetsFragment(EBUser user)
        {
            mUser = user;
            Arguments = new Android.OS.Bundle();
            Arguments.PutString(UserProfileActivity.USER_KEY, JsonConvert.SerializeObject(user, UserProfileActivity.DefaultSerializerSettings));
        }

        public UserBetsFragment()
        {
        }

        public override View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container,
            Android.OS.Bundle savedInstanceState)
        {
            // ??= keeps a user passed to the constructor and deserializes only when the fragment
            // was recreated through the empty constructor.
            mUser ??= JsonConvert.DeserializeObject<EBUser>(Arguments.GetString(UserProfileActivity.USER_KEY), UserProfileActivity.DefaultSerializerSettings);
            return inflater.Inflate(Resource.Layout.layout_recyclerview, container, false);
        }

        public override void OnViewCreated(View view, Android.OS.Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            mRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerview_header);
            mSportSelector = view.FindViewById<TextView>(Resource.Id.my_bets_sport_selector);
            // Starts on ALL to match the initial flags and the first load below.
            mSportSelector.Text = "ALL";
            mRecordText = view.FindViewById<TextView>(Resource.Id.recordText);
            var menu = new PopupMenu(Activity, mSportSelector);
            // All items share item id 0, so the click handler tells them apart by title, and tells
            // sports apart by Order. The three fixed entries take orders 0 to 2, and sports follow
            // from 3 in the order of the Sports list.
            menu.Menu.Add(0, 0, 0, "ALL");
            menu.Menu.Add(0, 0, 1, "STREAK");
            menu.Menu.Add(0, 0, 2, "UNRESOLVED");
            var i = 3;
            foreach (Sport sport in DataManager.Manager.Sports)
            {
                menu.Menu.Add(0, 0, i, sport.Name);
                i += 1;
            }

            menu.MenuItemClick += SportSelectClickEvent;

            mSportSelector.Click += (sender, args) => { menu.Show(); };
            view.FindViewById<ImageView>(Resource.Id.my_bets_sport_selector_arrow).Click += (sender, args) => { menu.Show(); };
            // The first load runs with currentAll still true, so the label shows the All record.
            getResolved(1, currentAll);
        }

        private async void getResolved(int page = 1, bool all = false)
        {
            try
            {
                // Stored before fetching because SetRecordText, on the UI thread, reads currentAll
                // to choose the All label over the sport label.
                currentAll = all;
                // Captured now and compared on the UI thread later; a different text means the
                // user picked another entry in the meantime.
                var choice = mSportSelector.Text;
                // getBets blocks on network calls and may retry, so it runs on the thread pool. It
                // returns null when the user has no groups or it failed, which leaves myBets
                // empty.
                var resolvedBets = await Task.Run(() => getBets(page, currentAll));
                var myBets = new List<EBMyBetData>();
                if (resolvedBets?.data != null)
                    foreach (var game in resolvedBets.data.games)
                    {
                        // One row per card, each paired with its game so the adapter can show the
                        // game details.
                        myBets.AddRange(game.cards.Select(card => new EBMyBetData { thisBet = card, thisGame = game }));
                    }

                // Newest game first. DateTime.Parse throws on an unparsable date, which lands in
                // the catch below and leaves the list unchanged.
                myBets = myBets.OrderByDescending(arg => DateTime.Parse(arg.thisGame.date)).ToList();
                // Exceptions thrown inside this lambda are not caught by the surrounding try,
                // because the lambda runs later on the UI thread.
                Activity.RunOnUiThread(() =>
                {
                    // A later menu choice has replaced this load.
                    if (mSportSelector.Text != choice) return;
                    EBRecord record = null;
                    if (resolvedBets?.data != null)
                    {
                        if (mUser?.records != null && mUser.records.Count > 0)
                        {
                            record = mUser.records[0];
                        }
                    }
                    
                    // The summary comes from the user record the server returned, not from mUser.
                    // When none is returned, the label keeps its previous text.
                    if (resolvedBets?.data?.user?.records != null && resolvedBets.data.user.records.Count > 0)
                    {
                        var userResolvedRecord = resolvedBets.data.user.records[0];
                        SetRecordText(userResolvedRecord);
                    }

                    // Each load replaces the adapter and layout manager. The resolved and streak
                    // views pass true here, while unresolved passes false.
                    mAdapter = new GameDetailAdapter(Activity, myBets, true);
                    mRecyclerView.SetAdapter(mAdapter);
                    mLayoutManager = new LinearLayoutManager(Activity, LinearLayoutManager.Vertical, false);
                    mRecyclerView.SetLayoutManager(mLayoutManager);
                });
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                EventLogger.Logger.logEvent(Logging.GetStackTrace(e, Class.SimpleName));
            }
        }

        private void GetUnresolved()
        {
            try
            {
                // Called from a thread-pool task, so these blocking calls stay off the UI thread.
                var unresolved = DataManager.Manager.getUnresolvedBets(mUser.id);
                // On any non-200 status the method fetches a new token, logs in again if both
                // stored credentials exist, and asks once more. The second response is used
                // whatever its status.
                if (unresolved.status != 200)
                {
                    DataManager.Manager.obreRaUser = Task.Run(Utils.getObreRaToken).Result;
                    var username = _settingsManager.Read<string>("USERNAME");
                    var password = _settingsManager.Read<string>("PASSWORD");
                    if (username != null && password != null)
                        Task<bool>.Run(() => _authUtils.login(username, password)).Wait();
                    unresolved = DataManager.Manager.getUnresolvedBets(mUser.id);
                }

                var myBets = new List<EBMyBetData>();
                if (unresolved?.data != null)
                    myBets.AddRange(unresolved.data.games.SelectMany(game => game.cards,
                        (game, card) => new EBMyBetData { thisBet = card, thisGame = game }));
                // Oldest first, the reverse of the resolved views, so the earliest pending game
                // comes first.
                myBets = myBets.OrderBy(arg => DateTime.Parse(arg.thisGame.date)).ToList();
                Activity.RunOnUiThread(() =>
                {
                    // A later menu choice has replaced this load.
                    if (!currentUnresolved) return;
                    mAdapter = new GameDetailAdapter(Activity, myBets, false);
                    mRecyclerView.SetAdapter(mAdapter);
                    mLayoutManager = new LinearLayoutManager(Activity, LinearLayoutManager.Vertical, false);
                    mRecyclerView.SetLayoutManager(mLayoutManager);
                    // With currentUnresolved true, SetRecordText hides the label, so the null
                    // record is never read.
                    SetRecordText(null);
                });
            }
            catch (Exception e)
            {
                EventLogger.Logger.logEvent(Logging.GetStackTrace(e, Class.SimpleName));
            }
        }

        /// <summary>
        /// Label example: under ALL, a record with correct 12, incorrect 8 and net 4 gives "All
        /// (12-8) 4". With a null record, each ?. part is null and concatenates as empty text,
        /// giving "All (-) ".
        /// </summary>
        private void SetRecordText(EBRecord record)
        {
            try
            {
                mRecordText.Visibility = ViewStates.Visible;
                // currentAll is checked first; STREAK sets it to false so the streak label shows.
                if (currentAll)
                {
                    mRecordText.Text = "All (" + record?.correct + "-" + record?.incorrect + ") " + record?.net;
                } else if (currentStreak)
                {
                    // The streak label ignores the record argument and reads the first entry of
                    // mUser.streak, always showing zero losses.
                    if (mUser.streak != null)
                    {
                        mRecordText.Text = "Streak (" + mUser.streak[0].correct + "- 0) " + mUser.streak[0].net;
                    }
                } else if (currentUnresolved)
                {
                    mRecordText.Visibility = ViewStates.Gone;
                } else
                {
                    // Reached after a sport choice, which cleared all three flags; the prefix is
                    // the preferred sport's hashtag in upper case.
                    mRecordText.Text = DataManager.Manager.PreferredSport.Hashtag.ToUpper() + " (" + record?.correct + "-" + record?.incorrect + ") " + record?.net;
                }
            }
            catch (Exception e)
            {
                EventLogger.Logger.logEvent(Logging.GetStackTrace(e, Class.SimpleName));
            }
        }

        /// <summary>
        /// Takes resolved bets fetched with lockbets set, newest first, and keeps them until the
        /// first bet that has a losing pick. After the await it touches views directly, relying on
        /// resuming on the UI thread that ran the menu handler.
        /// </summary>
        private async void getStreakData()
        {
            var choice = mSportSelector.Text;
            var data = await Task.Run(() => getBets(1, true, true));
            // A later menu choice has replaced this load.
            if (mSportSelector.Text != choice) return;
            var myBets = new List<EBMyBetData>();
            if (data?.data != null && data.data.games != null)
                myBets.AddRange(data.data?.games.SelectMany(game => game.cards,
                    (game, card) => new EBMyBetData { thisBet = card, thisGame = game }));
            myBets = myBets.OrderByDescending(arg => DateTime.Parse(arg.thisGame.date)).ToList();
            // These locals shadow the field currentStreak, so the bool field is not changed here.
            // They count picks with a positive result and picks with a zero result.
            var currentStreak = 0;
            var oppCurrentStreak = 0;
            var foundLoss = false;
            var keptBets = new List<EBMyBetData>();
            foreach (var myBet in myBets)
            {
                // Walks every pick of every market that has picks. Example, newest first: A has
                // results +1 and 0, B has +1, C has -1. A and B are kept, and C and everything
                // older are dropped.
                foreach (var userPicks in myBet.thisBet.markets.Where(market => market.user_picks != null)
                    .Select(market => market.user_picks))
                {
                    foreach (var userPick in userPicks)
                    {
                        // break leaves only the loop over this market's picks. Later markets of
                        // the same bet are still walked, but foundLoss stays set and drops the
                        // whole bet below.
                        if (userPick.movement.result < 0)
                        {
                            foundLoss = true;
                            break;
                        }

                        if (userPick.movement.result > 0)
                        {
                            currentStreak += 1;
                            continue;
                        }

                        oppCurrentStreak += 1;
                    }
                }

                if (foundLoss)
                    break;

                keptBets.Add(myBet);
            }

            myBets = keptBets;
            // The adapter is created empty and filled through SetGames.
            mAdapter = new GameDetailAdapter(Activity, new List<EBMyBetData>(), true);
            mRecyclerView.SetAdapter(mAdapter);
            mLayoutManager = new LinearLayoutManager(Activity, LinearLayoutManager.Vertical, false);
            mRecyclerView.SetLayoutManager(mLayoutManager);
            mAdapter.SetGames(myBets);
            // The label changes only when the server returned a user record.
            if (data?.data?.user?.records == null) return;
            if (data.data.user.records.Count > 0)
            {
                var userResolvedRecord = data.data.user.records[0];
                SetRecordText(userResolvedRecord);
            }
        }

        private EBBetData getBets(int page = 1, bool all = false, bool lockbets = false)
        {
            // Marks whether this is the streak fetch. The method runs on the caller's thread-pool
            // thread, so this flag changes off the UI thread.
            currentStreak = lockbets;
            var betData = new EBBetData();
            try
            {
                // A user without groups is treated as not logged in: a dialog is posted to the UI
                // thread and null is returned.
                if (mUser.groups.Count > 0)
                {
                    // The first argument is always the literal "all"; page, lockbets and all come
                    // from the caller.
                    betData = DataManager.Manager.getResolvedBets("all", mUser.id, page, lockbets, all);
                    if (betData.status != 200)
                    {
                        // .Result blocks the calling thread until the token task finishes; the
                        // callers run this method off the UI thread.
                        DataManager.Manager.obreRaUser = Task.Run(Utils.getObreRaToken).Result;
                        var username = _settingsManager.Read<string>("USERNAME");
                        var password = _settingsManager.Read<string>("PASSWORD");
                        if (username != null && password != null)
                            Task<bool>.Run(() => _authUtils.login(username, password)).Wait();
                        betData = DataManager.Manager.getResolvedBets("all", mUser.id, page, lockbets, all);
                    }

                    return betData;
                }

                Activity.RunOnUiThread(() =>
                {
                    AndroidX.AppCompat.App.AlertDialog alertDialog = null;
                    var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
                    alert.SetTitle("You must be logged in to see my bets page.");
                    // The button handler captures alertDialog, which is assigned only after Show
                    // returns; the ?. covers the case where it is still null.
                    alert.SetPositiveButton("Ok", (senderAlert, args) => { alertDialog?.Dismiss(); });
                    alertDialog = alert.Show();
                });
                return null;
            }
            catch (Exception e)
            {
                EventLogger.Logger.logEvent(Logging.GetStackTrace(e, Class.SimpleName));
                // Any exception, including one raised during the retry, is logged and becomes
                // null, which the callers treat as having no bets.
                return null;
            }
        }

        private void SportSelectClickEvent(object sender, PopupMenu.MenuItemClickEventArgs e)
        {
            // The tapped item's title becomes the selector text, which each load captures to
            // detect a later choice.
            mSportSelector.Text = e.Item.TitleFormatted.ToString();
            switch (e.Item.TitleFormatted.ToString())
            {
                case "ALL":
                    currentAll = true;
                    currentStreak = false;
                    currentUnresolved = false;
                    getResolved(1, currentAll);
                    break;
                case "STREAK":
                    currentAll = false;
                    currentStreak = true;
                    currentUnresolved = false;
                    // getStreakData starts on the UI thread and awaits its own fetch, so it is
                    // called without Task.Run.
                    getStreakData();
                    break;
                case "UNRESOLVED":
                    currentAll = false;
                    currentStreak = false;
                    currentUnresolved = true;
                    // GetUnresolved posts its view changes back with RunOnUiThread.
                    Task.Run(() => { GetUnresolved(); });
                    break;
                default:
                    currentAll = false;
                    currentStreak = false;
                    currentUnresolved = false;
                    // Sports start at order 3, so Order minus 3 is the index into Sports: the
                    // first sport has order 3 and maps to index 0. This holds only while Sports
                    // keeps the order the menu was built from.
                    DataManager.Manager.PreferredSport = DataManager.Manager.Sports[e.Item.Order-3];
                    // all is false here, so the label uses the preferred sport's hashtag.
                    getResolved(1, false);
                    break;
            }
        }
    }

}
