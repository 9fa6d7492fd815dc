// Runs the server stand-in and hosts as processes, as a player runs them: typed lines in, what the
// host prints out. Each test gets a rig of its own, so each game gets a process of its own.
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Xunit;

public sealed class Rig : IDisposable
{
    static readonly string dir = AppContext.BaseDirectory;
    readonly List<Process> procs = new List<Process>();
    // The player prefs of this rig's devices, in a folder of its own.
    readonly string prefs = Directory.CreateTempSubdirectory("prefs").FullName;
    public string url;
    readonly int http = FreePort(), pvp = FreePort();
    Process server;

    public Rig()
    {
        url = "http://127.0.0.1:" + http + "/";
        StartServer();
    }

    // The server stand-in on this rig's ports; a stopped one starts afresh, its memory gone.
    public void StartServer()
    {
        procs.Add(server = Start("Server", http + " " + pvp, null, null));
        for (int i = 0; i < 100; i++)
        {
            try { new TcpClient("127.0.0.1", http).Dispose(); return; } catch (SocketException) { Thread.Sleep(100); }
        }
        throw new Exception("the server stand-in did not start");
    }

    public void StopServer()
    {
        server.Kill(true);
        server.WaitForExit();
        procs.Remove(server);
    }

    // A host on this rig's server; env holds variables such as LANG or FB_GRAPH.
    public Host StartHost(string device, string scene = null, Dictionary<string, string> env = null)
    {
        Host h = new Host();
        Process p = Start("Host", url + " " + device + (scene != null ? " " + scene : ""), env, h.Add);
        procs.Add(p);
        h.stdin = p.StandardInput;
        return h;
    }

    static int FreePort()
    {
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    Process Start(string name, string args, Dictionary<string, string> env, Action<string> output)
    {
        ProcessStartInfo psi = new ProcessStartInfo(Path.Combine(dir, name), args)
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
        };
        psi.Environment["LANG"] = "en_US.UTF-8";
        psi.Environment["HOST_SPEED"] = "4";
        psi.Environment["PLAYER_PREFS_DIR"] = prefs;
        if (env != null) foreach (var kv in env) psi.Environment[kv.Key] = kv.Value;
        Process p = Process.Start(psi);
        p.OutputDataReceived += (s, e) => { if (e.Data != null && output != null) output(e.Data); };
        p.ErrorDataReceived += (s, e) => { if (e.Data != null && output != null) output(e.Data); };
        p.BeginOutputReadLine();
        p.BeginErrorReadLine();
        return p;
    }

    public void Dispose()
    {
        foreach (Process p in procs)
        {
            try { p.Kill(true); p.WaitForExit(); } catch (InvalidOperationException) { }
        }
        Directory.Delete(prefs, true);
    }
}

public sealed class Host
{
    readonly List<string> lines = new List<string>();
    int mark;
    public StreamWriter stdin;

    public void Add(string line)
    {
        lock (lines) { lines.Add(line); Monitor.PulseAll(lines); }
    }

    // Types a line and waits until the host has done it; gives what it printed meanwhile.
    public string Do(string line, int seconds = 60)
    {
        stdin.WriteLine(line);
        stdin.Flush();
        return WaitFor("^> done " + Regex.Escape(line) + "$", seconds);
    }

    // Waits for a printed line that matches, after the last one waited for; gives the lines up to it.
    public string WaitFor(string pattern, int seconds = 60)
    {
        Regex re = new Regex(pattern);
        DateTime end = DateTime.Now.AddSeconds(seconds);
        lock (lines)
        {
            int from = mark;
            while (true)
            {
                for (; mark < lines.Count; mark++)
                {
                    if (re.IsMatch(lines[mark]))
                    {
                        mark++;
                        return string.Join("\n", lines.GetRange(from, mark - from));
                    }
                }
                TimeSpan left = end - DateTime.Now;
                if (left <= TimeSpan.Zero) Assert.Fail("no line like /" + pattern + "/ in:\n" + string.Join("\n", lines.GetRange(Math.Max(0, lines.Count - 60), Math.Min(60, lines.Count))));
                Monitor.Wait(lines, left);
            }
        }
    }

    // Runs frames until the screen shows a line that matches; gives that screen.
    public string Until(string pattern, int seconds = 60)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        string screen;
        while (!Regex.IsMatch(screen = Do("screen"), pattern, RegexOptions.Multiline))
        {
            if (DateTime.Now > end) Assert.Fail("the screen never showed /" + pattern + "/:\n" + screen);
            Do("wait 0.5");
        }
        return screen;
    }
}
