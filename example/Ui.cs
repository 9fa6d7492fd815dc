// Plays the engine's part: the editor's UI objects (rect, text, button, canvas...) built in code
// for the scene and prefab builders, each GameObject named after the field that holds it.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

static class Ui
{
    public static RectTransform Rect(Transform parent, string name, float w = 100, float h = 100, float x = 0, float y = 0)
    {
        RectTransform rt = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        if (parent != null) rt.SetParent(parent, false);
        rt.sizeDelta = new Vector2(w, h);
        rt.anchoredPosition = new Vector2(x, y);
        return rt;
    }

    public static T Add<T>(Transform parent, string name, float w = 100, float h = 100, float x = 0, float y = 0) where T : Component
    {
        return Rect(parent, name, w, h, x, y).gameObject.AddComponent<T>();
    }

    public static RectTransform Fill(RectTransform rt)
    {
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.sizeDelta = Vector2.zero;
        return rt;
    }

    // A full-width band h high whose anchors and pivot sit at height ay of the parent (1 is the top).
    public static RectTransform Band(RectTransform rt, float ay, float h)
    {
        rt.anchorMin = rt.pivot = new Vector2(0, ay);
        rt.anchorMax = new Vector2(1, ay);
        rt.sizeDelta = new Vector2(0, h);
        return rt;
    }

    // Anchors and pivot at one point of the parent: (0,0) bottom left, (0.5,1) top centre.
    public static RectTransform Pin(RectTransform rt, float ax, float ay)
    {
        rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(ax, ay);
        return rt;
    }

    public static Text Text(Transform parent, string name, string text = "", bool translate = false, float y = 0)
    {
        Text t = Add<Text>(parent, name, 800, 80, 0, y);
        t.text = text;
        if (translate) t.gameObject.AddComponent<TextTranslator>();
        return t;
    }

    public static TMP_Text Tmp(Transform parent, string name, float y = 0)
    {
        return Add<TextMeshProUGUI>(parent, name, 800, 80, 0, y);
    }

    // A button with the sound the game's buttons carry and an optional translated label.
    public static Button Button(Transform parent, string name, UnityAction action = null, string label = null, float x = 0, float y = 0, float w = 300, float h = 100)
    {
        Image img = Add<Image>(parent, name, w, h, x, y);
        Button b = img.gameObject.AddComponent<Button>();
        img.gameObject.AddComponent<ButtonSound>();
        if (action != null) b.onClick.AddListener(action);
        if (label != null) Text(b.transform, "label", label, true);
        return b;
    }

    public static Canvas Canvas()
    {
        GameObject g = new GameObject("Canvas", typeof(RectTransform));
        CanvasScaler cs = g.AddComponent<CanvasScaler>();
        cs.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        cs.referenceResolution = new Vector2(1080, 1920);
        cs.matchWidthOrHeight = 0.5f;
        return g.AddComponent<Canvas>();
    }

    // A player's badge (the ProfileIcon prefab, also placed in scenes and other prefabs).
    public static ProfileIcon Icon(Transform parent, string name, float x = 0, float y = 0)
    {
        Image pic = Add<Image>(parent, name, 160, 160, x, y);
        ProfileIcon icon = pic.gameObject.AddComponent<ProfileIcon>();
        icon.highlight = Add<Image>(pic.transform, "highlight", 180, 180).gameObject;
        Image timer = Add<Image>(pic.transform, "timer", 160, 160);
        icon.timer = timer.gameObject.AddComponent<Dial>();
        icon.nameText = Text(pic.transform, "nameText", "", false, -110);
        icon.levelText = Text(pic.transform, "levelText", "", false, 60);
        Button(pic.transform, "openProfile", icon.openProfile, null, 0, 0, 160, 160);
        return icon;
    }
}
