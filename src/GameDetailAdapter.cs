/*
 * Shows a list of bet cards in a RecyclerView and opens breakdown screens when a card is tapped.
 * GetItemViewType sorts each EBMyBetData into a line card (type 0), an other-market card (type 2)
 * or a futures card (type 3). OnCreateViewHolder inflates the matching layout, and
 * OnBindViewHolder fills it, passing futures to BindFutureBets. For the other two types, the bind
 * orders the two markets into an away side and a home side, shows teams or the player, and formats
 * line values. When the adapter is built for resolved bets, it also shows the picked side and its
 * getWinLoss result. It then looks the game up in DataManager.Manager.myUnresolved to mark an open
 * pick and set up the lock button through SetupLockBetUI, which reads the mFocusPick field
 * assigned just before each call.
 */
using Android.Content;
using Android.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Widget;
using IxroRia.Classes.BetBreakdown;
using IxroRia.Classes.UI.Games;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using JallaTra.Core.Models;
using Square.Picasso;
using IxroRia.FutureGames;
using IxroRia.Utilities;
using AndroidX.RecyclerView.Widget;
using AndroidX.Fragment.App;
using Android.Net;
using IxroRia.Analytics;
using AndroidX.Core.Content;
using Android.Graphics.Drawables;
using AndroidX.AppCompat.App;
using Android.App;
using IxroRia.BetBreakdown;

namespace IxroRia
{
    /// <summary>
    /// Adapter over a list of EBMyBetData whose behaviour is fixed by the constructor. isResolved
    /// switches on the result display, and whether a GameDetailFragment is known decides if cards
    /// show a schedule line. The class is also a View.IOnClickListener through OnClick(View).
    /// </summary>
    internal class GameDetailAdapter : RecyclerView.Adapter, View.IOnClickListener
    {
        /// <summary>
        /// The list that is rendered. SetGames replaces it, and every bind and click handler reads
        /// it by position. Each MyOnClick keeps the reference that was current when it was created.
        /// </summary>
        List<EBMyBetData> bets;
        /// <summary>
        /// Overwritten on each bind with the entry being bound, so between binds it holds only the
        /// most recently bound entry.
        /// </summary>
        EBMyBetData thisBetData;
        AppCompatActivity activity;
        /// <summary>
        /// Set once in the constructor. When true, binds show the taken side, the win/loss label
        /// and locked styling for picks whose result is 1.
        /// </summary>
        private bool isResolved;
        /// <summary>
        /// The pick that SetupLockBetUI reads. OnBindViewHolder assigns it immediately before each
        /// SetupLockBetUI call, so it always refers to the card bound last.
        /// </summary>
        private EBUserPick mFocusPick;
        public event EventHandler<int> FutureItemClick;
        /// <summary>
        /// Raised with the adapter position by OnClick(int), which each GameDetailAdapterViewHolder
        /// receives as its click callback.
        /// </summary>
        public event EventHandler<int> ItemClick;
        /// <summary>
        /// When this is null at bind time, each non-futures card shows a sport and date line. The
        /// first two constructors search the activity's fragments for it; the third receives it
        /// directly.
        /// </summary>
        private GameDetailFragment gameDetailFragment;
        private BetBreakdownFragment betBreakdownFragment;
        private ProgressBar prog;
        SettingsManager _settingsManager = new SettingsManager();

        /// <summary>
        /// Stores the list and mode, then searches the activity's fragments for a
        /// GameDetailFragment. The activity is kept through an as-cast, and setDetailFragment reads
        /// its SupportFragmentManager, so the search depends on that cast succeeding.
        /// </summary>
        public GameDetailAdapter(FragmentActivity activity, List<EBMyBetData> bets, bool resolved = false)
        {
            isResolved = resolved;
            this.bets = bets;
            this.activity = activity as AppCompatActivity;
            setDetailFragment();
        }

        /// <summary>
        /// Same as the first constructor, but also keeps a progress bar reference.
        /// </summary>
        public GameDetailAdapter(FragmentActivity activity, List<EBMyBetData> bets, ProgressBar prog, bool resolved = false)
        {
            isResolved = resolved;
            this.bets = bets;
            this.activity = activity as AppCompatActivity;
            this.prog = prog;
            setDetailFragment();
        }

        /// <summary>
        /// Takes the detail fragment directly, so no fragment search runs. With a non-null fragment
        /// the schedule line stays hidden. The fragment's mProgressBar becomes prog.
        /// </summary>
        public GameDetailAdapter(FragmentActivity activity, List<EBMyBetData> bets, GameDetailFragment gameDetailFragment, bool resolved = false)
        {
            isResolved = resolved;
            this.bets = bets;
            this.activity = activity as AppCompatActivity;
            this.gameDetailFragment = gameDetailFragment;
            prog = gameDetailFragment.mProgressBar;
        }

        /// <summary>
        /// The advice fragment argument is not stored and no search runs. gameDetailFragment stays
        /// null, so every non-futures card shows its schedule line.
        /// </summary>
        public GameDetailAdapter(FragmentActivity activity, List<EBMyBetData> bets, IxroRia.Classes.BetBreakdown.AdviceDetailFragment adviceDetailFragment, bool resolved = false)
        {
            isResolved = resolved;
            this.bets = bets;
            this.activity = activity as AppCompatActivity;
        }

        /// <summary>
        /// Keeps the breakdown fragment and its progressBar. gameDetailFragment stays null, so
        /// schedule lines are shown.
        /// </summary>
        public GameDetailAdapter(FragmentActivity activity, List<EBMyBetData> bets, BetBreakdownFragment betBreakdownFragment, bool resolved = false)
        {
            isResolved = resolved;
            this.bets = bets;
            this.activity = activity as AppCompatActivity;
            this.betBreakdownFragment = betBreakdownFragment;
            prog = betBreakdownFragment.progressBar;
        }

        /// <summary>
        /// Replaces the whole list reference and asks for a full rebind. The previous list object
        /// is left unchanged.
        /// </summary>
        public void SetGames(List<EBMyBetData> betData)
        {
            bets = betData;
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Looks through the activity's support fragments and keeps a GameDetailFragment if one is
        /// attached, so OnBindViewHolder can hide the schedule line inside that screen.
        /// </summary>
        private void setDetailFragment()
        {
            if (gameDetailFragment != null)
                return;

            // This is read outside the try, so a failure here reaches the constructor without
            // being logged.
            var TabFragments = activity.SupportFragmentManager.Fragments;
            try
            {
                
                // Every fragment is visited and written to the console. If several
                // GameDetailFragment instances are attached, the last one in the list is kept.
                foreach (var fragment in TabFragments)
                {
                    System.Console.WriteLine(Class.SimpleName + " child fragment: " + fragment.Class.SimpleName);
                    if (fragment is GameDetailFragment)
                    {
                        gameDetailFragment = fragment as GameDetailFragment;
                    }
                }
            }
            catch (Exception e) {

                // Logs the stack trace tagged with this adapter's class name, then rethrows so the
                // constructor fails instead of continuing.
                EventLogger.Logger.logEvent(CrashInfo.Logging.GetStackTrace(e, this.Class.SimpleName));
                throw;
            }
        }

        /// <summary>
        /// Position callback handed to each standard card holder.
        /// </summary>
        void OnClick(int position) => ItemClick?.Invoke(this, position);

        /// <summary>
        /// Launches FutureBetBreakdownActivity for a futures card, passing the card, its game and
        /// its market as three separate JSON extras.
        /// </summary>
        void OnClickFuture(int position)
        {
            // DefaultSerializerSettings writes camelCase property names and skips references that
            // loop back.
            var cardJson = JsonConvert.SerializeObject(bets[position].thisBet, Formatting.None, DefaultSerializerSettings);
            var gameJson = JsonConvert.SerializeObject(bets[position].thisGame, Formatting.None, DefaultSerializerSettings);
            var marketJson = JsonConvert.SerializeObject(bets[position].thisMarket, Formatting.None, DefaultSerializerSettings);
            var intent = new Intent(activity, typeof(FutureBetBreakdownActivity));
            intent.PutExtra(FutureBetBreakdownActivity.FUTURE_CARD_DATA_KEY, cardJson);
            intent.PutExtra(FutureBetBreakdownActivity.FUTURE_GAMES_DATA_KEY, gameJson);
            intent.PutExtra(FutureBetBreakdownActivity.FUTURE_MARKET_DATA_KEY, marketJson);
            activity.StartActivity(intent);
        }

        /// <summary>
        /// Maps the view type from GetItemViewType to a layout and a holder. Types 0 and 2 both use
        /// GameDetailAdapterViewHolder with OnClick but inflate different layouts; type 3 uses
        /// FutureGameDetailViewHolder with OnClickFuture. Any other type returns null.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            int view = 0;
            RecyclerView.ViewHolder viewHolder;

            switch(viewType)
            {
                case 0:
                    
                    view = Resource.Layout.single_game_detail_card_layout;
                    viewHolder = new GameDetailAdapterViewHolder(LayoutInflater.From(parent.Context).Inflate(view, parent, false), OnClick);
                    break;
                case 2:
                    view = Resource.Layout.single_game_detail_other_card_layout;
                    viewHolder = new GameDetailAdapterViewHolder(LayoutInflater.From(parent.Context).Inflate(view, parent, false), OnClick);
                    break;
                case 3:
                    view = Resource.Layout.futures_card_item;
                    viewHolder = new FutureGameDetailViewHolder(LayoutInflater.From(parent.Context).Inflate(view, parent, false), OnClickFuture);
                    break;
                default:
                    return null;
            }
            
            return viewHolder;
        }

        /// <summary>
        /// Tests run in order. A description containing "moneyline" or "spread", in any case
        /// because it is lower-cased, gives 0 whatever the bucket. Otherwise any bucket other than
        /// exactly "futures" gives 2, and only "futures" gives 3. For example, "Super Bowl Spread"
        /// in the futures bucket is type 0, while "Super Bowl Winner" there is type 3.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            if(bets[position].thisBet.description.ToLower().Contains("moneyline") || bets[position].thisBet.description.ToLower().Contains("spread"))
                return 0;
            else if(!bets[position].thisBet.bucket.Equals("futures"))
                return 2;
            return 3;
        }
        

        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            // A null holder is skipped without binding.
            if (viewHolder == null)
                return;

            // Any exception in this bind is caught at the end and logged with its stack trace. A
            // malformed entry then leaves the holder with whatever views were set before the
            // throw, instead of stopping the list.
            try 
            {
                thisBetData = bets[position];
                var myCard = thisBetData.thisBet;
                var game = thisBetData.thisGame;
                EBMarket firstBet;
                EBMarket secondBet = null;

                // Orders the card's first two markets so firstBet fills the away-side views and
                // secondBet the home side. With one market, secondBet stays null. With none,
                // markets[0] throws and the outer catch logs it.
                if (myCard.markets.Count >= 2)
                {
                    firstBet = myCard.markets[0];
                    secondBet = myCard.markets[1];

                    if (firstBet.team != null)
                    {
                        // For team markets, if the first market is the home team, the pair is
                        // swapped so the home team ends up as secondBet.
                        if (firstBet.team.hashtag.Equals(game.home?.hashtag))
                        {
                            firstBet = myCard.markets[1];
                            secondBet = myCard.markets[0];
                        }
                    }
                    else if(( secondBet?.type != null && secondBet.type.Equals("under")) || (firstBet.type != null && firstBet.type.Equals("over")))
                    {
                        // For markets without a team, the pair is swapped when the second is
                        // "under" or the first is "over". For example, [over 47.5, under 47.5]
                        // matches, giving firstBet = under and secondBet = over. [under, over] is
                        // left as it is.
                        var temp = firstBet;
                        firstBet = secondBet;
                        secondBet = temp;
                    }

                }
                else
                    firstBet = myCard.markets[0];


                Android.Util.Log.Debug(Class.SimpleName, "bet bucket: " + thisBetData.thisBet.bucket);
                Android.Util.Log.Debug(Class.SimpleName, "ItemViewType: " + viewHolder.ItemViewType);

                // Only futures leave here early. Types 0 and 2 and unknown types all continue to
                // the shared card binding below; the switch only labels them in the log.
                switch (viewHolder.ItemViewType)
                {
                    
                    case 0:
                        Android.Util.Log.Debug(Class.SimpleName, "moneyline or spread");
                        break;
                    case 2:
                        Android.Util.Log.Debug(Class.SimpleName, "not future, moneyline, or spread");
                        break;
                    case 3:
                        Android.Util.Log.Debug(Class.SimpleName, "future");
                        // The as-cast yields null if the holder is of another type. BindFutureBets
                        // then throws inside its own try and logs it.
                        var futureHolder = viewHolder as FutureGameDetailViewHolder;
                        BindFutureBets(futureHolder, position);
                        return;
                    default:
                        break;
                }


                

                
                // Types 0 and 2 share this holder type, so from here on they are bound the same
                // way apart from their layouts.
                GameDetailAdapterViewHolder items = viewHolder as GameDetailAdapterViewHolder;

                // A new listener is created on every bind with this position and the current list,
                // so a recycled holder opens the entry it was last bound to.
                items.ItemView.SetOnClickListener(new MyOnClick(position, activity, bets));
                items.thisGame = game;
                items.myBet = myCard;

                // Holders are recycled, so every view whose state changes further down is reset
                // here first.
                items.lock_bet_view.Visibility = ViewStates.Gone;
                items.schedule.Visibility = ViewStates.Gone;
                items.lock_bet_button.Visibility = ViewStates.Gone;
                items.ItemView.SetBackgroundResource(Resource.Drawable.items_layout);

                // Flattens every user pick in every market of every card of the game, not only
                // this card. Each pick overwrites the lock styling, so the last pick visited
                // decides the result. For example, with picks of weight 2 then 1 on an unresolved
                // card, the button ends hidden.
                foreach (var pick in game.cards.SelectMany(card => card.markets, (card, market) => new { card, market })
                                            .Where(c => c.market.user_picks != null)
                                            .SelectMany(c => c.market.user_picks, (c, pick) => pick))
                {
                    // The green, non-clickable lock shows for a pick of weight 2, or, in resolved
                    // mode, for a pick whose result is 1.
                    if (pick.weight == 2 || (isResolved && pick.result == 1))
                    {
                        items.ItemView.SetBackgroundResource(Resource.Drawable.BackgroundLayout5);
                        items.lock_bet_button.Visibility = ViewStates.Visible;
                        items.lock_bet_button.SetImageResource(Resource.Drawable.ic_locked_green);
                        items.lock_bet_button.Clickable = false;
                    }
                    else
                    {
                        items.lock_bet_button.Visibility = ViewStates.Gone;
                        items.ItemView.SetBackgroundResource(Resource.Drawable.items_layout);
                    }
                }

                // Hides all three alternative layouts and makes the team views visible again. The
                // branches below turn at most one layout back on, depending on the card.
                items.bet_description.Text = myCard.description;
                items.one_team_layout.Visibility = ViewStates.Gone;
                items.both_team_layout.Visibility = ViewStates.Gone;
                items.teams_layout.Visibility = ViewStates.Gone;
                items.home_team.Visibility = ViewStates.Visible;
                items.home_logo.Visibility = ViewStates.Visible;
                items.combined_text.Visibility = ViewStates.Visible;
                items.away_logo.Visibility = ViewStates.Visible;
                items.away_team.Visibility = ViewStates.Visible;
                items.home_bet_value_tv.Visibility = ViewStates.Visible;
                items.away_bet_value_tv.SetBackgroundResource(Resource.Drawable.ic_outline_load_screen);
                items.home_bet_value_tv.SetBackgroundResource(Resource.Drawable.ic_outline_load_screen);

                items.firstBet = firstBet;
                items.secondBet = secondBet;

                // The bucket match is case-sensitive. Team views become Invisible rather than
                // Gone, so they keep their space while the player photo and name take over.
                if (myCard.bucket.Equals("player props"))
                {
                    items.player_prop_image.Visibility = ViewStates.Visible;
                    items.player_prop_text.Visibility = ViewStates.Visible;
                    items.combined_text.Visibility = ViewStates.Gone;
                    items.away_logo.Visibility = ViewStates.Invisible;
                    items.home_logo.Visibility = ViewStates.Invisible;
                    items.away_team.Visibility = ViewStates.Invisible;
                    items.home_team.Visibility = ViewStates.Invisible;

                    items.bet_description.Text = myCard.description;

                    items.player_prop_text.Text = myCard.player.first_name + " " + myCard.player.last_name;
                    // A single-market prop has no second side. Reusing markets[0] as secondBet
                    // (the holder's and this bind's) keeps the non-null checks further down
                    // working, and the home value view is hidden.
                    if (myCard.markets.Count == 1)
                    {
                        items.secondBet = secondBet = myCard.markets[0];
                        items.home_bet_value_tv.Visibility = ViewStates.Gone;
                    }
                        

                    // With an xml_id, the photo URL is built from it and the game's sport, and
                    // Picasso draws it as a circle while one_team_layout is shown. Without one, a
                    // bundled drawable fills the image and no layout is turned on.
                    if (myCard.player?.xml_id != null)
                    {
                        items.one_team_layout.Visibility = ViewStates.Visible;
                        Picasso.With(items.player_prop_image.Context)
                            .Load(Utils.createPlayerUrlString(myCard.player.xml_id, game.sport))
                            .Transform(new Classes.Transformations.CircleTransformation(0, "000000"))
                            .Into(items.player_prop_image);
                    }
                    else
                    {
                        items.player_prop_image.SetImageDrawable(ContextCompat.GetDrawable(Android.App.Application.Context, Resource.Drawable.suited_lock_logo));
                    }

                }
                else
                {
                    // First-score and moneyline cards have no line value, so both value views keep
                    // the text set in the layout. Every other stat shows the first letter of the
                    // market type, then the value, then the payout, for example "o47.5 (-110)".
                    // The "0.0" format only applies to the first side. A card with one market has
                    // no second side, and its home value view is hidden.
                    if(!myCard.stat.Equals("first score") && !myCard.stat.Equals("moneyline"))
                    {
                        items.away_bet_value_tv.Text = firstBet.type.ElementAt(0) + firstBet.value.ToString("0.0") + " (" + firstBet.payout + ")";
                        if (secondBet != null)
                            items.home_bet_value_tv.Text = secondBet.type.ElementAt(0).ToString() + secondBet.value + " (" + secondBet.payout + ")";
                        else
                            items.home_bet_value_tv.Visibility = ViewStates.Gone;
                    }
                    

                    // Line and other-market cards hide the player views that an earlier props bind
                    // on this recycled holder may have shown.
                    items.player_prop_image.Visibility = ViewStates.Gone;
                    items.player_prop_text.Visibility = ViewStates.Gone;
                    items.player_prop_image.Visibility = ViewStates.Gone;
                    items.bet_description.Text = myCard.description;

                    items.away_team.SetSingleLine(true);

                    // There are three layouts. If neither market names a team but the card does,
                    // one_team_layout shows the card's team in the away slot. If neither the first
                    // market nor the card has a team, both_team_layout shows the game's away and
                    // home teams. Otherwise teams_layout shows the game's logos beside the market
                    // teams' hashtags.
                    if (firstBet.team == null && secondBet?.team == null && myCard.team != null)
                    {
                        items.one_team_layout.Visibility = ViewStates.Visible;
                        items.combined_text.Visibility = ViewStates.Gone;

                        // The logo string is passed to Picasso unchanged.
                        var imageUrlStr = myCard.team.logo;
                        Android.Util.Log.Debug(Utils.GetFileAndLineNumber(), "image URL: " + imageUrlStr);

                        Picasso.With(items.away_logo.Context)
                                .Load(imageUrlStr)
                                .Into(items.away_logo);

                        items.away_team.Text = myCard?.team?.hashtag;

                        items.home_team.Visibility = ViewStates.Invisible;
                        items.home_logo.Visibility = ViewStates.Invisible;
                    }

                    else if (firstBet.team == null && myCard.team == null)
                    {
                        // Each side is filled only if the game has it. A missing side keeps the
                        // logo and text from the holder's previous bind.
                        items.both_team_layout.Visibility = ViewStates.Visible;
                        if(game.away != null)
                        {
                            var imageUrlStr = game.away.logo;
                            Android.Util.Log.Debug(Utils.GetFileAndLineNumber(), "image URL: " + imageUrlStr);

                            // The request uses the combined logo view's context, but the image
                            // goes into away_logo; home_logo below follows the same pattern.
                            Picasso.With(items.combined_away_team_logo.Context)
                                    .Load(imageUrlStr)
                                    .Into(items.away_logo);

                            items.away_team.Text = game.away.hashtag;
                        }
                        if (game.home != null)
                        {
                            var imageUrlStr = game.home.logo;
                            Android.Util.Log.Debug(Utils.GetFileAndLineNumber(), "image URL: " + imageUrlStr);

                            Picasso.With(items.combined_home_team_logo.Context)
                                    .Load(imageUrlStr)
                                    .Into(items.home_logo);

                            items.home_team.Text = game.home.hashtag;
                        }
                    }

                    else
                    {
                        // Logos here come from game.away and game.home, while the names come from
                        // the markets. The ordering step above put the home team in secondBet, so
                        // the two sides line up.
                        items.teams_layout.Visibility = ViewStates.Visible;
                        if (firstBet.team != null)
                        {
                            var imageUrlStr = game.away.logo;
                            Android.Util.Log.Debug(Utils.GetFileAndLineNumber(), "image URL: " + imageUrlStr);


                            Picasso.With(items.away_logo.Context)
                                    .Load(imageUrlStr)
                                    .Into(items.away_logo);

                            items.away_team.Text = firstBet?.team?.hashtag;
                        }

                        // secondBet is null on single-market cards, so this side is null-checked.
                        if (secondBet?.team != null)
                        {
                            var imageUrlStr = game.home.logo;
                            Android.Util.Log.Debug(Utils.GetFileAndLineNumber(), "image URL: " + imageUrlStr);

                            Picasso.With(items.home_logo.Context)
                                    .Load(imageUrlStr)
                                    .Into(items.home_logo);

                            items.home_team.Text = secondBet?.team?.hashtag;
                        }
                    }
                }

                // When there are two sides, both value views are overwritten with each market's
                // line string, replacing the "o47.5 (-110)" style text set above. This includes a
                // single-market props card that reuses markets[0]. Single-market non-props cards
                // keep the formatted text.
                if (items.secondBet != null)
                    items.away_bet_value_tv.Text = items.firstBet.line;
                if (items.secondBet != null)
                    items.home_bet_value_tv.Text = items.secondBet.line;

                // If the date does not parse, gameDate stays DateTime.MinValue and the schedule
                // still shows it. It is displayed in local time with the pattern "ddd M/d h:mm
                // tt".
                DateTime.TryParse(items.thisGame.date, out DateTime gameDate);

                
                // The schedule line appears only when no GameDetailFragment is known. It shows the
                // upper-cased sport, then " | ", then the local date.
                if (gameDetailFragment == null)
                {
                    items.schedule.Visibility = ViewStates.Visible;
                    items.schedule.Text = game.sport.ToUpper() + " | " + gameDate.ToLocalTime().ToString("ddd M/d h:mm tt");
                }

                // Resolved mode builds the taken-side text from the first pick of each market. If
                // both markets hold picks, the second block runs later, and its text, label and
                // colour replace the first's.
                if (isResolved)
                {
                    items.lock_bet_view.Visibility = ViewStates.Visible;
                    string bet_str = "";

                    if (items.firstBet.user_picks != null && items.firstBet.user_picks.Count > 0)
                    {
                        // Spread picks show the pick's own value: positive with a "+", zero as
                        // "PK", negative as it is. For example, value 3.5 with payout "-110" gives
                        // the hashtag followed by "+3.5 (-110)". Other stats except moneyline and
                        // first score use the type's first letter, the value and the payout.
                        // Moneyline and first score show only the hashtag and payout.
                        if (myCard.stat.Equals("spread"))
                        {
                            if (firstBet.user_picks[0].movement.value > 0)
                                bet_str = firstBet?.team?.hashtag + " +" + firstBet.user_picks[0].movement.value + " (" + firstBet.user_picks[0].movement.payout + ")";
                            else if (Math.Abs(firstBet.user_picks[0].movement.value) < double.Epsilon)
                                bet_str = firstBet?.team?.hashtag + " PK (" + firstBet.user_picks[0].movement.payout + ")";
                            else
                                bet_str = firstBet?.team?.hashtag + " " + firstBet.user_picks[0].movement.value + " (" + firstBet.user_picks[0].movement.payout + ")";
                        }
                        
                        else if (!myCard.stat.Equals("first score") && !myCard.stat.Equals("moneyline"))
                            bet_str = firstBet.type.ElementAt(0).ToString() + firstBet.user_picks[0].movement.value + " (" + firstBet.user_picks[0].movement.payout + ")";
                        else
                            bet_str = firstBet?.team?.hashtag + " " + firstBet.user_picks[0].movement.payout;

                        // Shows the taken side and outlines the away value view as the picked one.
                        items.bet_taken.Text = bet_str;
                        items.bet_taken.Visibility = ViewStates.Visible;
                        items.away_bet_value_tv.SetBackgroundResource(Resource.Drawable.games_card_stroke);
                        items.win_loss_tv.Visibility = ViewStates.Visible;

                        // getWinLoss returns an int, so the Epsilon test below is just a zero
                        // test. A push and a pick with no result both show "PUSH".
                        int winLoss = getWinLoss(items.firstBet.user_picks[0].movement);

                        if(winLoss > 0)
                        {
                            items.win_loss_tv.SetTextColor(ColorHelper.GetColor(Android.App.Application.Context, Resource.Color.greenText));
                            items.win_loss_tv.Text = "WIN +" + winLoss;
                        }
                        else if (Math.Abs(winLoss) < double.Epsilon)
                        {
                            items.win_loss_tv.SetTextColor(ColorHelper.GetColor(Android.App.Application.Context, Resource.Color.colorCardBlue));
                            items.win_loss_tv.Text = "PUSH";
                        }
                        else if(winLoss < 0)
                        {
                            items.win_loss_tv.SetTextColor(ColorHelper.GetColor(Android.App.Application.Context, Resource.Color.redText));
                            items.win_loss_tv.Text = "LOSS " + winLoss;
                        }
                            
                    }
                    // Same formatting for the home side, outlining home_bet_value_tv instead. When
                    // this block runs, its text and label are the ones left on screen.
                    if (items.secondBet?.user_picks != null && items.secondBet.user_picks.Count > 0)
                    {
                        if (myCard.stat.Equals("spread"))
                        {
                            if (secondBet.user_picks[0].movement.value > 0)
                                bet_str = secondBet?.team?.hashtag + " +" + secondBet.user_picks[0].movement.value + " (" + secondBet.user_picks[0].movement.payout + ")";
                            else if(Math.Abs(secondBet.user_picks[0].movement.value) < double.Epsilon)
                                bet_str = secondBet?.team?.hashtag + " PK (" + secondBet.user_picks[0].movement.payout + ")";
                            else
                                bet_str = secondBet?.team?.hashtag + " " + secondBet.user_picks[0].movement.value + " (" + secondBet.user_picks[0].movement.payout + ")";
                        }
                        else if(!myCard.stat.Equals("first score") && !myCard.stat.Equals("moneyline"))
                            bet_str = secondBet.type.ElementAt(0).ToString() + secondBet.user_picks[0].movement.value + " (" + secondBet.user_picks[0].movement.payout + ")";
                        else
                            bet_str = secondBet?.team?.hashtag + " " + secondBet.user_picks[0].movement.payout;
                        items.bet_taken.Text = bet_str;
                        items.win_loss_tv.Visibility = ViewStates.Visible;
                        items.home_bet_value_tv.SetBackgroundResource(Resource.Drawable.games_card_stroke);
                        
                        int winLoss = getWinLoss(items.secondBet.user_picks[0].movement);

                        if (winLoss > 0)
                        {
                            items.win_loss_tv.SetTextColor(ColorHelper.GetColor(Android.App.Application.Context, Resource.Color.greenText));
                            items.win_loss_tv.Text = "WIN +" + winLoss;
                        }
                        else if (Math.Abs(winLoss) < double.Epsilon)
                        {
                            items.win_loss_tv.SetTextColor(ColorHelper.GetColor(Android.App.Application.Context, Resource.Color.colorCardBlue));
                            items.win_loss_tv.Text = "PUSH";
                        }
                        else if (winLoss < 0)
                        {
                            items.win_loss_tv.SetTextColor(ColorHelper.GetColor(Android.App.Application.Context, Resource.Color.redText));
                            items.win_loss_tv.Text = "LOSS " + winLoss;
                        }
                    }
                }
                else
                {
                    // Unresolved mode hides the result label and restores both value backgrounds.
                    items.win_loss_tv.Visibility = ViewStates.Gone;
                    items.away_bet_value_tv.SetBackgroundResource(Resource.Drawable.ic_outline_load_screen);
                    items.home_bet_value_tv.SetBackgroundResource(Resource.Drawable.ic_outline_load_screen);
                }

                // Cross-checks the app-wide unresolved bets. If there is an open pick on this
                // card, the taken side is shown and the lock button is configured. Each level of
                // myUnresolved is null-checked before use.
                if(DataManager.Manager.myUnresolved != null && DataManager.Manager.myUnresolved.data != null && DataManager.Manager.myUnresolved.data.games != null)
                {
                    // Only the first game with the same id is used below.
                    var tempGames = DataManager.Manager.myUnresolved.data.games.Where(arg => arg.id == game.id).ToList();

                    if (tempGames.Count > 0)
                    {
                        // A card matches when either of its first two markets has the id of this
                        // card's first market. Cards with fewer than two markets never match.
                        var myCards = tempGames[0].cards.Where(arg => 
                        {
                            if (arg.markets.Count >= 2)
                            {
                                if (arg.markets[0].id == myCard.markets[0].id || arg.markets[1].id == myCard.markets[0].id)
                                    return true;
                            }
                            return false;
                        }).ToList();

                        if(myCards.Count > 0)
                        {
                            var mCard = myCards[0];
                            var mybets = "";
                            var team = "";

                            // Only a card with at least two markets is read. The first market's
                            // pick is checked first; the second market is consulted only when the
                            // first has no pick.
                            if(mCard.markets.Count >= 2)
                            {
                                var firstMarket = mCard.markets[0];
                                var secondMarket = mCard.markets[1];
                                bool isSharpBet;

                                if (firstMarket.user_picks != null && firstMarket.user_picks.Count > 0)
                                {
                                    items.lock_bet_view.Visibility = ViewStates.Visible;
                                    // Odds below -130 hide the button here. If SetupLockBetUI is
                                    // reached, it sets visibility again using its own -140 limit,
                                    // so odds of -135 can still end with the button visible.
                                    if (firstMarket.user_picks[0].movement.odds < -130)
                                        items.lock_bet_button.Visibility = ViewStates.Gone;

                                    // Stored in the field because SetupLockBetUI reads it from
                                    // there.
                                    mFocusPick = firstMarket.user_picks[0];
                                    isSharpBet = Utils.IsSharpBet(mFocusPick);

                                    // Same text rules as the resolved display, but without the
                                    // team. The team is prefixed below once the side is known.
                                    if (myCard.stat.Equals("spread"))
                                    {
                                        if (firstMarket.user_picks[0].movement.value > 0)
                                            mybets = "+" + firstMarket.user_picks[0].movement.value + " (" + firstMarket.user_picks[0].movement.payout + ")";
                                        else if (Math.Abs(firstMarket.user_picks[0].movement.value) < double.Epsilon)
                                            mybets = "PK (" + firstMarket.user_picks[0].movement.payout + ")";
                                        else
                                            mybets = firstMarket.user_picks[0].movement.value + " (" + firstMarket.user_picks[0].movement.payout + ")";
                                    }
                                    else if (!myCard.stat.Equals("first score") && !myCard.stat.Equals("moneyline"))
                                        mybets = firstMarket.type.ElementAt(0).ToString() + firstMarket.user_picks[0].movement.value + " (" + firstMarket.user_picks[0].movement.payout + ")";
                                    else
                                        mybets = firstMarket.user_picks[0].movement.payout;

                                    // Matching the pick's market id against the ordered sides
                                    // shows which side it belongs to. The first side takes
                                    // game.away's hashtag and the second takes game.home's. If
                                    // neither id matches, the text and the lock button are left as
                                    // already set.
                                    if (firstMarket.id == items.firstBet.id)
                                    {
                                        team = game.away.hashtag;
                                        items.bet_taken.Text = team + " " + mybets;
                                        items.away_bet_value_tv.SetBackgroundResource(Resource.Drawable.games_card_stroke);
                                        SetupLockBetUI(items, isSharpBet);
                                    }
                                    else if (firstMarket.id == items.secondBet.id)
                                    {
                                        team = game.home.hashtag;
                                        items.bet_taken.Text = team + " " + mybets;
                                        items.bet_taken.Visibility = ViewStates.Visible;
                                        items.home_bet_value_tv.SetBackgroundResource(Resource.Drawable.games_card_stroke);
                                        SetupLockBetUI(items, isSharpBet);
                                    }
                                }
                                else if (secondMarket.user_picks != null && secondMarket.user_picks.Count > 0)
                                {
                                    // Mirrors the first-market branch for a pick on the second
                                    // market.
                                    items.lock_bet_view.Visibility = ViewStates.Visible;
                                    if (secondMarket.user_picks[0].movement.odds < -130)
                                        items.lock_bet_button.Visibility = ViewStates.Gone;

                                    mFocusPick = secondMarket.user_picks[0];
                                    isSharpBet = Utils.IsSharpBet(mFocusPick);
                                    if (myCard.stat.Equals("spread"))
                                    {
                                        if (secondMarket.user_picks[0].movement.value > 0)
                                            mybets = "+" + secondMarket.user_picks[0].movement.value + " (" + secondMarket.user_picks[0].movement.payout + ")";
                                        else if(Math.Abs(secondMarket.user_picks[0].movement.value) < double.Epsilon)
                                            mybets = "PK (" + secondMarket.user_picks[0].movement.payout + ")";
                                        else
                                            mybets = secondMarket.user_picks[0].movement.value + " (" + secondMarket.user_picks[0].movement.payout + ")";
                                    }
                                    else if (!myCard.stat.Equals("first score") && !myCard.stat.Equals("moneyline"))
                                        mybets = secondMarket.type.ElementAt(0).ToString() + secondMarket.user_picks[0].movement.value + " (" + secondMarket.user_picks[0].movement.payout + ")";
                                    else
                                        mybets = secondMarket.user_picks[0].movement.payout;
                                    // Matched against the same ordered sides, so the away or home
                                    // hashtag follows the display order rather than the market
                                    // order.
                                    if (secondMarket.id == items.firstBet.id)
                                    {
                                        team = game.away.hashtag;
                                        items.bet_taken.Text = team + " " + mybets;
                                        items.away_bet_value_tv.SetBackgroundResource(Resource.Drawable.games_card_stroke);
                                        items.bet_taken.Visibility = ViewStates.Visible;
                                        SetupLockBetUI(items, isSharpBet);
                                    }
                                    else if (secondMarket.id == items.secondBet.id)
                                    {
                                        team = game.home.hashtag;
                                        items.bet_taken.Text = team + " " + mybets;
                                        items.home_bet_value_tv.SetBackgroundResource(Resource.Drawable.games_card_stroke);
                                        SetupLockBetUI(items, isSharpBet);
                                    }
                                        
                                }
                                else
                                    items.lock_bet_view.Visibility = ViewStates.Gone;


                            }




                        }
                    }
                }
            }
            catch (Exception e) { EventLogger.Logger.logEvent(CrashInfo.Logging.GetStackTrace(e, this.Class.SimpleName)); }
        }


        /// <summary>
        /// Binds a futures card from the entry's market rather than the card's markets. Exceptions
        /// are caught and logged as in the main bind.
        /// </summary>
        private void BindFutureBets(FutureGameDetailViewHolder vh, int position)
        {
            try
            {
                thisBetData = bets[position];
                var myCard = thisBetData.thisBet;
                var game = thisBetData.thisGame;
                var thisMarket = thisBetData.thisMarket;

                // Without a market, the payout, image and name keep their values from the recycled
                // holder.
                if (thisMarket != null)
                {
                    vh.betValue.Text = thisMarket.payout;

                    if (thisMarket.player != null && thisMarket.player.xml_id != null)
                    {
                        // The player photo URL uses DataManager's preferred sport rather than the
                        // game's sport. Picasso shows the bundled logo until the photo loads.
                        var image_url = Utils.createPlayerUrlString(thisMarket.player.xml_id, DataManager.Manager.PreferredSport.Hashtag);

                        Picasso.With(vh.teamImage.Context)
                                .Load(image_url).Placeholder(Resource.Drawable.suited_lock_logo)
                                .Transform(new Classes.Transformations.CircleTransformation(0, "00000000"))
                                .Into(vh.teamImage);

                        // Shown as the first initial, a period and a space, then the last name.
                        vh.teamName.Text = thisMarket.player.first_name[0] + ". " + thisMarket.player.last_name;
                    }
                    else if (thisMarket.team != null)
                    {

                        // The team logo URL comes from Utils.GetMyMarketLogoUrl, given the market
                        // and the game.
                        string imageUrl = Utils.GetMyMarketLogoUrl(thisMarket, game);

                        Picasso.With(vh.teamImage.Context)
                                .Load(imageUrl)
                                .Into(vh.teamImage);

                        vh.teamName.Text = thisMarket.team?.name;
                    }

                }
                vh.myBet = myCard;
                vh.thisBet = thisMarket;
                vh.thisGame = game;

                vh.contestTitle.Text = myCard.description.ToUpper();
                // Every futures card shows the taken-value area with the market's line and an
                // outlined payout, whether or not it is resolved.
                vh.betTakenLayout.Visibility = ViewStates.Visible;
                vh.betTakenValue.Visibility = ViewStates.Visible;

                vh.betValue.SetBackgroundResource(Resource.Drawable.games_card_stroke);

                vh.betTakenValue.Text = thisMarket?.line;

                // The result label is set only in resolved mode and only when the market has
                // picks. Otherwise betResults keeps the visibility and text from the holder's
                // previous bind.
                if (isResolved && thisMarket.user_picks != null && thisMarket.user_picks.Count > 0)
                {
                    vh.betResults.Visibility = ViewStates.Visible;

                    int winLoss = getWinLoss(thisMarket.user_picks[0].movement);

                    if (winLoss > 0)
                    {
                        vh.betResults.Text = "WIN +" + winLoss;
                        vh.betResults.SetTextColor(ColorHelper.GetColor(Android.App.Application.Context, Resource.Color.greenText));
                    }
                    else if (Math.Abs(winLoss) < double.Epsilon)
                    {
                        vh.betResults.Text = "PUSH";
                        vh.betResults.SetTextColor(ColorHelper.GetColor(Android.App.Application.Context, Resource.Color.colorCardBlue));
                    }
                    else if (winLoss < 0)
                    {
                        vh.betResults.Text = "LOSS " + winLoss;
                        vh.betResults.SetTextColor(ColorHelper.GetColor(Android.App.Application.Context, Resource.Color.redText));
                    }

                }
            }
            catch (Exception e) { EventLogger.Logger.logEvent(CrashInfo.Logging.GetStackTrace(e, this.Class.SimpleName)); }
        }

        /// <summary>
        /// Turns a movement into a signed integer. No result or a result of 0 gives 0, and a
        /// negative result gives -100. A positive result gives the odds when they are positive;
        /// with negative odds it gives 100 divided by their absolute value, rounded to two places,
        /// times 100. For example, odds -110 give 0.909, rounded to 0.91, giving 91; odds +150 give
        /// 150.
        /// </summary>
        public int getWinLoss(EBMovement pick)
        {
            if (!pick.result.HasValue)
                return 0;
            else if (pick.result < 0)
                return -100;
            else if (pick.result == 0)
                return 0;
            else if (pick.odds > 0)
                return (int)pick.odds;
            else
                return (int)(Math.Round(100f / Math.Abs(pick.odds),2) * 100);
        }

        /// <summary>
        /// A null list counts as empty.
        /// </summary>
        public override int ItemCount
        {
            get { return bets?.Count ?? 0; }
        }
        
        /// <summary>
        /// Returns the entry, or null after logging when the entry is null. A position outside the
        /// list throws.
        /// </summary>
        public EBMyBetData GetItemAt(int position)
        {
            if(bets[position] != null)
                return bets[position];
            Android.Util.Log.Debug(Class.SimpleName, "EBMyBetData at position " + position + " is null");
            return null;
        }

        /// <summary>
        /// Attaches the lock listener for mFocusPick and sets the button's look from the app-wide
        /// sharpPicks flag and isSharpBet. With the flag off, the button is blue and clickable.
        /// With the flag on, a pick that is not a sharp bet hides it, and a sharp bet gets a green,
        /// non-clickable button. In both visible cases, odds below -140 hide it.
        /// </summary>
        private void SetupLockBetUI(GameDetailAdapterViewHolder holder, bool isSharpBet)
        {    
            // The listener is attached before visibility is decided, so a hidden button still
            // carries it.
            holder.lock_bet_button.SetOnClickListener(new IxroRia.OnClickLockBet(mFocusPick, activity, this));
            if (!DataManager.Manager.sharpPicks)
            {
                holder.lock_bet_button.Visibility = ViewStates.Visible;
                if (mFocusPick.movement.odds < -140)
                    holder.lock_bet_button.Visibility = ViewStates.Gone;
                holder.lock_bet_button.SetImageResource(Resource.Drawable.ic_locked_blue);
                holder.lock_bet_button.Clickable = true;
            }
            else if (DataManager.Manager.sharpPicks && !isSharpBet)
            {
                holder.lock_bet_button.Visibility = ViewStates.Gone;
            }
            else if (DataManager.Manager.sharpPicks && isSharpBet)
            {
                holder.lock_bet_button.Visibility = ViewStates.Visible;
                if (mFocusPick.movement.odds < -140)
                    holder.lock_bet_button.Visibility = ViewStates.Gone;
                holder.lock_bet_button.SetImageResource(Resource.Drawable.ic_locked_green);
                holder.lock_bet_button.Clickable = false;
            }
        }

        /// <summary>
        /// The adapter's own click handler serializes bets[0], the first entry in the list, and
        /// opens BetBreakdownActivity with it. An empty list throws here.
        /// </summary>
        public void OnClick(View v)
        {
            var betJson = JsonConvert.SerializeObject(bets[0], Formatting.None, DefaultSerializerSettings);
            var intent = new Intent(activity, typeof(BetBreakdownActivity));
            intent.PutExtra(BetBreakdownActivity.DATA_KEY, betJson);
            activity.StartActivity(intent);
        }


        /// <summary>
        /// Shared by every serialization in this file. Property names are written in camelCase, and
        /// a reference that would loop back to an object being serialized is skipped instead of
        /// throwing. It is a public mutable static, so changing it affects every user.
        /// </summary>
        public static JsonSerializerSettings DefaultSerializerSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore
        };

        /// <summary>
        /// Click listener for a lock button inside a GameDetailFragment. It asks for confirmation,
        /// submits the pick, and on success plays the fragment's lock animation.
        /// </summary>
        public class OnClickLockBet : Java.Lang.Object, View.IOnClickListener
        {
            private AndroidX.Fragment.App.FragmentActivity activity;
            private IxroRia.Classes.UI.Games.GameDetailFragment fragment;
            EBUserPick pickToLock;
            GameDetailAdapter adapter;

            /// <summary>
            /// The fragment's Activity is read here, so the fragment must already be attached when
            /// the listener is created.
            /// </summary>
            public OnClickLockBet(IxroRia.Classes.UI.Games.GameDetailFragment fragment, EBUserPick pickToLock, GameDetailAdapter adapter)
            {
                activity = fragment.Activity;
                this.pickToLock = pickToLock;

                this.adapter = adapter;
                this.fragment = fragment;
            }

            /// <summary>
            /// This is async void, so the dialog callback does not wait for it and exceptions are
            /// not returned to it. Both views must exist in the fragment's view, and the image
            /// background must be an AnimationDrawable or the cast throws.
            /// </summary>
            async void lockHelper()
            {
                var constraintLayout = fragment.View.FindViewById<AndroidX.ConstraintLayout.Widget.ConstraintLayout>(Resource.Id.games_fragment_constraint_layout);
                var image = fragment.View.FindViewById<Android.Widget.ImageView>(Resource.Id.game_detail_lock_bet_anim);
                AnimationDrawable anim = (AnimationDrawable)image.Background;
                activity.RunOnUiThread(() =>
                {
                });
                // Utils.setSharpPick runs on a thread-pool thread through Task.Run, off the UI
                // thread. Its bool result chooses the branch below.
                bool successOpenBet = await Task.Run(() =>
                {
                    return IxroRia.Utilities.Utils.setSharpPick(pickToLock);
                });
                if (successOpenBet)
                {
                    // View changes are posted to the UI thread: the overlay is shown, the
                    // animation starts, the device vibrates, and a delayed post hides the overlay
                    // again.
                    activity.RunOnUiThread(() =>
                    {
                        constraintLayout.Visibility = ViewStates.Visible;
                        anim.Start();
                        Vibrate();
                        // Handler used to delay the animation and not hog the UI thread.
                        Android.OS.Handler handler = new Android.OS.Handler();
                        Action hideAnimation = new Action(() =>
                        {
                            constraintLayout.Visibility = ViewStates.Gone;
                        });

                        // set the time for when the handler should run.
                        handler.PostDelayed(hideAnimation, 1500); //1.5 seconds in milliseconds
                    });
                    Toast.MakeText(activity, "Bet Locked", ToastLength.Short).Show();
                }
                else
                {
                    activity.RunOnUiThread(() =>
                    {
                        showErrorMessage("Bet could not be locked at this time.");
                    });
                }
                // Runs after either outcome, so unresolved bets are refreshed and every row is
                // rebound whether or not the lock succeeded.
                DataManager.Manager.updateUnresolvedBets();
                adapter.NotifyDataSetChanged();
            }

            /// <summary>
            /// A click only opens the confirmation; nothing is submitted until Yes is pressed.
            /// </summary>
            public void OnClick(View v)
            {
                showLockWarning();          
            }

            void showErrorMessage(string message)
            {
                // alert is declared before the builder so the button lambda can capture it. Create
                // assigns it before Show, so it is set by the time a button can be pressed.
                AndroidX.AppCompat.App.AlertDialog alert = null;
                var builder = new AndroidX.AppCompat.App.AlertDialog.Builder(activity);
                builder.SetTitle("Error");
                builder.SetMessage(message);
                builder.SetNeutralButton("Ok", (sender, args) =>
                {
                    alert.Dismiss();
                });
                alert = builder.Create();
                alert.Show();
            }

            void showLockWarning()
            {
                AndroidX.AppCompat.App.AlertDialog alert = null;
                var builder = new AndroidX.AppCompat.App.AlertDialog.Builder(activity);
                builder.SetTitle("Lock bet");
                builder.SetMessage("Are you sure you want to make this your Lock bet? You wont be able to edit or cancel it, and you can't make another Lock bet until it is resolved.");
                // Yes starts the lock and dismisses the dialog at once, while lockHelper carries
                // on asynchronously.
                builder.SetPositiveButton("Yes", (sender, args) =>
                {
                    lockHelper();
                    alert.Dismiss();
                });
                builder.SetNegativeButton("Cancel", (sender, args) =>
                {
                    alert.Dismiss();
                });
                alert = builder.Create();
                alert.Show();
            }

            /// <summary>
            /// Vibrates for 100 milliseconds. API 26 and later use a one-shot VibrationEffect at
            /// default amplitude; older versions use the millisecond overload.
            /// </summary>
            private void Vibrate()
            {
                Android.OS.Vibrator vibrator =
                    (Android.OS.Vibrator)activity.GetSystemService(Android.Content.Context.VibratorService);

                if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)
                    // void android.os.Vibrator.vibrate(VibrationEffect vibe)
                    vibrator.Vibrate(Android.OS.VibrationEffect.CreateOneShot(100, Android.OS.VibrationEffect.DefaultAmplitude));
                else
                    vibrator.Vibrate(100); // void android.os.Vibrator.vibrate(long milliseconds)
            }
        }

        /// <summary>
        /// Row click listener created on every bind of a standard card. It opens the breakdown for
        /// the position it was created with.
        /// </summary>
        public class MyOnClick : Java.Lang.Object, View.IOnClickListener
        {
            private AndroidX.Fragment.App.FragmentActivity fragmentActivity;
            int pos;
            List<EBMyBetData> bets;
            /// <summary>
            /// Keeps the list reference passed at bind time, so after SetGames this listener uses
            /// the old list until the row is bound again.
            /// </summary>
            public MyOnClick(int pos, AndroidX.Fragment.App.FragmentActivity activity, List<EBMyBetData> bets)
            {
                fragmentActivity = activity;
                this.pos = pos;
                this.bets = bets;
            }
            public void OnClick(View v)
            {
                // Does nothing when the hosting activity is already BetBreakdownActivity, so
                // tapping a card there does not open another breakdown on top.
                if (fragmentActivity is BetBreakdownActivity)
                {
                    return;
                }
                // The entry is serialized with DefaultSerializerSettings and passed under
                // BetBreakdownActivity.DATA_KEY.
                var betJson = JsonConvert.SerializeObject(bets[pos], Newtonsoft.Json.Formatting.None, DefaultSerializerSettings);
                var intent = new Intent(fragmentActivity, typeof(BetBreakdownActivity));
                intent.PutExtra(BetBreakdownActivity.DATA_KEY, betJson);
                fragmentActivity.StartActivity(intent);
            }
        }
    }

}
