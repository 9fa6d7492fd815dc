/*
 * On its first frame only, fills a results panel with a sample player holding 250 cash and 1000
 * winnings, then shows results with argument 3.
 */
using UnityEngine;

public class Test : MonoBehaviour {
		private bool started;

		public ResultsPanel rpanel;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
			if (!started) {
					started = true;
					TELTATRA.PlayerData pd = new TELTATRA.PlayerData ();
					pd.name = "Tester";
					pd.cash = 250;
					pd.winnings = 1000;

					rpanel.addResult(pd,100);

					rpanel.showResult(3);

			}
	}
}
