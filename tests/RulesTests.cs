// In-process tests of the rules the jobs rest on: what may be played on what, burning, the decks,
// the computer player's choice, winnings, player data, stakes, French text and the relay's routing.
// They share the engine stand-in's and Game's static state (and switch LANG once), so they run
// alone, one after another.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using TELTATRA;
using UnityEngine;
using Xunit;

[CollectionDefinition("Rules", DisableParallelization = true)]
public class RulesCollection { }

[Collection("Rules")]
public class RulesTests
{
    static int ids;

    // A card of a type (1-9, 16 burn, 17 pick-up, 18 reset); 0 stands for no card.
    static Card C(int type)
    {
        if (type == 0) return null;
        Card c = new GameObject().AddComponent<Card>();
        c.cardType = type;
        c.cardID = ids++;
        return c;
    }

    static Player WithHand(params int[] types)
    {
        Player p = new Player();
        p.hand = new Hand(null, p);
        foreach (int t in types) p.hand.cards.Add(C(t));
        return p;
    }

    static string Types(Card c) => c == null ? "none" : string.Join(",", c.cards().Select(x => x.cardType));

    [Theory]
    [InlineData(3, 0, true)]     // anything starts a pile
    [InlineData(7, 7, true)]     // the same number
    [InlineData(8, 7, true)]     // higher
    [InlineData(6, 7, false)]    // lower
    [InlineData(4, 7, false)]    // the less card is only a 4 on others
    [InlineData(3, 4, true)]     // on a less card: lower,
    [InlineData(4, 4, true)]     // another less,
    [InlineData(5, 4, false)]    // not higher
    [InlineData(18, 4, true)]    // a wild goes on a less card
    [InlineData(2, 16, true)]    // anything goes on a wild
    [InlineData(17, 9, true)]    // a pick-up goes on anything,
    [InlineData(17, 17, true)]   // a pick-up too
    [InlineData(9, 17, false)]   // but nothing else goes on a pick-up,
    [InlineData(16, 17, false)]  // not even a wild
    public void WhatMayBePlayedOnWhat(int type, int onType, bool expected)
    {
        Assert.Equal(expected, C(type).canPlayOn(C(onType)));
    }

    [Fact]
    public void DecksHoldEveryCardOnceAndTheTutorialDeckIsScripted()
    {
        Assert.Equal(Enumerable.Range(0, 36), Card.getShuffledDeck().OrderBy(i => i));
        List<int> tut = Card.getTutorialDeck();
        Assert.Equal(Enumerable.Range(0, 36), tut.OrderBy(i => i));
        string script = "R,4,7,9,9,9,B,B,B,R,P,P,7,5,5,4,P,8,8,8,3,7,3,6,2,1,2,2,5,1,6,6,R,4,1,3";
        Assert.Equal(script, string.Join(",", tut.Select(id => C(Card.cardTypes[id]).toString())));

        PVPGame tutorial = new PVPGame { stake = 0, server = new PVPServer() };
        Assert.False(tutorial.canStart());
        tutorial.Update();
        Assert.Equal(tut, tutorial.deck);
        Assert.True(tutorial.canStart());
    }

    // Four seated players of a dealer in a ring, pids 1-4, in a game at stake 100.
    static Player[] Seat(Dealer d)
    {
        Game.game.currentGame = new PVPGame { stake = 100 };
        Player[] ps = new Player[4];
        for (int i = 0; i < 4; i++)
        {
            ps[i] = new Player { player = new PVPUser { player = new PlayerData { pid = i + 1 } } };
            ps[i].hand = new Hand(d, ps[i]);
            d.players[i] = ps[i];
        }
        for (int i = 0; i < 4; i++) ps[i].nextPlayer = ps[(i + 1) % 4];
        return ps;
    }

    // The pile's types, bottom first; its top card is the one just played.
    [Theory]
    [InlineData("6,7,7,7", true)]    // three of a kind in a row
    [InlineData("7,7", false)]       // two
    [InlineData("7,8,7,7", false)]   // three, not in a row
    [InlineData("5,16", true)]       // the burn card
    [InlineData("17", true)]         // a pick-up on an empty pile
    [InlineData("3,17", false)]      // a pick-up on a pile picks a player instead
    public void PileBurnsOnThreeInARowOrTheBurnCard(string pile, bool burns)
    {
        Dealer d = new GameObject().AddComponent<Dealer>();
        Player[] ps = Seat(d);
        foreach (string t in pile.Split(',')) d.stack.Add(C(int.Parse(t)));
        ps[0].isTurn = true;
        Assert.True(d.playCard(ps[0], d.getStackCard(), 2));
        Assert.Equal(burns ? 0 : pile.Split(',').Length, d.stack.Count);
        Assert.False(ps[0].isTurn);
    }

    [Fact]
    public void ComputerPlayerChoosesItsCard()
    {
        int[] hand = { 16, 9, 7, 3, 7 };
        Assert.Equal("3", Types(WithHand(hand).getLowestPlayableCard(null)));       // its lowest
        Assert.Equal("7,7", Types(WithHand(hand).getLowestPlayableCard(C(6))));     // with its pair
        Assert.Equal("9", Types(WithHand(hand).getLowestPlayableCard(C(9))));       // a wild only when needed
        Assert.Equal("none", Types(WithHand(hand).getLowestPlayableCard(C(17))));   // picks up
        // A turn run out plays the highest card, a wild first.
        Assert.Equal("16", Types(WithHand(hand).getLowestPlayableCard(C(6), true)));
        Assert.Equal("9", Types(WithHand(7, 9, 3).getLowestPlayableCard(C(6), true)));

        // The hand first, then the face-up table cards, then the face-down ones blind.
        Player p = WithHand(3);
        p.table[0] = C(9);
        Assert.Equal("none", Types(p.getLowestPlayableCard(C(6))));
        p = WithHand();
        p.table[1] = C(8);
        p.table[2] = C(5);
        p.tableHidden[0] = C(9);
        Assert.Equal("8", Types(p.getLowestPlayableCard(C(6))));
        p.table[1] = p.table[2] = null;
        p.tableHidden[1] = C(2);
        Game.game.currentGame = new PVPGame { stake = 0 };
        Assert.Equal("9", Types(p.getLowestPlayableCard(C(9))));
        p.tableHidden[0] = null;
        Assert.Equal("2", Types(p.getLowestPlayableCard(C(9))));
    }

    // The computer keeps its best starting cards: a wild or skip above a number, a pick-up below it,
    // and the same answer whichever of two cards is asked about first.
    [Theory]
    [InlineData(16, 5, -1)]
    [InlineData(17, 7, 1)]
    [InlineData(17, 17, 0)]
    public void StartingCardsRankTheSameBothWays(int type, int than, int expected)
    {
        var rank = typeof(Player).GetMethod("isBetterStartingCard", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        Assert.Equal(expected, rank.Invoke(new Player(), new object[] { C(type), C(than) }));
        Assert.Equal(-expected, rank.Invoke(new Player(), new object[] { C(than), C(type) }));
    }

    [Theory]
    [InlineData(100, 0, 200)]
    [InlineData(100, 1, 150)]
    [InlineData(100, 2, 50)]
    [InlineData(100, 3, 0)]
    [InlineData(101, 1, 151)]
    public void WinningsByPlace(int stake, int place, int winnings)
    {
        Assert.Equal(winnings, Economy.calculateWinnings(stake, place));
    }

    [Fact]
    public void PlayerDataFromTheServersFields()
    {
        // A device that writes 0,25 reads the server's 0.25 all the same.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        PlayerData pd = PlayerData.fromData(new Dictionary<string, string> {
            ["pid"] = "42", ["name"] = "Ann", ["cash"] = "1500", ["winnings"] = "700", ["level"] = "3",
            ["levelp"] = "0.25", ["code"] = "abc", ["rr"] = "1", ["fbid"] = "555", ["user"] = "u42",
            ["order"] = "2", ["online"] = "1", ["isNew"] = "0", ["rank"] = "7", ["pic"] = "x" });
        Assert.Equal((42, "Ann", 1500, 700, 3, 0.25f, "abc", true, "555", "u42", 2, true, false, 7),
            (pd.pid, pd.name, pd.cash, pd.winnings, pd.level, pd.levelPercent, pd.code, pd.rateReward,
             pd.fbid, pd.user, pd.order, pd.online, pd.isNew, pd.rank));
        Assert.Equal("http://graph.facebook.com/555/picture?type=square", pd.pic);

        // A bot: no relay user, no Facebook id; what is absent keeps its default.
        PlayerData bot = PlayerData.fromData(new Dictionary<string, string> {
            ["pid"] = "100001", ["pic"] = "http%3A%2F%2Fa%2Fb.png", ["rr"] = "0" });
        Assert.Equal((null, 1, -1, -1, false, "http://a/b.png"), (bot.user, bot.level, bot.order, bot.rank, bot.rateReward, bot.pic));
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
    }

    [Fact]
    public void StatsAreCountedAndRoundTrip()
    {
        PlayerData pd = new PlayerData { biggestWin = 300, highestLeague = 2500, gamesPlayed = 4, places = new[] { 1, 1, 1, 1 } };
        pd.updateStats(500, 1000, 0);
        pd.updateStats(10000, 0, 3);
        Assert.Equal("1000,10000,6,2,1,1,2", pd.getStats());
        PlayerData back = PlayerData.fromData(new Dictionary<string, string> { ["pid"] = "1", ["stats"] = pd.getStats() });
        Assert.Equal((1000, 10000, 6), (back.biggestWin, back.highestLeague, back.gamesPlayed));
        Assert.Equal(new[] { 2, 1, 1, 2 }, back.places);
    }

    [Fact]
    public void SeatsStartWithYouInTurnOrder()
    {
        List<PlayerData> list = Enumerable.Range(0, 4).Select(o => new PlayerData { pid = 10 + o, order = o }).ToList();
        list.Sort(new PlayerDataComparer(2));
        Assert.Equal(new[] { 12, 13, 10, 11 }, list.Select(p => p.pid));
    }

    [Theory]
    [InlineData(999, " 999")]
    [InlineData(1000, " 1 000")]
    [InlineData(1234567, " 1 234 567")]
    public void CashStringGroupsThousands(int cash, string text)
    {
        Assert.Equal(text, PlayerData.getCashString(cash));
    }

    [Theory]
    [InlineData(0, 0, 20)]
    [InlineData(100, 1, 15)]
    [InlineData(5000000, 9, 5)]
    public void StakeIdAndTurnTimeByStake(int stake, int id, int seconds)
    {
        Assert.Equal(id, Game.getStakeID(stake));
        Assert.Equal(seconds, Game.getTurnTime(stake));
    }

    // Localisation settles the language on its first use, so this is the process's only language
    // switch: French for Localisation from here on; LANG itself is put back.
    [Fact]
    public void FrenchTextTableNamesAndTutorialPages()
    {
        string lang = Environment.GetEnvironmentVariable("LANG");
        Environment.SetEnvironmentVariable("LANG", "fr_FR.UTF-8");
        try
        {
            Assert.True(Localisation.needsTranslation(), "Localisation was used in English earlier in this process");
            Assert.NotEqual("You Got Booted!", Localisation.Translate("You Got Booted!"));
            Assert.NotEqual("Cash", Localisation.Translate("Cash"));
            Assert.Equal(Localisation.Translate("Cash") + ": ", Localisation.Translate("Cash: "));
            Assert.Equal(Localisation.Translate("Play with Friends"), Localisation.Translate("PLAY WITH\nFRIENDS"));
            Assert.Equal("No such key", Localisation.Translate("No such key"));

            for (int i = 0; i < Game.stakes.Length; i++)
                Assert.Equal(Localisation.Translate(Game.stakeTitles[i]), Game.game.getTableName(Game.stakes[i]));
            Assert.NotEqual("Australia", Game.game.getTableName(100));

            // The dealer's tutorial messages (three, four blanks, one), then the final message.
            List<string> pages = Localisation.getTutorialText();
            Assert.Equal(5, pages.Count);
            Assert.Equal(new[] { pages[0], pages[1], pages[2], "", "", "", "", pages[3], pages[4] },
                Localisation.transalteTutorialText(new[] { "a", "b", "c", "", "", "", "", "d" }));
        }
        finally
        {
            Environment.SetEnvironmentVariable("LANG", lang);
        }
    }

    static void Pump(PVPGame g, Func<bool> done)
    {
        bool ok = false;
        for (int i = 0; i < 500 && !(ok = done()); i++)
        {
            g.Update();
            Thread.Sleep(10);
        }
        Assert.True(ok);
    }

    // A loopback listener plays the relay for one client: the host's deck, asking for it, moves,
    // emoji, server lines and boots.
    [Fact]
    public async Task RelayCarriesTheDeckMovesEmojiAndBoots()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        try
        {
            Task<TcpClient> accepting = listener.AcceptTcpClientAsync();
            PVPServer server = new PVPServer { server = "127.0.0.1", port = ((IPEndPoint)listener.LocalEndpoint).Port,
                user = new PVPUser { user = "u1", pass = "p1", group = 3 } };
            Task connecting = Task.Run(server.connect);
            using TcpClient relay = await accepting;
            relay.ReceiveTimeout = 5000;
            StreamReader r = new StreamReader(relay.GetStream());
            StreamWriter w = new StreamWriter(relay.GetStream()) { AutoFlush = true, NewLine = "\n" };
            Assert.Equal("LOGIN u1 p1 3", r.ReadLine());
            w.WriteLine("OK");
            await connecting;
            Assert.True(server.isConnected());

            PlayerData me = new PlayerData { pid = 1, order = 0, isYou = true, user = "u1" };
            Game.game.gameData = me;
            PVPGame game = new PVPGame { server = server, stake = 100 };
            game.addPlayer(me);
            game.addPlayer(new PlayerData { pid = 2, order = 1, user = "u2" });
            game.addPlayer(new PlayerData { pid = 3, order = 2 });
            PVPUser other = game.players[1];
            Assert.False(game.players[2].Connected);

            game.Update();
            string deckLine = "SEND 1 K" + string.Join(",", game.deck);
            Assert.Equal(deckLine, r.ReadLine());
            Assert.Equal(36, game.deck.Distinct().Count());

            foreach (string line in new[] { "MSG 2 R", "SRV X:R", "MSG 2 C7,8:3", "MSG 2 D", "MSG 2 E4" }) w.WriteLine(line);
            int emoji = -1;
            Pump(game, () => (emoji = other.getEmoji()) >= 0);
            Assert.Equal(4, emoji);
            Assert.Equal(-1, other.getEmoji());
            Assert.Equal(deckLine, r.ReadLine());
            Assert.Equal("C7,8:3", other.getNextMessage().msg);
            Assert.Equal("D", other.getNextMessage().msg);
            Assert.Null(other.getNextMessage());
            Assert.Null(game.players[0].getNextMessage());

            game.bootUser(other);
            game.bootUser(other);
            server.sendMessage("E2", 1);
            Assert.Equal("SEND 1 B2", r.ReadLine());
            Assert.Equal("SEND 1 E2", r.ReadLine());
            Assert.False(other.Connected);
            w.WriteLine("MSG 2 B1");
            Pump(game, () => game.gotBooted);

            // A player who is not the game's host asks for the deck until it comes.
            PVPGame guest = new PVPGame { server = server, stake = 100 };
            guest.addPlayer(new PlayerData { pid = 1, order = 1, isYou = true, user = "u1" });
            guest.addPlayer(new PlayerData { pid = 2, order = 0, user = "u2" });
            guest.Update();
            Assert.Equal("SEND 1 R", r.ReadLine());
            Assert.False(guest.canStart());
            w.WriteLine("MSG 2 K5,4,3");
            Pump(guest, guest.canStart);
            Assert.Equal(new[] { 5, 4, 3 }, guest.deck);
            server.close();
        }
        finally
        {
            listener.Stop();
        }
    }
}
