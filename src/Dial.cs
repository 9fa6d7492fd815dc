/*
 * Draws a pie-style fill on a UI Image by writing pixels into its own texture. createTexture swaps
 * in a new material and a fully transparent texture sized to the RectTransform. SetPercentage
 * paints each pixel whose angle around the centre lies past the given fraction of a turn, using
 * the colour read from the original material. SetPercentage builds the texture itself if Start has
 * not run yet, and skips changes under 0.005.
 */
using UnityEngine;
using UnityEngine.UI;

public class Dial : MonoBehaviour
{
	private Color color;
	private Texture2D tex;
	private float percentage;

	void Start()
	{
		createTexture();
	}

	void createTexture()
	{
		Image image = GetComponent<Image>();
		if(image != null)
		{
			color = image.material.color;
			// A new material from the same shader attaches the texture to a material owned by this
			// Image alone.
			Material mat = new Material(image.material.shader);
			image.material = mat;
			RectTransform rt = GetComponent<RectTransform>();
			Rect rect = rt.rect;
			// Width and height are truncated to whole pixels, and the clearing loops cover the
			// same area.
			tex = new Texture2D((int)rect.width, (int)rect.height);
			mat.mainTexture = tex;
			Color transparent = new Color(0,0,0,0);
			for(int i = 0; i < rect.width; i++)
			{
				for(int j = 0; j < rect.height; j++)
				{
					tex.SetPixel(i, j, transparent);				
				}
			}
			tex.Apply();
		}
	}

	public void SetPercentage(float p)
	{
		if(tex == null)
		{
			createTexture();
		}

		if(percentage != p && tex != null)
		{
			float diff = Mathf.Abs(p - percentage);
			// Small changes are ignored: stored 0.25 and new 0.253 differ by 0.003, so nothing is
			// redrawn.
			if(diff < 0.005f)
			{
				return;
			}
			// The stored value is rounded up to three decimals, e.g. 0.2501 becomes 0.251, while
			// the drawing below uses the unrounded p.
			percentage = Mathf.Ceil(p * 1000) / 1000;
			Texture2D t = tex;
			Vector2 pivot = new Vector2(t.width/2, t.height/2);
			float radius = -1;
			float radius2 = -1;
			if(radius > 0)
			{
				radius2 = radius * radius;
			}

			float p2 = p * 2f * Mathf.PI;
			Color c = color;
			Color clear = new Color(0,0,0,0);

			for(int x = 0; x < t.width; x++)
			{
				for(int y = 0; y < t.height; y++)
				{
					Color pixel = clear;
					float xx = (x-pivot.x);
					float yy = (y-pivot.y);
					float radi = Mathf.Pow(xx, 2) + Mathf.Pow(yy, 2);

					if(radius2 <= 0 || radi <= radius2)
					{
						// Nudging zero offsets keeps xx / yy from dividing by zero.
						if(xx == 0)
						{
							xx = xx + 0.001f;
						}
						if(yy == 0)
						{
							yy = yy + 0.001f;
						}
						
						// Atan(xx / yy) measures from the upward vertical, and the quadrant shifts
						// map it onto 0 to 2π clockwise, e.g. a pixel straight right of centre
						// gives about π/2 and one down-left falls between π and 3π/2.
						float a = Mathf.Atan(xx / yy);
						if(xx > 0 && yy < 0)
						{
							a = a + Mathf.PI;
						}
						else if(xx < 0 && yy < 0)
						{
							a = a + Mathf.PI;
						}
						else if(xx < 0 && yy > 0)
						{
							a = a + Mathf.PI * 2f;
						}
						
						// Pixels past the swept angle get the colour, so p = 0.25 leaves the first
						// quarter clockwise from the top clear and fills the other three quarters.
						if(a > p2)
						{
							pixel = c;
						} 
					}
					t.SetPixel(x, y, pixel);			
				}
			}
			t.Apply();
		}
	}

}
