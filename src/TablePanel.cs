/*
 * Shows one table choice for a given stake: its name, price text and background image. It also has
 * buttons that join a random game or host one for friends, but only if the player's cash covers
 * the stake. Stake zero is the tutorial table, which hides the price and shows only the tutorial
 * button.
 */
using UnityEngine;
using UnityEngine.UI;

public class TablePanel : MonoBehaviour {

	public Button playB;
	public Button friendsB;
	public Button tutorialB;
	public Image image;
	public Text title;
	public Text price;

	private int stake;
	
	private RectTransform trans;



	public void setStake(int s){
		stake = s;
		price.text = TELTATRA.PlayerData.getCashString(stake);
		title.text = TELTATRA.Game.game.getTableName(stake);
		int i = TELTATRA.Game.getStakeID(stake);
		Texture2D value = Resources.Load("BGS/menu" +i) as Texture2D;
		Sprite spr = Sprite.Create(value,new Rect(0f,0f,value.width,value.height),new Vector2(value.width/2,value.height/2));
		image.sprite = spr;
		image.preserveAspect = true;

		if(stake == 0){
			price.transform.parent.parent.gameObject.SetActive(false);
		}
	}

	// Use this for initialization
	void Start () {
		playB.onClick.AddListener (() => {
			playTable();
		});
		tutorialB.onClick.AddListener (() => {
			playTable();
		});
		friendsB.onClick.AddListener (() => {
			playFriends();
		});

		trans = GetComponent<RectTransform> ();
	}
	
	// Update is called once per frame
	void Update () {
		// Buttons show only while the panel's x scale is at least 0.98, so a shrunken panel offers
		// nothing to click.
		bool clickOn = trans.localScale.x >= 0.98f;
		playB.gameObject.SetActive (clickOn && stake > 0);
		friendsB.gameObject.SetActive (clickOn && stake > 0);
		tutorialB.gameObject.SetActive (clickOn && stake == 0);
	}

	private void playTable(){
		// Cash equal to the stake is enough to play.
		if(stake>TELTATRA.Game.game.gameData.cash){
			TELTATRA.Game.game.showNotEnoughCash();
			return;
		}
		TELTATRA.Game.game.joinRandomGame (stake);
	}

	private void playFriends(){
		if(stake>TELTATRA.Game.game.gameData.cash){
			TELTATRA.Game.game.showNotEnoughCash();
			return;
		}
		TELTATRA.Game.game.hostGame (stake);
	}
}
