/*
 * Runs a two-row spinning reel of player names. Both rows scroll down together, and whichever
 * falls a full panel height is moved back to the top with a random player from the list. Once a
 * fixed player is set, the next wrapped row shows that player and the reel drops to quarter speed.
 * It stops at the following wrap with that row in view. Without a list, setPlayer shows the player
 * on the first row directly.
 */
using UnityEngine;
using System.Collections.Generic;
using TELTATRA;

public class FPRowSpinner : MonoBehaviour
{
	public FPRow row1;
	public FPRow row2;
	
	private RectTransform rt;
	private RectTransform rt1;
	private RectTransform rt2;
	private PlayerData player = null;
	private List<PlayerData> players = new List<PlayerData>();
	private bool spin = true;
	private bool last = false;
	public bool playSound = false;

	private Vector3 topPos;
	private Vector3 pos;
	private int offset = 0;
	private int lastIdx = 0;
	
	// Use this for initialization
	void Start ()
	{
		rt = GetComponent<RectTransform>();
		if(row1 != null)
		{
			rt1 = row1.GetComponent<RectTransform>();
			rt2 = row2.GetComponent<RectTransform>();
			pos = rt1.anchoredPosition;
			topPos = pos;
			// The second row starts one panel height above the first, so together they cover the
			// view and the slot above in an unbroken loop.
			topPos.y += rt.rect.height;
			rt2.anchoredPosition = topPos;
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(players.Count > 0 && spin)
		{
			Rect r = rt.rect;		
			// Speed is 12 panel heights per second, or 3 once the final row is loaded; a 100-unit
			// panel moves 1200 units per second, about 20 per frame at 60 fps.
			float acc = r.height * 12f;
			if(last)
			{
				acc /= 4f;
			}
			float m = acc * Time.deltaTime;

			if(offset > 0)
			{
				m += offset;
				offset = 0;
			}

			Vector3 p1 = rt1.anchoredPosition;
			p1.y -= m;
			rt1.anchoredPosition = p1;

			p1 = rt2.anchoredPosition;
			p1.y -= m;
			rt2.anchoredPosition = p1;

			Vector2 p = rt1.anchoredPosition;	
			// Snapping both rows to fixed positions on a wrap drops any overshoot, keeping them
			// exactly one height apart.
			if(p.y <= -rt.rect.height)
			{
				rt1.anchoredPosition = topPos;
				rt2.anchoredPosition = pos;
				if(!last)
				{
					switchData(row1);
				}
				else
				{
					spin = false;
				}
			}
			else
			{
				p = rt2.anchoredPosition;
				if(p.y <= -rt.rect.height)
				{
					rt2.anchoredPosition = topPos;
					rt1.anchoredPosition = pos;
					if(!last)
					{
						switchData(row2);
					}
					else
					{
						spin = false;
					}
				}
			}
		}
	}

	private void switchData(FPRow row)
	{	
		PlayerData pd = player;
		if(pd == null)
		{
			int idx = UnityEngine.Random.Range(0, players.Count);
			// Integer Random.Range excludes the upper bound; bumping a repeat of the last index
			// and wrapping past the end avoids showing the same player twice in a row when the
			// list has two or more, e.g. with 3 players a roll of 2 after 2 becomes 0.
			if(idx == lastIdx)
			{
				idx++;
			}
			if(idx >= players.Count)
			{
				idx = 0;
			}
			pd = players[idx];
			lastIdx = idx;
		}
		else
		{
			last = true;
		}
		row.setPlayerData(pd);
		if(playSound)
		{
			Game.game.playSound("click" + UnityEngine.Random.Range(1, 5));
		}
	}

	public void setPlayers(List<PlayerData> list)
	{
		spin = true;
		last = false;
		players = list;
		// Filling both rows before spinning leaves neither one blank when it first scrolls into
		// view.
		switchData(row1);
		switchData(row2);
	}

	public void setPlayer(PlayerData pd)
	{
		player = pd;
		if(players.Count == 0)
		{
			row1.setPlayerData(player);
		}
	}
}
