/*
 * Shows the chosen emoji sprite on this Image for three seconds. It grows from zero to twice its
 * size over the first 0.3 seconds, holds, then shrinks to zero over the last 0.3 seconds. At the
 * end it clears the player's showingEmoji flag and destroys itself.
 */
using UnityEngine;
using TELTATRA;
using UnityEngine.UI;

public class Emoji : MonoBehaviour
{
	public Player player;
	public int emoji;
	public Sprite[] sprites = new Sprite[7];

	private Image img;
	private bool isSet = false;
	private float life = 3f;
	private float timeLeft;
	private RectTransform rtrans;
	private float scale = 0;

	void Start()
	{
		timeLeft = life;
		rtrans = GetComponent<RectTransform>();
		img = GetComponent<Image>();
		img.enabled = false;
	}

    void Update()
    {
    	if(!isSet)
    	{
    		isSet = true;
    		img.enabled = true;
			// The index is clamped to the sprite array, so 9 with seven sprites shows sprite 6.
			emoji = Mathf.Max(0, Mathf.Min(sprites.Length -1, emoji));

			img.sprite = sprites[emoji];

			scale = 0.001f;
    	}
    	timeLeft = timeLeft - Time.deltaTime;

    	if(timeLeft <= 0)
    	{
    		player.showingEmoji = false;
			Destroy(gameObject);
    	}
    	else
    	{
    		float max = 2f;
    		float s = 0.3f;
    		if(timeLeft > life - s)
    		{
    			scale = 1-((timeLeft - (life - s))/s);
    		}
    		else if(timeLeft < s)
    		{
    			scale = timeLeft/s;
    		}
    		else
    		{
    			scale = 1;
    		}

    		rtrans.localScale = new Vector3(scale *max, scale * max, 1);
    	}
    }
	
}
