/*
 * Settings popup that shows the stored sound and vibration flags on two toggles, writes toggle
 * changes back through Game, and offers a close button and a hidden sign-out button.
 */
using UnityEngine;
using UnityEngine.UI;
using TELTATRA;

public class CHSettings : Popup {


	public OnOff sound;
	public OnOff vibration;
	public Button facebook;
	public Button close;

	void Start() {
		closeOnClickAway = true;
		base.Start();
		
		sound.setOn(Game.hasSound());
		vibration.setOn(Game.hasVibrate());
		
		sound.callB = new OnOffCallBack(setSound);
		vibration.callB = new OnOffCallBack(setVibrate);
		
		// The sign-out button starts hidden here, and signOutOfFB hides it again after signing
		// out.
		facebook.gameObject.SetActive(false);
		
		facebook.onClick.AddListener(()=>{signOutOfFB();});
		close.onClick.AddListener(()=>{closePopup();});
	}
	
	// Update is called once per frame
	void Update () {
	base.Update();
	}
	
	void setSound(bool b)	 {
		Game.setSound(b);
	}
	
	void setVibrate(bool b) {
		Game.setVibrate(b);
	}
    void signOutOfFB() {
        Game.game.signOutOfFB();
        facebook.gameObject.SetActive(false);
    }
}
