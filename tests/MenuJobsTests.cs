// The menu's jobs as a player runs them: a host on the server stand-in, typed lines in, the screen
// and the requests (Msg lines) out.
using System.Text.RegularExpressions;
using Xunit;

public class MenuJobsTests
{
    /// <summary>
    /// Multiline lets ^ and $ match at each line of the screen text.
    /// </summary>
    static void Shows(string pattern, string screen) => Assert.Matches(new Regex(pattern, RegexOptions.Multiline), screen);

    static void Lacks(string pattern, string screen) => Assert.DoesNotMatch(new Regex(pattern, RegexOptions.Multiline), screen);

    [Fact]
    public void StartAndLogIn()
    {
        using var rig = new Rig();
        Host h = rig.StartHost("dev-1");
        // The first request the host sends is "m":"0", and it carries the device name as udid.
        h.WaitFor(@"^Msg:\{""m"":""0"",""udid"":""dev-1""");
        string s = h.Until(@"^text nameLabel: Player\d+$");
        // A new player starts with 1 000 cash at level 1, with an empty bar.
        Shows("^text cash:  1 000$", s);
        Shows("^text level: 1$", s);
        Shows("^bar UIPanel: 0%$", s);
        Shows("^text title: Tutorial$", s);
        string[] tables = { "Australia", "Japan", "France", "Germany", "Egypt", "Canada", "Russia", "England", "USA" };
        string[] prices = { "100", "500", "2 500", "10 000", "50 000", "100 000", "200 000", "500 000", "1 000 000" };
        // Each table title must come right before its own price line: the i-th title with the i-th
        // price, across the nine pages of the menu's pager.
        for (int i = 0; i < tables.Length; i++) Shows("^text title: " + tables[i] + "\ntext price:  " + prices[i] + "$", s);
        // In the screen that shows tutorialB, no playB line may appear yet.
        Lacks("^button playB", h.Until("^button tutorialB$"));
    }

    // The server goes away while the player waits for a table, and comes back.
    [Fact]
    public void LogsInAgainWhenTheServerComesBack()
    {
        using var rig = new Rig();
        Host h = rig.StartHost("dev-1");
        h.Until(@"^text nameLabel: Player\d+$");
        // 0.111 is page 1 of 9, the Australia table.
        h.Do("scroll scroll 0.111 0");
        h.Until("^button playB$");
        h.Do("click playB");
        // The server is killed after the join request is out.
        rig.StopServer();
        // Two seconds of frames without a server must not print a stack trace from Game.Update.
        Assert.DoesNotContain("at TELTATRA.Game.Update", h.Do("wait 2"));
        rig.StartServer();
        // After the restart, the host must get an answer containing "pass" with no more typed
        // input.
        h.WaitFor(@"^DResponse:\{.*""pass""");
    }

    [Fact]
    public void ChangeNameShowsAndIsSaved()
    {
        using var rig = new Rig();
        Host h = rig.StartHost("dev-1");
        h.Until(@"^text nameLabel: Player\d+$");
        h.Do("click editName");
        h.Until(@"^input nameEditF: Player\d+$");
        h.Do("type nameEditF Zoe Q");
        // The name request ("m":"7") carries the typed name, with its space, exactly as typed.
        Shows(@"^Msg:\{""m"":""7"".*""name"":""Zoe Q""", h.Do("click changeName"));
        h.WaitFor(@"^DResponse:\{""code""");
        h.Until("^text nameLabel: Zoe Q$");
        h.Do("quit");
        // A new host on the same device shares this rig's prefs folder, so the name must come back
        // from what was saved.
        rig.StartHost("dev-1").Until("^text nameLabel: Zoe Q$");
    }

    [Fact]
    public void TutorialPlaysTheAskedCardsToTheResults()
    {
        using var rig = new Rig();
        Host h = rig.StartHost("dev-1");
        h.Until(@"^text nameLabel: Player\d+$");
        h.Do("click tutorialB");
        Shows("^text tutorialText: The player to get rid of all their cards first is the winner.", h.Until("^text tutorialText: "));
        List<string> played = new List<string>();
        string s;
        // Each round takes a fresh screen. The loop ends when the exit button shows.
        for (int i = 0; !Regex.IsMatch(s = h.Do("screen"), "^button exit$", RegexOptions.Multiline); i++)
        {
            // The assert caps the loop at 200 rounds and 12 played cards, and it shows the screen
            // when it fails.
            Assert.True(i < 200 && played.Count < 12, s);
            Match p = Regex.Match(s, @"^pointer (-?\d+) (-?\d+)$", RegexOptions.Multiline);
            // A pick button comes before any pointer. With neither on screen, the round only
            // waits.
            if (Regex.IsMatch(s, "^button pick2B$", RegexOptions.Multiline)) h.Do("click pick2B");
            else if (!p.Success) h.Do("wait 0.5");
            else
            {
                int x = int.Parse(p.Groups[1].Value), y = int.Parse(p.Groups[2].Value);
                // The card played is the one nearest the pointer by x plus y distance. For
                // example, with the pointer at (100,200), a card at (110,190) is 20 away and beats
                // a card at (130,200), which is 30 away.
                played.Add(Regex.Matches(s, @"^card (\d+) \w+ (-?\d+) (-?\d+)$", RegexOptions.Multiline)
                    .MinBy(c => Math.Abs(int.Parse(c.Groups[2].Value) - x) + Math.Abs(int.Parse(c.Groups[3].Value) - y)).Groups[1].Value);
                // The drag goes from the pointer's spot to 540 960.
                h.Do("drag " + x + " " + y + " 540 960");
            }
        }
        // Card ids must come in exactly this order, with 18 played twice.
        Assert.Equal("2,5,18,3,17,7,16,9,18", string.Join(",", played));
        Shows("^text nameText: Tutor 3$", s);
        Shows("^text placeText: 1st$", s);
        h.Do("click exit");
        // Back on a new menu, the game's events reach only the screens that are there.
        h.WaitFor("^DResponse:\\{.*\"pass\"");
        h.Until("^button showAd$");
        // The ad click and the back key on the new menu must not print a
        // MissingReferenceException. On the menu, the back key quits.
        string back = h.Do("click showAd") + h.Do("key escape");
        Assert.DoesNotContain("MissingReferenceException", back);
        Assert.Contains("Application.Quit", back);
    }

    [Fact]
    public void SoundSwitchSilencesClicksAndSwitchesAreKeptAcrossStarts()
    {
        using var rig = new Rig();
        Host h = rig.StartHost("dev-1");
        h.Until(@"^text nameLabel: Player\d+$");
        h.Do("click openSettings");
        Shows("^button off$", h.Until("^button on$"));
        // After "on" is clicked, clicks make no "Sound:" line.
        h.Do("click on");
        Assert.DoesNotContain("Sound:", h.Do("click editName"));
        h.Do("click off 1");
        // Clicking the second button named off brings the button sound back.
        Assert.Contains("Sound: button", h.Do("click editName"));
        h.Do("click off");
        h.Do("click close");
        // The lookahead matches only when no line of the whole screen is "button close", so this
        // waits until the settings panel has gone.
        h.Until(@"\A(?![\s\S]*^button close$)");
        h.Do("click openSettings");
        // Reopened, the panel shows a third on button and no off button at all.
        Lacks("^button off", h.Until("^button on 2$"));
        h.Do("click on 1");
        h.Do("quit");
        h = rig.StartHost("dev-1");
        h.Until(@"^text nameLabel: Player\d+$");
        // A new host on the same device must keep the last switch setting and stay silent.
        Assert.DoesNotContain("Sound:", h.Do("click editName"));
    }

    [Fact]
    public void ShopShowsProductsAndAnUnpaidBuyAddsNoCash()
    {
        using var rig = new Rig();
        Host h = rig.StartHost("dev-1");
        h.Until(@"^text nameLabel: Player\d+$");
        h.Do("click openShop");
        // (?s) lets .* run across lines, so this waits until the Starter Pack and its 20 000 come
        // before the fourth Buy button.
        string s = h.Until("(?s)^text title: Starter Pack\ntext cash:  20 000\n.*^button Buy 4$");
        Shows("^text title: Pile of Cash\ntext cash:  5 000$", s);
        Shows("^text title: Bag of Cash\ntext cash:  25 000$", s);
        Shows("^text title: Vault of Cash\ntext cash:  100 000$", s);
        s = h.Do("click Buy 1");
        // The purchase stub always declines the purchase, and the game prints the failure with the
        // product id.
        Assert.Contains("IAP purchase failed: cash1", s);
        // A failed buy must send neither "m":"7" nor "m":"24".
        Lacks(@"^Msg:\{""m"":""(7|24)""", s);
        Shows("^text cash:  1 000$", h.Until("^button Buy 1$"));
    }

    [Fact]
    public void RewardedAdAddsCashAndSavesIt()
    {
        using var rig = new Rig();
        Host h = rig.StartHost("dev-1");
        h.Until(@"^text nameLabel: Player\d+$");
        // The ads stub makes a rewarded video available as soon as one is requested, so the
        // indicator appears with no input.
        h.Until("^text adIndicator: Free Cash$");
        // The ad click must send cash of 1100: the starting 1000 plus 100.
        Shows(@"^Msg:\{""m"":""7"".*""cash"":""1100""", h.Do("click showAd"));
        string s = h.Until("^text cash:  1 100$");
        Shows(@"^text text:  100 <sprite=0>$", s);
    }

    [Fact]
    public void FrenchSystemLanguageShowsFrenchMenu()
    {
        using var rig = new Rig();
        // Rig sets LANG to en_US first and the caller's variables after it, so this value wins.
        Host h = rig.StartHost("dev-1", null, new Dictionary<string, string> { ["LANG"] = "fr_FR.UTF-8" });
        string s = h.Until(@"^text nameLabel: Player\d+$");
        Shows("^text title: Tutoriel$", s);
        Shows("^text title: Japon$", s);
        Shows("^text title: États-Unis$", s);
        Shows("^text label: Boutique$", s);
        Shows("^text label: Changer de nom$", s);
        Shows("^text adIndicator: Argent gratuit$", s);
    }

    [Fact]
    public void BackKeyClosesTheShopThenQuits()
    {
        using var rig = new Rig();
        Host h = rig.StartHost("dev-1");
        h.Until(@"^text nameLabel: Player\d+$");
        h.Do("click openShop");
        h.Until("^button Buy 4$");
        h.Do("wait 1");
        h.Do("key escape");
        // The first back key must close the shop: this waits until no Buy button is left and then
        // expects openShop.
        Shows("^button openShop$", h.Until(@"\A(?![\s\S]*^button Buy)"));
        Shows("^Application.Quit$", h.Do("key escape"));
        // After the quit, the host sends an "m":"17" request.
        h.WaitFor(@"^Msg:\{""m"":""17""");
    }

    [Fact]
    public void TestSceneShowsResultsOfASamplePlayer()
    {
        using var rig = new Rig();
        // The extra argument starts the host in the test scene instead of the menu, and the
        // results come up with no input.
        string s = rig.StartHost("dev-1", "Scenes/Test").Until("^button exit$");
        Shows("^text placeText: 3rd$", s);
        Shows("^text names: 1. Tester$", s);
        Shows("^text winnings:  100$", s);
    }
}
