// Stands in for the game's web service (GlobalManager.api_svr) and resource server (GlobalManager.res_svr), on 127.0.0.1 only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace GameServer
{
    public class Gift { public int no; public int itemNo; public long quantity; }   // itemNo 1 coins, 2 lst, 3 fst, 4 gems

    public class LogEntry { public string stage, type, val; }

    // One player as the server keeps it.
    public class UserState
    {
        public string userNo, userId, login;
        public ulong coin = 1000000;
        public int lst = 3, fst = 3, gem = 10, vip = 0, vip_lv = 1, daily_cnt = 0;
        public DateTime lastDailyDay = DateTime.MinValue;      // calendar day the daily bonus was last counted
        public DateTime timeBonusReady = DateTime.MinValue;    // end of the 3-hour wheel wait
        public bool prmtBought;
        public List<Gift> gifts = new List<Gift>();
    }

    public class Server
    {
        public static Server Current;                    // the server started last (for tests)
        public static readonly int[] VipBonus = { 1, 2, 3, 4, 5, 7, 10 };                   // multiplier of level 1..7
        public static readonly int[] VipExp = { 0, 1000, 3000, 10000, 30000, 100000, 300000 }; // points of level 1..7
        public static readonly int[,] DailyBonus = { { 100000, 0 }, { 200000, 0 }, { 300000, 0 }, { 500000, 0 }, { 1000000, 5 } }; // coin, gem of day 1..5
        public const int TimeBonusWait = 3 * 3600;

        public bool Maintenance;              // while true, getUserGiftBoxList and logSlots answer {res:"close"}
        public TimeSpan ClockOffset;          // shifts the server's clock (a test's way to reach the next day or the end of a wait)
        public DateTime Now { get { return DateTime.Now + ClockOffset; } }
        public readonly List<LogEntry> Log = new List<LogEntry>();   // logSlots carries no user: one log for all
        public string Url { get; private set; }

        readonly string resDir;
        readonly int port;
        HttpListener listener;
        Thread thread;
        readonly object gate = new object();
        readonly Dictionary<string, string> sessions = new Dictionary<string, string>();   // PHPSESSID -> token
        readonly Dictionary<string, UserState> byNo = new Dictionary<string, UserState>();
        readonly Dictionary<string, UserState> byId = new Dictionary<string, UserState>();
        int nextUserNo = 1001, nextGiftNo = 1;

        public Server(int port, string resourceDir)
        {
            if (port == 0) { var t = new TcpListener(IPAddress.Loopback, 0); t.Start(); port = ((IPEndPoint)t.LocalEndpoint).Port; t.Stop(); }
            this.port = port;
            resDir = resourceDir;
            Url = "http://127.0.0.1:" + port;
        }

        public void Start()
        {
            listener = new HttpListener();
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            Current = this;
            thread = new Thread(Loop) { IsBackground = true, Name = "GameServer" };
            thread.Start();
        }

        public void Stop()
        {
            try { listener?.Stop(); listener?.Close(); } catch (Exception) { }
            listener = null;
        }

        // Test inspection and control.
        public UserState FindUser(string userNo) { lock (gate) return userNo != null && byNo.TryGetValue(userNo, out var u) ? u : null; }
        public UserState FindUserById(string userId) { lock (gate) return userId != null && byId.TryGetValue(userId, out var u) ? u : null; }
        public void MarkPromotionBought(string userNo) { lock (gate) { var u = FindUser(userNo); if (u != null) u.prmtBought = true; } }
        public List<LogEntry> LogEntries() { lock (gate) return new List<LogEntry>(Log); }

        void Loop()
        {
            var l = listener;
            while (l != null && l.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = l.GetContext(); } catch (Exception) { return; }
                try { Handle(ctx); }
                catch (Exception e) { try { Send(ctx, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message)); } catch (Exception) { } }
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            string path = req.Url.AbsolutePath;
            if (req.HttpMethod == "GET" || req.HttpMethod == "HEAD") { Resource(ctx, path); return; }
            if (req.HttpMethod != "POST") { Send(ctx, 405, "text/plain", new byte[0]); return; }
            string body;
            using (var r = new StreamReader(req.InputStream, Encoding.UTF8)) body = r.ReadToEnd();
            var f = ParseForm(body);
            string sid = null;
            foreach (var part in (req.Headers["Cookie"] ?? "").Split(';'))
            {
                var kv = part.Trim().Split('=', 2);
                if (kv.Length == 2 && kv[0] == "PHPSESSID") sid = kv[1];
            }
            int status = 200;
            object answer;
            lock (gate) answer = Act(f, sid, ctx, ref status);
            if (answer is string s) Send(ctx, status, "text/html; charset=UTF-8", Encoding.UTF8.GetBytes(s));
            else Send(ctx, status, "application/json", JsonSerializer.SerializeToUtf8Bytes(answer));
        }

        object Act(Dictionary<string, string> f, string sid, HttpListenerContext ctx, ref int status)
        {
            string act = Get(f, "act");
            UserState u = FindUser(Get(f, "userNo"));
            switch (act)
            {
                case "getToken":
                {
                    string token = RandomString(32), id = RandomString(26).ToLowerInvariant();
                    sessions[id] = token;
                    ctx.Response.AppendHeader("Set-Cookie", "PHPSESSID=" + id + "; path=/");
                    return token;
                }
                case "getUserInfos":
                {
                    string userId = Get(f, "userId");
                    if (string.IsNullOrEmpty(userId)) { status = 400; return D("res", "fail"); }
                    if (!byId.TryGetValue(userId, out u)) u = NewUser(userId);
                    u.login = Now.ToString("yyyy-MM-dd HH:mm:ss");
                    u.vip_lv = 1;
                    for (int i = 0; i < VipExp.Length; i++) if (u.vip >= VipExp[i]) u.vip_lv = i + 1;
                    int dailyChk = 1;
                    if (u.lastDailyDay != Now.Date)
                    {
                        u.lastDailyDay = Now.Date;
                        u.daily_cnt++;
                        int day = (u.daily_cnt - 1) % 5, mult = VipBonus[u.vip_lv - 1];   // LoadingManager's folding
                        u.coin += (ulong)(DailyBonus[day, 0] * mult);
                        u.gem += DailyBonus[day, 1] * mult;
                        dailyChk = 0;
                    }
                    return D("userNo", u.userNo, "userId", u.userId, "login", u.login, "coin", u.coin, "lst", u.lst, "fst", u.fst,
                        "gem", u.gem, "vip", u.vip, "vip_lv", u.vip_lv, "prmt_chk", u.prmtBought ? 1 : 0, "daily_cnt", u.daily_cnt, "daily_chk", dailyChk);
                }
                case "getVipClassBonus": return Numbered(VipBonus.Select(x => (object)x));
                case "getVipClassBonusExpList": return Numbered(VipExp.Select(x => (object)x));
                case "getShopList": return D("items", ShopList());
                case "getDailyBonusList":
                    return D("result", Numbered(Enumerable.Range(0, 5).Select(i => (object)D("coin", DailyBonus[i, 0], "gem", DailyBonus[i, 1]))));
                case "getPromotionCheck":
                    if (u == null) break;
                    return D("result", u.prmtBought ? "1" : "0");
                case "logSlots":
                    if (Maintenance) return D("res", "close");
                    Log.Add(new LogEntry { stage = Get(f, "stage"), type = Get(f, "type"), val = Get(f, "val") });
                    return D("res", "success");
            }
            if (u == null)
            {
                string[] known = { "getUserGiftBoxCount", "getUserGiftBoxList", "setGiftBoxItem", "setGiftBoxItemAll", "getUserTimeBonus",
                    "setUserTimeBonus", "setUserInvenItems", "setUserTicketUse", "getPromotionCheck" };
                status = known.Contains(act) ? 404 : 400;
                return D("res", "fail");
            }
            switch (act)
            {
                case "getUserGiftBoxCount": return D("count", u.gifts.Count);
                case "getUserGiftBoxList":
                {
                    if (Maintenance) return D("res", "close");
                    int page = int.TryParse(Get(f, "page"), out var p) && p > 0 ? p : 1;
                    var items = u.gifts.Skip((page - 1) * 8).Take(8).Select(g => (object)D("no", g.no, "itemNo", g.itemNo, "quantity", g.quantity)).ToList();
                    return D("res", "success", "items", items);
                }
                case "setGiftBoxItem":
                {
                    var g = u.gifts.FirstOrDefault(x => x.no.ToString() == Get(f, "giftItemNo"));
                    if (g == null) return D("res", "fail", "count", u.gifts.Count);
                    Grant(u, g);
                    return D("res", "success", "count", u.gifts.Count);
                }
                case "setGiftBoxItemAll":
                    foreach (var g in u.gifts.ToList()) Grant(u, g);
                    return D("res", "success", "count", u.gifts.Count);
                case "getUserTimeBonus":
                    return D("time", (long)Math.Max(0, Math.Ceiling((u.timeBonusReady - Now).TotalSeconds)));
                case "setUserTimeBonus":
                    u.timeBonusReady = Now.AddSeconds(TimeBonusWait);
                    return D("res", "success");
                case "setUserTicketUse":
                {
                    string type = Get(f, "userTicketUseType");
                    if (type != "lst" && type != "fst") { status = 400; return D("res", "fail"); }
                    if ((type == "lst" ? u.lst : u.fst) <= 0) return D("res", "fail");
                    if (type == "lst") u.lst--; else u.fst--;
                    return D("res", "success");
                }
                case "setUserInvenItems":
                {
                    if (sid == null || !sessions.TryGetValue(sid, out var token)) { status = 403; return D("res", "fail"); }
                    try
                    {
                        ulong credit = ulong.Parse(Decrypt(Get(f, "credit"), token));
                        int lst = int.Parse(Decrypt(Get(f, "lst"), token)), fst = int.Parse(Decrypt(Get(f, "fst"), token)), gem = int.Parse(Decrypt(Get(f, "gem"), token));
                        u.coin = credit; u.lst = lst; u.fst = fst; u.gem = gem;
                    }
                    catch (Exception) { status = 400; return D("res", "fail"); }
                    return D("res", "success");
                }
            }
            status = 400;
            return D("res", "fail");
        }

        UserState NewUser(string userId)
        {
            var u = new UserState { userNo = (nextUserNo++).ToString(), userId = userId };
            int[,] gifts = { { 1, 100000 }, { 2, 1 }, { 3, 1 }, { 4, 5 }, { 1, 200000 }, { 2, 2 }, { 3, 2 }, { 4, 10 }, { 1, 500000 }, { 3, 1 } };
            for (int i = 0; i < gifts.GetLength(0); i++) u.gifts.Add(new Gift { no = nextGiftNo++, itemNo = gifts[i, 0], quantity = gifts[i, 1] });
            byNo[u.userNo] = u;
            byId[userId] = u;
            return u;
        }

        static void Grant(UserState u, Gift g)
        {
            switch (g.itemNo)
            {
                case 1: u.coin += (ulong)g.quantity; break;
                case 2: u.lst += (int)g.quantity; break;
                case 3: u.fst += (int)g.quantity; break;
                case 4: u.gem += (int)g.quantity; break;
            }
            u.gifts.Remove(g);
        }

        // goods, qnt, qnt_bns, pnt (VIP points), pnt_bns, gem; the promotion's products from prmt_list.txt are sold too.
        List<object> ShopList()
        {
            var goods = new List<object[]> {
                new object[] { "coin_01", 1000000, 0, 100, 0, 0 }, new object[] { "coin_02", 5000000, 500000, 500, 50, 0 },
                new object[] { "coin_03", 10000000, 2000000, 1000, 200, 0 },
                new object[] { "ticket_lst_01", 3, 0, 100, 0, 0 }, new object[] { "ticket_fst_01", 3, 0, 100, 0, 0 },
                new object[] { "ticket_lst_02", 10, 2, 300, 30, 0 }, new object[] { "ticket_fst_02", 10, 2, 300, 30, 0 },
                new object[] { "gem_01", 0, 0, 100, 0, 20 }, new object[] { "gem_02", 0, 0, 200, 20, 50 }, new object[] { "gem_03", 0, 0, 500, 50, 120 },
            };
            string list = Path.Combine(resDir, "prmt", "prmt_list.txt");
            if (File.Exists(list))
                foreach (var line in File.ReadAllLines(list))
                {
                    var p = line.Split(',');
                    if (p.Length > 1 && p[1].Trim() != "" && !goods.Any(g => (string)g[0] == p[1].Trim()))
                        goods.Add(new object[] { p[1].Trim(), 10000000, 10000000, 1000, 0, 50 });
                }
            return goods.Select(g => (object)D("goods", g[0], "qnt", g[1], "qnt_bns", g[2], "pnt", g[3], "pnt_bns", g[4], "gem", g[5])).ToList();
        }

        void Resource(HttpListenerContext ctx, string path)
        {
            var parts = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            bool safe = parts.All(p => p.All(c => char.IsLetterOrDigit(c) || c == '_' || c == '-' || c == '.') && p != "." && p != "..");
            bool known = safe && ((parts.Length == 2 && parts[0] == "prmt") || (parts.Length == 3 && parts[0] == "math"));
            string file = known ? Path.Combine(resDir, Path.Combine(parts)) : null;
            if (file == null || !File.Exists(file)) { Send(ctx, 404, "text/plain", Encoding.UTF8.GetBytes("Not Found")); return; }
            string type = file.EndsWith(".png") ? "image/png" : file.EndsWith(".csv") ? "text/csv" : "text/plain";
            Send(ctx, 200, type, ctx.Request.HttpMethod == "HEAD" ? null : File.ReadAllBytes(file), new FileInfo(file).Length);
        }

        static void Send(HttpListenerContext ctx, int status, string type, byte[] body, long length = -1)
        {
            var r = ctx.Response;
            r.StatusCode = status;
            r.ContentType = type;
            r.ContentLength64 = length >= 0 ? length : body.Length;
            if (body != null) r.OutputStream.Write(body, 0, body.Length);
            r.OutputStream.Close();
        }

        // GlobalManager.Encrypt undone: AES-256-CBC, zero IV, zero padding, base64, key = the token's UTF-8 bytes.
        public static string Decrypt(string base64, string token)
        {
            using var aes = Aes.Create();
            aes.Key = Encoding.UTF8.GetBytes(token);
            byte[] plain = aes.DecryptCbc(Convert.FromBase64String(base64.Replace(' ', '+')), new byte[16], PaddingMode.None);
            int n = plain.Length;
            while (n > 0 && plain[n - 1] == 0) n--;
            return Encoding.UTF8.GetString(plain, 0, n);
        }

        static Dictionary<string, string> ParseForm(string body)
        {
            var f = new Dictionary<string, string>();
            foreach (var pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                var kv = pair.Split('=', 2);
                f[Unescape(kv[0])] = kv.Length > 1 ? Unescape(kv[1]) : "";
            }
            return f;
        }

        static string Unescape(string s) { return Uri.UnescapeDataString(s.Replace('+', ' ')); }
        static string Get(Dictionary<string, string> f, string k) { return f.TryGetValue(k, out var v) ? v : null; }

        static Dictionary<string, object> D(params object[] kv)
        {
            var d = new Dictionary<string, object>();
            for (int i = 0; i < kv.Length; i += 2) d[(string)kv[i]] = kv[i + 1];
            return d;
        }

        static Dictionary<string, object> Numbered(IEnumerable<object> values)
        {
            var d = new Dictionary<string, object>();
            foreach (var v in values) d[d.Count.ToString()] = v;
            return d;
        }

        static string RandomString(int n)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            return new string(Enumerable.Range(0, n).Select(_ => chars[RandomNumberGenerator.GetInt32(chars.Length)]).ToArray());
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            var server = new Server(port, Path.Combine(AppContext.BaseDirectory, "res"));
            server.Start();
            Console.WriteLine("GameServer listening on " + server.Url);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
