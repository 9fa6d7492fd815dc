// Plays the engine's part: starts the game as the player app would (prefs, device id, portrait
// screen, first scene), runs frames in real time and turns typed lines (read on a thread of their
// own) into clicks, touches and keys between frames; `screen` prints what is on screen.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Runs the game in one thread. Typed lines are queued, and the main loop takes all waiting lines,
/// runs them, then runs one frame, until the engine asks to quit or the input ends.
/// </summary>
static class Program
{
    /// <summary>
    /// Filled by the reader thread and emptied only by the main loop between frames.
    /// </summary>
    static readonly BlockingCollection<string> lines = new BlockingCollection<string>();
    static readonly Stopwatch clock = Stopwatch.StartNew();
    /// <summary>
    /// The clock time, in seconds, at the last Frame. Frame also moves it forward while paused.
    /// </summary>
    static double last;
    /// <summary>
    /// Set by "pause". Frame still sleeps and moves last forward, but runs no Engine.Frame.
    /// </summary>
    static bool paused;
    // Tests run the game's clock faster than the wall clock: HOST_SPEED frames a tick (1 when unset).
    static readonly int speed = int.Parse(Environment.GetEnvironmentVariable("HOST_SPEED") ?? "1");

    static void Main(string[] args)
    {
        // Arguments: server URL, device id, and an optional scene path.
        if (args.Length < 2)
        {
            Console.WriteLine("usage: SERVER_URL DEVICE_ID [SCENE]");
            return;
        }
        // With the invariant culture, numbers parse and print the same way on every machine.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;
        // The device id and the prefs are set before the first scene loads, so its scripts can
        // read them.
        Engine.SetDeviceId(args[1]);
        PlayerPrefs.SetString("server", args[0]);
        PlayerPrefs.SetString("version", Application.version);
        // The screen matches the CanvasScaler's reference of 1080 by 1920, so canvas units and the
        // coordinates that tap and drag take line up.
        Engine.SetScreen(1080, 1920);
        // Registration must come before LoadScene, because the scene builders call Prefabs.Load.
        Prefabs.Register();
        Scenes.Register();
        Engine.LoadScene(args.Length > 2 ? args[2] : "Scenes/MainMenu");

        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            // After end of input the collection is marked complete. IsCompleted turns true once
            // the last lines are taken.
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        // Frames run even when no line is waiting, so the game keeps going in real time.
        while (!Engine.quitRequested && !lines.IsCompleted)
        {
            while (!Engine.quitRequested && lines.TryTake(out string line)) Command(line);
            Frame();
        }
        Quit();
    }

    // One frame about 1/30 s after the last, with the real time since then (at most 1/3 s, as
    // Unity caps it); none while paused.
    static void Frame()
    {
        // Frames are spaced about 1/30 s apart. If the last frame was at 1.000 s and it is now
        // 1.010 s, the loop sleeps about 0.023 s.
        double wait = last + 1 / 30.0 - clock.Elapsed.TotalSeconds;
        if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
        double now = clock.Elapsed.TotalSeconds;
        // dt is the real gap, capped at 1/3 s. A 0.5 s gap gives 0.333.
        float dt = (float)Math.Min(now - last, 1 / 3.0);
        last = now;
        // With HOST_SPEED 4, each tick runs four engine frames with the same dt.
        for (int i = 0; i < speed && !paused; i++) Engine.Frame(dt);
    }

    /// <summary>
    /// Runs frames until the wall-clock time passes. Lines typed meanwhile wait in the queue until
    /// it returns.
    /// </summary>
    static void Wait(double seconds)
    {
        double end = clock.Elapsed.TotalSeconds + seconds;
        while (clock.Elapsed.TotalSeconds < end && !Engine.quitRequested) Frame();
    }

    static void Quit()
    {
        Engine.Quit();
        Thread.Sleep(300); // lets the last posts (offline) go out
        Environment.Exit(0);
    }

    static void Command(string line)
    {
        // A missing word, such as "click" without a name, raises IndexOutOfRangeException. The
        // catch below reports it.
        string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) return;
        try
        {
            switch (w[0])
            {
                // click NAME [N]: N counts from 1 in draw order, and leaving it out means the
                // topmost interactable button.
                case "click": Click(w[1], w.Length > 2 ? int.Parse(w[2]) : 0); break;
                // The text is the rest of the line after the second word. For "type nameEditF Bob
                // Smith" it is "Bob Smith".
                case "type": Type(w[1], w.Length > 2 ? line.Trim().Split(' ', 3)[2] : ""); break;
                case "key":
                    if (w[1] != "escape") throw new Exception("the only key is escape");
                    Engine.PressKey(KeyCode.Escape);
                    // One frame runs right away so the game sees the key.
                    Frame();
                    break;
                // A tap is a touch with no steps between press and release.
                case "tap": Touch(F(w[1]), F(w[2]), F(w[1]), F(w[2]), 0); break;
                case "drag": Touch(F(w[1]), F(w[2]), F(w[3]), F(w[4]), 10); break;
                case "scroll":
                    ScrollRect sr = Find<ScrollRect>(w[1]);
                    // scroll NAME X Y. Y is parsed only for a vertical ScrollRect, but it must be
                    // given then.
                    if (sr.horizontal) sr.horizontalNormalizedPosition = F(w[2]);
                    if (sr.vertical) sr.verticalNormalizedPosition = F(w[3]);
                    break;
                case "pause":
                    // Pause stops the engine before the flag is set, and resume clears the flag
                    // before the engine restarts.
                    Engine.Pause(true);
                    paused = true;
                    break;
                case "resume":
                    paused = false;
                    Engine.Pause(false);
                    break;
                case "wait": Wait(F(w[1])); break;
                case "screen": PrintScreen(); break;
                case "quit":
                    // Quit exits the process, so this is the only place a quit line gets its ">
                    // done".
                    Console.WriteLine("> done " + line);
                    Quit();
                    break;
                default: Console.WriteLine("! unknown line: " + line); break;
            }
        }
        catch (Exception e)
        {
            // A failing line prints its error and still gets "> done", so whatever feeds the input
            // can wait for every line's "> done".
            Console.WriteLine("! " + e.Message);
        }
        Console.WriteLine("> done " + line);
    }

    /// <summary>
    /// Parsing takes "." as the decimal mark whatever the system culture is.
    /// </summary>
    static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    // Mouse button 0 pressed at the first point, moved to the second over some frames, let go there.
    static void Touch(float x1, float y1, float x2, float y2, int steps)
    {
        // With 10 steps from (0, 0) to (100, 0), the pointer moves to x 10, 20, ... 100, one frame
        // each, then the release comes at x 100.
        Engine.SetMouse(x1, y1, true);
        Frame();
        for (int i = 1; i <= steps; i++)
        {
            Engine.SetMouse(x1 + (x2 - x1) * i / steps, y1 + (y2 - y1) * i / steps, true);
            Frame();
        }
        Engine.SetMouse(x2, y2, false);
        Frame();
    }

    static void Click(string name, int n)
    {
        List<Button> all = Active<Button>(name);
        // With N, the button is taken even if it is not interactable and is then refused. Without
        // N, FindLast picks the last interactable one, which is the topmost.
        Button b = n > 0 ? (n <= all.Count ? all[n - 1] : null) : all.FindLast(x => x.interactable);
        if (b == null || !b.interactable) throw new Exception("no active, interactable button " + name + (n > 0 ? " " + n : ""));
        b.onClick.Invoke();
    }

    static void Type(string name, string text)
    {
        // Sets the text of the topmost matching input field directly.
        Find<InputField>(name).text = text;
    }

    // The one drawn on top of the active, enabled components of that type on objects of that name.
    static T Find<T>(string name) where T : Behaviour
    {
        List<T> all = Active<T>(name);
        if (all.Count == 0) throw new Exception("no active " + typeof(T).Name + " " + name);
        // The last in draw order is the one drawn on top.
        return all[all.Count - 1];
    }

    static List<T> Active<T>(string name) where T : Behaviour
    {
        List<T> list = new List<T>();
        foreach (GameObject g in Drawn())
        {
            T c = g.GetComponent<T>();
            // A null name matches every object. Name drops "(Clone)", so the instance of a prefab
            // matches its prefab's name.
            if (c != null && c.enabled && (name == null || Name(g) == name)) list.Add(c);
        }
        return list;
    }

    // Active objects in draw order: roots in creation order, each before its children in sibling order.
    static List<GameObject> Drawn()
    {
        List<GameObject> list = new List<GameObject>();
        foreach (GameObject r in Engine.Roots()) Walk(r.transform, list);
        return list;
    }

    static void Walk(Transform t, List<GameObject> list)
    {
        // Stopping here skips the whole subtree, so objects under an inactive parent are never
        // listed.
        if (!t.gameObject.activeSelf) return;
        list.Add(t.gameObject);
        foreach (Transform k in t) Walk(k, list);
    }

    static string At(Vector3 p) => " " + Mathf.RoundToInt(p.x) + " " + Mathf.RoundToInt(p.y);

    static string Name(GameObject g) => g.name.Replace("(Clone)", "");

    static void PrintScreen()
    {
        foreach (GameObject g in Drawn())
        {
            Text t = g.GetComponent<Text>();
            TMP_Text tmp = g.GetComponent<TMP_Text>();
            InputField f = g.GetComponent<InputField>();
            // When an object has both, the Text wins over the TMP text. Empty or missing text
            // prints nothing.
            string s = t != null && t.enabled ? t.text : tmp != null && tmp.enabled ? tmp.text : null;
            // Newlines are escaped so each item stays on one output line.
            if (!string.IsNullOrEmpty(s)) Console.WriteLine("text " + Name(g) + ": " + s.Replace("\n", "\\n"));
            if (f != null && f.enabled) Console.WriteLine("input " + Name(g) + ": " + f.text);
            Emoji e = g.GetComponent<Emoji>();
            if (e != null || Name(g) == "pointer") Console.WriteLine((e != null ? "emoji " + e.emoji : "pointer") + At(g.transform.position));
            UIPanel u = g.GetComponent<UIPanel>();
            // The bar's width as a share of its background minus 3. A bar 198.5 wide on a 400 wide
            // background prints 100 × 198.5 / 397 = 50%.
            if (u != null && u.enabled) Console.WriteLine("bar " + Name(g) + ": " + Mathf.RoundToInt(100 * u.bar.rect.width / (((RectTransform)u.bar.parent).rect.width - 3)) + "%");
        }
        List<Button> buttons = Active<Button>(null);
        foreach (Button b in buttons)
        {
            string name = Name(b.gameObject);
            List<Button> same = buttons.FindAll(x => Name(x.gameObject) == name);
            // The number printed for repeated names counts in the same order that "click NAME N"
            // uses.
            Console.WriteLine("button " + name + (same.Count > 1 ? " " + (same.IndexOf(b) + 1) : "") + (b.interactable ? "" : " (not interactable)"));
        }
        Camera cam = Camera.main;
        // Only a scene with a camera tagged MainCamera gets its cards listed.
        if (cam == null) return;
        foreach (Card c in Active<Card>(null))
        {
            // A card counts as face up when its local forward axis points upward in the world.
            bool up = (c.transform.rotation * Vector3.forward).y > 0;
            Console.WriteLine("card " + c.cardType + (up ? " up" : " down") + At(cam.WorldToScreenPoint(c.transform.position)));
        }
    }
}
