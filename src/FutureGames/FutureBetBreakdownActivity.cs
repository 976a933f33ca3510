/*
 * Shows one futures pick from JSON strings that the starting intent carries: the card under
 * FUTURE_CARD_DATA_KEY and, when there is one, the picked market under FUTURE_MARKET_DATA_KEY.
 * Both are read with camel-case property names. Without a market extra, the first of the card's
 * markets that holds a user pick is used instead, and the name line shows a player's full name,
 * else a team's name.
 */
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using AndroidX.AppCompat.App;
using JallaTra.Core.Models;
using Newtonsoft.Json;

namespace IxroRia.FutureGames
{
    /// <summary>
    /// One futures pick: the card's description, the team or player picked, its line and payout.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class FutureBetBreakdownActivity : AppCompatActivity
    {
        /// <summary>
        /// A caller must put the card and market under these names as JSON strings for OnCreate to
        /// find them.
        /// </summary>
        public static readonly string FUTURE_CARD_DATA_KEY = "FUTURE_CARD_DATA_KEY";
        public static readonly string FUTURE_GAMES_DATA_KEY = "FUTURE_GAMES_DATA_KEY";
        public static readonly string FUTURE_MARKET_DATA_KEY = "FUTURE_MARKET_DATA_KEY";

        /// <summary>
        /// The same camel-case settings DataManager uses for its request bodies.
        /// </summary>
        private static readonly JsonSerializerSettings DefaultSerializerSettings = new JsonSerializerSettings
        {
            ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
        };

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_future_bet_breakdown);
            // The card is read first because the market fallback below searches its markets.
            var card = JsonConvert.DeserializeObject<EBCard>(Intent.GetStringExtra(FUTURE_CARD_DATA_KEY), DefaultSerializerSettings);
            // Open bets carry no market of their own: the picked one is the card's market with the user's pick.
            var market = JsonConvert.DeserializeObject<EBMarket>(Intent.GetStringExtra(FUTURE_MARKET_DATA_KEY), DefaultSerializerSettings)
                ?? card?.markets?.FirstOrDefault(m => m.user_picks != null && m.user_picks.Count > 0);
            // A player on the market comes before the card's player. With neither, the name falls
            // back to the market's team, then the card's team, and is empty when all of them are
            // null.
            var player = market?.player ?? card?.player;
            FindViewById<TextView>(Resource.Id.future_description).Text = card?.description;
            FindViewById<TextView>(Resource.Id.future_name).Text = player != null ? player.first_name + " " + player.last_name : (market?.team ?? card?.team)?.name;
            FindViewById<TextView>(Resource.Id.future_line).Text = market?.line;
            FindViewById<TextView>(Resource.Id.future_payout).Text = market?.payout;
        }
    }
}
