using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using JallaTra.Core.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace IxroRia
{
    /// <summary>
    /// The app's shared state (token, sports, preferred sport and site, the user's open picks) and its
    /// calls to the API. Every answer keeps the server's status: a non-200 answer is what makes the
    /// screens renew the token and sign in again.
    /// </summary>
    public class DataManager
    {
        public static DataManager Manager { get; } = new DataManager();

        public const string API_URL = "https://api.sportsapp.example";

        static readonly JsonSerializerSettings DefaultSerializerSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };

        public EBTokenObject obreRaUser;
        public UserObject thisUser;
        public List<ISport> Sports = new List<ISport>
        {
            new Sport { Id = 1, Name = "NFL", Hashtag = "NFL", SeasonStart = LastSeasonStart(9, 4) },
            new Sport { Id = 2, Name = "MLB", Hashtag = "MLB", SeasonStart = LastSeasonStart(3, 26) },
            new Sport { Id = 3, Name = "NBA", Hashtag = "NBA", SeasonStart = LastSeasonStart(10, 21) },
            new Sport { Id = 7, Name = "NCAAF", Hashtag = "NCAAF", SeasonStart = LastSeasonStart(8, 28) },
        };
        public ISport PreferredSport;
        public Site PreferredSite = new Site { Id = 1, Name = "Sportsbook" };
        public EBBetData myUnresolved = new EBBetData();
        /// <summary>True while the user has an unresolved lock (sharp) bet; currentSharpBet is that bet.</summary>
        public bool sharpPicks;
        public EBSharpBet currentSharpBet;

        DataManager()
        {
            PreferredSport = Sports[0];
        }

        /// <summary>The season's first day: the latest month/day on or before today.</summary>
        static DateTime LastSeasonStart(int month, int day)
        {
            var start = new DateTime(DateTime.Today.Year, month, day);
            return start > DateTime.Today ? start.AddYears(-1) : start;
        }

        /// <summary>An API URL with the user's token as key.</summary>
        public string Url(string path, string query = null)
        {
            return API_URL + "/" + path + "?key=" + Uri.EscapeDataString(obreRaUser?.data?.code ?? "") + (query == null ? "" : "&" + query);
        }

        /// <summary>
        /// Sends one request; the answer's status is the body's, else the HTTP code; a failed request
        /// answers with status 0.
        /// </summary>
        public static async Task<T> Request<T>(HttpMethod method, string url, object body = null) where T : EBResponse, new()
        {
            try
            {
                using (var httpClient = new HttpClient())
                using (var request = new HttpRequestMessage(method, Utils.ServerUrl(url)))
                {
                    if (body != null)
                        request.Content = new StringContent(JsonConvert.SerializeObject(body, DefaultSerializerSettings), Encoding.UTF8, "application/json");
                    var response = await httpClient.SendAsync(request).ConfigureAwait(false);
                    var result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var answer = JsonConvert.DeserializeObject<T>(result, DefaultSerializerSettings) ?? new T();
                    if (answer.status == 0)
                        answer.status = (long)response.StatusCode;
                    return answer;
                }
            }
            catch (Exception e)
            {
                Android.Util.Log.Debug("DataManager", method + " " + url + ": " + e.Message);
                return new T();
            }
        }

        T Get<T>(string path, string query = null) where T : EBResponse, new()
        {
            return Request<T>(HttpMethod.Get, Url(path, query)).Result;
        }

        public EBUserRoot getUser(long user_id)
        {
            return Get<EBUserRoot>("users/" + user_id);
        }

        /// <summary>Games under an API path ("sports/nfl/games" with a date, or "games/nfl/{xid}").</summary>
        public EBBetData getBets(string path, string date = null)
        {
            return Get<EBBetData>(path, date == null ? null : "date=" + date);
        }

        /// <summary>
        /// A page of the user's resolved picks of one bet type; lock bets only when lockbets; all sports
        /// when all, else the preferred sport.
        /// </summary>
        public EBBetData getResolvedBets(string type, long userId, int page, bool lockbets, bool all)
        {
            var query = "status=resolved&type=" + type + "&page=" + page + "&lock=" + (lockbets ? "true" : "false");
            if (!all)
                query += "&sport=" + PreferredSport.Hashtag.ToLower();
            return Get<EBBetData>("users/" + userId + "/picks", query);
        }

        public EBBetData getAllResolvedBets(long userId)
        {
            return Get<EBBetData>("users/" + userId + "/picks", "status=resolved&type=all&lock=false");
        }

        public EBBetData getUnresolvedBets(long userId)
        {
            return Get<EBBetData>("users/" + userId + "/picks", "status=unresolved");
        }

        /// <summary>Refreshes the user's open picks and, from them, the current lock bet.</summary>
        public bool updateUnresolvedBets()
        {
            var unresolved = getUnresolvedBets(obreRaUser?.data?.user?.id ?? 0);
            var sharp = unresolved.data?.games?
                .SelectMany(game => game.cards ?? new List<EBCard>(), (game, card) => new EBSharpBet { game = game, card = card })
                .FirstOrDefault(bet => bet.card.markets?.Any(market => market.user_picks?.Any(Utils.IsSharpBet) == true) == true);
            myUnresolved = unresolved;
            currentSharpBet = sharp;
            sharpPicks = sharp != null;
            return unresolved.status == 200;
        }

        public EBAdviceObject getAdvice(long cardId)
        {
            return Get<EBAdviceObject>("cards/" + cardId + "/posts");
        }

        public EBLeaderboard getLeaderboard(string type, bool streak)
        {
            return Get<EBLeaderboard>("leaderboard", "type=" + type + "&streak=" + (streak ? "true" : "false"));
        }

        public ISport GetSport(long id)
        {
            return Sports.FirstOrDefault(sport => sport.Id == id);
        }

        /// <summary>The current projections of a kind ("mlb-pitcher") for a sport; null when none came.</summary>
        public ILegacyProjection[] UpdateProjections(ISport sport, string name)
        {
            var answer = Get<EBProjections>("projections/" + sport.Hashtag.ToLower() + "/" + name);
            return answer.status == 200 ? answer.data?.ToArray<ILegacyProjection>() : null;
        }

        /// <summary>Week 1 is the season's first seven days.</summary>
        public int getSportWeekFromDate(DateTime date, Sport sport)
        {
            return (int)Math.Floor((date.Date - sport.SeasonStart.Date).TotalDays / 7) + 1;
        }

        public bool hasAnyIncentives()
        {
            return obreRaUser?.data?.user?.incentives?.Count > 0;
        }

        public bool hasLHQproductBySiteAndSport(int siteId, int sportId)
        {
            return obreRaUser?.data?.user?.incentives?.Any(i => i.site_id == siteId && i.sport_id == sportId) == true;
        }
    }
}
