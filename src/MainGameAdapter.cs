using System;
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using IxroRia.Classes.UI.Games;
using JallaTra.Core.Models;
using Square.Picasso;

namespace IxroRia
{
    /// <summary>
    /// One row per game of a sport's day: teams, start, spread, moneyline and total, the baseball
    /// pitchers, and the user's open pick on the game with its lock button. A row's swipe picks a
    /// side of the spread (football, basketball) or of the moneyline (the other sports).
    /// </summary>
    public class MainGameAdapter : RecyclerView.Adapter
    {
        public event EventHandler<int> ItemClick;
        private readonly MainGamesFragment mFragment;
        private readonly List<EBGame> mGames;
        private readonly ISport mSport;

        public MainGameAdapter(MainGamesFragment fragment, List<EBGame> games, ISport sport)
        {
            mFragment = fragment;
            mGames = games;
            mSport = sport;
        }

        public override int ItemCount => mGames?.Count ?? 0;

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.main_game_item, parent, false);
            return new MainGameAdapterViewHolder(view, position => ItemClick?.Invoke(this, position));
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            var holder = (MainGameAdapterViewHolder)viewHolder;
            var game = mGames[position];
            holder.BindData(game);
            holder.BindView();

            BindTeam(holder.away_team, holder.away_logo, holder.awayLogoPlaceHolder, game.away);
            BindTeam(holder.home_team, holder.home_logo, holder.homeLogoPlaceHolder, game.home);
            DateTime.TryParse(game.date, out DateTime date);
            holder.schedule.Text = date.ToLocalTime().ToString("ddd M/d h:mm tt");
            holder.numbets.Text = game.cards.Count + " Bets";

            var spread = Sides(game, holder.spreadCard);
            var moneyline = Sides(game, holder.moneyLineCard);
            var total = Sides(game, holder.totalCard);
            if (spread != null)
            {
                holder.away_spread.Text = spread[0].line;
                holder.home_spread.Text = spread[1].line;
            }
            if (moneyline != null)
            {
                holder.away_line.Text = moneyline[0].line;
                holder.home_line.Text = moneyline[1].line;
            }
            if (total != null)
            {
                holder.over_total.Text = total[0].line;
                holder.under_total.Text = total[1].line;
            }

            var useSpread = spread != null && (moneyline == null || mSport.Id == 1L || mSport.Id == 3L || mSport.Id == 7L);
            var sides = useSpread ? spread : moneyline;
            holder.myBet = sides == null ? new EBCard { markets = new List<EBMarket>() } : useSpread ? holder.spreadCard : holder.moneyLineCard;
            holder.firstBet = sides?[0];
            holder.secondBet = sides?[1];

            var isBaseball = mSport.Id == 2L;
            holder.away_pitcher.Visibility = isBaseball ? ViewStates.Visible : ViewStates.Gone;
            holder.home_pitcher.Visibility = isBaseball ? ViewStates.Visible : ViewStates.Gone;
            if (isBaseball)
            {
                holder.away_pitcher.Text = Pitcher(game.away);
                holder.home_pitcher.Text = Pitcher(game.home);
            }

            BindUserPick(holder, game);
        }

        /// <summary>
        /// The user's first open pick on this game, from the open bets DataManager keeps: its terms in
        /// bet_taken and the lock button (blue while no lock bet is open and the odds are -140 or
        /// better, green when it is the lock bet).
        /// </summary>
        private void BindUserPick(MainGameAdapterViewHolder holder, EBGame game)
        {
            var picked = DataManager.Manager.myUnresolved?.data?.games?.FirstOrDefault(g => g.id == game.id)?.cards
                .SelectMany(card => card.markets, (card, market) => new { card, market })
                .FirstOrDefault(c => c.market.user_picks != null && c.market.user_picks.Count > 0);
            var pick = picked?.market.user_picks[0];
            holder.SetUserPick(pick);
            holder.bet_taken.Visibility = pick != null ? ViewStates.Visible : ViewStates.Gone;
            holder.lock_bet_view.Visibility = pick != null ? ViewStates.Visible : ViewStates.Gone;
            if (pick == null)
            {
                // The make-premium tap needs a pick.
                holder.makePremium.Visibility = ViewStates.Gone;
                return;
            }

            holder.bet_taken.Text = (picked.market.team?.hashtag + " " + PickLine(picked.card, picked.market, pick)).Trim();
            var isSharpBet = Utils.IsSharpBet(pick);
            holder.Lock_bet_button.SetOnClickListener(new OnClickLockBet(pick, mFragment.Activity as AppCompatActivity, this));
            holder.Lock_bet_button.SetImageResource(isSharpBet ? Resource.Drawable.ic_locked_green : Resource.Drawable.ic_locked_blue);
            holder.Lock_bet_button.Clickable = !isSharpBet;
            holder.Lock_bet_button.Visibility = isSharpBet || (!DataManager.Manager.sharpPicks && pick.movement.odds >= -140) ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// The line as the pick took it (the market may have moved since): "+3.5 (-110)", "PK (-110)",
        /// "o44.5 (-110)", or the payout alone.
        /// </summary>
        public static string PickLine(EBCard card, EBMarket market, EBUserPick pick)
        {
            var taken = pick.movement;
            if (card.stat == "spread")
                return (taken.value > 0 ? "+" + taken.value : taken.value == 0 ? "PK" : taken.value.ToString()) + " (" + taken.payout + ")";
            if (market.type == "over" || market.type == "under")
                return market.type[0] + taken.value.ToString() + " (" + taken.payout + ")";
            return taken.payout;
        }

        /// <summary>
        /// A card's two markets, the away side (or the over) first; null when the card is not this
        /// game's (BindData's empty card when the game has none) or has fewer than two markets.
        /// </summary>
        private static EBMarket[] Sides(EBGame game, EBCard card)
        {
            if (!game.cards.Contains(card) || card.markets == null || card.markets.Count < 2)
                return null;
            var first = card.markets[0];
            var second = card.markets[1];
            return (first.team != null && first.team.id == game.home?.id) || first.type == "under" ? new[] { second, first } : new[] { first, second };
        }

        private static void BindTeam(TextView name, ImageView logo, TextView placeHolder, team team)
        {
            var hasLogo = !string.IsNullOrEmpty(team?.logo);
            name.Text = team?.name;
            placeHolder.Text = team?.hashtag;
            placeHolder.Visibility = hasLogo ? ViewStates.Gone : ViewStates.Visible;
            logo.Visibility = hasLogo ? ViewStates.Visible : ViewStates.Gone;
            if (hasLogo)
            {
                Picasso.With(logo.Context).Load(team.logo).Into(logo);
            }
        }

        private string Pitcher(team team)
        {
            var pitcher = mFragment.mOptimalList?.ToList().FirstOrDefault(p => p?.team != null && p.team.id == team?.id)?.player;
            return pitcher == null ? "" : pitcher.first_name + " " + pitcher.last_name;
        }
    }
}
