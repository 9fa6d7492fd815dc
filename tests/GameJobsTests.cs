// Job tests of the online tables through the host and server processes: a random table against
// bots, two players at one table, booting a slow player and emoji.
using System.Text.RegularExpressions;
using TELTATRA;
using Xunit;

public class GameJobsTests
{
    /// <summary>
    /// Gives capture group 1 of the first match, with ^ and $ taken at line ends. A pattern that
    /// does not match gives an empty string rather than throwing.
    /// </summary>
    static string Get(string text, string pattern) => Regex.Match(text, pattern, RegexOptions.Multiline).Groups[1].Value;

    // Waits for the login and turns the menu's pager to a table (page i of 9 at i/9); gives the player's name.
    static string ToTable(Host h, string position)
    {
        // Until keeps taking screens until the name label shows. That makes it the sign that login
        // is over, and Get cuts the name out of that line.
        string name = Get(h.Until("^text nameLabel: "), "^text nameLabel: (.+)$");
        h.Do("scroll scroll " + position + " 0");
        // The caller clicks playB next, so this gives the pager 0.3 seconds of frames on the new
        // page first.
        h.Do("wait 0.3");
        return name;
    }

    // Both take the Australia table, a first so that it hosts the game, and end the setup; each sees
    // the other's name on a badge. Gives the pids and names.
    static (string ap, string bp, string an, string bn) JoinTogether(Host a, Host b)
    {
        string an = ToTable(a, "0.1111"), bn = ToTable(b, "0.1111");
        // Do returns what the host printed for the click, including the join request ("m":"1"),
        // and the pid is read out of that request.
        string ap = Get(a.Do("click playB"), "\"m\":\"1\",\"pid\":\"(\\d+)\"");
        // The pause keeps a's join request ahead of b's.
        b.Do("wait 0.3");
        string bp = Get(b.Do("click playB"), "\"m\":\"1\",\"pid\":\"(\\d+)\"");
        // The trailing newline makes the whole line match, so a name that only begins with bn does
        // not pass.
        Assert.Contains("text nameText: " + bn + "\n", a.Until("^button doneB$"));
        Assert.Contains("text nameText: " + an + "\n", b.Until("^button doneB$"));
        a.Do("click doneB");
        b.Do("click doneB");
        return (ap, bp, an, bn);
    }

    // The moves that a host plays out until both players have moved.
    static List<string> Moves(Host h, string p1, string p2)
    {
        List<string> moves = new List<string>();
        // WaitFor moves the host's mark past each line it returns, so every move is counted once.
        // The loop stops only after both pids have at least one move.
        while (!moves.Exists(m => m.StartsWith(p1 + ":")) || !moves.Exists(m => m.StartsWith(p2 + ":")))
        {
            // WaitFor returns every line up to the matching one, and Last() keeps only the
            // matching move line.
            moves.Add(h.WaitFor(@"^\d+:(Played|Picked)").Split('\n').Last());
        }
        return moves;
    }

    [Fact]
    public void RandomTable()
    {
        using var rig = new Rig();
        Host h = rig.StartHost("dev-1");
        string name = ToTable(h, "0.3333");
        // At page 3 of 9 the click must send no join request; the screen asks the player to
        // dismiss a not-enough-cash message instead.
        Assert.DoesNotContain("\"m\":\"1\"", h.Do("click playB"));
        h.Until("^text text: You don't have enough");
        h.Do("click tick");
        ToTable(h, "0.1111");
        // The stake of the Australia table must be 100.
        string pid = Get(h.Do("click playB"), "\"m\":\"1\",\"pid\":\"(\\d+)\",\"stake\":\"100\"");
        string bots = string.Join("|", Regex.Matches(h.WaitFor("^DResponse:\\{\"players\""), "\"name\":\"(\\w+)\"").Select(m => m.Groups[1].Value));
        Assert.Matches("text label: Finding Players\n(.*\n)*text title: Australia\n(.*\n)*text text: (" + bots + ")\n", h.Do("screen"));
        // Cash after joining is 900: the starting 1 000 that MenuJobsTests checks, less the 100
        // stake.
        h.WaitFor("^Msg:\\{\"m\":\"7\".*\"cash\":\"900\"");
        Assert.Equal(36, Regex.Matches(h.Until("^button doneB$"), "^card ", RegexOptions.Multiline).Count);
        h.Do("click doneB");
        h.WaitFor("^" + pid + ":(Played|Picked)");
        string log = "", screen;
        // The game has 150 seconds to reach the results screen (placeText); after that the loop
        // fails with the last screen.
        DateTime end = DateTime.Now.AddSeconds(150);
        while (!(screen = h.Do("screen")).Contains("text placeText: "))
        {
            Assert.True(DateTime.Now < end, "no results:\n" + screen);
            // A face-up card whose x is 300–799 and whose y is 700–1399 is tapped. When no card
            // matches, the loop only waits half a second.
            Match pile = Regex.Match(screen, @"^card \d+ up ([3-7]\d\d) ([7-9]\d\d|1[0-3]\d\d)$", RegexOptions.Multiline);
            // log gathers every screen and every command output, so the later asserts can search
            // all of them.
            log += screen + (pile.Success ? h.Do("tap " + pile.Groups[1] + " " + pile.Groups[2]) : "") + h.Do("wait 0.5");
        }
        log += screen;
        Assert.Matches(new Regex(@"^9\d+:Played", RegexOptions.Multiline), log);
        // The place text becomes an index from 0, for example "2nd" gives 1. Text outside the list
        // gives -1.
        int place = Array.IndexOf(new[] { "1st", "2nd", "3rd", "4th" }, Get(screen, "^text placeText: (.+)$"));
        int won = Economy.calculateWinnings(100, place);
        List<string> paid = Regex.Matches(screen, "^text winnings: (.+)$", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToList();
        // Winnings line i must show calculateWinnings(100, i), so the lines run from first place
        // down.
        Assert.Equal(Enumerable.Range(0, paid.Count).Select(i => PlayerData.getCashString(Economy.calculateWinnings(100, i))), paid);
        // The names list counts from 1, so index 1 (second place) must show "2. " followed by the
        // player's name.
        Assert.Contains("text names: " + (place + 1) + ". " + name + "\n", screen);
        // The saved cash must be 900 plus this player's winnings.
        Assert.Contains("\"winnings\":\"" + won + "\",\"cash\":\"" + (900 + won) + "\"", log);
        Assert.Contains("\"stats\":\"" + won + ",100,1,", log);
        h.Do("click exit");
        Assert.Contains("text cash: " + PlayerData.getCashString(900 + won) + "\n", h.Until("^button playB$"));
    }

    [Fact]
    public void TwoPlayersAtOneTable()
    {
        using var rig = new Rig();
        Host a = rig.StartHost("dev-a"), b = rig.StartHost("dev-b");
        var (ap, bp, _, _) = JoinTogether(a, b);
        // Both hosts must see the same moves in the same order, up to the point where each player
        // has moved.
        Assert.Equal(Moves(a, ap, bp), Moves(b, ap, bp));
    }

    [Fact]
    public void BootingASlowPlayer()
    {
        using var rig = new Rig();
        Host a = rig.StartHost("dev-a"), b = rig.StartHost("dev-b");
        var (_, bp, _, bn) = JoinTogether(a, b);
        b.WaitFor("^Starting Game!$");
        b.WaitFor("^Sound: turn$");
        // Pausing b stops it from acting on its turn while a keeps running.
        b.Do("pause");
        // a gets up to 40 seconds, not the usual 60, to report the boot.
        a.WaitFor("^Booting " + bn + " ", 40);
        // After the boot, a still shows a move under b's pid.
        a.WaitFor("^" + bp + ":(Played|Picked)");
        b.Do("resume");
        b.Until("^text text: You Got Booted!$");
        b.Do("click tick");
        // b's cash stays at 900, the 1 000 it started with less the 100 stake.
        Assert.Contains("text cash:  900\n", b.Until("^button playB$"));
    }

    [Fact]
    public void Emoji()
    {
        using var rig = new Rig();
        Host a = rig.StartHost("dev-a"), b = rig.StartHost("dev-b");
        JoinTogether(a, b);
        a.Do("click MSGB");
        a.Until("^button emoji3$");
        Assert.Contains("Send Emoji: 3", a.Do("click emoji3"));
        // The emoji line gives its x and y; Get keeps both numbers as one string.
        string own = Get(a.Until(@"^emoji 3 \d+ \d+$"), @"^emoji 3 (\d+ \d+)$");
        b.WaitFor("^Sound: emoji$");
        string other = Get(b.Until(@"^emoji 3 \d+ \d+$"), @"^emoji 3 (\d+ \d+)$");
        Assert.NotEqual("", own);
        Assert.NotEqual("", other);
        // Both hosts must show emoji 3, but at different positions on their own screens.
        Assert.NotEqual(own, other);
    }
}
