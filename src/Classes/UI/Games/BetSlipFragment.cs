/*
 * Shows the slip of one open pick. OnViewCreated reads the pick id from the arguments and searches
 * the cached unresolved bets: games are flattened into cards, cards into markets, and markets into
 * their user picks. The first pick with that id fills the description, line and payout. If the
 * cache is missing or no pick matches, the views keep their layout text.
 */
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Views;
using Android.Widget;
using JallaTra.Core.Models;

namespace IxroRia.Classes.UI.Games
{
    /// <summary>
    /// The bet slip of one open pick, whose id comes in PICK_ID_KEY: its card's description, the
    /// line and the payout it was taken at, found in the user's open bets.
    /// </summary>
    public class BetSlipFragment : AndroidX.Fragment.App.Fragment
    {
        public static readonly string PICK_ID_KEY = "PICK_ID_KEY";

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_bet_slip, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // Arguments must be set; the int id is widened when compared with the long pick ids.
            int pickId = Arguments.GetInt(PICK_ID_KEY);
            var found = DataManager.Manager.myUnresolved?.data?.games?
                .SelectMany(game => game.cards)
                .SelectMany(card => card.markets, (card, market) => new { card, market })
                .SelectMany(c => c.market.user_picks ?? new List<EBUserPick>(), (c, pick) => new { c.card, c.market, pick })
                .FirstOrDefault(c => c.pick.id == pickId);
            if (found != null)
            {
                view.FindViewById<TextView>(Resource.Id.bet_slip_description).Text = found.card.description;
                // With no market team the hashtag is null, so the text starts with a space that
                // Trim removes.
                view.FindViewById<TextView>(Resource.Id.bet_slip_line).Text = (found.market.team?.hashtag + " " + MainGameAdapter.PickLine(found.card, found.market, found.pick)).Trim();
                view.FindViewById<TextView>(Resource.Id.bet_slip_payout).Text = found.pick.movement.payout;
            }
        }
    }
}
