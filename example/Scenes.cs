// Plays the engine's part: the game's three scenes, built in code as the editor would have saved
// them, with the fields that the scripts read set before their Awake (as serialized fields are).
using UnityEngine;
using UnityEngine.UI;
using TELTATRA;
using static Ui;

/// <summary>
/// Each builder makes its scene's objects from nothing and fills the script fields right after
/// AddComponent.
/// </summary>
static class Scenes
{
    public static void Register()
    {
        Engine.RegisterScene("Scenes/MainMenu", MainMenu);
        Engine.RegisterScene("Scenes/Game", GameTable);
        Engine.RegisterScene("Scenes/Test", TestResults);
    }

    static void MainMenu()
    {
        Canvas canvas = Canvas();
        RectTransform mm = Fill(Rect(canvas.transform, "MainMenu"));
        mm.gameObject.AddComponent<SubMenu>();
        Menu m = mm.gameObject.AddComponent<Menu>();
        m.canvas = canvas;
        // The field holds the TablePanel prefab as Load returns it; Menu makes its own copies.
        m.tablePanel = Prefabs.Load("TablePanel");
        m.playerIcon = Icon(mm, "playerIcon", -400, 720);
        m.nameLabel = Tmp(mm, "nameLabel", 720);
        Button(mm, "editName", m.editName, "Change Name", 380, 720);
        // A full-width band 1200 high, centred vertically, that scrolls only sideways.
        RectTransform sr = Band(Rect(mm, "scroll"), 0.5f, 1200);
        ScrollRect scroll = sr.gameObject.AddComponent<ScrollRect>();
        scroll.vertical = false;
        sr.gameObject.AddComponent<Scroller>();
        // The content is 1080 wide per stake and pinned at its left middle. With three stakes it
        // would be 3240 wide.
        scroll.content = Pin(Rect(sr, "scrollPanel", 1080 * Game.stakes.Length, 1200), 0, 0.5f);
        m.scroll = sr;
        m.scrollPanel = scroll.content;
        Button(mm, "openShop", m.openShop, "Shop", -400, -750);
        Button(mm, "openLeaderboard", m.openLeaderboard, "Leaderboard", -130, -750);
        Button(mm, "openSettings", m.openSettings, "Settings", 130, -750);
        Button(mm, "openHelp", m.openHelp, "Help", 400, -750);
        Button showAd = Button(mm, "showAd", m.showAd, "Watch Ad", 0, -870, 400);
        // The label sits 70 above the button's centre, as a child of the button.
        m.adIndicator = Text(showAd.transform, "adIndicator", "Free Cash", true, 70).gameObject;
        // The edit panel is left active here; Menu decides when to show it.
        RectTransform ep = Rect(mm, "editPanel", 1000, 400);
        m.editPanel = ep.gameObject;
        m.nameEditF = Add<InputField>(ep, "nameEditF", 800, 100, 0, 80);
        Button(ep, "changeName", m.changeName, "Save", 0, -100);
        m.spinner = Add<Image>(mm, "spinner").gameObject.AddComponent<Animator>();
        // The status bar is added after MainMenu under the same canvas, so it is drawn on top.
        StatusBar(canvas.transform);
    }

    // The top bar with the player's cash, level and level bar (UIPanel).
    static void StatusBar(Transform canvas)
    {
        // A full-width band 150 high, at the top of the canvas.
        RectTransform rt = Band(Rect(canvas, "UIPanel"), 1, 150);
        UIPanel p = rt.gameObject.AddComponent<UIPanel>();
        p.cash = Tmp(rt, "cash");
        p.cash.rectTransform.anchoredPosition = new Vector2(300, -50);
        p.level = Tmp(rt, "level");
        p.level.rectTransform.anchoredPosition = new Vector2(700, -50);
        RectTransform bg = Rect(rt, "levelBar", 400, 30, 700, -110);
        // The bar is pinned to its background's left middle and starts 0 wide. PrintScreen reads
        // its width against the 400 wide background.
        p.bar = Pin(Rect(bg, "bar", 0, 30), 0, 0.5f);
    }

    static void GameTable()
    {
        GameObject cam = new GameObject("Main Camera");
        // The tag is what lets Camera.main, and so PrintScreen's card list, find this camera.
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        cam.transform.position = new Vector3(0, 10, 0);
        // Placed 10 above the table and turned 90° about x, so it looks straight down.
        cam.transform.rotation = Quaternion.Euler(90, 0, 0);
        GameObject table = new GameObject("table");
        table.AddComponent<MeshRenderer>();
        GameObject[] pads = new GameObject[4];
        for (int i = 0; i < 4; i++)
        {
            pads[i] = new GameObject("pad" + i);
            pads[i].AddComponent<MeshRenderer>();
            // The four pads start at the same spot, just above the table.
            pads[i].transform.position = new Vector3(0, 0.01f, 0);
        }

        Canvas canvas = Canvas();
        Transform c = canvas.transform;
        StatusBar(c);
        Dealer d = Fill(Rect(c, "Dealer")).gameObject.AddComponent<Dealer>();
        d.card = Prefabs.Load("Card");
        d.canvas = canvas;
        d.table = table.transform;
        d.pads = pads;
        d.debugText = Text(c, "debugText", "", false, -700);
        d.gameText = Text(c, "gameText", "", false, 300);
        d.doneB = Button(c, "doneB", null, "Done", 0, -500);
        // The pick buttons, like the pointer, are pinned at the bottom left and start hidden.
        d.pick1B = PickButton(c, "pick1B");
        d.pick2B = PickButton(c, "pick2B");
        d.pick3B = PickButton(c, "pick3B");
        d.doneB.gameObject.SetActive(false);
        d.pointer = Pin(Add<Image>(c, "pointer").rectTransform, 0, 0);
        d.pointer.gameObject.SetActive(false);
        // The tutorial box stays hidden until the Dealer shows it. Its OK button is wired to
        // closeTutorialMessage.
        RectTransform tut = Rect(c, "tutorial", 1000, 450, 0, 200);
        tut.gameObject.AddComponent<Animator>();
        RectTransform box = Rect(tut, "tutorialBox", 1000, 400);
        box.gameObject.AddComponent<HorizontalLayoutGroup>();
        d.tutorialText = Text(box, "tutorialText");
        Button(tut, "closeTutorialMessage", d.closeTutorialMessage, "OK", 0, -200);
        d.tutorial = tut.gameObject;
        d.tutorial.SetActive(false);
        d.results = Results(c);
    }

    static Button PickButton(Transform canvas, string name)
    {
        Button b = Button(canvas, name, null, "Pick Up");
        Pin(b.GetComponent<RectTransform>(), 0, 0);
        b.gameObject.SetActive(false);
        return b;
    }

    /// <summary>
    /// The game table and the test scene share this panel. It starts hidden.
    /// </summary>
    static ResultsPanel Results(Transform canvas)
    {
        RectTransform rt = Rect(canvas, "results", 900, 1200);
        ResultsPanel r = rt.gameObject.AddComponent<ResultsPanel>();
        Text(rt, "label", "Results", true, 500);
        r.placeText = Text(rt, "placeText", "", false, 380);
        r.names = new Text[4];
        r.winnings = new Text[4];
        for (int i = 0; i < 4; i++)
        {
            // Row i sits at y 200 - 120i, which gives 200, 80, -40 and -160. Each row's name and
            // winnings share one spot.
            r.names[i] = Text(rt, "names", "", false, 200 - 120 * i);
            r.winnings[i] = Text(rt, "winnings", "", false, 200 - 120 * i);
        }
        r.exit = Button(rt, "exit", null, "Exit", 0, -480);
        rt.gameObject.SetActive(false);
        return r;
    }

    static void TestResults()
    {
        Canvas canvas = Canvas();
        Test t = Rect(canvas.transform, "Test").gameObject.AddComponent<Test>();
        // The results panel is built under the Test object itself, not beside it.
        t.rpanel = Results(t.transform);
    }
}
