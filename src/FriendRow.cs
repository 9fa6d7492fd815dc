/*
 * Shows one friend's name, cash and icon, with an invite button clickable only while the friend is
 * online. Pressing it invites the friend to the waiting game and stake and hides the button for
 * four seconds. After that the button returns unless the friend has been marked rejected.
 */
using UnityEngine;
using UnityEngine.UI;
using TELTATRA;

public class FriendRow : MonoBehaviour
{
	public ProfileIcon icon;
	public Text name;
	public Text cash;
	public Button button;
	public PlayerData player;
	private bool started = false;
	private bool isRejected = false;
	private float delay = 0;

	// Use this for initialization
	void Start () 
	{
		started = true;
		icon.hideText();
		icon.canvas = GetComponentInParent<Canvas>();
		button.onClick.AddListener(press);
		// setPlayer may run before Start, and refresh does nothing until started is set, so Start
		// replays it with the stored player.
		if(player != null)
		{
			setPlayer(player);
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(delay > 0)
		{
			delay -= Time.deltaTime;
			if(delay <= 0)
			{
				button.gameObject.SetActive(!isRejected);
			}
		}	
	}

	public void setPlayer(PlayerData pd)
	{
		player = pd;
		refresh();
	}

	public void refresh()
	{
		if(started)
		{
			name.text = player.name + ("" + (isRejected ? "- Rejected" : ""));
			cash.text = "$" + player.cash;
			icon.setPlayerData(player);
			button.interactable = player.online;
			button.gameObject.SetActive(!isRejected);
		}
	}

	private void press()
	{
		Game.game.inviteFriendToGame(player, Game.game.waitingGID, Game.game.waitingStake);	
		button.gameObject.SetActive(false);
		delay = 4.0f;
	}

	public void rejected()
	{
		isRejected = true;
	}
}
