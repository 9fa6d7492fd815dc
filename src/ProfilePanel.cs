/*
 * A popup with a player's name, level, cash, winnings and stats. Its add-friend button sends a
 * friend request; it is hidden for the player himself, for rows that block it (leaderboard) and
 * for players who are friends already.
 */
using UnityEngine;
using UnityEngine.UI;
using TELTATRA;

public class ProfilePanel : Popup {
    public Text nameText;
    public Text levelText;
    public Text cashText;
    public Text winningsText;
    public Text gamesText;
    public Text biggestWinText;
    public Text tableText;
    public Text[] placeTexts;
    public Button addFriendB;

    private PlayerData player;

    public void setPlayerData(PlayerData pd) {
        player = pd;
        nameText.text = pd.name;
        levelText.text = pd.level + string.Empty;
        cashText.text = pd.getCashString();
        winningsText.text = PlayerData.getCashString(pd.winnings);
        gamesText.text = pd.gamesPlayed + string.Empty;
        biggestWinText.text = PlayerData.getCashString(pd.biggestWin);
        tableText.text = Game.game.getTableName(pd.highestLeague);
        for (int i = 0; i < placeTexts.Length; i++) {
            placeTexts[i].text = pd.places[i] + string.Empty;
        }
        FriendsData fd = Game.game.friendsData;
        bool isFriend = fd != null && fd.isFriend(pd);
        addFriendB.gameObject.SetActive(pd.pid != Game.game.gameData.pid && !pd.blockAddFriend && !isFriend);
    }

    public void addFriend() {
        Game.game.sendFriendRequest(player);
        addFriendB.gameObject.SetActive(false);
    }
}
