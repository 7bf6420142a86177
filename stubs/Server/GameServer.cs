// Stand-in for the game server: HTTP on 127.0.0.1, one route a RestApi method, state in memory for the
// run, content from content.json beside the build. Replies are JSON shaped as the game's reply classes.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Server
{
    public partial class GameServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly List<(string[] Methods, Regex Path, bool Session, Func<Call, object> Run)> routes = new();
        readonly Dictionary<string, Player> tokens = new();
        readonly List<Player> players = new();
        readonly Random random = new Random();
        int lastId = 1000;

        /// <summary>The content file as loaded; tests may change it (e.g. config.game.updateRequired).</summary>
        public JObject Content { get; }
        public int Port { get; }
        public string BaseUrl => "http://127.0.0.1:" + Port + "/api";

        public static GameServer Start(int port) => new GameServer(port);

        GameServer(int port)
        {
            Port = port;
            Content = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "content.json")));
            AccountRoutes();
            StoryRoutes();
            ShopRoutes();
            AdRoutes();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Loop) { IsBackground = true }.Start();
        }

        public void Dispose() => listener.Close();

        void On(string methods, string path, Func<Call, object> run, bool session = true)
            => routes.Add((methods.Split('|'), new Regex("^" + path + "$"), session, run));

        void Loop()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); } catch { return; }
                try { Handle(ctx.Request, ctx.Response); }
                catch (Exception e) { Console.WriteLine(e); ctx.Response.Abort(); }
            }
        }

        void Handle(HttpListenerRequest rq, HttpListenerResponse rs)
        {
            string path = Regex.Replace(rq.Url.AbsolutePath, "^/(api/?)?|/$", "");
            Console.WriteLine(rq.HttpMethod + " " + rq.Url.PathAndQuery);
            string auth = rq.Headers["Authorization"];
            Call c = new Call { Rq = rq, Host = "http://" + rq.Url.Authority, Token = auth?.StartsWith("Bearer ") == true ? auth.Substring(7).Trim() : auth };
            if (c.Token != null) tokens.TryGetValue(c.Token, out c.P);
            JObject reply = new JObject { ["status"] = "success" };
            int code = 200;
            try
            {
                var route = routes.FirstOrDefault(r => r.Methods.Contains(rq.HttpMethod) && (c.M = r.Path.Match(path)).Success);
                if (route.Run == null) throw new Fail("Unknown route " + rq.HttpMethod + " /" + path) { Code = 404 };
                // Sign-in routes ignore a stale token; elsewhere a sent but unknown one logs out.
                if (c.P == null && (route.Session || c.Token != null && !path.StartsWith("auth")))
                {
                    reply["status"] = "error";
                    reply["failback"] = new JObject { ["logout"] = true, ["message"] = "Your session has ended, please sign in again." };
                }
                else
                {
                    string text = new StreamReader(rq.InputStream, Encoding.UTF8).ReadToEnd();
                    c.Body = text.TrimStart().StartsWith("{") ? JObject.Parse(text) : new JObject();
                    object result = route.Run(c);
                    if (result is byte[] png) { Send(rs, 200, "image/png", png); return; }
                    if (result is string raw) { Send(rs, 200, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(raw)); return; }
                    if (result != null) reply["payload"] = JToken.FromObject(result);
                }
            }
            catch (Exception e)
            {
                code = (e as Fail)?.Code ?? 400;
                reply["status"] = "error";
                reply["errors"] = new JArray((e as Fail)?.Errors ?? new[] { e.Message });
            }
            // Sign-in routes answer with the new session; elsewhere the sent token may have expired.
            if (c.P != null) reply["session"] = Session(c.P, !path.StartsWith("auth") && Expired(c.Token));
            Send(rs, code, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(reply.ToString(Formatting.None)));
        }

        static void Send(HttpListenerResponse rs, int code, string type, byte[] data)
        {
            rs.StatusCode = code;
            rs.ContentType = type;
            rs.ContentLength64 = data.Length;
            rs.OutputStream.Write(data);
            rs.Close();
        }

        static JObject Session(Player p, bool expired) => JObject.FromObject(new
        {
            avatar = new { id = p.Id, chapter_id = p.ChapterId, energy_daily = p.Daily, energy_premium = p.Premium },
            // A player who bought PA sees no interstitials or banners.
            ads = new { intertistial = !p.Paid, banner = !p.Paid, native = true },
            promote = false,
            dailyRewards = Left(p.DailyAt) == 0,
            expired
        });

        JToken Rules => Content["rules"];
        JToken Plugins => Content["config"]["game"]["ux"]["plugins"];

        static int Left(DateTime at) => Math.Max(0, (int)Math.Ceiling((at - DateTime.UtcNow).TotalSeconds));

        static void Spend(Player p, int cost)
        {
            if (cost > p.Daily + p.Premium) throw new Fail("You don't have enough PA.");
            int daily = Math.Min(cost, p.Daily);
            p.Daily -= daily;
            p.Premium -= cost - daily;
        }

        static readonly string[] MediaKeys = { "token", "icon", "image", "logo", "art" };

        /// <summary>The content key that names a media file, or null.</summary>
        string MediaKey(string name) => Content.Descendants().OfType<JProperty>()
            .FirstOrDefault(p => MediaKeys.Contains(p.Name) && p.Value.Type == JTokenType.String && (string)p.Value == name)?.Name;

        // Promotion art is landscape; the rest is square.
        static readonly byte[] Png = BlankPng(1, 1), WidePng = BlankPng(2, 1);

        /// <summary>A transparent RGBA PNG of that size.</summary>
        static byte[] BlankPng(uint width, uint height)
        {
            static byte[] Be(uint v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            void Chunk(string type, byte[] data)
            {
                byte[] body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
                uint crc = ~0u;
                foreach (byte b in body)
                {
                    crc ^= b;
                    for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320u & (0u - (crc & 1)));
                }
                png.Write(Be((uint)data.Length));
                png.Write(body);
                png.Write(Be(~crc));
            }
            MemoryStream pixels = new MemoryStream();
            using (ZLibStream z = new ZLibStream(pixels, CompressionLevel.Optimal, true)) z.Write(new byte[(1 + 4 * width) * height]);
            Chunk("IHDR", Be(width).Concat(Be(height)).Concat(new byte[] { 8, 6, 0, 0, 0 }).ToArray());
            Chunk("IDAT", pixels.ToArray());
            Chunk("IEND", new byte[0]);
            return png.ToArray();
        }

        class Fail : Exception
        {
            public int Code = 200;
            public string[] Errors;
            public Fail(params string[] errors) { Errors = errors; }
        }

        class Call
        {
            public HttpListenerRequest Rq;
            public Match M;
            public JObject Body;
            public Player P;
            public string Token, Host;
            public string S(int group) => M.Groups[group].Value;
            public int Id => int.Parse(S(1));
            /// <summary>A body value, else the query's.</summary>
            public string Str(string key) => (string)Body[key] ?? Rq.QueryString[key] ?? "";
            public string Url(JToken media) => Host + "/media/" + (string)media + ".png";
        }

        class Player
        {
            public int Id, ChapterId, Daily, Premium, Claims;
            public bool Guest, Paid;
            public string Email, Password, Username, AdId, FbId;
            public DateTime DailyAt, ChestAt;
            public Dictionary<int, string> Plan = new();
            public Dictionary<int, string> Input = new();
            public HashSet<int> Done = new();
            public HashSet<int> Owned;
            public List<int> Bodies, Dress;
        }
    }
}
