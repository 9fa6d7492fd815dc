/*
 * Shows a toast message that slides from a start height into its resting anchored position, waits
 * delay seconds, then slides back and destroys itself. openNotification instantiates the prefab
 * under the parent and sets its text. Start records the resting position as target and moves the
 * toast to the start height, which is its own height plus 10.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupNotif : MonoBehaviour {

	public Text text;

	private RectTransform trans;
	private float curTime;
	private Vector2 target = Vector2.zero, start = Vector2.zero;
	private float totalTime = 0.4f;
	private float delay = 3f;

	public static PopupNotif openNotification (Transform parent, string msg) {
		GameObject notPre = (GameObject) Resources.Load ("prefabs/PopupNotif");
		GameObject newNot = Instantiate (notPre, parent);
		PopupNotif popNot = newNot.GetComponent<PopupNotif>();
		popNot.text.text = msg;

		return popNot;
	}

	// Use this for initialization
	void Start () {
		trans = GetComponent<RectTransform>();
		Rect r = trans.rect;

		Vector2 vec = trans.anchoredPosition;
		target = vec;
		vec.y = r.height + 10;
		trans.anchoredPosition = vec;
		start = vec;
	}
	
	// Update is called once per frame
	void Update () {
		Vector2 pos = trans.anchoredPosition;

		// While the toast is away from target, it is lerped over totalTime. A move that ends after
		// the delay has run out is the exit slide, so the toast is destroyed.
		if (target.y != pos.y) {
			curTime += Time.deltaTime;
			pos.y = Mathf.Lerp (start.y, target.y, curTime / totalTime);
			if (curTime >= totalTime) {
				pos = target;
				curTime = 0;
				if (delay <= 0) {
					closed ();
					return;
				}
			}
			trans.anchoredPosition = pos;
		} else {
			if (delay > 0) {
				delay -= Time.deltaTime;
			} else {
				// Swapping start and target sends the toast back to its start height.
				target = start;
				start = trans.anchoredPosition;

				curTime = 0;
			}
		}
	}	

	private void closed() {
		Destroy (this.gameObject);
	}
}
