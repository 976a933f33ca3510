/*
 * JSON models for games and bets. A bet response wraps games; each game holds home and away teams
 * and cards, each card holds markets, and each market holds the user's picks along with the
 * movement each pick was taken at. Property names are lower-case to equal the server's JSON keys,
 * so no renaming attributes are needed. EBMyBetData and EBSharpBet bundle a card with its game so
 * the pair can be handed on as one object.
 */
#pragma warning disable CS8981 // the JSON type names team and player, as the app names them
using System.Collections.Generic;
using Newtonsoft.Json;

namespace JallaTra.Core.Models
{
    public class EBBetData : EBResponse
    {
        public EBBetDataData data { get; set; }
    }

    public class EBBetDataData
    {
        public List<EBGame> games { get; set; }
        public EBUser user { get; set; }
        public List<EBBucket> groups { get; set; }
    }

    public class EBBucket
    {
        public string bucket { get; set; }
    }

    public class EBGame
    {
        public long id { get; set; }
        public string xid { get; set; }
        public string sport { get; set; }
        public string date { get; set; }
        public team home { get; set; }
        public team away { get; set; }
        public List<EBCard> cards { get; set; }
    }

    public class team
    {
        public long id { get; set; }
        public string hashtag { get; set; }
        public string logo { get; set; }
        public string name { get; set; }
    }

    public class player
    {
        public string first_name { get; set; }
        public string last_name { get; set; }
        public string xml_id { get; set; }
    }

    public class EBCard
    {
        public long id { get; set; }
        public string description { get; set; }
        public string bucket { get; set; }
        public string stat { get; set; }
        public team team { get; set; }
        public player player { get; set; }
        public List<EBMarket> markets { get; set; }
    }

    public class EBMarket
    {
        public long id { get; set; }
        public team team { get; set; }
        public string type { get; set; }
        public double value { get; set; }
        public string payout { get; set; }
        public string line { get; set; }
        public player player { get; set; }
        /// <summary>
        /// Can be null; BetSlipFragment treats a null list as a market with no picks.
        /// </summary>
        public List<EBUserPick> user_picks { get; set; }
    }

    public class EBUserPick
    {
        /// <summary>
        /// Looked up by BetSlipFragment against its int PICK_ID_KEY argument.
        /// </summary>
        public long id { get; set; }
        public long weight { get; set; }
        public long? result { get; set; }
        public EBMovement movement { get; set; }
        public string date { get; set; }
        /// <summary>Set by the app on resolved picks; not part of the JSON.</summary>
        [JsonIgnore]
        public EBGame game { get; set; }
    }

    /// <summary>The market as the pick took it, and the pick's result (1 win, 0 push, -1 loss).</summary>
    public class EBMovement
    {
        public long? result { get; set; }
        public double odds { get; set; }
        public double value { get; set; }
        public string payout { get; set; }
    }

    public class EBMyBetData
    {
        /// <summary>
        /// This object travels as JSON in CreateAdviceActivity's DATA_KEY extra.
        /// </summary>
        public EBCard thisBet { get; set; }
        public EBGame thisGame { get; set; }
        public EBMarket thisMarket { get; set; }
    }

    /// <summary>The game and card of the user's unresolved lock bet.</summary>
    public class EBSharpBet
    {
        public EBGame game { get; set; }
        public EBCard card { get; set; }
    }

    public class EBError : EBResponse
    {
        public string message { get; set; }
        /// <summary>
        /// An error answer can name the market it concerns along with its message.
        /// </summary>
        public EBMarket market { get; set; }
    }
}
