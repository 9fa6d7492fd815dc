/*
 * Runs the finding-players screen. It shows the table name and stake and puts the local player in
 * row 0. Rows 1 to 3 get spinners cycling a cached dummy player list, refetched when empty or
 * older than 20 minutes. Once a current game exists, every 0.6 seconds the next spinner stops on
 * that game's real player for seats 1 to 3 with a sound. After that the game is marked as having
 * shown the screen.
 */
using UnityEngine;
using UnityEngine.UI;
using TELTATRA;
using System;
using System.Collections.Generic;

public class FindingPlayers : MonoBehaviour
{
	public FPRowSpinner[] rows;
	public Text title;
	public Text stake;
	private float delayTime = 0f;
	private int step = 0;
	private static List<PlayerData> dummyPlayers = new List<PlayerData>();
	/// <summary>
	/// Both fields are static, so the list and its age carry over between visits to this screen.
	/// </summary>
	private static DateTime lastDummy = DateTime.Now;

	void Start()
	{
		title.text = Game.game.getTableName(Game.game.waitingStake);
		stake.text = PlayerData.getCashString(Game.game.waitingStake);

		TimeSpan ts = DateTime.Now - lastDummy;
		if(dummyPlayers.Count == 0 || ts.TotalMinutes > 20)
		{
			Game.game.getDummyList(gotDummyList);
		}	

		if(dummyPlayers.Count > 0)
		{
			for(int i = 1; i < 4; i++)
			{
				rows[i].setPlayers(dummyPlayers);
			}
		}
		else
		{
			// Without dummy data the spinner rows stay hidden until gotDummyList arrives and turns
			// them on.
			for(int i = 1; i < 4; i++)
			{
				rows[i].gameObject.SetActive(false);
			}
		}

		rows[0].setPlayer(Game.game.gameData);
		int end = rows.Length - 1;
		// Only the last row's spinner plays a click on each change.
		rows[end].playSound = true;
	}

	private void gotDummyList(List<PlayerData> list)
	{
		dummyPlayers = list;
		lastDummy = DateTime.Now;
		for(int i = 1; i < 4; i++)
		{
			rows[i].gameObject.SetActive(true);
			rows[i].setPlayers(dummyPlayers);
		}
	}

    // Update is called once per frame
    void Update()
    {
    	if(delayTime > 0)
    	{
    		delayTime -= Time.deltaTime;
    		return;
    	} 
    	if(Game.game.currentGame != null && !Game.game.currentGame.shownFinding)
    	{
    		if(step >= 3)
    		{
				Game.game.currentGame.shownFinding = true;
    		}
    		else
    		{
				step++;
				FPRowSpinner row = rows[step];
				row.setPlayer(Game.game.currentGame.players[step].player);
				Game.game.playSound("found" + step);
    		}
			delayTime = 0.6f;
    	}
    }

    private string randomIntString(int length)
    {
    	length = UnityEngine.Random.Range(1, length);
    	string s = "";
    	for(int i = 0; i < length; i++)
    	{
    		s = s + UnityEngine.Random.Range(0, 10) + "";
    	}
    	return s;
    }

    private void setPlayerStep()
    {
    	step = step + 1;
    	if(step > 1)
    	{
			FPRowSpinner row = rows[step];
			PlayerData pd = new PlayerData();
			pd.name = "Step" + step;
			row.setPlayer(pd);
    	}


    	if(step < 4)
    	{
			Invoke("setPlayerStep", 1f);
    	}
    }
}
