/*
 * Slides an emoji picker up into view on start and back down when closed. Each child button sends
 * its own index as an emoji through the dealer's first player and then closes the panel. Once the
 * closing slide ends, the parent object is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

public class EmojiPanel : MonoBehaviour
{
	public Dealer dealer;

	private float openY;
	private float closeY;
	private float ttime = 0.3f;
	private float start,stop,left;
	private bool closing = false;
	private RectTransform rt;
	
	public float height = 780f;
	
	// Use this for initialization
	void Start ()
	{
		for(int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			Button but = child.GetComponent<Button>();
			// Copying i into a local gives each listener its own index instead of sharing the loop
			// variable.
			int idx = i;
			but.onClick.AddListener (() => {
				sendEmoji(idx);
			});
		}

		rt = GetComponent<RectTransform>();
		RectTransform panel = rt.parent.GetComponent<RectTransform>();
		Vector3 offsetMax = panel.offsetMax;
		offsetMax.y = height;
		panel.offsetMax = offsetMax ;

		float padding = 10;

		closeY = -height;
		openY = -padding;

		rt.anchoredPosition = new Vector2(0, closeY);
		start = closeY;
		stop = openY;
		left = ttime;
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(left > 0)
		{
			left = Mathf.Max(left - Time.deltaTime, 0);
			// Linear slide: with ttime 0.3 and 0.15 left while opening at height 780, the panel
			// sits halfway from -780 to -10, at -395.
			float perc = (1f - left/ttime) * (stop - start);
			rt.anchoredPosition = new Vector2(0, start + perc);
		}
		else if (closing)
		{
			Destroy(transform.parent.gameObject);
		}
	}

	private void sendEmoji(int i)
	{
		Debug.Log("Send Emoji: " + i);
		dealer.players[0].sendEmoji(i);
		closePanel();
	}

	public void closePanel()
	{
		start = openY;
		stop = closeY;
		left = ttime;
		closing = true;
		if(dealer.emoPanel == this)
		{
			dealer.emoPanel = null;
		}
	}
}
