/*
 * Displays a player's cash, level and a progress bar sized by levelPercent within its parent. The
 * default panel registers as Game.uiPanel and reads the current game's player data. A notStatic
 * panel shows the PlayerData given to setPlayerData. Update refreshes the data when
 * updateDataNextLoop is set, and otherwise resizes the bar when the parent's width changes.
 */
using UnityEngine;
using TMPro;
using TELTATRA;

public class UIPanel : MonoBehaviour {
		public TMP_Text cash;
		public TMP_Text level;
		public RectTransform bar;

		public bool notStatic;

		public bool updateDataNextLoop;

		private RectTransform barp;

		private TELTATRA.PlayerData player;

		private float os;

		/// <summary>
		/// Parent width at the last refresh; Update compares against it to catch layout changes.
		/// </summary>
		private float lastBPW  = 0;

	// Use this for initialization
	void Start () {
			if(!notStatic){
					Game.uiPanel = this;
			}
			clearData ();
			updateData ();
	}

	void OnDestroy(){
			if(Game.uiPanel == this){
					Game.uiPanel = null;
			}
	}
	
	// Update is called once per frame
	void Update () {

			if(updateDataNextLoop){
					updateDataNextLoop = false;
					updateData();
			}else if(barp!=null){
					if(lastBPW != barp.rect.width){
							refreshBar ();
					}
			}
	}

	//clears all the data
	public void clearData(){
			cash.text = string.Empty;
			level.text = string.Empty;
			Vector2 p = bar.sizeDelta;
			p.x = 0;
			bar.sizeDelta = p;
	}

		private PlayerData getPlayerData(){
			PlayerData pd = player;
			if(!notStatic){
				if(Game.game==null||Game.game.gameData==null){
					return null;
				}
				pd = Game.game.gameData;
			}
			return pd;
		}

	//obtains all the data from player data to populate the panel
	public void updateData(){

			PlayerData pd = getPlayerData();
			if(pd == null){
				return;
			}

			cash.text = pd.getCashString();
			level.text = pd.level+string.Empty;

			refreshBar();
	}

	private void refreshBar(){
			PlayerData pd = getPlayerData();
			if(pd == null){
				return;
			}
			
			if(barp == null){
					barp = bar.parent.GetComponent<RectTransform>();
			}


			float barWidth;

			Rect p = barp.rect;
			// Three units come off the parent width. A parent 203 wide with levelPercent 0.5 gives
			// a bar 100 wide.
			barWidth = p.width - 3;

			Vector2 s = bar.sizeDelta;

			// Clamped to 0..1, so the bar never exceeds its parent or goes negative.
			float a = Mathf.Max(0,Mathf.Min(1,pd.levelPercent));
			s.x = a * barWidth;
			bar.sizeDelta = s;

			lastBPW = barp.rect.width;
	}
	
	public Vector2 getSize(){
			Vector3[] v = new Vector3[4];
			RectTransform trans = GetComponent<RectTransform>();
			
			trans.GetWorldCorners(v);
			
			Vector3 bl = v[0];
			Vector3 tr = v[2];
			
			Rect rects = new Rect(bl.x,bl.y,tr.x-bl.x,tr.y-bl.y);
			
			return rects.size;
	}
	
	public void setPlayerData(PlayerData pd){
			player = pd;
			clearData ();
			updateData ();
			// Also refreshes once more on the next frame through Update.
			updateDataNextLoop = true;
	}
}
