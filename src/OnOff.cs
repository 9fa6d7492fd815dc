/*
 * A two-button toggle: pressing the visible off button turns it on, and pressing on turns it off,
 * each time swapping which button shows, playing a sound and reporting the new state to callB.
 * Start applies the inspector value of isOn, so the callback also fires once at startup.
 */
using UnityEngine;
using UnityEngine.UI;
using TELTATRA;

public class OnOff : MonoBehaviour {
    public Button on;
    public Button off;
    public bool isOn;
    public OnOffCallBack callB;
    // Use this for initialization
    void Start(){
        off.onClick.AddListener(()=>{turnOn();});
        on.onClick.AddListener(()=>{turnOff();});
        setOn(isOn);
    }
    // Update is called once per frame
    void Update(){
    }
    public void setOn(bool b){
        if(b){
            turnOn();
        } else {
            turnOff();
        }
    }
    /// <summary>
    /// Every state change, including those from setOn, plays the button sound and calls trigger.
    /// </summary>
    public void turnOff(){
        Game.game.playSound("button");
        on.gameObject.SetActive(false);
        off.gameObject.SetActive(true);
        isOn = false;
        trigger();
    }
    public void turnOn(){
        Game.game.playSound("button");
        off.gameObject.SetActive(false);
        on.gameObject.SetActive(true);
        isOn = true;
        trigger();
    }
    public void trigger(){
        if(callB != null){
            callB(isOn);
        }
    }
}
