using UnityEngine;
using UnityEngine.UI;
using TELTATRA;

public class FPRow : MonoBehaviour
{
	public Text text;
	public ProfileIcon icon;

	public PlayerData playerData;

	// Use this for initialization
	void Start ()
	{
		icon.hideText();
		icon.noOpen = true;
	}
	
	// Update is called once per frame
	void Update ()
	{

	}

	public void setPlayerData(PlayerData pd)
	{
		playerData = pd;
		text.text = pd.name;
		icon.setPlayerData(pd);
	}
}
