// Stand-in for the game's server: the HTTP API that NetworkApi calls, with the players kept in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace GameServer
{
    /// <summary>
    ///     Answers GET requests carrying ?method=... on any path in NetworkApi's reply format
    ///     ("key=value&amp;...", version first), and any path under /images/ with a blank PNG.
    ///     A bad auth_key gets an empty reply, a blocked user a bare "block".
    /// </summary>
    public sealed class Server : IDisposable
    {
        // The user id of a first launch (SocialManager.LoginApi); its first log-in gets a new id.
        const string FirstLaunchId = "0000";
        // SocialManager.GoldData takes 9 gold for lives before the reply comes.
        const int LifePrice = 9;

        readonly ServerOptions options;
        readonly GameTables tables;
        readonly string version;
        readonly string appSecret;
        readonly byte[] png = GameTables.BlankPng();
        readonly object sync = new object();
        // Every player under "social_net/user_id"; a tied player is there under both keys.
        readonly Dictionary<string, Player> byKey = new Dictionary<string, Player>();
        readonly List<Player> players = new List<Player>();
        readonly HashSet<string> transactions = new HashSet<string>();
        // Guest ids are "g1", "g2"...: never a Facebook id, which is all digits.
        int lastId;
        DateTime started = DateTime.UtcNow;
        HttpListener listener;
        Thread loop;

        public Server(ServerOptions options)
        {
            this.options = options ?? new ServerOptions();
            tables = new GameTables();
            version = this.options.Version ?? UnityEngine.Application.version;
            appSecret = this.options.AppSecret ?? tables.AppSecret;
        }

        public GameTables Tables
        {
            get { return tables; }
        }

        // The port it listens on, chosen by Start when the options say 0.
        public int Port { get; private set; }

        public string Address
        {
            get { return "http://127.0.0.1:" + Port + "/"; }
        }

        public void Start()
        {
            if (listener != null)
            {
                return;
            }
            for (int attempt = 0; ; attempt++)
            {
                Port = options.Port != 0 ? options.Port : FreePort();
                listener = new HttpListener();
                listener.Prefixes.Add(Address);
                try
                {
                    listener.Start();
                    break;
                }
                catch (HttpListenerException)
                {
                    listener.Close();
                    listener = null;
                    if (options.Port != 0 || attempt == 10)
                    {
                        throw;
                    }
                }
            }
            started = DateTime.UtcNow;
            loop = new Thread(Serve) { IsBackground = true, Name = "GameServer" };
            loop.Start();
        }

        public void Stop()
        {
            if (listener == null)
            {
                return;
            }
            listener.Close();
            listener = null;
            loop.Join(2000);
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        ///     The player whose user id (as the client now has it) is userId, or null.
        /// </summary>
        public Player GetPlayer(string userId)
        {
            lock (sync)
            {
                return players.FirstOrDefault(p => p.UserId == userId);
            }
        }

        /// <summary>
        ///     The player known under that social network and user id (an old key of a tied player
        ///     finds him too), or null.
        /// </summary>
        public Player GetPlayer(string socialNet, string userId)
        {
            lock (sync)
            {
                return Find(socialNet, userId);
            }
        }

        /// <summary>
        ///     The gold of the player with that user id, or -1 when the server does not know him.
        /// </summary>
        public int GetGold(string userId)
        {
            Player p = GetPlayer(userId);
            return p == null ? -1 : p.Gold;
        }

        public List<Player> Players
        {
            get
            {
                lock (sync)
                {
                    return new List<Player>(players);
                }
            }
        }

        static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        void Serve()
        {
            HttpListener l = listener;
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = l.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Respond(context));
            }
        }

        void Respond(HttpListenerContext context)
        {
            try
            {
                string raw = context.Request.RawUrl ?? "/";
                int mark = raw.IndexOf('?');
                string path = mark < 0 ? raw : raw.Substring(0, mark);
                string query = mark < 0 ? string.Empty : raw.Substring(mark + 1);
                byte[] body;
                if (path.Contains("/images/") || path.Contains("/" + tables.AvatarUrl + "/") || path.Contains("/" + tables.ActionsUrl + "/"))
                {
                    context.Response.ContentType = "image/png";
                    body = png;
                }
                else
                {
                    Dictionary<string, string> q = ParseQuery(query);
                    if (!q.ContainsKey("method"))
                    {
                        context.Response.StatusCode = 404;
                        body = new byte[0];
                    }
                    else
                    {
                        string reply = Answer(q);
                        if (options.Log != null)
                        {
                            options.Log.WriteLine("GET " + raw + "\n  -> " + reply);
                        }
                        context.Response.ContentType = "text/plain; charset=utf-8";
                        body = Encoding.UTF8.GetBytes(reply);
                    }
                }
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
            catch (Exception e)
            {
                if (options.Log != null)
                {
                    options.Log.WriteLine("error: " + e.Message);
                }
                try
                {
                    context.Response.Abort();
                }
                catch (Exception)
                {
                }
            }
        }

        public static Dictionary<string, string> ParseQuery(string query)
        {
            Dictionary<string, string> q = new Dictionary<string, string>();
            foreach (string pair in query.TrimStart('?').Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string name = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
                q[name] = eq < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(eq + 1));
            }
            return q;
        }

        /// <summary>
        ///     The reply to one request's query, as it goes over HTTP.
        /// </summary>
        public string Answer(string query)
        {
            return Answer(ParseQuery(query));
        }

        string Answer(Dictionary<string, string> q)
        {
            lock (sync)
            {
                string method = Get(q, "method");
                if (method == "version")
                {
                    return NewReply().ToString();
                }
                string id = Get(q, "user_id");
                if (id == string.Empty || !string.Equals(Get(q, "auth_key"), Md5(appSecret + "_" + id), StringComparison.OrdinalIgnoreCase))
                {
                    return string.Empty;
                }
                if (options.Blocked.Contains(id))
                {
                    return "block";
                }
                string net = Get(q, "social_net");
                if (net == string.Empty)
                {
                    net = "Guest";
                }
                if (method == "login")
                {
                    return Login(net, id, q);
                }
                Player p = Find(net, id) ?? NewPlayer(net, id);
                switch (method)
                {
                    case "update":
                        return Update(p, q);
                    case "select":
                        return Select(p, q);
                    case "gold":
                        return GoldData(p, q);
                    case "give":
                        return Give(p, Get(q, "target"));
                    case "use":
                        return Use(p, Get(q, "targets"));
                    case "wheel":
                        return Wheel(p, q);
                    case "leaderboard":
                        return Leaderboard(p, q);
                    case "options":
                        p.Tutorial = Int(Get(q, "tutorial"), p.Tutorial);
                        return NewReply().Add("result", "success").ToString();
                    case "action":
                        return AddOffers(NewReply(), string.Empty).ToString();
                }
                return string.Empty;
            }
        }

        string Login(string net, string id, Dictionary<string, string> q)
        {
            Player p = id == FirstLaunchId ? null : Find(net, id);
            string net2 = Get(q, "social_net2");
            string id2 = Get(q, "user_id2");
            if (net2 != string.Empty && id2 != string.Empty && !(net2 == net && id2 == id))
            {
                // A Facebook log-in: the client takes the uid of the reply as its id from now on.
                Player tied = Find(net2, id2);
                if (tied != null)
                {
                    p = tied;
                }
                else if (p == null)
                {
                    p = NewPlayer(net2, id2);
                }
                else
                {
                    byKey[net2 + "/" + id2] = p;
                    p.SocialNet = net2;
                    p.UserId = id2;
                }
            }
            else if (p == null)
            {
                p = NewPlayer(net, id == FirstLaunchId ? NewId() : id);
            }

            if (Get(q, "firstname") != string.Empty)
            {
                p.FirstName = Get(q, "firstname");
            }
            if (Get(q, "lastname") != string.Empty)
            {
                p.LastName = Get(q, "lastname");
            }
            string photo = Get(q, "photo");
            if (photo.Contains("/" + tables.AvatarUrl + "/"))
            {
                p.Avatar = photo.Substring(photo.LastIndexOf('/') + 1);
            }
            else if (photo != string.Empty)
            {
                // A photo from elsewhere (Facebook), kept as this player's own picture.
                p.Avatar = p.UserId + ".png";
            }
            Shop shop = tables.ShopFor(Get(q, "store"), Get(q, "platform"));
            p.Store = shop.Store;

            Reply r = NewReply();
            r.Add("uid", p.UserId);
            r.Add("firstname", Name(p.FirstName));
            r.Add("lastname", Name(p.LastName));
            for (int i = 0; i < p.Stars.Length; i++)
            {
                if (p.Stars[i] != 0 || p.Points[i] != 0)
                {
                    r.Add("s" + (i + 1), p.Stars[i]);
                    r.Add("p" + (i + 1), p.Points[i]);
                }
            }
            r.Add("gold", p.Gold);
            for (int i = 0; i < shop.Lots.Length; i++)
            {
                r.Add("item_l" + (i + 1), shop.Lots[i]);
                r.Add("item_g" + (i + 1), shop.Gold[i]);
                r.Add("item_p" + (i + 1), shop.Prices[i]);
            }
            AddMagic(r, p);
            r.Add("best", p.Best);
            r.Add("is_payment", p.IsPayment);
            for (int i = 0; i < tables.WheelLot.Length; i++)
            {
                r.Add("wheel_l" + i, tables.WheelLot[i].Replace("{store}", shop.Store));
                r.Add("wheel_c" + i, tables.WheelCount[i]);
            }
            r.Add("spin", tables.SpinPrice);
            r.Add("undo", tables.UndoPrice);
            r.Add("avatar", p.Avatar);
            r.Add("ad", p.Ad);
            r.Add("tutorial", p.Tutorial);
            AddOffers(r, "ac_");
            return r.ToString();
        }

        string Update(Player p, Dictionary<string, string> q)
        {
            int level = Int(Get(q, "level"), 0);
            if (level < 1 || level > p.Stars.Length)
            {
                return NewReply().Add("result", "error").ToString();
            }
            p.Stars[level - 1] = Math.Max(p.Stars[level - 1], Int(Get(q, "stars"), 0));
            p.Points[level - 1] = Math.Max(p.Points[level - 1], Int(Get(q, "points"), 0));
            return NewReply().Add("result", "success").ToString();
        }

        string Select(Player p, Dictionary<string, string> q)
        {
            int level = Int(Get(q, "level"), 0);
            Reply r = NewReply().Add("gold", p.Gold);
            if (level == -1)
            {
                return r.ToString();
            }
            bool onLevel = level >= 1 && level <= p.Points.Length;
            r.Add("points", onLevel ? p.Points[level - 1] : 0);
            List<Player> best = onLevel ? Friends(q).Where(f => f.Points[level - 1] > 0).OrderByDescending(f => f.Points[level - 1]).Take(3).ToList() : new List<Player>();
            for (int i = 0; i < 3; i++)
            {
                Player f = i < best.Count ? best[i] : null;
                r.Add("f" + (i + 1), f == null ? "0" : f.UserId);
                r.Add("p" + (i + 1), f == null ? 0 : f.Points[level - 1]);
                r.Add("a" + (i + 1), f == null ? "0" : f.Avatar);
            }
            return r.ToString();
        }

        string GoldData(Player p, Dictionary<string, string> q)
        {
            string target = Get(q, "target");
            string result = "error";
            int magic = Array.IndexOf(p.MagicLot, target);
            Shop shop;
            int lot = tables.FindLot(target, out shop);
            if (target == "buy_gold")
            {
                result = BuyGold(p, Get(q, "data")) ? "success" : "error";
            }
            else if (target == "buy_life")
            {
                result = Spend(p, LifePrice) ? "success" : "error";
            }
            else if (tables.BoosterPrices.ContainsKey(target))
            {
                result = Spend(p, tables.BoosterPrices[target]) ? "success" : "error";
            }
            else if (magic >= 0)
            {
                if (Spend(p, p.MagicPrice[magic]))
                {
                    p.MagicCards[magic]++;
                    result = "booster";
                }
            }
            else if (target == "buy_spin_wheel")
            {
                result = Spend(p, tables.SpinPrice) ? "wheel" : "error";
            }
            else if (target == "buy_undo_move")
            {
                result = Spend(p, tables.UndoPrice) ? "undo" : "error";
            }
            else if (target == "give_gold_day_bonus" || lot == GameTables.VideoLot)
            {
                // The day bonus has no amount of its own in the game's tables: it pays the video lot's.
                Shop own = lot == GameTables.VideoLot ? shop : tables.ShopFor(p.Store, string.Empty);
                p.Gold += own.Gold[GameTables.VideoLot];
                result = "success";
            }

            Reply r = NewReply();
            r.Add("gold", p.Gold);
            r.Add("give_gold", 0);
            r.Add("is_payment", p.IsPayment);
            r.Add("result", result);
            if (result == "booster")
            {
                AddMagic(r, p);
            }
            return r.ToString();
        }

        // A store purchase: the lot's gold once per transaction id, and the payment flag.
        bool BuyGold(Player p, string data)
        {
            JsonElement json;
            if (!ReadData(data, out json))
            {
                return false;
            }
            string lotName = Field(json, "lot");
            string transaction = Field(json, "transactionID");
            Shop shop;
            int lot = tables.FindLot(lotName, out shop);
            if (lot < 0 || lot == GameTables.VideoLot || transaction == string.Empty || !transactions.Add(transaction))
            {
                return false;
            }
            int gold = shop.Gold[lot];
            // An offer of code 105 gives more gold on every lot (SocialManager.ActionCalculation).
            Offer more = ActiveOffer("105");
            if (more != null)
            {
                gold = (int)Math.Round(gold * more.Koef, 0);
            }
            p.Gold += gold;
            p.IsPayment = 1;
            if (lot == GameTables.AdLot)
            {
                p.Ad = 1;
            }
            return true;
        }

        string Give(Player p, string target)
        {
            int magic = Array.IndexOf(p.MagicLot, target);
            if (magic < 0)
            {
                return NewReply().Add("result", "error").ToString();
            }
            p.MagicCards[magic]++;
            return AddMagic(NewReply().Add("result", "success"), p).ToString();
        }

        // targets is one magic lot, or several joined by commas; all are used or none.
        string Use(Player p, string targets)
        {
            int[] need = new int[p.MagicLot.Length];
            foreach (string target in targets.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int magic = Array.IndexOf(p.MagicLot, target);
                if (magic < 0)
                {
                    return NewReply().Add("result", "error").ToString();
                }
                need[magic]++;
            }
            if (need.Sum() == 0 || need.Where((n, i) => n > p.MagicCards[i]).Any())
            {
                return NewReply().Add("result", "error").ToString();
            }
            for (int i = 0; i < need.Length; i++)
            {
                p.MagicCards[i] -= need[i];
            }
            return AddMagic(NewReply().Add("result", "success"), p).ToString();
        }

        string Wheel(Player p, Dictionary<string, string> q)
        {
            string result = "error";
            JsonElement json;
            if (ReadData(Get(q, "data"), out json))
            {
                string target = Field(json, "target");
                string store = Field(json, "platform");
                int sector = Array.FindIndex(tables.WheelLot, w => w.Replace("{store}", store) == target);
                if (sector >= 0)
                {
                    int count = tables.WheelCount[sector];
                    string prize = target.Substring("wheel_".Length);
                    int magic = Array.IndexOf(p.MagicLot, "buy_" + prize);
                    Shop shop;
                    int lot = tables.FindLot(prize, out shop);
                    if (prize.StartsWith("gold_", StringComparison.Ordinal))
                    {
                        p.Gold += count;
                    }
                    else if (magic >= 0)
                    {
                        p.MagicCards[magic] += count;
                    }
                    else if (lot >= 0)
                    {
                        // A shop set, such as the newbie set: its gold.
                        p.Gold += shop.Gold[lot] * count;
                    }
                    result = "success";
                }
            }
            Reply r = NewReply().Add("gold", p.Gold).Add("result", result);
            if (result == "success")
            {
                AddMagic(r, p);
            }
            return r.ToString();
        }

        string Leaderboard(Player p, Dictionary<string, string> q)
        {
            Reply r = NewReply();
            List<Player> friends = Friends(q).OrderByDescending(f => f.TotalStars).Take(10).ToList();
            for (int i = 0; i < 10; i++)
            {
                Player f = i < friends.Count ? friends[i] : null;
                r.Add("f" + (i + 1), f == null ? "0" : f.UserId);
                r.Add("s" + (i + 1), f == null ? 0 : f.TotalStars);
                r.Add("a" + (i + 1), f == null ? "0" : f.Avatar);
            }
            List<Player> all = players.OrderByDescending(a => a.TotalStars).ToList();
            int place = all.IndexOf(p) + 1;
            if (place > 0 && (p.Best == -1 || place < p.Best))
            {
                p.Best = place;
            }
            for (int i = 0; i < 10; i++)
            {
                Player a = i < all.Count ? all[i] : null;
                r.Add("f_" + (i + 1), a == null ? "0" : a.UserId);
                r.Add("fn_" + (i + 1), a == null ? "0" : Name(a.FirstName));
                r.Add("ln_" + (i + 1), a == null ? "0" : Name(a.LastName));
                r.Add("a_" + (i + 1), a == null ? "0" : a.Avatar);
                r.Add("s_" + (i + 1), a == null ? 0 : a.TotalStars);
            }
            return r.ToString();
        }

        // The known players among the ids of the friends parameter (joined by "_"), once each.
        IEnumerable<Player> Friends(Dictionary<string, string> q)
        {
            HashSet<string> ids = new HashSet<string>(Get(q, "friends").Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries));
            return players.Where(f => ids.Contains(f.UserId));
        }

        /// <summary>
        ///     The offers of both slots: timer, code, msg, img, koef, type, koef_1-12, with the
        ///     prefix "ac_" in the login reply, and the suffix "2" for the second slot.
        /// </summary>
        Reply AddOffers(Reply r, string prefix)
        {
            for (int slot = 0; slot < 2; slot++)
            {
                string n = slot == 0 ? string.Empty : "2";
                Offer o = slot < options.Offers.Count ? options.Offers[slot] : null;
                int left = SecondsLeft(o);
                bool on = left > 0;
                r.Add(prefix + "timer" + n, left);
                r.Add(prefix + "code" + n, on ? o.Code : "0");
                r.Add(prefix + "msg" + n, "0");
                r.Add(prefix + "img" + n, on ? "action_" + o.Code + ".png" : "0");
                r.Add(prefix + "koef" + n, on ? o.Koef : 1f);
                r.Add(prefix + "type" + n, on ? o.Type : 1);
                for (int i = 0; i < tables.GooglePlay.Lots.Length; i++)
                {
                    r.Add(prefix + "koef" + n + "_" + (i + 1), on ? o.Koef : 1f);
                }
            }
            return r;
        }

        int SecondsLeft(Offer o)
        {
            if (o == null || o.Code == "0")
            {
                return 0;
            }
            return Math.Max(0, o.Seconds - (int)(DateTime.UtcNow - started).TotalSeconds);
        }

        Offer ActiveOffer(string code)
        {
            return options.Offers.FirstOrDefault(o => o.Code == code && SecondsLeft(o) > 0);
        }

        Reply AddMagic(Reply r, Player p)
        {
            for (int i = 0; i < p.MagicLot.Length; i++)
            {
                r.Add("magic_l" + i, p.MagicLot[i]);
                r.Add("magic_c" + i, p.MagicCards[i]);
                r.Add("magic_p" + i, p.MagicPrice[i]);
            }
            return r;
        }

        static bool Spend(Player p, int price)
        {
            if (p.Gold < price)
            {
                return false;
            }
            p.Gold -= price;
            return true;
        }

        Player Find(string net, string id)
        {
            Player p;
            return byKey.TryGetValue(net + "/" + id, out p) ? p : null;
        }

        Player NewPlayer(string net, string id)
        {
            Player p = new Player
            {
                SocialNet = net,
                UserId = id,
                Gold = options.Gold,
                Stars = new int[tables.Levels],
                Points = new int[tables.Levels],
                MagicLot = (string[])tables.MagicLot.Clone(),
                MagicCards = (int[])tables.MagicCards.Clone(),
                MagicPrice = (int[])tables.MagicPrice.Clone()
            };
            byKey[net + "/" + id] = p;
            players.Add(p);
            return p;
        }

        string NewId()
        {
            string id;
            do
            {
                id = "g" + (++lastId).ToString(CultureInfo.InvariantCulture);
            }
            while (players.Any(p => p.UserId == id));
            return id;
        }

        bool ReadData(string data, out JsonElement json)
        {
            json = default(JsonElement);
            string text = tables.Decrypt(data);
            if (text == null)
            {
                return false;
            }
            try
            {
                json = JsonDocument.Parse(text).RootElement;
                return json.ValueKind == JsonValueKind.Object;
            }
            catch (JsonException)
            {
                return false;
            }
        }

        static string Field(JsonElement json, string name)
        {
            JsonElement v;
            if (!json.TryGetProperty(name, out v))
            {
                return string.Empty;
            }
            return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
        }

        static string Get(Dictionary<string, string> q, string name)
        {
            string v;
            return q.TryGetValue(name, out v) ? v : string.Empty;
        }

        static int Int(string text, int fallback)
        {
            int v;
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : fallback;
        }

        // The client reads "-.-.-" as an empty name (a value cannot be empty in its format).
        static string Name(string name)
        {
            return string.IsNullOrEmpty(Reply.Clean(name)) ? "-.-.-" : name;
        }

        // MD5 as NetworkApi.GetHashMd5 writes it: 32 lower-case hex digits.
        static string Md5(string text)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
        }

        Reply NewReply()
        {
            return new Reply().Add("version", version);
        }

        /// <summary>
        ///     "key=value&amp;..." as NetworkApi splits it: no value may be empty or hold '&amp;' or '='.
        /// </summary>
        sealed class Reply
        {
            readonly StringBuilder text = new StringBuilder();

            public Reply Add(string key, string value)
            {
                if (text.Length > 0)
                {
                    text.Append('&');
                }
                string v = Clean(value);
                text.Append(key).Append('=').Append(v == string.Empty ? "0" : v);
                return this;
            }

            public Reply Add(string key, int value)
            {
                return Add(key, value.ToString(CultureInfo.InvariantCulture));
            }

            public Reply Add(string key, float value)
            {
                return Add(key, value.ToString(CultureInfo.InvariantCulture));
            }

            public static string Clean(string value)
            {
                return (value ?? string.Empty).Replace("&", string.Empty).Replace("=", string.Empty);
            }

            public override string ToString()
            {
                return text.ToString();
            }
        }
    }
}
