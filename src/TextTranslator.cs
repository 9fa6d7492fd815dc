/*
 * Replaces a UI Text's content with its translation and switches it to the Arial font. It disables
 * itself when the language needs no translation.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextTranslator : MonoBehaviour {
	
	public bool isDynamic;

	public string alt = string.Empty;

	private Text text;
	private string lastText = string.Empty;
	// Use this for initialization
	void Start () {

		//if doesnt need to be translated
		if(!Localisation.needsTranslation()){
			enabled = false;
			return;
		}

		text = GetComponent<Text>();

		Font font = Resources.Load<Font>("Arial");
		text.font = font;
	}
	
	// Update is called once per frame
	void Update () {
		// Storing the translated text stops the next frame from retranslating it. Dynamic texts
		// retranslate whenever new text is set; all others stop after one pass.
		if(text.text!=lastText){
				lastText = Localisation.Translate(alt.Length<=0?text.text:alt);
				text.text = lastText;

			if(!isDynamic){
				enabled = false;
			}
		}
	}
}
