// Stand-in for the game server: the HTTP commands (field `d`, encrypted JSON in and out) and the
// players, friends, tables and leaderboards behind them, all in memory, with fifty bots.
// Run: dotnet run --project stubs/Server -- HTTP_PORT PVP_PORT
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

class Player
{
    public int pid, cash, winnings;
    public string name, stats = "0,0,0,0,0,0,0", code, fbid, pic, udid, user, pass;
    public bool rr, bot, online;
    public DateTime updated = DateTime.Now;
    public Dictionary<int, bool> friends = new Dictionary<int, bool>(); // friend pid -> isNew
    public HashSet<int> requestsFrom = new HashSet<int>();
    public Relay.Conn conn;
    public int queueStake;
    public Table table;
    public Match match;
}

class Table
{
    public int gid, stake;
    public List<Player> members = new List<Player>(); // the first is the host
}

class Match
{
    public List<Player> real = new List<Player>();
}

static class Server
{
    public static readonly object lk = new object();
    public static Dictionary<int, Player> players = new Dictionary<int, Player>();
    static List<Player> bots = new List<Player>();
    static List<Player> queue = new List<Player>();
    static Dictionary<int, Table> tables = new Dictionary<int, Table>();
    static int nextPid = 100, nextGid = 1, pvpPort;
    static Crypto crypto = new Crypto("CRYPTO_KEY_PLACEHOLDER");
    static Random rnd = new Random();

    static void Main(string[] args)
    {
        int httpPort = int.Parse(args[0]);
        pvpPort = int.Parse(args[1]);
        makeBots();
        new Thread(() => Relay.run(pvpPort)) { IsBackground = true }.Start();
        HttpListener http = new HttpListener();
        http.Prefixes.Add("http://127.0.0.1:" + httpPort + "/");
        http.Start();
        Console.WriteLine("Server: HTTP on 127.0.0.1:" + httpPort + ", relay on 127.0.0.1:" + pvpPort);
        while (true) serve(http.GetContext());
    }

    static void serve(HttpListenerContext ctx)
    {
        try
        {
            string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
            string json = crypto.decrypt(HttpUtility.ParseQueryString(body)["d"].Replace(' ', '+'));
            Dictionary<string, string> q = JObject.Parse(json).Properties().ToDictionary(p => p.Name, p => (string)p.Value);
            string answer;
            lock (lk) answer = command(q).ToString(Formatting.None);
            Console.WriteLine("HTTP " + json + " -> " + (answer.Length > 300 ? answer.Substring(0, 300) + "..." : answer));
            byte[] bytes = Encoding.UTF8.GetBytes(crypto.encrypt(answer));
            ctx.Response.ContentType = "text/plain";
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }
        catch (Exception e)
        {
            Console.WriteLine("HTTP error: " + e.Message);
            ctx.Response.StatusCode = 400;
        }
        ctx.Response.Close();
    }

    static JObject command(Dictionary<string, string> q)
    {
        int m = int.Parse(q["m"]);
        if (m == 0) return login(q);
        Player p = players[int.Parse(q["pid"])];
        JObject r = new JObject();
        switch (m)
        {
            case 1:
                leave(p);
                if (q.ContainsKey("gid"))
                {
                    if (tables.TryGetValue(int.Parse(q["gid"]), out Table t))
                    {
                        foreach (Player x in t.members) send(x, "X:R");
                        t.members.Add(p);
                        p.table = t;
                    }
                }
                else
                {
                    p.queueStake = int.Parse(q["stake"]);
                    queue.Add(p);
                }
                break;
            case 2:
                leave(p);
                break;
            case 3:
                tables.TryGetValue(int.Parse(q["gid"]), out Table jt);
                r["players"] = new JArray(jt == null ? new JObject[0] : jt.members.Select(playerJson));
                break;
            case 4:
                play(p);
                break;
            case 5:
                leave(p);
                Table nt = new Table { gid = nextGid++, stake = int.Parse(q["stake"]) };
                nt.members.Add(p);
                p.table = nt;
                tables[nt.gid] = nt;
                r["gid"] = nt.gid + "";
                break;
            case 6:
                Console.WriteLine("  player " + p.pid + " moved to relay " + q["server"] + ":" + q["port"]);
                break;
            case 7:
                if (q.GetValueOrDefault("code") != p.code)
                {
                    r["error"] = "wrong code";
                    break;
                }
                p.winnings = int.Parse(q["winnings"]);
                p.cash = int.Parse(q["cash"]);
                p.stats = q["stats"];
                p.rr = q["rr"] == "1";
                if (q.ContainsKey("name")) p.name = q["name"];
                if (q.ContainsKey("fbid")) p.fbid = q["fbid"];
                if (q.ContainsKey("pic")) p.pic = q["pic"];
                p.updated = DateTime.Now;
                p.code = newCode();
                r["code"] = p.code;
                break;
            case 8:
                r["code"] = p.code;
                break;
            case 10:
            {
                Player f = players[int.Parse(q["friend"])];
                if (!f.friends.ContainsKey(p.pid)) f.requestsFrom.Add(p.pid);
                send(p, "X:F");
                send(f, "X:F");
                break;
            }
            case 11:
            {
                Player f = players[int.Parse(q["friend"])];
                p.requestsFrom.Remove(f.pid);
                befriend(p, f);
                send(p, "X:F");
                send(f, "X:F");
                break;
            }
            case 12:
            {
                Player f = players[int.Parse(q["friend"])];
                p.requestsFrom.Remove(f.pid);
                send(p, "X:F");
                send(f, "X:F");
                break;
            }
            case 13:
                r["friends"] = new JArray(p.friends.Select(kv =>
                {
                    JObject o = playerJson(players[kv.Key]);
                    o["isNew"] = kv.Value ? "1" : "0";
                    return o;
                }));
                r["requests"] = new JArray(p.requestsFrom.Select(id => playerJson(players[id])));
                break;
            case 14:
                foreach (int id in q["friends"].Split(',').Select(int.Parse))
                {
                    if (p.friends.ContainsKey(id)) p.friends[id] = false;
                }
                break;
            case 15:
                send(players[int.Parse(q["fid"])], "X:I" + p.name + "," + q["gid"] + "," + q["stake"]);
                break;
            case 16:
            case 17:
                setOnline(p, m == 16);
                break;
            case 18:
                if (tables.TryGetValue(int.Parse(q["gid"]), out Table rt)) send(rt.members[0], "X:N" + p.pid);
                break;
            case 19:
                if (p.table != null)
                {
                    foreach (Player x in p.table.members)
                    {
                        if (x != p) send(x, "X:M" + p.name + "," + q["msg"]);
                    }
                }
                break;
            case 20:
                HashSet<string> fbids = new HashSet<string>(q["friends"].Split(','));
                foreach (Player x in players.Values.ToList())
                {
                    if (x != p && x.fbid != null && fbids.Contains(x.fbid) && !p.friends.ContainsKey(x.pid))
                    {
                        befriend(p, x);
                        send(p, "X:F");
                        send(x, "X:F");
                    }
                }
                break;
            case 21:
            {
                List<Player> list = board(p, int.Parse(q["type"]));
                int start = Math.Max(0, int.Parse(q["start"]));
                r["players"] = new JArray(list.Skip(start).Take(int.Parse(q["limit"])).Select((x, i) =>
                {
                    JObject o = playerJson(x);
                    o["rank"] = (start + i + 1) + "";
                    return o;
                }));
                r["count"] = list.Count;
                break;
            }
            case 22:
                r["rank"] = (board(p, int.Parse(q["type"])).IndexOf(p) + 1) + "";
                break;
            case 23:
                r["players"] = new JArray(bots.OrderBy(b => rnd.Next()).Take(10).Select(playerJson));
                break;
            case 24:
                r["result"] = "NO";
                break;
        }
        return r;
    }

    static JObject login(Dictionary<string, string> q)
    {
        Player p = players.Values.FirstOrDefault(x => x.udid == q["udid"]);
        if (p == null)
        {
            p = new Player { pid = nextPid++, udid = q["udid"], cash = 1000, code = newCode(), pass = newCode() };
            p.name = "Player" + p.pid;
            p.user = "u" + p.pid;
            players[p.pid] = p;
        }
        p.updated = DateTime.Now;
        JObject r = playerJson(p);
        r["code"] = p.code;
        r["pass"] = p.pass;
        r["group"] = "1";
        r["server"] = "127.0.0.1";
        r["port"] = pvpPort + "";
        return r;
    }

    static JObject playerJson(Player x)
    {
        int games = int.Parse(x.stats.Split(',')[2]);
        JObject o = new JObject();
        o["pid"] = x.pid + "";
        o["name"] = x.name;
        o["cash"] = x.cash + "";
        o["winnings"] = x.winnings + "";
        o["level"] = (1 + games / 10) + "";
        o["levelp"] = (games % 10 / 10.0).ToString(CultureInfo.InvariantCulture);
        o["stats"] = x.stats;
        o["rr"] = x.rr ? "1" : "0";
        o["online"] = x.online ? "1" : "0";
        if (x.fbid != null) o["fbid"] = x.fbid;
        if (x.pic != null) o["pic"] = x.pic;
        if (!x.bot) o["user"] = x.user;
        return o;
    }

    // Starts the caller's game: its hosted table or the players queued at its stake, then bots.
    static void play(Player p)
    {
        List<Player> real = new List<Player> { p };
        string stake;
        if (p.table != null)
        {
            real.AddRange(p.table.members.Where(x => x != p));
            stake = p.table.stake + "";
            tables.Remove(p.table.gid);
        }
        else if (p.queueStake > 0)
        {
            real.AddRange(queue.Where(x => x != p && x.queueStake == p.queueStake));
            stake = p.queueStake + "";
        }
        else
        {
            Console.WriteLine("  player " + p.pid + " has no table or queue to start");
            return;
        }
        real = real.Take(4).ToList();
        Match g = new Match { real = real };
        foreach (Player x in real)
        {
            queue.Remove(x);
            x.queueStake = 0;
            x.table = null;
            x.match = g;
        }
        JArray arr = new JArray(stake, "x", "", "", "");
        int order = 0;
        foreach (Player x in real.Concat(bots.OrderBy(b => rnd.Next()).Take(4 - real.Count)))
        {
            JObject o = playerJson(x);
            o["order"] = order++ + "";
            arr.Add(o);
        }
        string line = "Start" + arr.ToString(Formatting.None);
        foreach (Player x in real) send(x, line);
        Console.WriteLine("  game started for " + string.Join(",", real.Select(x => x.pid)) + " at " + stake);
    }

    public static void leave(Player p)
    {
        queue.Remove(p);
        p.queueStake = 0;
        p.match = null;
        Table t = p.table;
        if (t == null) return;
        p.table = null;
        t.members.Remove(p);
        if (t.members.Count == 0) tables.Remove(t.gid);
        foreach (Player x in t.members) send(x, "X:R");
    }

    static void befriend(Player a, Player b)
    {
        a.friends[b.pid] = true;
        b.friends[a.pid] = true;
    }

    static List<Player> board(Player p, int type)
    {
        IEnumerable<Player> list = players.Values;
        if (type == 1) list = list.Where(x => x == p || p.friends.ContainsKey(x.pid));
        if (type == 2) list = list.Where(x => x.updated.Date == DateTime.Today);
        return list.OrderByDescending(x => x.winnings).ThenBy(x => x.pid).ToList();
    }

    public static void setOnline(Player p, bool on)
    {
        if (p.online == on) return;
        p.online = on;
        foreach (int fid in p.friends.Keys) send(players[fid], "X:O" + p.pid + "," + (on ? 1 : 0));
    }

    public static void send(Player x, string text)
    {
        if (x.conn == null) return;
        x.conn.write("SRV " + text);
        Console.WriteLine("  SRV to " + x.pid + ": " + (text.Length > 120 ? text.Substring(0, 120) + "..." : text));
    }

    static string newCode()
    {
        return Convert.ToHexString(RandomNumberGenerator.GetBytes(6)).ToLowerInvariant();
    }

    static void makeBots()
    {
        string[] names = ("Ava Liam Noah Emma Olivia Lucas Mia Ethan Zoe Leo Chloe Jack Ruby Oscar Isla Max Grace Finn " +
            "Lily Hugo Ella Theo Nora Sam Ivy Felix Maya Owen Lucy Adam Alice Jude Clara Eli Rosa Luca Hana Kai Nina " +
            "Omar Sara Ravi Yuki Diego Lena Marco Anya Tariq Elsa Ben").Split(' ');
        Random r = new Random(7);
        for (int i = 0; i < names.Length; i++)
        {
            int g = r.Next(5, 300), a = r.Next(g / 3), b = r.Next(g / 3), c = r.Next(g / 3);
            Player x = new Player { pid = 900001 + i, name = names[i], bot = true, cash = r.Next(5000, 2000000), winnings = r.Next(0, 500000) };
            x.stats = r.Next(100, 200000) + "," + stakes[r.Next(1, 10)] + "," + g + "," + a + "," + b + "," + c + "," + (g - a - b - c);
            if (i % 2 == 1) x.updated = DateTime.Now.AddDays(-2);
            players[x.pid] = x;
            bots.Add(x);
        }
    }

    static readonly int[] stakes = { 0, 100, 500, 2500, 10000, 50000, 100000, 200000, 500000, 1000000 };
}
