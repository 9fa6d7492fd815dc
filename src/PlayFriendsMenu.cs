/*
 * Drives a lobby screen for a game at a chosen stake: it shows the joined players in fixed icon
 * slots, lists the user's friends as rows below them, and relays chat. Start puts the local player
 * in slot 0 and builds the friend list. Each frame, Update queries the joined players when the
 * Game flag or the first-frame flag is set, and it rebuilds or just refreshes the friend rows when
 * the friends data's timestamps differ from the copies taken at the last rebuild. The static
 * currentMenu lets rejectedInvite and receivedChatMessage reach the live menu. The first join
 * query uses gid, which stays -1 until setStake assigns it.
 */
using TELTATRA;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PlayFriendsMenu : MonoBehaviour {

    /// <summary>
    /// Set in Start and cleared in OnDestroy only by the same menu, so the static entry points do
    /// nothing while no menu exists.
    /// </summary>
    public static PlayFriendsMenu currentMenu;

    public Text title, stakeT;
    /// <summary>
    /// Slot 0 is the local player; setFriends fills slots 1 onward with the other joined players in
    /// list order.
    /// </summary>
    public ProfileIcon[] icons;
    public Button backB, playB, fbB;
    public RectTransform fContent;
    public int gid = -1;
    public GameObject waitingOnHost;
    /// <summary>
    /// Copies of friendsData.updated and onlineUpdated taken by refreshAllFriends; Update compares
    /// against them to detect new data.
    /// </summary>
    private DateTime fupdated, oupdated;
    public ScrollRect chatScroll;
    public Text chatHistory;
    public InputField chatInput;

    /// <summary>
    /// Forces one join query on the first Update even when the Game flag is not set.
    /// </summary>
    private bool firstRefresh = true;
    /// <summary>
    /// Player ids that declined an invite, kept for the menu's lifetime and reapplied on every row
    /// refresh because rows can be destroyed and rebuilt.
    /// </summary>
    private List<int> rejected = new List<int>();

    public int stake;
    public bool isHost;

    private SubMenu subMenu;

	// Use this for initialization
	void Start () {
        currentMenu = this;
        subMenu = GetComponent<SubMenu>();
        backB.onClick.AddListener(Back);
        playB.onClick.AddListener(Play);
        fbB.onClick.AddListener(logInToFB);

        // The play button and the waiting banner are always shown one at a time; setAsHost and
        // setNotAsHost keep this pairing.
        playB.gameObject.SetActive(isHost);
        waitingOnHost.SetActive(!isHost);
        if (Game.game.currentMenu != null)
        {
            foreach (ProfileIcon icon in icons)
            {
                icon.canvas = Game.game.currentMenu.canvas;
            }
        }

        icons[0].setPlayerData(Game.game.gameData);

        refreshAllFriends();

        if (Game.game.isLoggedInToFB())
        {
            fbB.gameObject.SetActive(false);
        }
	}

    private void OnDestroy()
    {
        if (currentMenu == this)
        {
            currentMenu = null;
        }
    }
    // Update is called once per frame
    void Update() {
        // Once the SubMenu is closing, no polling or row rebuilding happens.
        if (subMenu.isClosing) return;

        if (Game.game.refreshGameFriends || firstRefresh)
        {
            Game.game.refreshGameFriends = false;
            firstRefresh = false;
            refreshFriends();
        }

        if (Game.game.friendsData != null)
        {
            // A new updated stamp means the friend set changed, so rows are rebuilt; a new
            // onlineUpdated stamp only refreshes the existing rows.
            if (Game.game.friendsData.updated.CompareTo(fupdated) != 0)
            {
                refreshAllFriends();
            }

            if (Game.game.friendsData.onlineUpdated.CompareTo(oupdated) != 0)
            {
                refreshFriendRows();
            }
        }

        if (fbB.gameObject.activeInHierarchy && Game.game.isLoggedInToFB())
        {
            fbB.gameObject.SetActive(false);
        }
	}

    private void Back()
    {
        Game.game.leaveGame();
        SubMenu subMenu = GetComponent<SubMenu>();
        subMenu.close();
    }

    private void Play()
    {
        Game.game.postPlayGame();
    }

    public void setStake(int stake, int gid)
    {
        string stakeName = Game.game.getTableName(stake);

        this.stake = stake;
        this.gid = gid;

        title.text = stakeName + " - ";
        stakeT.text = PlayerData.getCashString(stake);
    }

    public void setAsHost()
    {
        isHost = true;
        playB.interactable = true;
        playB.gameObject.SetActive(true);
        waitingOnHost.SetActive(false);
    }

    public void setNotAsHost()
    {
        isHost = false;
        playB.interactable = false;
        playB.gameObject.SetActive(false);
        waitingOnHost.SetActive(true);
    }

    public void refreshFriends()
    {
        Game.game.whoHasJoinedGame(gid, setFriends);
    }

    private void setFriends(List<PlayerData> list)
    {
        // Stays true only if no joined player other than the local one is found, such as an empty
        // list or one holding only the local pid; this client then takes the host role.
        bool amHost = true;
        int i = 1;

        // Slots 1 onward are cleared first so that players who left are not left on screen.
        for (i = 1; i < icons.Length; i++)
        {
            icons[i].setPlayerData(null);
        }

        i = 1;
        foreach (PlayerData pd in list)
        {
            if (pd.pid == Game.game.gameData.pid) continue;

            icons[i].setPlayerData(pd);

            ++i;
            amHost = false;
            // Players beyond the icon count are dropped; with 4 icons, at most 3 other players are
            // shown.
            if (i >= icons.Length) break;
        }

        // Rebuilding the list lets addFriend leave out friends who now sit in an icon.
        refreshAllFriends();
        if (amHost)
        {
            setAsHost();
        }
    }
    public void refreshAllFriends()
    {
        // With no data, the timestamps stay unchanged; once data arrives, its stamps differ from
        // the stored ones and Update triggers a rebuild.
        if (Game.game.friendsData == null) return;

        fupdated = Game.game.friendsData.updated;
        oupdated = Game.game.friendsData.onlineUpdated;

        foreach (Transform child in fContent.transform)
        {
            Destroy(child.gameObject);
        }
        List<PlayerData> friends = Game.game.friendsData.friends;

        // Sorts the shared friends list in place, online friends before offline ones and each
        // group by name.
        friends.Sort(sortOnlineFriends);
        for (int i = 0; i < friends.Count; i++)
        {
            PlayerData friend = friends[i];
            addFriend(friend);
        }
    }

    /// <summary>
    /// Comparison for List.Sort. When the online states are equal it compares names; otherwise the
    /// online player comes first, so online "Zed" against offline "Amy" returns -1.
    /// </summary>
    private int sortOnlineFriends(PlayerData pd1, PlayerData pd2)
    {
        if (pd1.online == pd2.online)
        {
            return pd1.name.CompareTo(pd2.name);
        }

        if (pd1.online) return -1;
        if (pd2.online) return 1;
        return 0;
    }

    private void addFriend(PlayerData friend)
    {
        // A friend who is already seated in a profile icon gets no row.
        foreach (ProfileIcon icon in icons)
        {
            if (icon.playerData != null && icon.playerData.pid == friend.pid)
            { // aready have this friend
                return;
            }
        }

        GameObject row = (GameObject)Resources.Load("prefabs/FriendRow");
        GameObject fRow = Instantiate(row, fContent.transform);
        FriendRow frow = fRow.GetComponent<FriendRow>();
        frow.setPlayer(friend);
    }

    private void refreshFriendRows()
    {
        foreach (Transform trans in fContent.transform)
        {
            FriendRow row = trans.GetComponent<FriendRow>();
            if (row != null)
            {
                PlayerData curFriend = row.player;

                // Rows for players who declined are marked first, then every row is refreshed with
                // its current data.
                foreach (int pid in rejected)
                {
                    if (pid == curFriend.pid)
                    {
                        row.rejected();
                        break;
                    }
                }
               
                row.refresh();
            }
        }
    }
    private void gotRejectInviteFrom(int pid)
    {
        rejected.Add(pid);

        refreshFriendRows();
    }

    /// <summary>
    /// Entry point for invite rejections; it is ignored when no menu is open.
    /// </summary>
    public static void rejectedInvite(int pid)
    {
        if (currentMenu != null)
        {
            currentMenu.gotRejectInviteFrom(pid);
        }
    }

    public static void receivedChatMessage(string from, string message)
    {
        if (currentMenu != null)
        {
            currentMenu.gotMessage(from, message);
        }
    }

    public void sendMsg()
    {
        string curTxt = chatInput.text;
        // The input is cleared before the message is echoed locally as the user's own and then
        // sent.
        chatInput.text = string.Empty;

        gotMessage(Game.game.gameData.name, curTxt, true);
        Game.game.sendChatMessage(curTxt);
    }
    private void gotMessage(string from, string msg, bool isYou = false)
    {
        // Null or empty text adds nothing, but the view still scrolls to the bottom.
        if (msg != null && msg.Length > 0)
        {
            // Rich-text markup puts the sender's name in bold, larger text on its own line; the
            // user's own messages are also wrapped in a colour tag.
            msg = "<b><size=25>" + from + ":\n</size></b> " + msg;
            
            if (isYou)
            {
                msg = "<color=#0B4096>" + msg + "</color>";
            }

            // A newline separates entries, and none is added before the first entry.
            if (chatHistory.text.Length > 0)
            {
                chatHistory.text += "\n";
            }
            chatHistory.text += msg;    
        }
        // Canvases are updated first so that the scroll position 0, which is the bottom, applies
        // to the new content height.
        Canvas.ForceUpdateCanvases();
        chatScroll.verticalNormalizedPosition = 0f;
    }
    private void logInToFB()
    {
        Game.game.signInToFB();
    }

}
