/*
 * Shows the signed-in user's picks in three modes chosen from a popup: open bets, closed bets
 * filtered by sport and bet type, and lock bets. Each menu choice updates shared filter fields
 * (current_type, currentLock, currentAll, currentPage) and starts a worker task that fetches
 * through DataManager. When a fetch's status is not 200, the task renews the token, logs in again
 * with the stored credentials and retries once. Fetched games are flattened into one EBMyBetData
 * row per card and sorted by game date. Back on the UI thread, the win-loss label is written and
 * SetupAdapter replaces the RecyclerView adapter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;

using Android.Util;
using Android.Views;
using Android.Widget;
using Firebase.Analytics;
using JallaTra.Core.Data;
using JallaTra.Core.Models;
using SettingsManager = IxroRia.Classes.Data.SettingsManager;

namespace IxroRia.Classes.UI.MyBets
{
    /// <summary>
    /// The fetch paths cast Activity to TabActivity to renew the token and log in, so the fragment
    /// needs that activity as its host.
    /// </summary>
    public class MyBetsFragment : AndroidX.Fragment.App.Fragment
    {
        /// <summary>
        /// Supplies the stored USERNAME and PASSWORD for the silent re-login that follows a failed
        /// request.
        /// </summary>
        private readonly ISettingsManager SettingsManager = new SettingsManager();
        private EBBetData myData;
        /// <summary>
        /// Open bets handed in by whoever creates the fragment. When this list is non-empty,
        /// OnResume shows it without fetching.
        /// </summary>
        private List<EBMyBetData> myUnresolvedBets = new List<EBMyBetData>();
        
        private RecyclerView recyclerView;
        private RecyclerView.LayoutManager layoutManager;
        private GameDetailAdapter adapter;
        private List<EBGame> games;
        private ItemTouchHelper mItemTouchHelper;

        private TextView user_record;
        private Button open_closed_bets, sport_select, type_select;
        private LinearLayout open_closed_bets_container, sport_select_container, type_select_container;
        private ImageView open_closed_bets_arrow, sport_select_arrow, type_select_arrow;
        bool isClosedBets = false;
        /// <summary>
        /// Paging state. Every filter change puts it back to page 1 with more pages allowed.
        /// </summary>
        bool noMorePages = false;

        /// <summary>
        /// Bet type last chosen from the type menu, with null meaning all types. SetTypeButtonText
        /// maps it back to a button label.
        /// </summary>
        string current_bet_type = null;
        int currentPage = 1;
        /// <summary>
        /// Filter state shared by the menu handlers and the worker tasks. It holds the type string
        /// sent to the server, the lowercased sport hashtag, and whether all sports are included.
        /// When currentAll is false, DataManager.Manager.PreferredSport is the sport.
        /// </summary>
        string current_type = "all";
        string current_sport = "ALL";
        bool currentAll = true;
        bool currentLock = false;

        private ProgressBar mProgressBar;
        private FirebaseAnalytics mFirebaseAnalytics;

        /// <summary>
        /// Keeps the caller's list itself rather than a copy, so OnResume shows whatever that list
        /// holds at that time.
        /// </summary>
        public MyBetsFragment(List<EBMyBetData> myUnresolvedBets)
        {
            this.myUnresolvedBets = myUnresolvedBets;
        }

        /// <summary>
        /// Android uses this constructor when it recreates the fragment. The unresolved list then
        /// stays empty, and OnResume fetches open bets.
        /// </summary>
        public MyBetsFragment()
        {
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            mFirebaseAnalytics = FirebaseAnalytics.GetInstance(Activity);
            // The screen name is set on the UI thread.
            Activity.RunOnUiThread(() =>
            {
                mFirebaseAnalytics.SetCurrentScreen(Activity, "MyBets", "MyBets");
            });
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // attachToRoot is false because the fragment manager attaches the returned view
            // itself.
            View view = inflater.Inflate(Resource.Layout.my_bets_layout, container, false);

            recyclerView = view.FindViewById<RecyclerView>(Resource.Id.my_bets_recyclerview);
            user_record = view.FindViewById<TextView>(Resource.Id.user_record);
            open_closed_bets = view.FindViewById<Button>(Resource.Id.open_closed_bets);
            sport_select = view.FindViewById<Button>(Resource.Id.sport_select);
            type_select = view.FindViewById<Button>(Resource.Id.type_select);
            mProgressBar = view.FindViewById<ProgressBar>(Resource.Id.my_bets_progress);
            open_closed_bets_container = view.FindViewById<LinearLayout>(Resource.Id.open_closed_bets_select);
            sport_select_container = view.FindViewById<LinearLayout>(Resource.Id.sport_select_select);
            type_select_container = view.FindViewById<LinearLayout>(Resource.Id.type_select_select);
            open_closed_bets_arrow = view.FindViewById<ImageView>(Resource.Id.open_closed_bets_select_arrow);
            sport_select_arrow = view.FindViewById<ImageView>(Resource.Id.sport_select_select_arrow);
            type_select_arrow = view.FindViewById<ImageView>(Resource.Id.type_select_select_arrow);

            sport_select.Text = current_sport;
            // The filter buttons start invisible and still take up space. Closed and lock modes
            // make them visible, and open mode sets them to Gone.
            sport_select.Visibility = Android.Views.ViewStates.Invisible;
            type_select.Visibility = Android.Views.ViewStates.Invisible;

            open_closed_bets_container.Click += delegate 
            {
                // Each click builds a fresh popup, so handlers never pile up on a reused menu.
                PopupMenu menu = new PopupMenu(Activity, open_closed_bets_container);
                menu.Inflate(Resource.Menu.bet_type_popup);
                menu.Show();
                menu.MenuItemClick += (o, args) =>
                {
                    // Items are matched by their displayed title, so changing a title in the
                    // bet_type_popup resource stops its branch from running. The lock flag is set
                    // before each mode method runs.
                    if (args.Item.TitleFormatted.ToString() == "Open Bets")
                    {
                        Log.Debug(Class.SimpleName, "Open Bets selected");
                        currentLock = false;
                        showUnresolvedBets();
                    }
                    if (args.Item.TitleFormatted.ToString() == "Closed Bets")
                    {
                        currentLock = false;
                        showResolvedBets();
                    }
                    if (args.Item.TitleFormatted.ToString() == "Lock Bets")
                    {
                        currentLock = true;
                        showLockBets();
                    }
                };
            };

            sport_select_container.Click += delegate
            {
                PopupMenu menu = new PopupMenu(Activity, sport_select_container);
                // Every item has id 0, so the order value tells them apart. "ALL" is order 0 and
                // each sport is its index in DataManager.Manager.Sports plus one.
                menu.Menu.Add(0, 0, 0, "ALL");
                int i = 1;
                foreach (var sport in DataManager.Manager.Sports)
                {
                    menu.Menu.Add(0, 0, i, sport.Name);
                    i++;
                }
                menu.MenuItemClick += SportClickEvent;
                menu.Show();
            };

            type_select_container.Click += delegate
            {
                PopupMenu menu = new PopupMenu(Activity, type_select_container);
                menu.Inflate(Resource.Menu.game_type_popup);
                menu.MenuItemClick += BetTypeClickEvent;
                menu.Show();
            };


            return view;
        }

        /// <summary>
        /// Picks the first view each time the fragment resumes. A user with at least one group sees
        /// the list passed in, or freshly fetched open bets when that list is empty. Anyone else
        /// gets a login prompt.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            if (DataManager.Manager.obreRaUser.data.user.groups.Count > 0)
            {
                if (myUnresolvedBets != null && myUnresolvedBets.Count > 0)
                {
                    SetupAdapter(myUnresolvedBets);
                }
                else
                {
                    currentLock = false;
                    showUnresolvedBets();
                }
            }
            else
            {
                // Declared before the builder so the Cancel lambda can capture it. It is assigned
                // by Create before the dialog is shown, so a click always sees it set.
                global::Android.App.AlertDialog dialog = null;
                var builder = new AlertDialog.Builder(Activity);
                builder.SetTitle("You must be logged in to see my bets page");
                builder.SetMessage("");
                builder.SetPositiveButton("Login", (sender, args) => 
                {
                    // Login opens MainActivity. This fragment stays behind it and runs OnResume
                    // again on return.
                    Intent intent = new Intent(Activity, typeof(MainActivity));
                    StartActivity(intent);
                });
                builder.SetNegativeButton("Cancel", (sender, args) =>
                {
                    dialog.Dismiss();
                });
                dialog = builder.Create();
                dialog.Show();

            }
        }

        /// <summary>
        /// Maps the chosen popup item back to a sport by its order. For example, order 0 selects
        /// all sports, and order 3 picks DataManager.Manager.Sports[2] and stores it as the
        /// preferred sport.
        /// </summary>
        void SportClickEvent(object sender, PopupMenu.MenuItemClickEventArgs e)
        {
            if (e.Item.Order == 0)
            {
                currentAll = true;
            }
            else
            {
                currentAll = false;
                DataManager.Manager.PreferredSport = DataManager.Manager.Sports[e.Item.Order - 1];
                // The lowercased hashtag is kept in current_sport. The record label later reads
                // PreferredSport.Hashtag directly.
                current_sport = DataManager.Manager.PreferredSport.Hashtag.ToLower();
            }
            sport_select.Text = e.Item.TitleFormatted.ToString();
            currentPage = 1;
            noMorePages = false;
            // Reuses the type and lock flag from the last request, so changing sport keeps the
            // chosen bet type and lock mode. Paging restarts at page 1.
            Task.Run(() => getResolved(current_type, currentPage, currentLock, currentAll));
        }

        /// <summary>
        /// Every choice requests page 1 with the current sport scope. Futures forces the lock flag
        /// off, and Lock Bets asks for all types with the lock flag on.
        /// </summary>
        void BetTypeClickEvent(object sender, PopupMenu.MenuItemClickEventArgs e)    
        {
            type_select.Text = e.Item.TitleFormatted.ToString();
            switch (e.Item.TitleFormatted.ToString())
            {
                case "All Bets":
                    current_bet_type = null;
                    Task.Run(() => getResolved("all", 1, currentLock, currentAll));
                    break;
                case "Moneyline":
                    current_bet_type = "moneyline";
                    Task.Run(() => getResolved("moneyline", 1, currentLock, currentAll));
                    break;
                case "Spread":
                    current_bet_type = "spread";
                    Task.Run(() => getResolved("spread", 1, currentLock, currentAll));
                    break;
                case "Total":
                    current_bet_type = "total";
                    Task.Run(() => getResolved("total", 1, currentLock, currentAll));
                    break;
                case "Game Props":
                    current_bet_type = "game-props";
                    Task.Run(() => getResolved("game-props", 1, currentLock, currentAll));
                    break;
                case "Player Props":
                    current_bet_type = "player-props";
                    Task.Run(() => getResolved("player-props", 1, currentLock, currentAll));
                    break;
                case "Futures":
                    current_bet_type = "futures";
                    currentLock = false;
                    Task.Run(() => getResolved("futures", 1, false, currentAll));
                    break;
                case "Lock Bets":
                    current_bet_type = "all";
                    Task.Run(() => getResolved("all", 1, true, currentAll));
                    break;
            }
            // Normalizes the label from current_bet_type. For Futures and Lock Bets the default
            // branch runs, which keeps the menu title set above and resets current_bet_type to
            // null.
            SetTypeButtonText();
        }

        /// <summary>
        /// Converts the stored bet type back into its button label. Any value without a case is
        /// reset to null and leaves the text as it was.
        /// </summary>
        void SetTypeButtonText()
        {
            switch (current_bet_type)
            {
                case null:
                    type_select.Text = "All Bets";
                    break;
                case "moneyline":
                    type_select.Text = "Moneyline";
                    break;
                case "spread":
                    type_select.Text = "Spread";
                    break;
                case "total":
                    type_select.Text = "Total";
                    break;
                case "game-props":
                    type_select.Text = "Game Props";
                    break;
                case "player-props":
                    type_select.Text = "Player Props";
                    break;
                default:
                    current_bet_type = null;
                    break;
            }
        }

        /// <summary>
        /// Open mode hides both filters, and getData fetches the unfiltered open list on a worker
        /// thread.
        /// </summary>
        void showUnresolvedBets()
        {
            open_closed_bets.Text = "Open Bets";
            sport_select.Visibility = Android.Views.ViewStates.Gone;
            type_select.Visibility = Android.Views.ViewStates.Gone;
            type_select_arrow.Visibility = Android.Views.ViewStates.Gone;
            sport_select_arrow.Visibility = Android.Views.ViewStates.Gone;
            isClosedBets = false;
            Task.Run(getData);
        }

        /// <summary>
        /// Resets the labels and paging, then requests every type, unlocked, across all sports.
        /// getResolved stores those values as the current filter, so later sport or type clicks
        /// start from them.
        /// </summary>
        void showResolvedBets()
        {
            open_closed_bets.Text = "Closed Bets";
            sport_select.Visibility = Android.Views.ViewStates.Visible;
            type_select.Visibility = Android.Views.ViewStates.Visible;
            type_select_arrow.Visibility = Android.Views.ViewStates.Visible;
            sport_select_arrow.Visibility = Android.Views.ViewStates.Visible;
            isClosedBets = true;
            sport_select.Text = "ALL";
            type_select.Text = "All Bets";
            currentPage = 1;
            noMorePages = false;
            Task.Run(() =>
            {
                getResolved("all", 1, false, true);
            });
        }

        /// <summary>
        /// Unlike showResolvedBets, this leaves the labels and currentAll as they were. A sport
        /// chosen in closed mode therefore still limits the lock list.
        /// </summary>
        void showLockBets()
        {
            open_closed_bets.Text = "Lock Bets";
            sport_select.Visibility = Android.Views.ViewStates.Visible;
            type_select.Visibility = Android.Views.ViewStates.Visible;
            type_select_arrow.Visibility = Android.Views.ViewStates.Visible;
            sport_select_arrow.Visibility = Android.Views.ViewStates.Visible;
            // Runs on a worker thread, because getLockedBets blocks on network calls. Uses the type
            // and page left by the last closed or lock request.
            Task.Run(() => getLockedBets(current_type, currentPage));
        }

        /// <summary>
        /// Blocking fetch of closed or lock bets for the current user. It returns the data on
        /// status 200 and otherwise retries once after renewing the session. It returns null when
        /// the user has no groups or when anything throws.
        /// </summary>
        EBBetData getBets(string type, int page = 1, bool lockbets = false, bool all = false)
        {
            // The cast sits outside the try, so a host of another type throws to the caller rather
            // than to the catch below.
            var main = (TabActivity)Activity;
            EBBetData resolvedBets = new EBBetData();
            try
            {
                if (DataManager.Manager.obreRaUser.data.user.groups.Count > 0)
                {
                    // getResolvedBets is called synchronously, which is why every caller runs this
                    // method through Task.Run.
                    resolvedBets = DataManager.Manager.getResolvedBets(type, DataManager.Manager.obreRaUser.data.user.id, page, lockbets, all);
                    if (resolvedBets.status == 200)
                    {
                        return resolvedBets;
                    }
                    else
                    {
                        // Blocks on .Result, so this path has to run on a worker thread.
                        // The renewed user replaces the shared one before sign-in. The retry below
                        // reads the user id from whichever object is current at that point.
                        DataManager.Manager.obreRaUser = Task.Run(async () =>
                        {
                            return await main.getObreRaToken();
                        }).Result;
                        var username = SettingsManager.Read<string>("USERNAME");
                        var password = SettingsManager.Read<string>("PASSWORD");
                        // The re-login runs only when both credentials are stored. Otherwise the
                        // retry goes out with just the renewed token.
                        if (username != null && password != null)
                        {
                            Task.Run(async () =>
                            {
                                return await main.login(username, password);
                            }).Wait();
                        }

                        // The retry's result is returned whatever its status. Callers reach its
                        // data only through null checks.
                        resolvedBets = DataManager.Manager.getResolvedBets(type, DataManager.Manager.obreRaUser.data.user.id, page, lockbets, all);
                        return resolvedBets;
                    }
                }
                else
                {
                    // This method runs on a worker thread, so the dialog is built and shown on the
                    // UI thread. Null is returned without waiting for it.
                    Activity.RunOnUiThread(() =>
                    {
                        global::Android.App.AlertDialog alertDialog = null;
                        AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
                        builder.SetTitle("You must be logged in to see my bets page.");
                        builder.SetPositiveButton("Ok", (senderAlert, args) =>
                        {
                            alertDialog.Dismiss();
                        });
                        alertDialog = builder.Show();
                    });
                    return null;
                }


            }
            catch (Exception e)
            {
                // The exception is logged and null returned, which callers handle like an empty
                // result.
                IxroRia.Analytics.EventLogger.Logger.logEvent(CrashInfo.Logging.GetStackTrace(e, this.Class.SimpleName));
                return null;
            }

        }

        /// <summary>
        /// Fetches closed bets for the given filter and fills the list and the record label. The
        /// filter fields are written first, so a later sport click repeats this type and lock
        /// setting.
        /// </summary>
        void getResolved(string type, int page = 1, bool lockbets = false, bool all = false)
        {
            try
            {
                current_type = type;
                currentAll = all;
                currentLock = lockbets;
                // The spinner is shown here. SetupAdapter hides it again on success, and the catch
                // below hides it on failure.
                Activity.RunOnUiThread(() => mProgressBar.SetVisibility(ViewStates.Visible));
                var resolvedBets = getBets(type, page, currentLock, currentAll);
                var myBets = new List<EBMyBetData>();
                if (resolvedBets?.data != null)
                {
                    // Flattens the response: each game's cards become rows. A futures card becomes
                    // one row per market that holds user picks, and markets without picks are
                    // dropped.
                    foreach (var game in resolvedBets.data.games)
                    {
                        foreach (var card in game.cards)
                        {
                            if (card.bucket.Equals("futures"))
                            {
                                foreach (var market in card.markets)
                                {
                                    // Example: a futures card with three markets, two of them
                                    // picked, yields two rows. Both rows share the card and game
                                    // and differ only in thisMarket.
                                    if (market.user_picks != null && market.user_picks.Count > 0)
                                    {
                                        var myBet = new EBMyBetData { thisBet = card, thisGame = game, thisMarket = market };
                                        if (myBet.thisGame.date == null)
                                        {
                                            // Futures games can arrive without a date. The first
                                            // pick's date is written onto the shared game object
                                            // so the sort below has a value to parse.
                                            myBet.thisGame.date = market.user_picks[0].date;
                                        }
                                        myBets.Add(myBet);
                                    }
                                }
                            }
                            else
                            {
                                // Every card that is not a futures card becomes exactly one row,
                                // whether or not it has markets.
                                var myBet = new EBMyBetData { thisBet = card, thisGame = game };
                                myBets.Add(myBet);
                            }
                        }
                    }
                }
                // Closed bets are listed newest game first.
                myBets = myBets.OrderByDescending(arg => DateTime.Parse(arg?.thisGame?.date)).ToList();
                Activity.RunOnUiThread(() =>
                {
                    user_record.Text = "";
                    // Only the first record in the response is shown. With no records, the label
                    // stays empty.
                    var record = resolvedBets?.data?.user?.records != null && resolvedBets.data.user.records.Count > 0 ? resolvedBets.data.user.records[0] : null;
                    if (record != null)
                    {
                        // Builds the label from scope and type. For example, all sports, type
                        // "spread", 7 correct, 5 incorrect and a net of 4 gives "All Sports spread
                        // (7-5) +4". With one sport, the preferred sport's hashtag replaces "All
                        // Sports".
                        if (currentAll)
                        {
                            user_record.Text = "All Sports (" + record.correct.ToString() + "-" + record.incorrect.ToString() + ") ";
                            if (type.Equals("all"))
                            {
                                user_record.Text = "All Sports (" + record.correct.ToString() + "-" + record.incorrect.ToString() + ") ";
                            }
                            else
                            {
                                user_record.Text = "All Sports " + type + " (" + record.correct.ToString() + "-" + record.incorrect.ToString() + ") ";
                            }
                        }
                        else
                        {
                            if (type.Equals("all"))
                            {
                                user_record.Text = DataManager.Manager.PreferredSport.Hashtag + " (" + record.correct.ToString() + "-" + record.incorrect.ToString() + ") ";
                            }
                            else
                            {
                                user_record.Text = DataManager.Manager.PreferredSport.Hashtag + " " + type + " (" + record.correct.ToString() + "-" + record.incorrect.ToString() + ") ";
                            }
                        }
                        // Only a positive net gets a "+" prefix. Zero is printed bare, and a
                        // negative value carries its own minus sign.
                        if (record.net > 0)
                        {
                            user_record.Text = user_record.Text + ("+" + record.net.ToString());
                        }
                        else
                        {
                            user_record.Text = user_record.Text + record.net.ToString();
                        }

                    }
                    // SetupAdapter receives resolved true, so the adapter treats these as settled
                    // bets. It also hides the spinner.
                    SetupAdapter(myBets, true);
                });

            }
            catch (Exception e)
            {
                // On failure the list is replaced by a null one, which also hides the spinner, and
                // the exception is logged.
                Activity.RunOnUiThread(() => SetupAdapter(null, true));
                IxroRia.Analytics.EventLogger.Logger.logEvent(CrashInfo.Logging.GetStackTrace(e, this.Class.SimpleName));
            }

        }

        /// <summary>
        /// Fetches lock bets using the current sport scope. It forces the lock flag on, and it does
        /// not expand futures cards into markets.
        /// </summary>
        void getLockedBets(string type, int page = 1)
        {
            try
            {
                current_type = type;
                currentLock = true;
                Activity.RunOnUiThread(() => mProgressBar.SetVisibility(ViewStates.Visible));
                var resolvedBets = getBets(type, page, currentLock, currentAll);
                var myBets = new List<EBMyBetData>();
                if (resolvedBets?.data != null)
                {
                    // The SelectMany result selector pairs each card with its game, producing one
                    // row per card.
                    myBets.AddRange(resolvedBets.data.games.SelectMany(game => 
                        game.cards, (game, card) => new EBMyBetData { thisBet = card, thisGame = game }));
                }
                // A game with no date (a futures card's) sorts last.
                myBets = myBets.OrderByDescending(arg => arg.thisGame.date == null ? DateTime.MinValue : DateTime.Parse(arg.thisGame.date)).ToList();
                // Writes the record label with the same format as getResolved, then replaces the
                // list.
                Activity.RunOnUiThread(() =>
                {
                    user_record.Text = "";
                    var record = resolvedBets?.data?.user?.records != null && resolvedBets.data.user.records.Count > 0 ? resolvedBets.data.user.records[0] : null;
                    if (record != null)
                    {
                        if (currentAll)
                        {
                            user_record.Text = "All Sports (" + record.correct.ToString() + "-" + record.incorrect.ToString() + ") ";
                            if (type.Equals("all"))
                            {
                                user_record.Text = "All Sports (" + record.correct.ToString() + "-" + record.incorrect.ToString() + ") ";
                            }
                            else
                            {
                                user_record.Text = "All Sports " + type + " (" + record.correct.ToString() + "-" + record.incorrect.ToString() + ") ";
                            }
                        }
                        else
                        {
                            if (type.Equals("all"))
                            {
                                user_record.Text = DataManager.Manager.PreferredSport.Hashtag + " (" + record.correct.ToString() + "-" + record.incorrect.ToString() + ") ";
                            }
                            else
                            {
                                user_record.Text = DataManager.Manager.PreferredSport.Hashtag + " " + type + " (" + record.correct.ToString() + "-" + record.incorrect.ToString() + ") ";
                            }
                        }
                        if (record.net > 0)
                        {
                            user_record.Text = user_record.Text + ("+" + record.net.ToString());
                        }
                        else
                        {
                            user_record.Text = user_record.Text + record.net.ToString();
                        }

                    }
                    SetupAdapter(myBets, true);
                });

            }
            catch (Exception e)
            {
                // On failure only the spinner is hidden, so the list shown before this request
                // stays on screen.
                var main = (TabActivity)Activity;
                main.RunOnUiThread(() => mProgressBar.SetVisibility(ViewStates.Gone));
                Log.Debug(Class.SimpleName, e.Message);
                IxroRia.Analytics.EventLogger.Logger.logEvent(CrashInfo.Logging.GetStackTrace(e, this.Class.SimpleName));
            }

        }

        /// <summary>
        /// Fills the label with the user's overall record. It blocks on each request, so it must
        /// run on a worker thread.
        /// </summary>
        void getUser(long user_id)
        {
            try
            {
                var main = (TabActivity)Activity;
                EBUserRoot userRoot = Task.Run(() => 
                {
                    return DataManager.Manager.getUser(user_id);
                }).Result;
                // A missing response or a non-200 status triggers the same token renewal and
                // re-login used by getBets, followed by one retry.
                if (userRoot == null || userRoot.status != 200)
                {
                    DataManager.Manager.obreRaUser = Task.Run(async () =>
                    {
                        return await main.getObreRaToken();
                    }).Result;
                    var username = SettingsManager.Read<string>("USERNAME");
                    var password = SettingsManager.Read<string>("PASSWORD");
                    if (username != null && password != null)
                    {
                        Task.Run(async () =>
                        {
                            return await main.login(username, password);
                        }).Wait();
                    }
                    userRoot = Task.Run(() => 
                        {
                            return DataManager.Manager.getUser(user_id);
                        }).Result;
                }
                // The first record is used. Without one, the label is not touched.
                var record = userRoot?.data?.records != null && userRoot.data.records.Count > 0 ? userRoot.data.records[0] : null;
                Activity.RunOnUiThread(() => {
                    if (record != null)
                    {
                        // Example: 20 correct, 15 incorrect and a net of -3 gives "Overall (20-15)
                        // -3".
                        user_record.Text = "Overall (" + record.correct.ToString() + "-" + record.incorrect.ToString() + ") ";
                        if (record.net > 0)
                        {
                            user_record.Text = user_record.Text + ("+" + record.net.ToString());
                        }
                        else
                        {
                            user_record.Text = user_record.Text + record.net.ToString();
                        }
                    }
                });
            }
            catch (Exception e)
            {
                IxroRia.Analytics.EventLogger.Logger.logEvent(CrashInfo.Logging.GetStackTrace(e, this.Class.SimpleName));
            }
        }

        /// <summary>
        /// Fetches open bets for a group member and shows them soonest first. A user without groups
        /// gets an empty list instead.
        /// </summary>
        void getData()
        {
            Activity.RunOnUiThread(() => mProgressBar.SetVisibility(ViewStates.Visible));
            var main = (TabActivity)Activity;
            try
            {
                if (DataManager.Manager.obreRaUser.data.user.groups.Count > 0)
                {
                    // Runs as a separate task that is not awaited. The overall record loads in
                    // parallel with the open bets and writes the label on its own.
                    Task.Run(() => getUser(DataManager.Manager.obreRaUser.data.user_id));
                    // The result is read back from DataManager.Manager.myUnresolved, so that field
                    // has to be checked after each call.
                    DataManager.Manager.updateUnresolvedBets();
                    if (DataManager.Manager.myUnresolved.status != 200)
                    {
                        DataManager.Manager.obreRaUser = Task.Run(async () =>
                        {
                            return await main.getObreRaToken();
                        }).Result;
                        var username = SettingsManager.Read<string>("USERNAME");
                        var password = SettingsManager.Read<string>("PASSWORD");
                        if (username != null && password != null)
                        {
                            Task.Run(async () =>
                            {
                                return await main.login(username, password);
                            }).Wait();
                        }
                        // One retry after re-login. Its status is not checked again, and the data
                        // is used only if present.
                        DataManager.Manager.updateUnresolvedBets();
                    }
                    var myBets = new List<EBMyBetData>();
                    if (DataManager.Manager.myUnresolved.data != null)
                    {
                        myBets.AddRange(DataManager.Manager?.myUnresolved?.data?.games?.SelectMany(game =>
                            game.cards, (game, card) => new EBMyBetData { thisBet = card, thisGame = game }));
                    }
                    // Open picks are listed soonest first, the opposite of the closed list. A game
                    // with no date (a futures card's) sorts last.
                    myBets = myBets.OrderBy(arg => arg.thisGame.date == null ? DateTime.MaxValue : DateTime.Parse(arg.thisGame.date)).ToList();
                    // The list is replaced and the spinner hidden together on the UI thread.
                    Activity.RunOnUiThread(() =>
                    {
                        SetupAdapter(myBets);
                        mProgressBar.SetVisibility(ViewStates.Gone);

                    });

                }
                else
                {
                    // A user without groups gets an empty list and a hidden spinner.
                    Activity.RunOnUiThread(() => SetupAdapter(null));
                    Activity.RunOnUiThread(() => mProgressBar.SetVisibility(ViewStates.Gone));
                }

            }
            catch (Exception e)
            {
                Activity.RunOnUiThread(() => mProgressBar.SetVisibility(ViewStates.Gone));
                IxroRia.Analytics.EventLogger.Logger.logEvent(CrashInfo.Logging.GetStackTrace(e, this.Class.SimpleName));
            }
        }

        /// <summary>
        /// Replaces the whole list rather than appending to it. A new adapter, observer and layout
        /// manager are made on each call, and the list, which may be null, passes straight to the
        /// adapter.
        /// </summary>
        void SetupAdapter(List<EBMyBetData> myBets, bool resolved = false)
        {
            // RunOnUiThread runs at once when already on the UI thread, so this is valid both from
            // worker tasks and from OnResume.
            Activity.RunOnUiThread(() => mProgressBar.SetVisibility(ViewStates.Gone));

            adapter = new GameDetailAdapter(Activity, myBets, mProgressBar, resolved);
            // A new observer is registered for each new adapter.
            adapter.RegisterAdapterDataObserver(new DataChangeObserver(adapter));
            recyclerView.SetAdapter(adapter);
            // The list is vertical and not reversed, so the sort order chosen by each fetch is the
            // order shown.
            layoutManager = new LinearLayoutManager(Activity, LinearLayoutManager.Vertical, false);
            recyclerView.SetLayoutManager(layoutManager);

        }
    }
}
