/*
 * The end of a game: one row per player in the order they finished (name and winnings) and the
 * player's own place. It stays hidden until showResult; exit is wired by Dealer.
 */
using UnityEngine;
using UnityEngine.UI;
using TELTATRA;

public class ResultsPanel : MonoBehaviour {
    public Text placeText;
    public Text[] names;
    public Text[] winnings;
    public Button exit;

    private static string[] places = { "1st", "2nd", "3rd", "4th" };
    private int rows;

    public void addResult(PlayerData pd, int won) {
        names[rows].text = (rows + 1) + ". " + pd.name;
        winnings[rows].text = PlayerData.getCashString(won);
        rows++;
    }

    public void showResult(int place) {
        placeText.text = Localisation.Translate(places[place - 1]);
        gameObject.SetActive(true);
    }
}
