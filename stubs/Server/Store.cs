// Stand-in for the app's servers: the in-memory store, seeded from data/*.json, and its rules.
using System.Globalization;
using System.Reflection;
using System.Text.Json.Nodes;

namespace StubServer
{
    public class Team { public long Id; public string Sport, Tag, Name; }
    public class Player { public long Id; public string First, Last; public Team Team; public JsonObject Proj; }
    public class Market { public long Id; public Team Team; public Player Player; public string Type, Payout; public double Value; public Card Card; }
    public class Card
    {
        public long Id; public string Description, Bucket, Stat; public Team Team; public Player Player;
        public List<Market> Markets = new(); public int? Winner; public double? Actual; public Game Game;
    }
    public class Game
    {
        public long Id; public string Sport; public DateTime Date; public Team Home, Away; public int[] Score;
        public List<Card> Cards = new(); public JsonObject Move; public Player[] Pitchers;
        public bool Started => Date <= DateTime.UtcNow;
    }
    public class User { public long Id; public string Username, Email, Password; public List<long> Groups = new(); }
    public class Pick { public long Id; public User User; public Market Market; public int Weight; public DateTime Date; public double Value; public string Payout; }
    public class Advice { public long Id; public User User; public Card Card; public string Content; public DateTime Date; public HashSet<long> Flags = new(); }
    public class Token { public string Code; public User User; public DateTime Expires; }

    public class Store
    {
        public readonly object Lock = new();
        public List<JsonObject> Sports = new();
        public List<Team> Teams = new();
        public Dictionary<long, Player> Players = new();
        public List<Game> Games = new();
        public Dictionary<long, Market> Markets = new();
        public Dictionary<long, Card> Cards = new();
        public List<User> Users = new();
        public List<Pick> Picks = new();
        public List<Advice> Advice = new();
        public Dictionary<string, Token> Tokens = new();
        public Dictionary<string, string> Files = new();
        public User Guest = new() { Id = 0, Username = "guest" };
        long mNextId = 10000;
        public long NextId() => ++mNextId;

        public static string Read(string name)
        {
            using var s = Assembly.GetExecutingAssembly().GetManifestResourceStream("data/" + name);
            return new StreamReader(s).ReadToEnd();
        }

        public Store()
        {
            var now = DateTime.UtcNow; var today = now.Date;
            var sp = JsonNode.Parse(Read("sports.json"));
            foreach (var s in sp["sports"].AsArray()) Sports.Add(s.AsObject());
            foreach (var t in sp["teams"].AsArray())
                Teams.Add(new Team { Id = (long)t["id"], Sport = (string)t["s"], Tag = (string)t["tag"], Name = (string)t["name"] });
            foreach (var p in sp["players"].AsArray())
                Players[(long)p["id"]] = new Player { Id = (long)p["id"], First = (string)p["first"], Last = (string)p["last"], Team = Teams.First(t => t.Tag == (string)p["team"]), Proj = p["proj"]?.AsObject() };

            foreach (var g in JsonNode.Parse(Read("games.json")).AsArray())
            {
                var game = new Game { Id = (long)g["id"], Sport = (string)g["s"], Move = g["mv"]?.AsObject() };
                // "hr": hours from now (a coming one kept within today); "d"+"t": days from today at a UTC time.
                game.Date = g["hr"] == null ? today.AddDays((int)g["d"]) + TimeSpan.Parse((string)g["t"])
                    : (double)g["hr"] > 0 ? new DateTime(Math.Min(now.AddHours((double)g["hr"]).Ticks, today.AddDays(1).AddSeconds(-1).Ticks), DateTimeKind.Utc) : now.AddHours((double)g["hr"]);
                if (g["h"] != null) { game.Home = TeamOf(game.Sport, (string)g["h"]); game.Away = TeamOf(game.Sport, (string)g["a"]); }
                if (g["sc"] != null) game.Score = new[] { (int)g["sc"][0], (int)g["sc"][1] };
                if (g["pit"] != null) game.Pitchers = g["pit"].AsArray().Select(x => Players[(long)x]).ToArray();
                var vs = game.Away?.Tag + " @ " + game.Home?.Tag;
                if (g["ml"] != null) AddCard(game, new JsonObject { ["b"] = "game lines", ["st"] = "moneyline", ["ds"] = vs + " Moneyline", ["ml"] = g["ml"].DeepClone() });
                if (g["sp"] != null) AddCard(game, new JsonObject { ["b"] = "game lines", ["st"] = "spread", ["ds"] = vs + " Spread", ["sp"] = g["sp"].DeepClone() });
                if (g["tot"] != null) AddCard(game, new JsonObject { ["b"] = "game lines", ["st"] = "total", ["ds"] = vs + " Total", ["v"] = g["tot"].DeepClone() });
                foreach (var c in g["props"]?.AsArray() ?? new JsonArray()) AddCard(game, c.AsObject());
                Games.Add(game);
            }

            var us = JsonNode.Parse(Read("users.json"));
            foreach (var u in us["users"].AsArray())
                Users.Add(new User { Id = (long)u["id"], Username = (string)u["u"], Email = (string)u["e"], Password = (string)u["p"], Groups = u["g"].AsArray().Select(x => (long)x).ToList() });
            foreach (var p in us["picks"].AsArray())
            {
                var m = Games.First(x => x.Id == (long)p["g"]).Cards[(int)p["c"]].Markets[(int)p["m"]];
                Picks.Add(new Pick { Id = NextId(), User = UserById((long)p["u"]), Market = m, Weight = (int?)p["w"] ?? 1, Date = m.Card.Game.Date.AddHours(-26), Value = m.Value, Payout = m.Payout });
            }
            foreach (var a in us["advice"].AsArray())
            {
                var card = Games.First(x => x.Id == (long)a["g"]).Cards[(int)a["c"]];
                Advice.Add(new Advice { Id = NextId(), User = UserById((long)a["u"]), Card = card, Content = (string)a["t"],
                    Date = (card.Game.Date < DateTime.UtcNow ? card.Game.Date : DateTime.UtcNow).AddHours((double)a["h"]) });
            }
            foreach (var f in JsonNode.Parse(Read("feeds.json")).AsObject()) Files[f.Key] = f.Value.ToJsonString();
            Files["statesportsbettingoffers"] = Read("offers.json");
        }

        Team TeamOf(string sport, string tag) => Teams.First(t => t.Sport == sport && t.Tag == tag);
        public User UserById(long id) => Users.FirstOrDefault(u => u.Id == id);
        static string Odds(double o) => o > 0 ? "+" + o : o.ToString(CultureInfo.InvariantCulture);
        static string Num(double v) => v.ToString(CultureInfo.InvariantCulture);

        void AddCard(Game g, JsonObject c)
        {
            var card = new Card { Id = g.Id * 100 + g.Cards.Count, Game = g, Bucket = (string)c["b"], Stat = (string)c["st"], Description = (string)c["ds"],
                Winner = (int?)c["w"], Actual = (double?)c["act"] };
            if (c["tm"] != null) card.Team = (string)c["tm"] == "h" ? g.Home : g.Away;
            if (c["pl"] != null) card.Player = Players[(long)c["pl"]];
            if (c["f"] != null) foreach (var f in c["f"].AsArray()) Add(card, "team", 0, (double)f[1], TeamOf(g.Sport, (string)f[0]), null);
            else if (c["fp"] != null) foreach (var f in c["fp"].AsArray()) { var p = Players[(long)f[0]]; Add(card, "player", 0, (double)f[1], p.Team, p); }
            else if (c["ml"] != null) { Add(card, "home", 0, (double)c["ml"][0], g.Home, null); Add(card, "away", 0, (double)c["ml"][1], g.Away, null); }
            else if (c["sp"] != null) { Add(card, "home", (double)c["sp"], -110, g.Home, null); Add(card, "away", -(double)c["sp"], -110, g.Away, null); }
            else { Add(card, "over", (double)c["v"], -110, null, null); Add(card, "under", (double)c["v"], -110, null, null); }
            g.Cards.Add(card);
            Cards[card.Id] = card;
        }

        void Add(Card c, string type, double value, double odds, Team team, Player player)
        {
            var m = new Market { Id = c.Id * 10 + c.Markets.Count, Card = c, Type = type, Value = value, Payout = Odds(odds), Team = team, Player = player };
            c.Markets.Add(m);
            Markets[m.Id] = m;
        }

        // A seeded line move ("mv") takes effect as the first pick on its game comes in, so that pick, made on the line the user saw, is answered with the new market.
        public void ApplyMoves(Game g)
        {
            if (g.Move != null)
            {
                foreach (var kv in g.Move)
                {
                    var card = g.Cards.First(c => c.Stat == (kv.Key == "sp" ? "spread" : kv.Key == "tot" ? "total" : "moneyline"));
                    if (kv.Key == "sp") { card.Markets[0].Value = (double)kv.Value; card.Markets[1].Value = -(double)kv.Value; }
                    else if (kv.Key == "tot") card.Markets.ForEach(m => m.Value = (double)kv.Value);
                    else for (int i = 0; i < 2; i++) card.Markets[i].Payout = Odds((double)kv.Value[i]);
                }
                g.Move = null;
            }
        }

        // The market's text without its team: "-3.5 (-110)", "PK (-110)", "o44.5 (-110)", "+150".
        public static string Line(Market m) => m.Type == "over" || m.Type == "under" ? m.Type[0] + Num(m.Value) + " (" + m.Payout + ")"
            : m.Card.Stat != "spread" ? m.Payout : (m.Value > 0 ? "+" + Num(m.Value) : m.Value == 0 ? "PK" : Num(m.Value)) + " (" + m.Payout + ")";

        // 1 won, -1 lost, 0 push, null while unresolved. A game is final two hours after its start when it has a score or a settled card.
        public static int? Result(Pick p)
        {
            var m = p.Market; var c = m.Card; var g = c.Game; var value = p.Value;
            if (g.Date > DateTime.UtcNow.AddHours(-2)) return null;
            if (c.Winner.HasValue) return c.Markets.IndexOf(m) == c.Winner ? 1 : -1;
            double diff;
            if (c.Actual.HasValue) diff = c.Actual.Value - value;
            else if (g.Score == null) return null;
            else if (c.Stat == "total") diff = g.Score[0] + g.Score[1] - value;
            else
            {
                int mine = m.Type == "home" ? g.Score[0] : g.Score[1], theirs = m.Type == "home" ? g.Score[1] : g.Score[0];
                diff = mine - theirs + (c.Stat == "spread" ? value : 0);
            }
            if (m.Type == "under") diff = -diff;
            return Math.Sign(diff);
        }

        public static int OddsOf(string payout) => int.Parse(payout.TrimStart('+'), CultureInfo.InvariantCulture);

        public static double Net(Pick p)
        {
            var r = Result(p); var o = OddsOf(p.Payout);
            return r > 0 ? (o > 0 ? o / 100.0 : 100.0 / -o) : r < 0 ? -1 : 0;
        }

        public static JsonObject Record(IEnumerable<Pick> picks)
        {
            var list = picks.ToList();
            var done = list.Where(p => Result(p).HasValue).ToList();
            return new JsonObject
            {
                ["correct"] = done.Count(p => Result(p) > 0), ["incorrect"] = done.Count(p => Result(p) < 0),
                ["net"] = Math.Round(done.Sum(Net), 2), ["active"] = list.Count > done.Count ? 1 : 0
            };
        }

        // Lock-bet wins since the last lock loss (pushes neither count nor break it); live while it has wins or an open lock.
        public JsonObject Streak(User u)
        {
            var locks = Picks.Where(p => p.User == u && p.Weight == 2).ToList();
            int wins = 0; double net = 0;
            foreach (var p in locks.Where(p => Result(p).HasValue).OrderByDescending(p => p.Market.Card.Game.Date))
            {
                if (Result(p) < 0) break;
                if (Result(p) > 0) { wins++; net += Net(p); }
            }
            return new JsonObject { ["correct"] = wins, ["incorrect"] = 0, ["net"] = Math.Round(net, 2), ["active"] = wins > 0 || locks.Any(p => !Result(p).HasValue) ? 1 : 0 };
        }

        public JsonObject UserJson(User u, JsonObject record = null)
        {
            var o = new JsonObject { ["id"] = u.Id, ["username"] = u.Username, ["groups"] = new JsonArray(u.Groups.Select(g => (JsonNode)new JsonObject { ["id"] = g }).ToArray()) };
            o["incentives"] = u.Groups.Any(g => g == 9 || g == 14) ? new JsonArray(new JsonObject { ["site_id"] = 1, ["sport_id"] = 1 }) : new JsonArray();
            if (u == Guest) { o["records"] = new JsonArray(); o["streak"] = new JsonArray(); return o; }
            o["records"] = new JsonArray(record ?? Record(Picks.Where(p => p.User == u)));
            o["streak"] = new JsonArray(Streak(u));
            return o;
        }

        public static JsonObject TeamJson(Team t) => t == null ? null : new JsonObject
            { ["id"] = t.Id, ["name"] = t.Name, ["hashtag"] = t.Tag, ["logo"] = "https://logos.example/" + t.Sport.ToLower() + "/" + t.Tag.ToLower() + ".png" };

        public static JsonObject PlayerJson(Player p) => p == null ? null : new JsonObject
            { ["first_name"] = p.First, ["last_name"] = p.Last, ["xml_id"] = p.Id.ToString() };

        public static string Date(DateTime d) => d.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);

        public static JsonObject PickJson(Pick p) => new()
        {
            ["id"] = p.Id, ["weight"] = p.Weight, ["result"] = Result(p), ["date"] = Date(p.Date),
            ["movement"] = new JsonObject { ["result"] = Result(p), ["odds"] = OddsOf(p.Payout), ["value"] = p.Value, ["payout"] = p.Payout }
        };

        public JsonObject MarketJson(Market m, IEnumerable<Pick> picks) => new()
        {
            ["id"] = m.Id, ["team"] = TeamJson(m.Team), ["player"] = PlayerJson(m.Player), ["type"] = m.Type, ["value"] = m.Value,
            ["payout"] = m.Payout, ["line"] = Line(m), ["user_picks"] = new JsonArray(picks.Where(p => p.Market == m).Select(p => (JsonNode)PickJson(p)).ToArray())
        };

        public JsonObject CardJson(Card c, IEnumerable<Pick> picks) => new()
        {
            ["id"] = c.Id, ["description"] = c.Description, ["bucket"] = c.Bucket, ["stat"] = c.Stat, ["team"] = TeamJson(c.Team),
            ["player"] = PlayerJson(c.Player), ["markets"] = new JsonArray(c.Markets.Select(m => (JsonNode)MarketJson(m, picks)).ToArray())
        };

        // cards == null: every card of the game; picks: the user picks shown on the markets.
        public JsonObject GameJson(Game g, IEnumerable<Pick> picks, IEnumerable<Card> cards = null) => new()
        {
            ["id"] = g.Id, ["xid"] = "ev" + g.Id, ["sport"] = g.Sport, ["date"] = Date(g.Date), ["home"] = TeamJson(g.Home), ["away"] = TeamJson(g.Away),
            ["cards"] = new JsonArray((cards ?? g.Cards).Select(c => (JsonNode)CardJson(c, picks)).ToArray())
        };

        static readonly string[] BucketOrder = { "game lines", "game props", "team props", "player props", "futures" };

        public JsonObject BetData(IEnumerable<Game> games, IEnumerable<Pick> picks)
        {
            var list = games.ToList();
            var buckets = list.SelectMany(g => g.Cards).Select(c => c.Bucket).Distinct().OrderBy(b => Array.IndexOf(BucketOrder, b));
            return new JsonObject
            {
                ["games"] = new JsonArray(list.Select(g => (JsonNode)GameJson(g, picks)).ToArray()),
                ["groups"] = new JsonArray(buckets.Select(b => (JsonNode)new JsonObject { ["bucket"] = b }).ToArray())
            };
        }

        // The user's picks as games holding only the picked cards, newest first for resolved, soonest first for open.
        public JsonObject PickData(User u, IEnumerable<Pick> picks, bool resolved, int page)
        {
            var list = picks.ToList();
            var games = list.Select(p => p.Market.Card.Game).Distinct();
            games = resolved ? games.OrderByDescending(g => g.Date) : games.OrderBy(g => g.Date);
            if (page > 0) games = games.Skip((page - 1) * 25).Take(25);
            var arr = new JsonArray(games.Select(g => (JsonNode)GameJson(g, list, g.Cards.Where(c => list.Any(p => p.Market.Card == c)))).ToArray());
            return new JsonObject { ["games"] = arr, ["user"] = UserJson(u, resolved ? Record(list) : null) };
        }

        public static bool TypeMatches(Card c, string type) => type switch
        {
            null or "" or "all" => true,
            "moneyline" or "spread" or "total" => c.Stat == type && c.Bucket == "game lines",
            _ => c.Bucket == type.Replace('-', ' ')
        };
    }
}
