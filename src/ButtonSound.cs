/*
 * Plays the "button" sound through the shared game object whenever this object's Button is
 * clicked.
 */
using UnityEngine;

public class ButtonSound : MonoBehaviour
{
	void Start()
	{
		UnityEngine.UI.Button button = GetComponent<UnityEngine.UI.Button>();
		button.onClick.AddListener(playSound);
	}

	void playSound()
	{
		TELTATRA.Game.game.playSound("button");
	}
}
