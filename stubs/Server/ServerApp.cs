// Stand-in for the app's servers: the HTTP side (routes by path, since every host arrives here).
using System.Globalization;
using System.Net;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace StubServer
{
    // Leaves Ctrl+C and SIGTERM to the process that hosts the server.
    class Lifetime : IHostLifetime
    {
        /// <summary>
        /// Empty body, unlike the default console lifetime, which hooks Ctrl+C and SIGTERM here and
        /// stops the app when they arrive.
        /// </summary>
        public Task WaitForStartAsync(CancellationToken t) => Task.CompletedTask;
        public Task StopAsync(CancellationToken t) => Task.CompletedTask;
    }

    public static class ServerApp
    {
        static WebApplication sApp;
        static Store S;
        static readonly JsonSerializerOptions sJson = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static string Start(int port = 0)
        {
            Stop();
            S = new Store();
            var b = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            b.Logging.ClearProviders();
            b.Services.AddSingleton<IHostLifetime, Lifetime>();
            b.WebHost.ConfigureKestrel(o => o.Listen(IPAddress.Loopback, port));
            sApp = b.Build();
            sApp.Run(Handle);
            sApp.StartAsync().GetAwaiter().GetResult();
            return sApp.Urls.First();
        }

        public static void Stop()
        {
            if (sApp == null) return;
            sApp.StopAsync().GetAwaiter().GetResult();
            sApp.DisposeAsync().AsTask().GetAwaiter().GetResult();
            sApp = null;
        }

        // For tests: serves body at a file's name (a feed, the offers document) from now on.
        public static void SetFile(string name, string body) { lock (S.Lock) S.Files[name] = body; }

        static async Task Handle(HttpContext c)
        {
            JsonObject body = null;
            var text = await new StreamReader(c.Request.Body).ReadToEndAsync();
            try { body = JsonNode.Parse(text) as JsonObject; } catch (JsonException) { }
            var store = S;
            string answer; int code;
            try { lock (store.Lock) answer = Route(store, c.Request.Method, c.Request.Path.Value.Trim('/').Split('/'), c.Request.Query, body, out code); }
            catch (Exception e) when (e is InvalidOperationException or FormatException or JsonException) { code = 400; answer = Status(400, "Bad request").ToJsonString(); }
            c.Response.StatusCode = code;
            c.Response.ContentType = "application/json";
            await c.Response.WriteAsync(answer);
        }

        static JsonObject Status(int status, string message) => new() { ["status"] = status, ["message"] = message };

        static string Route(Store s, string method, string[] p, IQueryCollection q, JsonObject body, out int code)
        {
            code = 200;
            var path = string.Join('/', p).ToLowerInvariant();
            if (method == "GET" && s.Files.TryGetValue(p[^1], out var file)) return file;
            var r = Answer(s, method, path, p, q, body ?? new JsonObject());
            code = r["status"] is JsonValue v && v.TryGetValue<int>(out var st) ? st : 200;
            return r.ToJsonString(sJson);
        }

        static JsonObject Answer(Store s, string method, string path, string[] p, IQueryCollection q, JsonObject body)
        {
            if (method == "POST" && path == "") return body["user"] != null ? SignIn(s, body["user"]) : NewToken(s, s.Guest);
            if (method == "POST" && path == "users") return Register(s, body);
            var key = (string)q["key"];
            if (key == null || !s.Tokens.TryGetValue(key, out var tok) || tok.Expires < DateTime.UtcNow) return Status(401, "Invalid key");
            var me = tok.User;
            long Id(int i) => long.TryParse(p[i], out var n) ? n : -1;
            switch (method, p.Length, p[0].ToLowerInvariant())
            {
                case ("GET", 2, "users"):
                    var u = Find(s, Id(1));
                    return u == null ? Status(404, "No such user") : new JsonObject { ["status"] = 200, ["data"] = s.UserJson(u) };
                case ("GET", 3, "users") when p[2] == "picks": return UserPicks(s, Find(s, Id(1)), q);
                case ("GET", 3, "users") when p[2] == "posts": return Posts(s, s.Advice.Where(a => a.User.Id == Id(1)));
                case ("GET", 3, "sports") when p[2] == "games": return Games(s, me, p[1], q["date"]);
                case ("GET", 3, "games"):
                    var g = s.Games.FirstOrDefault(x => "ev" + x.Id == p[2] || x.Id.ToString() == p[2]);
                    if (g == null) return Status(404, "No such game");
                    return new JsonObject { ["status"] = 200, ["data"] = s.BetData(new[] { g }, s.Picks.Where(x => x.User == me)) };
                case ("GET", 3, "cards") when p[2] == "posts": return Posts(s, s.Advice.Where(a => a.Card.Id == Id(1)));
                case ("GET", 1, "leaderboard"): return Leaderboard(s, q["type"], q["streak"] == "true");
                case ("GET", 3, "projections"): return Projections(s, p[1], p[2]);
            }
            if (me.Groups.Count == 0) return Status(403, "You must be logged in");
            return (method, p.Length, p[0].ToLowerInvariant()) switch
            {
                ("POST", 1, "picks") => MakePick(s, me, body),
                ("POST", 3, "picks") when p[2] == "lock" => LockPick(s, me, s.Picks.FirstOrDefault(x => x.Id == Id(1))),
                ("DELETE", 2, "picks") => DeletePick(s, me, s.Picks.FirstOrDefault(x => x.Id == Id(1))),
                ("POST", 1, "posts") => Post(s, me, body),
                ("POST", 3, "posts") when p[2] == "flags" => Flag(me, s.Advice.FirstOrDefault(a => a.Id == Id(1))),
                _ => Status(404, "Not found")
            };
        }

        static User Find(Store s, long id) => id == 0 ? s.Guest : s.UserById(id);

        static JsonObject NewToken(Store s, User u)
        {
            var t = new Token { Code = Guid.NewGuid().ToString("N"), User = u, Expires = DateTime.UtcNow.AddHours(24) };
            s.Tokens[t.Code] = t;
            return new JsonObject { ["status"] = 200, ["data"] = new JsonObject { ["code"] = t.Code, ["user_id"] = u.Id, ["user"] = s.UserJson(u) } };
        }

        static JsonObject SignIn(Store s, JsonNode login)
        {
            var name = (string)login["username"] ?? "";
            var u = s.Users.FirstOrDefault(x => x.Username.Equals(name, StringComparison.OrdinalIgnoreCase) || x.Email.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (u == null || u.Password != (string)login["password"]) return new JsonObject { ["status"] = 401, ["error"] = "Invalid username or password" };
            return NewToken(s, u);
        }

        static JsonObject Register(Store s, JsonObject b)
        {
            string name = (string)b["username"] ?? "", email = (string)b["email"] ?? "", pw = (string)b["password"] ?? "";
            var errors = new JsonObject();
            if (!Regex.IsMatch(name, "^[A-Za-z0-9_]{3,30}$")) errors["username"] = "Username must be 3 to 30 letters, digits or _";
            else if (s.Users.Any(u => u.Username.Equals(name, StringComparison.OrdinalIgnoreCase))) errors["username"] = $"Duplicate entry '{name}' for key 'username'";
            if (!Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$")) errors["email"] = "Email is not valid";
            else if (s.Users.Any(u => u.Email.Equals(email, StringComparison.OrdinalIgnoreCase))) errors["email"] = $"Duplicate entry '{email}' for key 'email'";
            if (pw.Length < 6) errors["password"] = "Password must be at least 6 characters";
            else if (pw != (string)b["password_repeat"]) errors["password_repeat"] = "Passwords do not match";
            if (errors.Count > 0) return new JsonObject { ["status"] = 422, ["errors"] = errors };
            var user = new User { Id = s.Users.Max(u => u.Id) + 1, Username = name, Email = email, Password = pw };
            if (long.TryParse((string)b["groups"]?["add"], out var grp)) user.Groups.Add(grp);
            s.Users.Add(user);
            return new JsonObject { ["status"] = 200, ["data"] = new JsonObject { ["results"] = s.UserJson(user) } };
        }

        static DateTime SeasonStart(Store s, string tag, DateTime today)
        {
            var md = (string)s.Sports.First(x => (string)x["hashtag"] == tag)["start"];
            var d = DateTime.ParseExact(today.Year + "-" + md, "yyyy-MM-dd", CultureInfo.InvariantCulture);
            return d > today ? d.AddYears(-1) : d;
        }

        static JsonObject Games(Store s, User me, string tag, string date)
        {
            tag = tag.ToUpperInvariant();
            if (!s.Sports.Any(x => (string)x["hashtag"] == tag)) return Status(404, "No such sport");
            var day = DateTime.TryParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : DateTime.UtcNow.Date;
            var games = s.Games.Where(g => g.Sport == tag && g.Home != null);
            if (tag == "NFL" || tag == "NCAAF")
            {
                var start = SeasonStart(s, tag, DateTime.UtcNow.Date);
                int Week(DateTime x) => (int)Math.Floor((x.Date - start).TotalDays / 7) + 1;
                games = games.Where(g => Week(g.Date) == Week(day));
            }
            else games = games.Where(g => g.Date.Date == day);
            var list = games.OrderBy(g => g.Date).ToList();
            var data = s.BetData(list, s.Picks.Where(x => x.User == me));
            if (list.Count == 0) data["games"] = null;
            return new JsonObject { ["status"] = 200, ["data"] = data };
        }

        static JsonObject UserPicks(Store s, User u, IQueryCollection q)
        {
            if (u == null) return Status(404, "No such user");
            bool resolved = q["status"] != "unresolved";
            var picks = s.Picks.Where(x => x.User == u && Store.Result(x).HasValue == resolved && Store.TypeMatches(x.Market.Card, q["type"]));
            if (q["lock"] == "true") picks = picks.Where(x => x.Weight == 2);
            if (!string.IsNullOrEmpty(q["sport"])) picks = picks.Where(x => x.Market.Card.Game.Sport.Equals(q["sport"], StringComparison.OrdinalIgnoreCase));
            int.TryParse(q["page"], out var page);
            return new JsonObject { ["status"] = 200, ["data"] = s.PickData(u, picks, resolved, resolved ? page : 0) };
        }

        static JsonObject MakePick(Store s, User me, JsonObject b)
        {
            if ((long?)b["user_id"] is long uid && uid != me.Id) return Status(403, "Picks can only be made for yourself");
            if (!s.Markets.TryGetValue((long?)b["market_id"] ?? -1, out var m)) return Status(400, "No such market");
            if (m.Card.Game.Started) return Status(400, "This game has already started");
            var old = s.Picks.FirstOrDefault(x => x.User == me && x.Market.Card == m.Card);
            if (old?.Weight == 2) return Status(400, "Sharp Bets cannot be updated");
            s.ApplyMoves(m.Card.Game);
            if ((double?)b["value"] != m.Value || (string)b["payout"] != m.Payout)
            {
                var moved = Status(409, "Market has moved");
                moved["market"] = s.MarketJson(m, s.Picks.Where(x => x.User == me));
                return moved;
            }
            if (old != null) s.Picks.Remove(old);
            s.Picks.Add(new Pick { Id = s.NextId(), User = me, Market = m, Weight = 1, Date = DateTime.UtcNow, Value = m.Value, Payout = m.Payout });
            return Status(200, "Pick made");
        }

        static JsonObject LockPick(Store s, User me, Pick pick)
        {
            if (pick == null || pick.User != me) return Status(400, "No such pick");
            if (pick.Market.Card.Game.Started) return Status(400, "This game has already started");
            if (s.Picks.Any(x => x.User == me && x.Weight == 2 && !Store.Result(x).HasValue))
                return Status(400, "You already have an open lock bet");
            pick.Weight = 2;
            return Status(200, "Lock bet set");
        }

        static JsonObject DeletePick(Store s, User me, Pick pick)
        {
            if (pick == null || pick.User != me) return Status(400, "No such pick");
            if (pick.Market.Card.Game.Started) return Status(400, "This game has already started");
            if (pick.Weight == 2) return Status(400, "Sharp Bets cannot be updated");
            s.Picks.Remove(pick);
            return Status(200, "Pick deleted");
        }

        static JsonObject Posts(Store s, IEnumerable<Advice> advice) => new()
        {
            ["status"] = 200,
            ["data"] = new JsonArray(advice.OrderByDescending(a => a.Date).Select(a => (JsonNode)new JsonObject
                { ["id"] = a.Id, ["content"] = a.Content, ["date"] = Store.Date(a.Date), ["user"] = s.UserJson(a.User) }).ToArray())
        };

        static JsonObject Post(Store s, User me, JsonObject b)
        {
            if ((long?)b["user_id"] is long uid && uid != me.Id) return Status(403, "Advice can only be posted as yourself");
            var content = ((string)b["body"] ?? "").Trim();
            if (content.Length == 0) return Status(400, "Advice cannot be empty");
            var cards = (b["cards"] as JsonArray ?? new JsonArray()).Select(c => s.Cards.GetValueOrDefault((long?)c?["card_id"] ?? -1)).ToList();
            if (cards.Count == 0 || cards.Contains(null)) return Status(400, "No such card");
            foreach (var card in cards) s.Advice.Add(new Advice { Id = s.NextId(), User = me, Card = card, Content = content, Date = DateTime.UtcNow });
            return Status(200, "ok");
        }

        static JsonObject Flag(User me, Advice a)
        {
            if (a == null) return Status(404, "No such advice");
            if (a.User == me) return Status(400, "You cannot flag your own advice");
            if (!a.Flags.Add(me.Id)) return Status(400, "You have already flagged this advice");
            return Status(200, "Flagged");
        }

        static JsonObject Leaderboard(Store s, string type, bool streak)
        {
            var rows = s.Users.Where(u => u.Groups.Count > 0 && (streak || s.Picks.Any(x => x.User == u && Store.TypeMatches(x.Market.Card, type) && Store.Result(x).HasValue))).Select(u =>
            {
                var rec = Store.Record(s.Picks.Where(x => x.User == u && Store.TypeMatches(x.Market.Card, type)));
                var str = s.Streak(u);
                return (u, rec, str);
            });
            rows = streak ? rows.OrderByDescending(r => (int)r.str["correct"]).ThenByDescending(r => (double)r.str["net"])
                          : rows.OrderByDescending(r => (double)r.rec["net"]).ThenByDescending(r => (int)r.rec["correct"]);
            return new JsonObject { ["status"] = 200, ["data"] = new JsonArray(rows.Select(r => (JsonNode)s.UserJson(r.u, r.rec)).ToArray()) };
        }

        // The probable pitcher of each team: the one named for its next game from today on.
        static JsonObject Projections(Store s, string tag, string name)
        {
            var list = new JsonArray();
            var games = s.Games.Where(g => g.Sport.Equals(tag, StringComparison.OrdinalIgnoreCase) && g.Pitchers != null && g.Date >= DateTime.UtcNow.Date).OrderBy(g => g.Date).ToList();
            foreach (var t in name.EndsWith("pitcher") ? s.Teams : new List<Team>())
            {
                var pl = games.SelectMany(g => g.Pitchers).FirstOrDefault(x => x.Team == t);
                if (pl?.Proj == null) continue;
                list.Add(new JsonObject
                {
                    ["player"] = Store.PlayerJson(pl), ["team"] = Store.TeamJson(t),
                    ["schedule"] = new JsonObject { ["salaries"] = new JsonArray(new JsonObject { ["site_id"] = 1, ["salary"] = pl.Proj["sal"].DeepClone() }) },
                    ["projections"] = new JsonArray(new JsonObject { ["site_id"] = 1, ["points"] = pl.Proj["pts"].DeepClone(), ["deviation"] = pl.Proj["dev"].DeepClone() })
                });
            }
            return new JsonObject { ["status"] = 200, ["data"] = list };
        }
    }
}
