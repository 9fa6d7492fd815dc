/*
 * Animates a "Waiting" label whose trailing dots cycle through 0, 1, 2 and 3, advancing once per
 * second.
 */
using UnityEngine;
using TELTATRA;
using UnityEngine.UI;

public class WaitingMenu : MonoBehaviour
{
		public Text text;

		private int dotC = 1;
		private float dotDelay = 1f;
		// Use this for initialization
		void Start (){
				
		}

		void OnDestroy(){
				
		}
	
		// Update is called once per frame
		void Update (){

				string dots = string.Empty;

				for(int i=0;i<dotC;i++){
						dots+=".";
				}

				// The dots are built before the counter advances, so each change appears one frame
				// later.
				dotDelay-= Time.deltaTime;
				if(dotDelay<=0){
						dotDelay = 1;
						dotC = (dotC+1)%4;
				}
				string waitingFor = "Waiting"+dots;
				
				text.text = waitingFor;
		}

}
