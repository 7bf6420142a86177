// Stand-in for the game server: sign-in, sessions, accounts, username, configuration, localization, media.
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Server
{
    public partial class GameServer
    {
        /// <summary>Tests: a text the configuration answers once instead of its JSON.</summary>
        public string NextConfigReply;

        void AccountRoutes()
        {
            On("GET", "config", c =>
            {
                if (Interlocked.Exchange(ref NextConfigReply, null) is string reply) return reply;
                JObject payload = (JObject)Content["config"].DeepClone();
                payload["mediation"] = Mediation();
                // The player's language, when the game sends a known one, is the default.
                JToken languages = payload["game"]["ux"]["languages"];
                if (languages["items"].Any(code => (string)code == c.Str("lang"))) languages["default"] = c.Str("lang");
                return payload;
            }, false);
            On("GET", @"localization/(\w+)", c => Content["localization"][c.S(1)]?.ToString(Formatting.None)
                ?? throw new Fail("Unknown language " + c.S(1)) { Code = 404 }, false);
            On("GET", @"media/(?:icons/)?(\w+)\.png", c => MediaKey(c.S(1)) switch
            {
                null => throw new Fail("Unknown media " + c.S(1)) { Code = 404 },
                "art" => WidePng,
                _ => Png
            }, false);

            On("PUT", "auth/guest", c =>
            {
                string adId = c.Str("adId");
                if (adId == "") throw new Fail("The advertising id is missing.");
                return SignIn(c, players.Find(p => p.Guest && p.AdId == adId) ?? NewPlayer(adId, true));
            }, false);
            On("POST", "auth/welsano", c =>
            {
                string email = c.Str("email").Trim(), password = c.Str("password");
                // A signed-in guest keeps its progress: the guest becomes the new account.
                Player me = c.P?.Guest == true ? c.P : null;
                List<string> errors = NameErrors(c.Str("username"), me);
                if (!email.Contains('@')) errors.Insert(0, "Please enter a valid email address.");
                else if (ByEmail(email) != null) errors.Insert(0, "This email address is already used.");
                if (password.Length < 4) errors.Add("The password needs at least 4 characters.");
                if (errors.Count > 0) throw new Fail(errors.ToArray());
                Player p = me ?? NewPlayer(c.Str("adId"), false);
                p.Guest = false;
                p.Email = email;
                p.Password = password;
                p.Username = c.Str("username").Trim();
                return SignIn(c, p);
            }, false);
            On("PUT", "auth/welsano", c =>
            {
                Player p = ByEmail(c.Str("email")) ?? throw new Fail("No account uses this email address.");
                if (p.Password != c.Str("password")) throw new Fail("Wrong password.");
                return SignIn(c, p);
            }, false);
            On("PUT", "auth/facebook/login", c => SignIn(c, ByFacebook(c) ?? NewFacebook(c)), false);
            On("PUT|POST", "auth/facebook/register", c =>
            {
                Player linked = ByFacebook(c);
                if (c.P == null) return SignIn(c, linked ?? NewFacebook(c));
                // A guest's sign-in (PUT) with a Facebook account another player has switches to that player.
                if (linked != null && c.P.Guest && c.Rq.HttpMethod == "PUT") return SignIn(c, linked);
                if (linked != null && linked != c.P) throw new Fail("This Facebook account belongs to another player.");
                if (c.P.Guest && NameErrors(c.Str("username"), c.P).Count == 0) c.P.Username = c.Str("username").Trim();
                c.P.FbId = c.Str("facebook_id");
                c.P.Guest = false;
                c.P.Email ??= c.Str("email");
                return SignIn(c, c.P);
            }, false);
            On("POST", "auth/password", c =>
            {
                Player p = ByEmail(c.Str("email")) ?? throw new Fail("No account uses this email address.");
                return new { message = "A link to choose a new password was sent to " + p.Email + "." };
            }, false);
            On("DELETE", "auth", c =>
            {
                if (c.Token != null) tokens.Remove(c.Token);
                c.P = null;
                return null;
            }, false);
            On("DELETE", "account(/game)?", c =>
            {
                // This game's account only: the sign-in stays, with a new avatar.
                Player p = c.P;
                players.Remove(p);
                foreach (string t in tokens.Where(t => t.Value == p).Select(t => t.Key).ToList()) tokens.Remove(t);
                if (c.M.Groups[1].Success && !p.Guest)
                {
                    Player n = NewPlayer(p.AdId, false);
                    (n.Email, n.Password, n.Username, n.FbId) = (p.Email, p.Password, p.Username, p.FbId);
                }
                c.P = null;
                return null;
            });

            On("GET", @"avatars/(\d+)/username", c => new { username = Mine(c).Username, price = (int)Rules["namePrice"] });
            On("PUT", @"avatars/(\d+)/username", c =>
            {
                Player p = Mine(c);
                string name = c.Str("username").Trim();
                List<string> errors = NameErrors(name, p);
                if (errors.Count > 0) throw new Fail(errors.ToArray());
                Spend(p, (int)Rules["namePrice"]);
                p.Username = name;
                return new { username = name, price = (int)Rules["namePrice"] };
            });
            On("DELETE", "avatars/current/cache", c => null);
        }

        object SignIn(Call c, Player p)
        {
            string token = System.Guid.NewGuid().ToString("N");
            tokens[token] = c.P = p;
            issued[token] = System.DateTime.UtcNow;
            // A guest's reply has no user: the game asks the avatar for its name (and the price to change it).
            return new { token, user = p.Guest ? null : new { id = p.Id, guest = false, email = p.Email, username = p.Username, state = 1 } };
        }

        readonly Dictionary<string, System.DateTime> issued = new();

        /// <summary>A session ends after rules.sessionHours, when the content sets them.</summary>
        bool Expired(string token) => Rules["sessionHours"] != null && issued.TryGetValue(token, out var at)
            && (System.DateTime.UtcNow - at).TotalHours >= (double)Rules["sessionHours"];

        Player NewPlayer(string adId, bool guest)
        {
            JToken look = Content["dressup"]["default"];
            Player p = new Player
            {
                Id = ++lastId, Guest = guest, AdId = adId,
                Daily = (int)Rules["daily"], Premium = (int)Rules["premium"],
                ChapterId = (int)Content["chapters"][0]["id"],
                Bodies = look["bodies"].Values<int>().ToList(), Dress = look["dressup"].Values<int>().ToList()
            };
            p.Username = "Player" + p.Id;
            p.Owned = new HashSet<int>(p.Bodies.Concat(p.Dress));
            players.Add(p);
            return p;
        }

        Player NewFacebook(Call c)
        {
            if (c.Str("facebook_id") == "") throw new Fail("The Facebook id is missing.");
            Player p = NewPlayer(c.Str("adId"), false);
            p.FbId = c.Str("facebook_id");
            p.Email = c.Str("email");
            if (c.Str("username") != "" && NameErrors(c.Str("username"), p).Count == 0) p.Username = c.Str("username");
            return p;
        }

        Player ByFacebook(Call c) => players.Find(p => p.FbId != null && p.FbId == c.Str("facebook_id"));

        Player ByEmail(string email) => email.Trim() == "" ? null
            : players.Find(p => string.Equals(p.Email, email.Trim(), System.StringComparison.OrdinalIgnoreCase));

        List<string> NameErrors(string name, Player me)
        {
            name = name.Trim();
            if (name.Length < 3) return new List<string> { "The name needs at least 3 characters." };
            if (players.Any(p => p != me && string.Equals(p.Username, name, System.StringComparison.OrdinalIgnoreCase)))
                return new List<string> { "This name is already taken." };
            return new List<string>();
        }

        static Player Mine(Call c) => c.Id == c.P.Id ? c.P : throw new Fail("This avatar is not yours.");

        /// <summary>ConfigBig.Mediation from the content's short form: ids per network, limits per format.</summary>
        JObject Mediation()
        {
            JToken m = Content["mediation"];
            static JObject Both(JToken android, JToken ios) => new JObject { ["android"] = android, ["ios"] = ios };
            static JObject Ids(string v) => Both(v + "-android", v + "-ios");
            JObject networks = new JObject();
            foreach (string n in m["networks"])
            {
                JObject net = new JObject { ["appId"] = Ids(n + "-app"), ["appSignature"] = Ids(n + "-signature"), ["gameId"] = Ids(n + "-game") };
                foreach (JProperty f in ((JObject)m["limits"]).Properties())
                    net[f.Name] = new JObject { ["placementId"] = Ids(n + "-" + f.Name), ["zones"] = Ids(n + "-" + f.Name + "-zone"), ["limit"] = f.Value };
                networks[n] = net;
            }
            JObject setup = new JObject();
            foreach (JProperty f in ((JObject)m["setup"]).Properties())
                setup[f.Name] = new JObject { ["order"] = Both(f.Value["order"], f.Value["order"]), ["failback"] = Both(f.Value["failback"], f.Value["failback"]) };
            return new JObject { ["networks"] = networks, ["setup"] = setup };
        }
    }
}
