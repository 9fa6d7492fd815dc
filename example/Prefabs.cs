// Plays the engine's part: the prefabs that the game's scripts load from Resources ("prefabs/NAME"),
// built in code as the editor would have saved them. Buttons that the editor would wire to a public
// method are named after it and call it; the others are named after their field and wired by the scripts.
using System;
using UnityEngine;
using UnityEngine.UI;
using static Ui;

/// <summary>
/// Reg and Load add the same "prefabs/" prefix, so a name given to Reg is the name to pass to Load.
/// Each builder makes a new root object with no parent; a script or builder that needs the prefab
/// fetches it by that name.
/// </summary>
static class Prefabs
{
    /// <summary>
    /// Program calls this before it loads the first scene, because the scene builders and some
    /// prefab builders (MakeNotif, MakeProfilePanel, MakeSettings) call Load for other prefabs.
    /// </summary>
    public static void Register()
    {
        Reg("shadow", MakeShadow);
        Reg("Notif", MakeNotif);
        Reg("PopupNotif", MakePopupNotif);
        // ProfileIcon and MSGB have no Make method; these lambdas reuse the Ui helpers with a null
        // parent, so the result is a root object.
        Reg("ProfileIcon", () => Icon(null, "ProfileIcon").gameObject);
        Reg("ProfilePanel", MakeProfilePanel);
        // An 80 by 80 button at the origin with no action and no label; whatever script
        // instantiates it adds the listener.
        Reg("MSGB", () => Button(null, "MSGB", null, null, 0, 0, 80, 80).gameObject);
        Reg("EmojiPanel", MakeEmojiPanel);
        Reg("Emoji", MakeEmoji);
        Reg("LBRow", MakeLBRow);
        Reg("FriendRow", MakeFriendRow);
        Reg("FindingPlayers", MakeFindingPlayers);
        Reg("PlayFriendsMenu", MakePlayFriendsMenu);
        Reg("Shop", MakeShop);
        Reg("Leaderboard", MakeLeaderboard);
        Reg("Settings", MakeSettings);
        Reg("Card", MakeCard);
        Reg("TablePanel", MakeTablePanel);
    }

    static void Reg(string name, Func<GameObject> build) => Engine.RegisterPrefab("prefabs/" + name, build);

    public static GameObject Load(string name) => Resources.Load<GameObject>("prefabs/" + name);

    // The dark panel that a Popup puts behind itself; pressing it closes the popup.
    static GameObject MakeShadow()
    {
        // Fill stretches the rect over the whole parent. The Button gets no listener here, so
        // pressing does nothing until a script adds one.
        Image img = Fill(Rect(null, "shadow")).gameObject.AddComponent<Image>();
        img.color = new Color(0, 0, 0, 0.6f);
        img.gameObject.AddComponent<Button>();
        return img.gameObject;
    }

    static GameObject MakeNotif()
    {
        RectTransform rt = Rect(null, "Notif", 900, 600);
        Notification n = rt.gameObject.AddComponent<Notification>();
        // The field holds the shadow prefab as Load returns it, not a child of this panel.
        n.shadow = Load("shadow");
        n.text = Tmp(rt, "text", 100);
        // text is a TextMeshPro text, while text2 is a plain Text with a dynamic TextTranslator.
        // text2 starts hidden.
        n.text2 = Text(rt, "text2", "", false, 100);
        n.text2.gameObject.AddComponent<TextTranslator>().isDynamic = true;
        n.text2.gameObject.SetActive(false);
        // tick and cross mirror each other at x 200 and -200 and have no action, so the
        // Notification script has to wire them.
        n.tick = Button(rt, "tick", null, null, 200, -200, 150, 150);
        n.cross = Button(rt, "cross", null, null, -200, -200, 150, 150);
        return rt.gameObject;
    }

    static GameObject MakePopupNotif()
    {
        // Pinned at (0.5, 1), so the bar's top edge sits on the parent's top edge when y is 0.
        RectTransform rt = Pin(Rect(null, "PopupNotif", 900, 150), 0.5f, 1);
        rt.gameObject.AddComponent<PopupNotif>().text = Text(rt, "text");
        return rt.gameObject;
    }

    static GameObject MakeProfilePanel()
    {
        RectTransform rt = Rect(null, "ProfilePanel", 900, 1300);
        ProfilePanel p = rt.gameObject.AddComponent<ProfilePanel>();
        p.shadow = Load("shadow");
        p.nameText = Text(rt, "nameText", "", false, 550);
        // The rows step down 100 at a time, from y 450 to -50, under the name at 550.
        p.levelText = Row(rt, "Level", "levelText", 450);
        p.cashText = Row(rt, "Cash", "cashText", 350);
        p.winningsText = Row(rt, "Winnings", "winningsText", 250);
        p.gamesText = Row(rt, "Games Played", "gamesText", 150);
        p.biggestWinText = Row(rt, "Biggest Win", "biggestWinText", 50);
        p.tableText = Row(rt, "Highest Table", "tableText", -50);
        p.placeTexts = new Text[4];
        string[] places = { "1st", "2nd", "3rd", "4th" };
        // For i from 0 to 3 this gives y -150, -250, -350 and -450. All four value objects share
        // the name "placeTexts".
        for (int i = 0; i < 4; i++) p.placeTexts[i] = Row(rt, places[i], "placeTexts", -150 - 100 * i);
        // addFriend is both wired here and kept in a field. The close button is only wired and is
        // not stored.
        p.addFriendB = Button(rt, "addFriend", p.addFriend, "Add Friend", -200, -570);
        Button(rt, "closePopup", p.closePopup, "Close", 200, -570);
        return rt.gameObject;
    }

    // A translated caption and the value text beside it.
    static Text Row(Transform parent, string caption, string name, float y)
    {
        // Text places the object at (0, y), so both lines then move it sideways: the caption goes
        // to x -250 and the value to x 250. Every caption object is named "caption".
        Text(parent, "caption", caption, true, y).rectTransform.anchoredPosition = new Vector2(-250, y);
        Text t = Text(parent, name, "", false, y);
        t.rectTransform.anchoredPosition = new Vector2(250, y);
        return t;
    }

    // The emoji buttons are the panel's children (their order is the emoji index); the panel sits
    // in a parent whose top edge it sets.
    static GameObject MakeEmojiPanel()
    {
        // The outer rect has zero height and is pinned at its bottom centre, so its top and bottom
        // are one line. The inner panel hangs 780 down from that line.
        RectTransform rt = Pin(Rect(null, "EmojiPanel", 160, 0), 0.5f, 0);
        RectTransform panel = Pin(Rect(rt, "panel", 160, 780), 0.5f, 1);
        panel.gameObject.AddComponent<EmojiPanel>();
        // Button i sits at y -60 - 110i. That is -60 for the first and -720 for the seventh, whose
        // 100 high box ends at -770, inside the 780 high panel.
        for (int i = 0; i < 7; i++) Button(panel, "emoji" + i, null, null, 0, -60 - 110 * i, 100, 100);
        return rt.gameObject;
    }

    static GameObject MakeEmoji()
    {
        // A bare 100 by 100 image at the root, carrying the Emoji component.
        Image img = Add<Image>(null, "Emoji", 100, 100);
        img.gameObject.AddComponent<Emoji>();
        return img.gameObject;
    }

    static GameObject MakeLBRow()
    {
        // Pinned to its top centre, the same pin that MakeFriendRow uses. Only the icon is moved
        // sideways (x -350); rank, name and score are all centred.
        RectTransform rt = Pin(Rect(null, "LBRow", 1000, 150), 0.5f, 1);
        LBRow r = rt.gameObject.AddComponent<LBRow>();
        r.rank = Text(rt, "rank");
        r.icon = Icon(rt, "icon", -350);
        r.name = Text(rt, "name");
        r.score = Text(rt, "score");
        return rt.gameObject;
    }

    static GameObject MakeFriendRow()
    {
        RectTransform rt = Pin(Rect(null, "FriendRow", 1000, 150), 0.5f, 1);
        FriendRow r = rt.gameObject.AddComponent<FriendRow>();
        r.icon = Icon(rt, "icon", -400);
        r.name = Text(rt, "name");
        r.cash = Text(rt, "cash");
        // The "Invite" button has no action; the FriendRow script is left to wire it.
        r.button = Button(rt, "button", null, "Invite", 350);
        return rt.gameObject;
    }

    static GameObject MakeFindingPlayers()
    {
        // SubMenu and FindingPlayers sit on the same full-screen object.
        RectTransform rt = Fill(Rect(null, "FindingPlayers"));
        rt.gameObject.AddComponent<SubMenu>();
        FindingPlayers f = rt.gameObject.AddComponent<FindingPlayers>();
        Text(rt, "label", "Finding Players", true, 800);
        f.title = Text(rt, "title", "", false, 700);
        f.stake = Text(rt, "stake", "", false, 600);
        f.rows = new FPRowSpinner[4];
        for (int i = 0; i < 4; i++)
        {
            // The spinners sit at y 350 - 250i, which gives 350, 100, -150 and -400. They are
            // named row1 to row4.
            RectTransform s = Rect(rt, "row" + (i + 1), 900, 180, 0, 350 - 250 * i);
            FPRowSpinner sp = f.rows[i] = s.gameObject.AddComponent<FPRowSpinner>();
            // Each spinner gets two FPRow children of its own size at the same spot, named row1
            // and row2. The spinner named row1 therefore has a child that is also named row1.
            sp.row1 = MakeFPRow(s, "row1");
            sp.row2 = MakeFPRow(s, "row2");
        }
        return rt.gameObject;
    }

    static FPRow MakeFPRow(Transform parent, string name)
    {
        RectTransform rt = Rect(parent, name, 900, 180);
        FPRow r = rt.gameObject.AddComponent<FPRow>();
        r.icon = Icon(rt, "icon", -350);
        r.text = Text(rt, "text");
        return r;
    }

    static GameObject MakePlayFriendsMenu()
    {
        RectTransform rt = Fill(Rect(null, "PlayFriendsMenu"));
        rt.gameObject.AddComponent<SubMenu>();
        PlayFriendsMenu m = rt.gameObject.AddComponent<PlayFriendsMenu>();
        m.title = Text(rt, "title", "", false, 800);
        m.stakeT = Text(rt, "stakeT", "", false, 720);
        m.icons = new ProfileIcon[4];
        // The icons go at x -375 + 250i, which gives -375, -125, 125 and 375, all at y 550. They
        // are named icon1 to icon4.
        for (int i = 0; i < 4; i++) m.icons[i] = Icon(rt, "icon" + (i + 1), -375 + 250 * i, 550);
        // backB, playB and fbB are stored without an action, for PlayFriendsMenu to wire.
        m.backB = Button(rt, "backB", null, "Back", -350, 880);
        m.playB = Button(rt, "playB", null, "Play", 0, 350);
        m.fbB = Button(rt, "fbB", null, "Log in with Facebook", 0, -850, 600);
        // waitingOnHost takes the same spot as playB, (0, 350).
        m.waitingOnHost = Rect(rt, "waitingOnHost", 600, 100, 0, 350).gameObject;
        m.waitingOnHost.AddComponent<WaitingMenu>().text = Text(m.waitingOnHost.transform, "text");
        Text(rt, "label", "Friends", true, 230);
        // A container pinned to its top centre, at y 180 below the "Friends" label.
        m.fContent = Pin(Rect(rt, "fContent", 1000, 500, 0, 180), 0.5f, 1);
        Text(rt, "label", "Chat", true, -330);
        // The chat scrolls only vertically. Its content is the chatHistory text itself, sized to
        // the 1000 by 300 view.
        m.chatScroll = Add<ScrollRect>(rt, "chatScroll", 1000, 300, 0, -500);
        m.chatScroll.horizontal = false;
        m.chatHistory = Text(m.chatScroll.transform, "chatHistory");
        m.chatHistory.rectTransform.sizeDelta = new Vector2(1000, 300);
        m.chatScroll.content = m.chatHistory.rectTransform;
        // The 750 wide input at x -150 spans -525 to 225. The 200 wide Send button at x 400 spans
        // 300 to 500.
        m.chatInput = Add<InputField>(rt, "chatInput", 750, 100, -150, -700);
        Button(rt, "sendMsg", m.sendMsg, "Send", 400, -700, 200);
        return rt.gameObject;
    }

    static GameObject MakeShop()
    {
        RectTransform rt = Fill(Rect(null, "Shop"));
        SubMenu sm = rt.gameObject.AddComponent<SubMenu>();
        Text(rt, "label", "Shop", true, 800);
        // There is one panel for each store id, at y 500 - 350i. With the four ids that is 500,
        // 150, -200 and -550. Every panel is named "IAPPanel".
        for (int i = 0; i < IAPPurchaser.ids.Length; i++)
        {
            RectTransform pr = Rect(rt, "IAPPanel", 1000, 300, 0, 500 - 350 * i);
            IAPPanel p = pr.gameObject.AddComponent<IAPPanel>();
            // The index into IAPPurchaser's parallel arrays (ids, titles, cash) for this panel.
            p.iap = i;
            p.image = Add<Image>(pr, "image", 200, 200, -380);
            p.title = Text(pr, "title", "", false, 80);
            p.cash = Text(pr, "cash");
            p.price = Tmp(pr, "price", -80);
            Button(pr, "Buy", p.Buy, "Buy", 350);
        }
        // Back is wired straight to the SubMenu's close.
        Button(rt, "close", sm.close, "Back", -350, 880);
        return rt.gameObject;
    }

    static GameObject MakeLeaderboard()
    {
        RectTransform rt = Fill(Rect(null, "Leaderboard"));
        rt.gameObject.AddComponent<SubMenu>();
        Leaderboard lb = rt.gameObject.AddComponent<Leaderboard>();
        Text(rt, "label", "Leaderboard", true, 880);
        // homeB is stored without an action. The three tabs are wired to their methods and also
        // stored.
        lb.homeB = Button(rt, "homeB", null, "Back", -350, 880);
        lb.tabGlobal = Button(rt, "setGlobalTab", lb.setGlobalTab, "Global", -350, 750);
        lb.tabFriends = Button(rt, "setFriendsTab", lb.setFriendsTab, "Friends", 0, 750);
        lb.tabToday = Button(rt, "setTodayTab", lb.setTodayTab, "Today", 350, 750);
        ScrollRect sr = Add<ScrollRect>(rt, "scroll", 1000, 1400, 0, -100);
        sr.horizontal = false;
        // The content is a full-width band with zero height, anchored at the top of the scroll
        // view.
        sr.content = Band(Rect(sr.transform, "content"), 1, 0);
        lb.scroll = sr.gameObject;
        // The spinner image sits at the centre, over the scroll view.
        lb.spinner = Add<Image>(rt, "spinner");
        return rt.gameObject;
    }

    static GameObject MakeSettings()
    {
        RectTransform rt = Rect(null, "Settings", 900, 900);
        CHSettings s = rt.gameObject.AddComponent<CHSettings>();
        s.shadow = Load("shadow");
        Text(rt, "label", "Settings", true, 350);
        s.sound = MakeOnOff(rt, "sound", "Sound", 150);
        s.vibration = MakeOnOff(rt, "vibration", "Vibration", 0);
        // facebook and close have no action and are left for CHSettings to wire.
        s.facebook = Button(rt, "facebook", null, "Facebook", 0, -200, 500);
        s.close = Button(rt, "close", null, "Close", 0, -350);
        return rt.gameObject;
    }

    static OnOff MakeOnOff(Transform parent, string name, string caption, float y)
    {
        // The caption goes to x -200. The on and off buttons share the spot x 250, each 150 wide,
        // so they overlap.
        RectTransform rt = Rect(parent, name, 800, 100, 0, y);
        Text(rt, "label", caption, true).rectTransform.anchoredPosition = new Vector2(-200, 0);
        OnOff o = rt.gameObject.AddComponent<OnOff>();
        o.on = Button(rt, "on", null, null, 250, 0, 150);
        o.off = Button(rt, "off", null, null, 250, 0, 150);
        return o;
    }

    // A card lies face up in the prefab; its box is the card (0.7 wide, 1 long, thin along z).
    static GameObject MakeCard()
    {
        // A 3D object with no RectTransform; it lies at the rotation Card.faceUpRotation gives.
        GameObject g = new GameObject("Card");
        g.transform.rotation = Card.faceUpRotation();
        g.AddComponent<BoxCollider>().size = new Vector3(0.7f, 1, 0.01f);
        g.AddComponent<Card>();
        // The child is parented with worldPositionStays false, so it keeps a zero local offset and
        // rotation under the card.
        GameObject mesh = new GameObject("mesh");
        mesh.transform.SetParent(g.transform, false);
        mesh.AddComponent<MeshRenderer>();
        return g;
    }

    static GameObject MakeTablePanel()
    {
        RectTransform rt = Rect(null, "TablePanel", 1080, 1200);
        TablePanel t = rt.gameObject.AddComponent<TablePanel>();
        t.image = Add<Image>(rt, "image", 1000, 700, 0, 150);
        t.title = Text(rt, "title", "", false, 550);
        // The price text sits in priceBox, which sits in priceTag; both are 400 by 100 at y -250.
        RectTransform box = Rect(Rect(rt, "priceTag", 400, 100, 0, -250), "priceBox", 400, 100);
        t.price = Text(box, "price");
        // playB and tutorialB share the spot (0, -400).
        t.playB = Button(rt, "playB", null, "Play", 0, -400);
        t.friendsB = Button(rt, "friendsB", null, "Play with Friends", 0, -520, 500);
        t.tutorialB = Button(rt, "tutorialB", null, "Tutorial", 0, -400);
        return rt.gameObject;
    }
}
