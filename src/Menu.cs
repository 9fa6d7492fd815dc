/*
 * Builds the main lobby screen with one table panel per entry in Game.stakes, then keeps the
 * spinner, the table scroller and the waiting submenu in step with the shared Game.game state each
 * frame. Start registers this menu as Game.game.currentMenu and subscribes to the login and ads
 * events, and OnDestroy undoes both and clears the SubMenu history. On the first menu load the
 * static firstLoad flag defers page selection until the login event fires; on later loads the
 * scroller's last position is restored instead. Name changes go through editName first and then
 * changeName, which writes to gameData and saves.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using TELTATRA;
public class Menu : MonoBehaviour{
    public UnityEngine.Object tablePanel;
    public Transform scrollPanel;
    public Transform scroll;
    public TMP_Text nameLabel;
    public GameObject editPanel;
    public InputField nameEditF;
    public ProfileIcon playerIcon;
    public Canvas canvas;
    public Animator spinner;
    public GameObject adIndicator;
    /// <summary>
    /// Static, so it outlives each Menu instance; only the first Menu created subscribes
    /// setStartingPage to loginEvent, and later menus take the else branch in Start.
    /// </summary>
    private static bool firstLoad = true;
    /// <summary>
    /// Set from outside to make Update refresh the name label and icon text on the next frame;
    /// Update clears it afterwards.
    /// </summary>
    public bool updateProfile;
    GameObject findingM;
    private float dotDelay;
    private float dotC = 3f;
    // Start is called before the first frame update
    void Start(){
        Game game = Game.game;
        game.currentMenu = this;
        spinner.Play("spinFast");
        spinner.gameObject.SetActive(false);
        // Panels are instantiated in stake order, so scroller page i corresponds to
        // Game.stakes[i], which setStartingPage relies on.
        for(int i = 0; i < Game.stakes.Length; i++){
            int stk = Game.stakes[i];
            GameObject gp = (GameObject)Instantiate(tablePanel, scrollPanel);
            TablePanel tp = gp.GetComponent<TablePanel>();
            tp.setStake(stk);
        }
        if(firstLoad){
        	Game.game.loginEvent.AddListener(setStartingPage);
        	firstLoad = false;
        } else {
        	//using existing scroll panel
        	scrollPanel.GetComponentInParent<Scroller>().resetToLastPos();
        	Game.game.showRateAppPopup();
        }
        // Emptied so that Update fills it from gameData once the player is logged in.
        nameLabel.text = string.Empty;
        editPanel.SetActive(false);
        playerIcon.hideText();
        Game.game.adsEvent.AddListener(refreshAdIndicator);
        // Called once directly so the indicator is correct before the first adsEvent is raised.
        refreshAdIndicator();
    }
    void OnDestroy(){
    	// Only clears currentMenu if it still points here, so a newer menu that has already
    	// registered itself is left in place.
    	if(Game.game != null && Game.game.currentMenu == this){
    		Game.game.currentMenu = null;
    	}
    	if(Game.game != null){
    		Game.game.loginEvent.RemoveListener(setStartingPage);
    		Game.game.adsEvent.RemoveListener(refreshAdIndicator);
    	}
        SubMenu.history.Clear();
    }
    void setStartingPage(){
    	// Picks the highest stake the player's chips cover, assuming stakes ascend. Example: with
    	// stakes {10, 100, 1000} and 150 chips, 1000 is the first stake above 150, so page = 1. If
    	// chips cover every stake, page stays at the last index. If chips are below the first
    	// stake, page becomes -1 and no scroll happens. Players without the tutorial stay on the
    	// current page.
    	int page = Game.stakes.Length - 1;
    	int chips = Game.game.gameData.cash;
        if(Game.hasPlayedTutorial()){
        	for(int i = 0; i < Game.stakes.Length; i++){
        		if(chips < Game.stakes[i]){
        			page = i-1;
        			break;
        		}
        	}
        	if(page >= 0){
        		scrollPanel.GetComponentInParent<Scroller>().scrollToPage(page);
        	}
        }
        Game.game.showRateAppPopup();
    }
    // Update is called once per frame
    void Update(){
        // Runs when the label is still empty after login, or when updateProfile is set; a forced
        // update only hides the icon text and does not reload the icon's player data.
        if((nameLabel.text.Length == 0 && Game.game.isLoggedIn()) || updateProfile){
            nameLabel.text = Game.game.gameData.name;
            if(!updateProfile)
            	playerIcon.setPlayerData(Game.game.gameData);
            playerIcon.hideText();
            updateProfile = false;
        }
        // The table list is hidden while joining a game or while a game is in progress.
        scroll.gameObject.SetActive(!Game.game.isWaitingToJoinGame && Game.game.currentGame == null);
        bool showSpin = false;
        bool show = false;
        if(Game.game.isWaitingToJoinGame){
        	show = true;
        }
        // The spinner shows while the current game has shownFinding set or Game reports waiting
        // for a game. It is made the last sibling so it draws above the other canvas children.
        if((Game.game.currentGame != null && Game.game.currentGame.shownFinding) || Game.game.isWaitingForGame()){
        	showSpin = true;
        }
        if(showSpin && !spinner.gameObject.activeInHierarchy){
            spinner.gameObject.SetActive(true);
            spinner.gameObject.transform.SetAsLastSibling();
        }
        if(!showSpin && spinner.gameObject.activeInHierarchy){
            spinner.gameObject.SetActive(false);
        }
        // findingM holds the opened submenu, so it is opened only once while waiting. After that
        // object is destroyed, Unity's null comparison lets it open again.
        if(show && findingM == null){
            findingM = SubMenu.openSubmenu(canvas, "FindingPlayers"); 
        }
    }
    /// <summary>
    /// Reports spinner visibility, which Update drives from the waiting and finding state.
    /// </summary>
    public bool isWaitingMenuShowing(){
    	return spinner.gameObject.activeInHierarchy;
    }
    void playTable(int stake){
        Game.game.joinRandomGame(stake);
    }
    public void changeName(){
        editPanel.SetActive(false);
        // The changeName flag is saved with the new name, and the label is set directly rather
        // than waiting for Update.
        Game.game.gameData.name = nameEditF.text;
        Game.game.gameData.changeName = true;
        Game.game.save();
        nameLabel.text = nameEditF.text;
    }
    public void editName(){
        editPanel.SetActive(true);
        nameEditF.text = Game.game.gameData.name;
        nameEditF.Select();
    }
    public void openShop(){
        SubMenu.openSubmenu(canvas, "Shop");
    }
    public void openLeaderboard(){
        SubMenu.openSubmenu(canvas, "Leaderboard");
    }
    public void openSettings(){
        SubMenu.openSubmenu(canvas, "Settings");
    }
    public void openHelp(){
        Application.OpenURL("http://www.games-studio.example/chickenhead");
    }
    public void showAd(){
        Game.game.showAd();
    }
    void refreshAdIndicator(){
        adIndicator.SetActive(Game.game.isAdAvailable());
    }
}
