/*
 * Builds a ranking list inside a ScrollRect, one prefab row per player, each placed at a fixed
 * offset worked out from its rank, so pages can arrive in any order. Picking a tab clears the
 * content, asks Game for the player's rank, then requests a page of scores centred on it. Each
 * results callback adds rows, widens the loaded range minRank..maxRank, sizes the content for the
 * full total and, on the first page only, scrolls to the player. Every frame checkData compares
 * the scroll offset with that range and fetches the page just above or below, while loadingData
 * blocks a second request until results arrive.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TELTATRA;

public class LBRow : MonoBehaviour
{
    public ProfileIcon icon;
    public Text rank, name, score;
    PlayerData pd;
    bool started;

    void Start()
    {
        started = true;
        if (pd != null)
            setPlayerData(pd);
        icon.hideText();
    }

    void Update()
    {
    }

    public void setPlayerData(PlayerData _pd)
    {
        pd = _pd;
        // Before Start only the data is stored. Start calls back here once, so rows given data
        // right after Instantiate still get their labels and icon.
        if (started)
        {
            name.text = pd.name;
            score.text = PlayerData.getCashString(pd.winnings);
            rank.text = pd.rank + ".";
            icon.canvas = Game.game.currentMenu.canvas;
            icon.setPlayerData(pd);
        }
    }
}

public class Leaderboard : MonoBehaviour
{
    public Button homeB, tabGlobal, tabFriends, tabToday;
    public GameObject scroll;
    /// <summary>
    /// yourRank stays -1 until gotRank answers. type is the tab index passed to Game: 0, 1 or 2
    /// from the three tab setters.
    /// </summary>
    int yourRank = -1, type;
    public Image spinner;
    bool scrollToPlayer = true;

    ScrollRect srect;
    RectTransform srt;
    SubMenu sm;

    /// <summary>
    /// The lowest and highest rank that have a row, and the total from the last result. -1 means
    /// nothing is loaded for the current tab.
    /// </summary>
    int minRank = -1,
        maxRank = -1,
        total = -1;

    int pageLimit = 30;
    /// <summary>
    /// Measured lazily by rankToPosition. -1 means not measured yet.
    /// </summary>
    float rowHeight = -1;

    /// <summary>
    /// Starts true, so checkData asks for nothing before the first rank arrives.
    /// </summary>
    bool loadingData = true;

    void Start()
    {
        sm = this.GetComponent<SubMenu>();
        if (spinner != null) spinner.gameObject.SetActive(false);

        srect = scroll.GetComponent<ScrollRect>();
        srt = srect.GetComponent<RectTransform>();
        srect.onValueChanged.AddListener(ScrollChanged);
        homeB.onClick.AddListener(sm.close);

        setGlobalTab();
    }

    float spinnerOffTime;
    void Update()
    {
        checkData();

        if (spinner != null && spinner.IsActive())
        {
            RectTransform rt = spinner.rectTransform;
            rt.Rotate(new Vector3(0, 0, 720 * Time.deltaTime));
        }

        // gotResults sets a 0.5 second delay, so the spinner stays visible briefly after the rows
        // appear.
        if (spinnerOffTime > 0)
        {
            spinnerOffTime -= Time.deltaTime;
            if (spinnerOffTime <= 0)
            {
                spinnerOffTime = 0;
                spinner.gameObject.SetActive(false);
            }
        }
    }

    public void setGlobalTab()
    {
        setTab(0);
        tabGlobal.interactable = false;
    }

    public void setFriendsTab()
    {
        setTab(1);
        tabFriends.interactable = false;
    }

    public void setTodayTab()
    {
        setTab(2);
        tabToday.interactable = false;
    }

    /// <summary>
    /// All three tabs are made clickable here, so each public setter must disable its own tab after
    /// this call.
    /// </summary>
    void setTab(int _type)
    {
        resetTab();
        type = _type;
        Game.game.getRank(gotRank, type);
        tabToday.interactable = true;
        tabFriends.interactable = true;
        tabGlobal.interactable = true;
    }

    void resetTab()
    {
        yourRank = -1;
        minRank = maxRank = -1;
        total = -1;
        scrollToPlayer = true;
        // The content height is zeroed and the old rows are removed, so the next tab starts fresh.
        // Children are copied to a list first, then destroyed.
        Vector2 v = srect.content.sizeDelta;
        v.y = 0;
        srect.content.sizeDelta = v;
        List<Transform> children = new List<Transform>();
        for (int i = 0; i < srect.content.childCount; i++)
            children.Add(srect.content.GetChild(i));
        foreach (Transform t in children)
            Destroy(t.gameObject);
    }

    void gotRank(int rank)
    {
        Debug.Log("Rank: " + rank + " Type: " + type);

        yourRank = rank;
        // start is a zero-based offset that puts the player mid-page. Rank 40 gives max(1, 25) - 1
        // = 24; rank 5 gives 0, the top of the list.
        int midPoint = pageLimit / 2;
        int start = Mathf.Max(1, rank - midPoint) - 1;
        loadData(start);
    }

    void loadData(int start)
    {
        loadingData = true;
        spinner.gameObject.SetActive(true);
        // A page that comes back after the tab has changed is dropped.
        int tab = type;
        Game.game.getHighscores((list, count) => { if (tab == type) gotResults(list, count); }, type, start, pageLimit);
    }

    void gotResults(List<PlayerData> list, int _total)
    {
        RectTransform rf = null;
        total = _total;

        int min = minRank;
        int max = maxRank;

        foreach (PlayerData pd in list)
        {
            pd.blockAddFriend = true;
            // Stops at the first rank already inside the loaded range, so an overlapping page adds
            // only the rows before it.
            if (pd.rank >= min && pd.rank < max && min >= 0)
                break;
            rf = createRow(pd);
            rf.anchoredPosition = rankToPosition(pd.rank);

            if (minRank < 0 || pd.rank < minRank)
                minRank = pd.rank;
            if (maxRank < 0 || pd.rank > maxRank)
                maxRank = pd.rank;
        }

        if (total > 0)
        {
            Vector2 v = srect.content.sizeDelta;
            // Covers every rank, not only the loaded ones. rankToPosition(total + 1) is -rowHeight
            // * total, so 200 players with 100-unit rows give 20000.
            v.y = Mathf.Abs(rankToPosition(total + 1).y);
            srect.content.sizeDelta = v;
        }

        if (scrollToPlayer)
        {
            scrollToPlayer = false;

            if (yourRank >= 0 && rf != null)
            {
                Vector2 v = rankToPosition(yourRank);
                v.y = Mathf.Abs(v.y);
                float f = 0;
                // A vertical normalizedPosition of 1 is the top, hence 1 - f. With content 20000,
                // viewport 1000 and rank 96, the offset is 9500 of 19000 scrollable, which gives
                // 0.5.
                float height = srect.content.sizeDelta.y - srt.rect.height;
                if (height > 0)
                {
                    v.y = Mathf.Max(0, Mathf.Min(v.y, height));
                    f = (v.y) / height;
                    f = 1 - f;
                }
                srect.normalizedPosition = new Vector2(0, f);
            }
        }
        loadingData = false;
        spinnerOffTime = 0.5f;
    }

    RectTransform createRow(PlayerData pd = null)
    {
        GameObject r = Resources.Load<GameObject>("prefabs/LBRow");
        GameObject go = Instantiate(r, srect.content);
        LBRow row = go.GetComponent<LBRow>();

        if (pd != null)
            row.setPlayerData(pd);

        return row.GetComponent<RectTransform>();
    }

    /// <summary>
    /// Rank 1 sits at y 0 and each later rank one rowHeight lower. The first call builds a blank
    /// row and destroys it just to learn the height.
    /// </summary>
    Vector2 rankToPosition(int rank)
    {
        if (rowHeight < 0)
        {
            RectTransform rf = createRow(null);
            rowHeight = rf.rect.height;
            Destroy(rf.gameObject);
        }

        return new Vector2(0, -rowHeight * (rank - 1));
    }

    void checkData()
    {
        if (loadingData) return;

        if (minRank < 0) return;

        // The y value grows as the list scrolls down. minY is the top of the first loaded row.
        // maxY is rowHeight * maxRank minus the viewport height, the point where the bottom of the
        // last loaded row comes into view.
        float y = srect.content.anchoredPosition.y;
        float minY = Mathf.Abs(rankToPosition(minRank).y);
        float maxY = Mathf.Abs(rankToPosition(maxRank).y - rowHeight) - srt.rect.height;

        if (y > maxY)
        {
            if (total >= 0 && maxRank >= total) return;
            // Offset maxRank is the rank after the last loaded one, because offsets are
            // zero-based.
            loadData(maxRank);
        }
        else if (y < minY)
        {
            if (minRank <= 1) return;
            // Requests the page just above. minRank 100 gives offset 69, so ranks from 70, and
            // gotResults stops at rank 100; minRank 20 clamps to 0.
            loadData(Mathf.Max(0, (minRank - pageLimit) - 1));
        }
    }

    void ScrollChanged(Vector2 scroll)
    {
    }
}
