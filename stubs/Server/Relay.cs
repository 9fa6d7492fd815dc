// Stand-in for the game server's PVP relay: line-based text over TCP. A client logs in with
// LOGIN <user> <pass> <group>, then SEND <fromPid> <text> goes out as MSG <fromPid> <text> to the
// other real players of its game; the server's own lines go out as SRV <text>.
using System.Net;
using System.Net.Sockets;
using System.Text;

static class Relay
{
    public class Conn
    {
        public TcpClient client;
        public StreamWriter writer;

        public void write(string line)
        {
            lock (this)
            {
                try
                {
                    writer.WriteLine(line);
                }
                catch (Exception)
                {
                }
            }
        }
    }

    public static void run(int port)
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        while (true)
        {
            TcpClient c = listener.AcceptTcpClient();
            new Thread(() => serve(c)) { IsBackground = true }.Start();
        }
    }

    static void serve(TcpClient c)
    {
        NetworkStream stream = c.GetStream();
        StreamReader reader = new StreamReader(stream, new UTF8Encoding(false));
        Conn conn = new Conn { client = c, writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\n", AutoFlush = true } };
        Player p = null;
        try
        {
            string[] t = (reader.ReadLine() ?? "").Split(' ');
            lock (Server.lk)
            {
                if (t.Length >= 3 && t[0] == "LOGIN") p = Server.players.Values.FirstOrDefault(x => !x.bot && x.user == t[1] && x.pass == t[2]);
                if (p == null)
                {
                    Console.WriteLine("RELAY login refused: " + string.Join(" ", t));
                    c.Close();
                    return;
                }
                Conn old = p.conn;
                p.conn = conn;
                conn.write("OK");
                if (old != null) old.client.Close();
                Console.WriteLine("RELAY " + p.pid + " connected");
                Server.setOnline(p, true);
            }
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                int sp = line.StartsWith("SEND ") ? line.IndexOf(' ', 5) : -1;
                if (sp < 0) continue;
                string from = line.Substring(5, sp - 5);
                string text = line.Substring(sp + 1);
                lock (Server.lk)
                {
                    Match g = p.match;
                    List<Player> to = g == null ? new List<Player>() : g.real.Where(x => x != p && x.match == g && x.conn != null).ToList();
                    foreach (Player x in to) x.conn.write("MSG " + from + " " + text);
                    Console.WriteLine("RELAY " + p.pid + " as " + from + ": " + text + " -> " + (to.Count == 0 ? "dropped" : string.Join(",", to.Select(x => x.pid))));
                }
            }
        }
        catch (Exception)
        {
        }
        lock (Server.lk)
        {
            if (p != null && p.conn == conn)
            {
                p.conn = null;
                Server.leave(p);
                Server.setOnline(p, false);
                Console.WriteLine("RELAY " + p.pid + " disconnected");
            }
        }
        c.Close();
    }
}
