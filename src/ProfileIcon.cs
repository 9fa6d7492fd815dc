/*
 * A player's badge: the name (until hideText), the level (after ShowLevel), and the highlight and
 * timer dial that Player drives on its turn. Pressing it (openProfile) opens the player's
 * ProfilePanel on canvas unless noOpen is set.
 */
using UnityEngine;
using UnityEngine.UI;
using TELTATRA;

public class ProfileIcon : MonoBehaviour {
    public Text nameText;
    public Text levelText;
    public GameObject highlight;
    public Dial timer;
    public Canvas canvas;
    public PlayerData playerData;
    public bool noOpen;

    private bool showLevel;

    void Start() {
        highlight.SetActive(false);
        timer.gameObject.SetActive(false);
    }

    // Dealer sets playerData directly, so the texts follow it every frame.
    void Update() {
        nameText.text = playerData != null ? playerData.name : string.Empty;
        levelText.text = playerData != null ? playerData.level + string.Empty : string.Empty;
        levelText.gameObject.SetActive(showLevel);
    }

    public void setPlayerData(PlayerData pd) {
        playerData = pd;
    }

    public void hideText() {
        nameText.gameObject.SetActive(false);
    }

    public void ShowLevel() {
        showLevel = true;
    }

    public void openProfile() {
        if (noOpen || playerData == null) {
            return;
        }
        GameObject prefab = (GameObject)Resources.Load("prefabs/ProfilePanel");
        GameObject g = Instantiate(prefab, canvas.transform);
        g.GetComponent<ProfilePanel>().setPlayerData(playerData);
    }
}
