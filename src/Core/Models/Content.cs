/*
 * JSON models for posted advice, card posts, the items of the static feeds, and sports-betting
 * offers grouped by state.
 */
using System.Collections.Generic;

namespace JallaTra.Core.Models
{
    public class EBAdviceObject : EBResponse
    {
        public List<EBAdvice> data { get; set; }
    }

    public class EBAdvice
    {
        public long id { get; set; }
        public string content { get; set; }
        public EBUser user { get; set; }
        public string date { get; set; }
    }

    public class EBPostCard
    {
        /// <summary>
        /// The post body names the card by its id only.
        /// </summary>
        public long card_id { get; set; }
    }

    /// <summary>An item of the static feeds (contests, articles, promotions, privacy policy).</summary>
    public class EBFeedItem
    {
        public string title { get; set; }
        public string content { get; set; }
        public string image { get; set; }
        public string link { get; set; }
        /// <summary>
        /// When the articles feed is split into tabs, this is compared with each sport's hashtag,
        /// ignoring case.
        /// </summary>
        public string sport { get; set; }
    }

    public class SportsBettingRootObject
    {
        public List<StateOffers> stateOffers { get; set; }
    }

    public class StateOffers
    {
        public string state { get; set; }
        public List<SportsBettingOffer> offers { get; set; }
    }

    public class SportsBettingOffer
    {
        public string imageLink { get; set; }
        public string offer { get; set; }
        public List<string> features { get; set; }
    }
}
