// The social jobs through the host and the server stand-in: friends' tables, friends, the
// leaderboard, Facebook friends and rating the app.
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// Drives one or two hosts against a shared rig to check, end to end, invitations to a friend's
/// table, friend requests and online states, the leaderboard, Facebook friends and the rating
/// reward. Each test opens a rig in a using block, starts a host per device, optionally with
/// environment such as a Facebook graph file, and steers it with Do, Until and WaitFor. Australia
/// and FriendsTable bring a host to a known screen, Notice waits for a dialog, and Seed writes
/// server data through Post before a host logs in. Assertions check both the screen text and the
/// messages that a click prints.
/// </summary>
public class SocialJobsTests
{
    // A Facebook graph file for the Facebook stand-in (FB_GRAPH); the same graph gets the same file.
    static Dictionary<string, string> Fb(string id, string name, params string[] friends)
    {
        // The name holds only the id and the friend count, so two graphs with the same id and
        // count share a file, and the later write replaces the earlier one; Fb("fbA", "Alice",
        // "fbB") writes fb-fbA-1.json.
        string file = Path.Combine(Path.GetTempPath(), "fb-" + id + "-" + friends.Length + ".json");
        // Every friend gets the first name "F" plus its id, so only the ids matter to the tests.
        File.WriteAllText(file, JsonSerializer.Serialize(new { id, first_name = name, friends = friends.Select(f => new { id = f, first_name = "F" + f }) }));
        return new Dictionary<string, string> { ["FB_GRAPH"] = file };
    }

    // Logged in, with the pager on the Australia table (stake 100).
    static void Australia(Host h)
    {
        h.Until("^text nameLabel: ");
        h.Do("scroll scroll 0.111 0");
        h.Until("^button friendsB$");
    }

    // Opens the friends' table menu once its Start has run (it shows the player's icon); gives what the click printed.
    static string FriendsTable(Host h)
    {
        string s = h.Do("click friendsB");
        h.Until("^text nameText: ");
        return s;
    }

    // A notice with that text once its Start has wired tick and cross (it has put its shadow behind it).
    static void Notice(Host h, string text)
    {
        // (?s) lets .* run across lines, so the shadow button may appear anywhere after the text
        // line.
        h.Until("(?s)^text text: " + text + ".*^button shadow$");
    }

    static Dictionary<string, string> Post(Rig rig, Dictionary<string, string> q)
    {
        Crypto c = new Crypto("CRYPTO_KEY_PLACEHOLDER");
        using HttpClient http = new HttpClient();
        // The request is the JSON of q, encrypted and sent as the single form field d; the answer
        // is decrypted and must be a flat object of strings, or Deserialize throws.
        var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["d"] = c.encrypt(JsonSerializer.Serialize(q)) });
        string answer = http.PostAsync(rig.url, form).Result.Content.ReadAsStringAsync().Result;
        return JsonSerializer.Deserialize<Dictionary<string, string>>(c.decrypt(answer));
    }

    // Stores a player's stats and winnings with the server's own log in and save commands.
    static void Seed(Rig rig, string device, string stats, int winnings)
    {
        var p = Post(rig, new() { ["m"] = "0", ["udid"] = device, ["version"] = "1.0", ["platform"] = "Android" });
        // The save reuses the pid, code and cash that the log in returned, so only stats, winnings
        // and rr change.
        Post(rig, new() { ["m"] = "7", ["pid"] = p["pid"], ["code"] = p["code"], ["winnings"] = winnings + "", ["cash"] = p["cash"], ["stats"] = stats, ["rr"] = "0" });
    }

    [Fact]
    public void FriendsPlayAtAHostedTable()
    {
        using var rig = new Rig();
        Dictionary<string, string> bob = Fb("fbB", "Bob");
        bob["HOST_SPEED"] = "1";
        Host b = rig.StartHost("dev-b", env: bob);
        Australia(b);
        // Back while the friends' table menu still slides in closes that menu alone.
        b.Do("click friendsB");
        // Waiting for the server's answer to the menu's request means back is pressed while the
        // menu is still sliding in.
        b.WaitFor("^DResponse:\\{\"gid\"");
        b.Do("wait 0.1");
        b.Do("click backB");
        // The pattern matches at the start only when no backB line follows anywhere, so this waits
        // until the back button is gone, then checks that the main screen's shop button is still
        // shown.
        Assert.Contains("button openShop", b.Until(@"\A(?![\s\S]*^button backB$)"));
        FriendsTable(b);
        b.Do("click fbB");
        b.Until("^text nameLabel: Bob$");
        b.Do("click backB");
        Host a = rig.StartHost("dev-a", env: Fb("fbA", "Alice", "fbB"));
        Australia(a);
        Assert.Contains("Msg:{\"m\":\"5\"", FriendsTable(a));
        a.Do("click fbB");
        a.Until("^text name: Bob$");
        Assert.Contains("Msg:{\"m\":\"15\"", a.Do("click button"));
        // In the C# string, \\\\n becomes \\n in the regex, which matches a backslash followed by
        // n, as the notice's line break is printed; $ and ? are escaped.
        string invite = "Alice\\\\nWould like to play you for \\$100\\?$";
        Notice(b, invite);
        Assert.Contains("Msg:{\"m\":\"18\"", b.Do("click cross"));
        a.Until("^text name: Bob- Rejected$");
        Assert.Contains("Msg:{\"m\":\"2\"", a.Do("click backB"));
        FriendsTable(a);
        a.Until("^text name: Bob$");
        // The gid of the second invite is kept, so Bob's acceptance can be checked against this
        // exact table.
        string gid = Regex.Match(a.Do("click button"), "\"m\":\"15\",.*\"gid\":\"(\\d+)\"").Groups[1].Value;
        Notice(b, invite);
        Assert.Matches("Msg:\\{\"m\":\"1\",.*\"gid\":\"" + gid + "\"", b.Do("click tick"));
        a.Until("^text nameText: Bob$");
        b.Until("^text nameText: Alice$");
        b.Do("type chatInput see you at the table");
        Assert.Contains("Msg:{\"m\":\"19\"", b.Do("click sendMsg"));
        a.Until("^text chatHistory: .*Bob:.*see you at the table$");
        Assert.Contains("Msg:{\"m\":\"4\"", a.Do("click playB"));
        a.Until("^button MSGB$");
        b.Until("^button MSGB$");
    }

    [Fact]
    public void FriendRequestsAndOnlineStates()
    {
        using var rig = new Rig();
        Host a = rig.StartHost("dev-a");
        Australia(a);
        Host b = rig.StartHost("dev-b");
        Australia(b);
        a.Do("click playB");
        b.Do("click playB");
        // Player101's position among the nameText lines gives the one-based index of the
        // openProfile button for that seat.
        List<string> names = a.Until("^text nameText: Player101$").Split('\n').Where(l => l.StartsWith("text nameText:")).ToList();
        string profile = "click openProfile " + (names.IndexOf("text nameText: Player101") + 1);
        a.Do(profile);
        Assert.Contains("Msg:{\"m\":\"10\"", a.Do("click addFriend"));
        b.Until("^button MSGB$");
        // Bob leaves the game first, and the friend request only reaches him as a notice after
        // that.
        b.Do("key escape");
        Notice(b, "Would like to exit the game\\?");
        b.Do("click tick");
        string request = "Player100\\\\nWould like to be friends\\?$";
        Notice(b, request);
        Assert.Contains("Msg:{\"m\":\"12\"", b.Do("click cross"));
        a.Do("click closePopup");
        a.Do(profile);
        Assert.Contains("Msg:{\"m\":\"10\"", a.Do("click addFriend"));
        Notice(b, request);
        Assert.Contains("Msg:{\"m\":\"11\"", b.Do("click tick"));
        b.WaitFor("^Msg:\\{\"m\":\"14\"");
        Assert.Contains("text text: 1 New Friends!", b.Do("screen"));
        a.Do("click closePopup");
        a.Do("wait 0.5");
        a.Do("key escape");
        Notice(a, "Would like to exit the game\\?");
        a.Do("click tick");
        Australia(a);
        FriendsTable(a);
        a.Until("^text name: Player101$");
        // Pausing Bob's host sends m 17, and Alice's button for him turns not interactable until
        // resume sends m 16.
        Assert.Contains("Msg:{\"m\":\"17\"", b.Do("pause"));
        a.Until("^button button \\(not interactable\\)$");
        Assert.Contains("Msg:{\"m\":\"16\"", b.Do("resume"));
        a.Until("^button button$");
    }

    [Fact]
    public void LeaderboardTabsPagesAndProfiles()
    {
        using var rig = new Rig();
        Seed(rig, "dev-a", "0,0,0,0,0,0,0", 250000);
        Host a = rig.StartHost("dev-a");
        a.Until("^text nameLabel: ");
        a.Do("click openLeaderboard");
        // The player's own rank is read from the log, so the first page can be checked against it.
        string rank = Regex.Match(a.WaitFor("^Rank: \\d+ Type: 0$"), "Rank: (\\d+)").Groups[1].Value;
        string total = Regex.Match(a.WaitFor("\"count\":\\d+"), "\"count\":(\\d+)").Groups[1].Value;
        string first = a.Until("^text rank: " + rank + "\\.$");
        Assert.Contains("text name: Player100", first);
        // The first page shows neither rank 1 nor the last rank, so the list opens around the
        // player's own rank, not at either end.
        Assert.DoesNotMatch("(?m)^text rank: (1|" + total + ")\\.$", first);
        a.Do("scroll scroll 0 1");
        a.Until("^text rank: 1\\.$");
        a.Do("scroll scroll 0 0");
        a.Until("^text rank: " + total + "\\.$");
        Assert.Matches("Msg:\\{\"m\":\"22\",.*\"type\":\"1\"", a.Do("click setFriendsTab"));
        a.WaitFor("^Msg:\\{\"m\":\"21\",.*\"type\":\"1\"");
        a.WaitFor("^Got HS Rsult");
        // Alice has no friends, so the friends tab lists rank 1 alone.
        Assert.DoesNotMatch("(?m)^text rank: 2\\.$", a.Until("^text rank: 1\\.$"));
        Assert.Matches("Msg:\\{\"m\":\"22\",.*\"type\":\"2\"", a.Do("click setTodayTab"));
        a.WaitFor("^Msg:\\{\"m\":\"21\",.*\"type\":\"2\"");
        List<string> rows = a.Until("^text rank: 2\\.$").Split('\n').Where(l => l.StartsWith("text name: ")).ToList();
        string other = rows.First(l => l != "text name: Player100");
        a.Do("click openProfile " + (rows.IndexOf(other) + 2));
        string profile = a.Until("^button closePopup$");
        Assert.Contains("text nameText: " + other.Substring(11), profile);
        Assert.DoesNotContain("button addFriend", profile);
        // A tab picked before the last one's rank came back shows its own list.
        a.Do("click closePopup");
        // Both clicks are written to stdin at once, so the friends tab is picked before the global
        // tab's rank has come back.
        a.stdin.WriteLine("click setGlobalTab\nclick setFriendsTab");
        a.stdin.Flush();
        a.WaitFor("^> done click setFriendsTab$");
        a.Until("^text rank: 1\\.\ntext name: Player100$");
    }

    [Fact]
    public void FacebookFriendsArriveByPages()
    {
        using var rig = new Rig();
        Host b = rig.StartHost("dev-b", env: Fb("fbB", "Bob"));
        Australia(b);
        FriendsTable(b);
        Assert.Contains("\"fbid\":\"fbB\"", b.Do("click fbB"));
        // Alice has 151 friends, 150 numbered ones followed by fbB.
        Host a = rig.StartHost("dev-a", env: Fb("fbA", "Alice", Enumerable.Range(0, 150).Select(i => "x" + i).Append("fbB").ToArray()));
        Australia(a);
        FriendsTable(a);
        string login = a.Do("click fbB");
        // The friends go up in pages of a hundred: x0 to x99 in one m 20, then x100 to x149 and
        // fbB in the next.
        Assert.Matches("(?m)^Msg:\\{\"m\":\"20\",\"pid\":\"\\d+\",\"friends\":\"x0,x1,[^\"]*,x99\"\\}$", login);
        Assert.Matches("(?m)^Msg:\\{\"m\":\"20\",\"pid\":\"\\d+\",\"friends\":\"x100,[^\"]*,x149,fbB\"\\}$", login);
        Assert.Matches("Msg:\\{\"m\":\"7\",.*\"name\":\"Alice\",.*\"fbid\":\"fbA\"", login);
        a.Until("^text nameLabel: Alice$");
        a.Until("^text name: Bob$");
    }

    [Fact]
    public void RatingTheAppPaysOnce()
    {
        using var rig = new Rig();
        // By the getStats order these stats are a biggest win of 0, a highest league of 100, four
        // games played and all four at place 0, with no winnings.
        Seed(rig, "dev-a", "0,100,4,4,0,0,0", 0);
        Host a = rig.StartHost("dev-a");
        Notice(a, ".*Rate us on the App Store!");
        a.Do("click tick");
        a.WaitFor("^OpenURL: market://details\\?id=");
        a.Do("pause");
        // Resuming after the store was opened saves the reward: cash 2000 with rr set to 1.
        Assert.Matches("Msg:\\{\"m\":\"7\",.*\"cash\":\"2000\",.*\"rr\":\"1\"", a.Do("resume"));
        // Two spaces follow the colon, because getCashString starts its text with a space.
        a.Until("^text cash:  2 000$");
        a.Do("pause");
        // A second pause and resume sends no save, so the reward is paid once.
        Assert.DoesNotContain("\"m\":\"7\"", a.Do("resume"));
        a.Do("wait 1");
        Assert.Contains("text cash:  2 000", a.Do("screen"));
    }
}
