/*
 * A yes/no popup used for friend requests, game invites and plain messages, created from the
 * prefabs/Notif resource by the static askQuestion and showMessage helpers. The tick and cross
 * buttons call accept or reject, which act on whichever of friend or gid was set, record confirm
 * and close the popup; onClose then hands confirm to the callback. When localisation needs
 * translation, the legacy Text copy is shown instead of the TMP text unless removeTranslation ran
 * first.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using TELTATRA;

public class Notification : Popup {
    /// <summary>
    /// TextMeshPro rich-text tag for sprite index 0, usable inside message strings.
    /// </summary>
    public static string CASH_STRING = "<sprite=0>";
    public Button tick;
    public Button cross;
    public TMP_Text text;
    public Text text2;
    private NotifCallBack callB;
    private bool confirm;
    private bool noTrans;
    private PlayerData friend;
    /// <summary>
    /// -1 means no game invite; accept and reject only act on an invite when gid is zero or more.
    /// </summary>
    private int gid = -1;
    private int stake;
    // Use this for initialization
    void Start(){
        // Set before the base Start runs.
        closeOnClickAway = false;
        base.Start();
        tick.onClick.AddListener(()=>{accept();});
        cross.onClick.AddListener(()=>{reject();});
        // Both text fields hold the same string, so either can be shown; noTrans, set by
        // removeTranslation, keeps the TMP text even when translation is needed.
        if(Localisation.needsTranslation() && !noTrans){
            text.gameObject.SetActive(false);
            text2.gameObject.SetActive(true);
        }
    }
    // Update is called once per frame
    void Update(){
        base.Update();
    }
    void accept(){
        // If both a friend and an invite are set, the friend request takes priority.
        if(friend != null){
            Game.game.acceptFriendRequest(friend);
        } else if(gid >= 0){
            Game.game.joinGame(gid, stake);
        }
        // onClose reports confirm to the callback, so it is set before the popup closes.
        confirm = true;
        closePopup();
    }
    void reject(){
        if(friend != null){
            Game.game.rejectFriendRequest(friend);
        } else if(gid >= 0){
            Game.game.rejectGameInvite(gid);
        }
        confirm = false;
        closePopup();
    }
    public void setFriend(PlayerData pd){
        friend = pd;
        text.text = friend.name + "\nWould like to be friends?";
        text2.text = text.text;
    }
    public void setInvite(string from, int gid, int stake){
        this.gid = gid;
        this.stake = stake;
        text.text = from + "\nWould like to play you for $" + stake + "?";
        text2.text = text.text;
    }
    public void setMsg(string msg, NotifCallBack cb){
        setMsg(msg, cb, true);
    }
    public void setMsg(string msg, NotifCallBack cb, bool isQ){
        text.text = msg;
        text2.text = msg;
        callB = cb;
        // Non-question messages hide the cross, so the only answer is tick and the callback
        // receives true.
        if(!isQ){
            cross.gameObject.SetActive(false);
        }
    }
    protected override void onClose(){
    	if(callB != null){
    		callB(confirm);
    	}
    }
    public void removeTranslation(){
        text.gameObject.SetActive(true);
        text2.gameObject.SetActive(false);
        noTrans = true;
    }
    /// <summary>
    /// Keeps both buttons visible; showMessage instead hides the cross and returns the instance so
    /// callers can adjust it, for example with removeTranslation.
    /// </summary>
    public static void askQuestion(string msg, Canvas canvas, NotifCallBack callB){
    	GameObject g = (GameObject)Resources.Load("prefabs/Notif");
        GameObject o = Instantiate(g, canvas.transform);
        Notification n = o.GetComponent<Notification>();
        n.setMsg(msg, callB);
    }
    public static Notification showMessage(string msg, Canvas canvas, NotifCallBack callB = null){
    	GameObject g = (GameObject)Resources.Load("prefabs/Notif");
        GameObject o = Instantiate(g, canvas.transform);
        Notification n = o.GetComponent<Notification>();
        n.setMsg(msg, callB, false);
        return n;
    }
}
