/*
 * Runs as one persistent Unity object that logs the player in through CHServer posts, keeps a
 * PVPServer connection alive, and turns server messages into friend, invite, chat and match-start
 * updates. Each frame, Update first starts a new login if the PVPServer link is gone. It then
 * either polls for a Start message while the player waits for a match, or drives the running
 * PVPGame. Server replies come back through callbacks such as loginRes, saved and the methods
 * ending in Res. gameData is filled by loginRes, and every request built after login reads
 * gameData.pid. Sound, vibration, tutorial, starter-pack and rating flags are kept in PlayerPrefs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Purchasing;
using UnityEngine.Events;

namespace TELTATRA {
/// <summary>
/// A single instance is reached through the static game property; the fields below hold login,
/// matchmaking and friend state that Update and the server callbacks share.
/// </summary>
public class Game : MonoBehaviour
{
    /// <summary>
    /// Set by OnDestroy and never cleared, so after teardown the game accessor returns null instead
    /// of building a new instance.
    /// </summary>
    static bool quiting = false;

    /// <summary>
    /// stakes, turnTimes and stakeTitles are parallel: index i pairs a stake band with its turn
    /// time in seconds and its table title, e.g. index 0 is stake 0, 20 seconds, "Tutorial".
    /// getStakeID and getTableName scan stakes in order, so it must stay ascending.
    /// </summary>
    public static int[] stakes = new int[] {0, 100, 500, 2500, 10000, 50000, 100000, 200000, 500000, 1000000};
    public static int[] turnTimes = new int[] {20, 15, 10, 10, 8, 8, 8, 5, 5, 5};
    public static string[] stakeTitles = new string[] {"Tutorial", "Australia", "Japan", "France", "Germany", "Egypt", "Canada", "Russia", "England", "USA"};

    private static Game _game;

    public static float msgDelay = 3;

    public static UIPanel uiPanel;

    public AudioSource audioSource;
    public AudioSource audioSource2;

    /// <summary>
    /// Filled by loginRes and null until the first successful login, which is why
    /// OnApplicationPause checks it before posting.
    /// </summary>
    [NonSerialized] public PlayerData gameData;
    public FriendsData friendsData;

    /// <summary>
    /// True after a successful loginRes; login returns early while it is set.
    /// </summary>
    bool loggedIn;
    /// <summary>
    /// True while a login post awaits its reply; checkLoggedIn does nothing during that time.
    /// </summary>
    bool logingIn;

    /// <summary>
    /// True during random matchmaking; Update polls the PVP server for a Start message, and
    /// backSubMenu ignores the back key.
    /// </summary>
    [NonSerialized] public bool isWaitingToJoinGame;
    /// <summary>
    /// Seconds left in the current matchmaking phase, counted down by Update.
    /// </summary>
    float waitingDelay;
    /// <summary>
    /// Whether postPlayGame has been sent for the current wait; Update uses it to tell the first
    /// wait phase from the second.
    /// </summary>
    bool postedPlay;
    [NonSerialized] public PVPGame currentGame;

    public static bool socialAuthed = false;

    /// <summary>
    /// Cleared when a new friends list arrives, so processMessage announces unseen friends once per
    /// fetched list.
    /// </summary>
    bool shownNewFriends;

    public Menu currentMenu;

    public bool refreshGameFriends;

    /// <summary>
    /// FIFO of server messages. processMessage appends the incoming one and then handles only the
    /// oldest, so a backlog drains at one message per call. A lock guards it because
    /// processMessageForLater is public.
    /// </summary>
    List<PVPMessage> messages = new List<PVPMessage>();

    public static IAPPurchaser iap;

    public CHServer server;
    public PVPServer pvpServer;

    /// <summary>
    /// Last pause state acted on, so repeated pause or resume callbacks cause only one offline or
    /// online post.
    /// </summary>
    bool isAppPaused;

    public static bool isIOS()
    {
        return Application.platform == RuntimePlatform.IPhonePlayer;
    }

    public static bool isAndroid()
    {
        return Application.platform == RuntimePlatform.Android;
    }

    public static bool isEditor()
    {
        return Application.isEditor;
    }

    /// <summary>
    /// Builds the singleton lazily: the first access creates a GameObject carrying both Game and
    /// IAPPurchaser and stores the purchaser in iap.
    /// </summary>
    public static Game game
    {
        get
        {
            if (quiting)
            {
                return null;
            }
            if (_game == null)
            {
                GameObject go = new GameObject();
                _game = go.AddComponent<Game>();
                iap = go.AddComponent<IAPPurchaser>();
            }
            return _game;
        }
    }

    void Awake()
    {
        // Keeps Update running and the screen awake while the app is unfocused, so matchmaking
        // timers and server polling continue.
        Application.runInBackground = true;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        FBConnector.Awake();
    }

    // Start is called before the first frame update
    void Start()
    {
        // Keeps this object, its server links and its queued state alive across the MainMenu and
        // Game scene loads.
        DontDestroyOnLoad(gameObject);

        // login posts through server, so it must exist before the authentication callback or
        // checkLoggedIn calls login.
        this.server = new CHServer();

        GPGConnector.Start();
        TapDaqConnector.Start();

        setDefaultSettings();

        this.audioSource = gameObject.AddComponent<AudioSource>();
        this.audioSource2 = gameObject.AddComponent<AudioSource>();

        // Login follows whether or not authentication succeeds; success only adds the social id to
        // the login post.
        Social.localUser.Authenticate(ProcessSocialAuthentication);

        // Update invokes backEvent on Escape, which routes here.
        backEvent.AddListener(backSubMenu);
    }

    /// <summary>
    /// Closes the open submenu, or quits the app when the main menu is showing. It does nothing
    /// while matchmaking, or while the current submenu is closing or not open.
    /// </summary>
    void backSubMenu()
    {
        if (this.isWaitingToJoinGame)
        {
            return;
        }
        SubMenu submenu = SubMenu.getCurrent();
        if (submenu != null && submenu.name != "MainMenu" && !submenu.isClosing && submenu.isOpen)
        {
            submenu.close();
        }
        else if (submenu != null && submenu.name == "MainMenu")
        {
            Application.Quit();
        }
    }

    void ProcessSocialAuthentication(bool success)
    {
        // socialAuthed gates whether login and loginRes use the social id and user name.
        if (success) {
            Debug.Log("Social Authenticated! Id:" + Social.localUser.id);
            socialAuthed = true;
        } else {
            Debug.Log("Failed to authenticate");
        }
        login();
    }

    void OnDestroy()
    {
        quiting = true;
    }

    /// <summary>
    /// loginEvent fires after a successful loginRes, saveEvent after each save that is actually
    /// posted, and backEvent on Escape.
    /// </summary>
    [NonSerialized] public UnityEvent loginEvent = new UnityEvent();
    [NonSerialized] public UnityEvent adsEvent = new UnityEvent();
    [NonSerialized] public UnityEvent saveEvent = new UnityEvent();
    [NonSerialized] public UnityEvent backEvent = new UnityEvent();

    void OnEnable()
    {
        TapDaqConnector.OnEnable();
    }

    void OnDisable()
    {
        TapDaqConnector.OnDisable();
    }

    public bool isAdAvailable()
    {
        return TapDaqConnector.isAdAvailable();
    }

    public void showAd()
    {
        TapDaqConnector.showAd();
    }

    /// <summary>
    /// Quitting is handled as a pause, so the offline post is sent if the player was logged in and
    /// not already paused.
    /// </summary>
    void OnApplicationQuit()
    {
        OnApplicationPause(true);
    }

    void OnApplicationPause(bool paused)
    {
        // Acts only on a real change of pause state after login.
        if (paused != this.isAppPaused && gameData != null) {
            isAppPaused = paused;

            if (isAppPaused) {
                sendOffline();
            } else {
                sendOnline();
                // Pays the rating reward at most once. showRateAppPopupConfirm stores Rating=1
                // before opening the store. The first resume after that adds Economy.ratingReward,
                // sets rateReward so it cannot pay again, deletes the key and saves.
                if (PlayerPrefs.GetInt("Rating") == 1 && !gameData.rateReward) {
                    PlayerPrefs.DeleteKey("Rating");
                    gameData.cash += Economy.ratingReward;
                    gameData.rateReward = true;
                    this.save();
                    showGotCash(Economy.ratingReward);
                }
            }
        }
    }

    bool keyDown;
    // Update is called once per frame
    void Update()
    {
        // Runs first each frame, so a dropped PVP connection starts a fresh login before any
        // polling happens.
        checkLoggedIn();

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // keyDown latches the press so backEvent fires once per press; it resets on any frame
            // without a key-down.
            if (!this.keyDown) {
                this.keyDown = true;
                this.backEvent.Invoke();
            }
        }
        else
        {
            this.keyDown = false;
        }

        // waitingGID >= 0 means a friend game was hosted or joined, as opposed to random
        // matchmaking via isWaitingToJoinGame.
        bool waitingOnGame = waitingGID >= 0;

        if ((isWaitingToJoinGame || waitingOnGame) && pvpServer != null)
        {
            // Reading messages needs the server component enabled, so it is switched back on
            // before polling.
            if (!game.pvpServer.enabled)
            {
                game.pvpServer.enabled = true;
            }
            PVPMessage msg = game.pvpServer.getNextMessage();
            processMessage(msg);

            // A Start message carries the match payload after its five-character prefix;
            // everything after "Start" is passed to startGame.
            if (msg != null && msg.msg.StartsWith("Start")) {
                startGame(msg.msg.Substring(5));
            } else {
                if (waitingOnGame)
                {
                    // In a friend game the timer only runs after postedPlay is set. When it
                    // expires, only isWaitingToJoinGame is cleared, and waitingGID keeps this
                    // polling branch active.
                    if (postedPlay)
                    {
                        waitingDelay -= Time.deltaTime;
                        if (waitingDelay <= 0)
                        {
                            waitingDelay = 0;
                            this.isWaitingToJoinGame = false;
                        }
                    }
                }
                else
                {
                    // Random matchmaking has two phases. joinRandomGame allows 5 seconds, then
                    // postPlayGame is sent and 3 more seconds are allowed. If no Start arrives by
                    // then, isWaitingToJoinGame is cleared and Update falls to the normal branch.
                    waitingDelay -= Time.deltaTime;
                    if (waitingDelay <= 0)
                    {
                        waitingDelay = 0;

                        if (!postedPlay)
                        {
                            postPlayGame();
                        }
                        else
                        {
                            this.isWaitingToJoinGame = false;
                        }
                    }
                }
            }

        }
        else
        {
            if (currentGame != null)
            {
                currentGame.Update();

                // Loads the game scene once the match can start and the waiting menu is on screen.
                // The stake is charged and saved here, and loadedLevel stops it being charged
                // again on later frames.
                if (!currentGame.loadedLevel && currentGame.canStart() && currentMenu != null && currentMenu.isWaitingMenuShowing())
                {
                    this.gameData.cash -= this.currentGame.stake;
                    this.save();
                    GAConnector.sinkPlayGame(this.currentGame.stake);
                    currentGame.loadedLevel = true;
                    SceneManager.LoadSceneAsync("Scenes/Game");
                }
            }
            else if (game.pvpServer != null && game.pvpServer.isConnected())
            {
                // Outside matchmaking and matches, messages are still drained so friend, invite
                // and chat updates reach the menus.
                if (!game.pvpServer.enabled)
                {
                    game.pvpServer.enabled = true;
                }
                PVPMessage msg = pvpServer.getNextMessage();
                processMessage(msg);
            }
        }
    }

    /// <summary>
    /// Queues only server-originated messages; null and non-server messages are dropped.
    /// </summary>
    public void processMessageForLater(PVPMessage msg)
    {
        if (msg != null && msg.fromServer)
        {
            lock (this.messages)
            {
                this.messages.Add(msg);
            }
        }
    }

    /// <summary>
    /// Handles at most one queued message per call, chosen by its prefix. It then runs the
    /// friend-list upkeep below even when no message was handled.
    /// </summary>
    public void processMessage(PVPMessage msg)
    {
        this.processMessageForLater(msg);

        msg = null;
        lock (this.messages)
        {
            if (messages.Count > 0)
            {
                msg = messages[0];
                messages.RemoveAt(0);
            }
        }

        if (msg != null)
        {
            // X:F only marks the friends list stale; the refetch happens further down in this same
            // call.
            if (msg.msg.StartsWith("X:F"))
            {
                this.friendsDataChanged = true;
            }
            else if (msg.isInvite())
            {
                gotInvite(msg);
            }
            else if (msg.msg.StartsWith("X:R"))
            {
                refreshGameFriends = true;
            }
            else if (msg.msg.StartsWith("X:O"))
            {
                // The payload is "pid,flag", e.g. "X:O42,1" marks player 42 online and "X:O42,0"
                // marks them offline; int.Parse throws on a malformed payload.
                string[] tokens = msg.msg.Substring(3).Split(',');
                int pid = int.Parse(tokens[0]);
                bool isOnline = int.Parse(tokens[1]) > 0;
                if (friendsData != null)
                {
                    friendsData.friendChangedOnlineState(pid, isOnline);
                }
            }
            else if (msg.msg.StartsWith("X:N"))
            {
                int pid = int.Parse(msg.msg.Substring(3));
                PlayFriendsMenu.rejectedInvite(pid);
            }
            else if (msg.msg.StartsWith("X:M"))
            {
                // The first token is the sender name and the rest is the text with its commas
                // restored, e.g. "X:Mp1,hi, there" gives name p1 and text "hi, there".
                string[] tokens = msg.msg.Substring(3).Split(',');
                int ii = 0;
                string pname = tokens[ii++];
                string text = tokens[ii++];
                while (ii < tokens.Length)
                {
                    text += "," + tokens[ii++];

                }
                PlayFriendsMenu.receivedChatMessage(pname, text);
            }
        }

        // friendsDataChanged starts true and is set again by loginRes and X:F. The first call
        // after login therefore fetches the list, and gotFriends stores it.
        if (this.friendsDataChanged)
        {
            this.friendsDataChanged = false;
            getFriends(this.gotFriends);
        }

        if (this.friendsData != null)
        {
            // Shows one pending request per call, and only when no popup is open, so several
            // requests appear one after another.
            if (this.friendsData.requests.Count > 0 && Popup.popup == null)
            {
                PlayerData req = friendsData.requests[0];
                friendsData.requests.RemoveAt(0);
                Debug.Log("Friend Request: " + req.name + "(" + req.pid + ")");
                showFriendRequestNotification(req);
            }
            // Runs once per fetched list because getFriendsRes clears shownNewFriends. seenFriends
            // then clears the shown friends' isNew flags and posts their ids.
            if (!shownNewFriends && this.currentMenu != null)
            {
                this.shownNewFriends = true;
                List<PlayerData> toshow = this.friendsData.getUnseenFriends();
                int num = toshow.Count;
                if (num > 0)
                {
                    PopupNotif.openNotification(this.currentMenu.canvas.transform, num + " New Friends!");
                    this.seenFriends(toshow);
                }
            }
        }
    }


    // ---------------- LOGIN -----------

    public bool isLoggedIn()
    {
        // Takes the same lock on this that save and saved use.
        lock (this)
        {
            return loggedIn;
        }
    }

    bool friendsDataChanged = true;

    /// <summary>
    /// Skips while a login is in flight. A disconnected PVPServer is discarded and a new login is
    /// started, and its reply supplies a fresh PVP address and credentials. Because a failed login
    /// clears logingIn, this retries on the next frame.
    /// </summary>
    void checkLoggedIn()
    {
        if (logingIn)
        {
            return;
        }

        if (pvpServer != null && !pvpServer.isConnected())
        {
            pvpServer = null;
        }

        if (pvpServer == null)
        {
            // Cleared first because login returns immediately while loggedIn is set.
            this.loggedIn = false;
            login();
        }
    }

    void login()
    {
        if (this.loggedIn)
        {
            return;
        }
        logingIn = true;

        // The login post carries the device id, app version and platform, plus the social id when
        // authentication produced one.
        Dictionary<string, string> data = new Dictionary<string, string>();
        data.Add("m", "0");
        data.Add("udid", SystemInfo.deviceUniqueIdentifier);
        data.Add("version", Application.version);
        data.Add("platform", Application.platform.ToString());

        if (socialAuthed && Social.localUser.id != null && Social.localUser.id.Length > 0)
        {
            data.Add("social", Social.localUser.id);
        }

        server.post(data, loginRes, null);
    }

    /// <summary>
    /// On an error reply the state stays logged out, so checkLoggedIn retries. On success, gameData
    /// is rebuilt from the reply, and the PVP connection is opened from the reply's server fields.
    /// </summary>
    void loginRes(Dictionary<string, string> data, object obj)
    {
        if (data.ContainsKey("error"))
        {
            this.logingIn = false;
            return;
        }
        this.loggedIn = true;
        this.logingIn = false;
        this.friendsDataChanged = true;

        this.gameData = PlayerData.fromData(data);

        if (socialAuthed && Social.localUser.id != null && Social.localUser.userName != null && Social.localUser.userName.Length > 0)
        {
            // When no fbid is linked, the social user name replaces the name, and changeName makes
            // the following save include it.
            if (this.gameData.fbid == null || this.gameData.fbid.Length == 0)
            {
                this.gameData.changeName = true;
                this.gameData.name = Social.localUser.userName;
                this.save();
            }
        }
        pvpServRes(data);

        if (uiPanel != null)
        {
            uiPanel.updateData();
        }
        this.loginEvent.Invoke();
    }

    /// <summary>
    /// Needs user, pass, group, server and port in the login reply. The dictionary indexer throws
    /// on a missing key, and int.Parse throws on a non-numeric value.
    /// </summary>
    void pvpServRes(Dictionary<string, string> data)
    {
        PVPUser user = new PVPUser();
        user.user = data["user"];
        user.pass = data["pass"];
        user.group = int.Parse(data["group"]);
        changePVPServer(data["server"], int.Parse(data["port"]), user, false);
    }

    /// <summary>
    /// Always closes the current connection before opening the new one. With notifyServer set, the
    /// new server, port, user and group are posted with the player's pid; startGame uses this when
    /// a match assigns another server.
    /// </summary>
    void changePVPServer(string srvr, int port, PVPUser user, bool notifyServer = false)
    {
        dissconectPVPServer();

        pvpServer = new PVPServer();
        pvpServer.server = srvr;
        pvpServer.port = port;
        pvpServer.user = user;
        pvpServer.connect();

        if (notifyServer)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data["m"] = "6";
            data["pid"] = gameData.pid + "";
            data["server"] = srvr;
            data["port"] = port + "";
            data["user"] = user.user;
            data["group"] = user.group + "";


            server.post(data);
        }
    }


    /// <summary>
    /// Posted from OnApplicationPause on resume; it reads gameData.pid.
    /// </summary>
    public void sendOnline()
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        data["m"] = 16 + "";
        data["pid"] = gameData.pid + "";

        server.post(data);
    }

    /// <summary>
    /// Posted on pause and on quit through OnApplicationPause.
    /// </summary>
    public void sendOffline()
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        data["m"] = 17 + "";
        data["pid"] = gameData.pid + "";

        server.post(data);
    }


    bool saving;
    bool saveAgain;

    /// <summary>
    /// Coalesces saves: while one save awaits its reply, further calls only set saveAgain, and
    /// saved then issues one more save with the latest gameData. For example, five calls during one
    /// round trip cause two posts.
    /// </summary>
    public void save()
    {
        lock (this)
        {
            if (this.saving)
            {
                this.saveAgain = true;
                return;
            }
            this.saving = true;

            Dictionary<string, string> data = new Dictionary<string, string>();
            data["m"] = 7 + "";
            data["pid"] = gameData.pid + "";
            data["winnings"] = gameData.winnings + "";
            data["cash"] = gameData.cash + "";

            // changeName and setPic are one-shot: the name and the picture go out on the next
            // posted save only, and then the flags are cleared.
            if (this.gameData.changeName)
            {
                data["name"] = gameData.name;
            }
            this.gameData.changeName = false;

            // code is taken from earlier save replies or the recovery reply and is sent back with
            // every save.
            data["code"] = gameData.code;

            data["stats"] = this.gameData.getStats();
            data["rr"] = this.gameData.rateReward ? "1" : "0";

            if (gameData.fbid != null && gameData.fbid.Length > 0)
            {
                data["fbid"] = gameData.fbid;
            }
            if (this.gameData.setPic && this.gameData.pic != null && this.gameData.pic.Length > 0)
            {
                // The picture value is URL-escaped before it is posted.
                data["pic"] = WWW.EscapeURL(this.gameData.pic);
                Debug.Log("EPIC:" + WWW.EscapeURL(this.gameData.pic));
            }
            this.gameData.setPic = false;

            server.post(data, saved, null);
        }

        // Listeners and the UI panel are refreshed only when a save was actually posted, not when
        // it was deferred.
        saveEvent.Invoke();
        if (uiPanel != null)
        {
            uiPanel.updateData();
        }
    }

    /// <summary>
    /// Handles the reply to the recovery request that saved sends on error: the new code is stored
    /// and the save is retried with it.
    /// </summary>
    void saveSecond(Dictionary<string, string> data, object obj)
    {
        if (data.ContainsKey("code"))
        {
            gameData.code = data["code"];
            this.save();
        }
        else
        {
            Debug.LogError("Node Code From Server Unable to Save again!");
        }
    }

    /// <summary>
    /// Clears saving first so that the retry paths below can post. An error reply drops any pending
    /// saveAgain and asks the server for a new code, which saveSecond then uses to save again.
    /// </summary>
    void saved(Dictionary<string, string> data, object obj)
    {
        lock (this)
        {
            this.saving = false;
            if (data != null)
            {
                if (data.ContainsKey("error"))
                {
                    this.saveAgain = false;
                    data = new Dictionary<string, string>();
                    data["m"] = 8 + "";
                    data["pid"] = gameData.pid + "";

                    server.post(data, saveSecond, null);
                }
                else if (data.ContainsKey("code"))
                {
                    gameData.code = data["code"];
                }

                // The monitor lock is re-entrant, so calling save while this method holds it is
                // allowed.
                if (this.saveAgain)
                {
                    this.saveAgain = false;
                    save();
                }
            }
        }
    }

    /// <summary>
    /// Closes and drops the PVP link; on the next frame checkLoggedIn sees it missing and starts a
    /// new login.
    /// </summary>
    public void dissconectPVPServer()
    {
        if (this.pvpServer != null)
        {
            this.pvpServer.close();
            this.pvpServer = null;
        }
    }

    // ---------------- LOGIN -----------

    public void openMenu()
    {
        // The submenu history is cleared before the main menu scene loads.
        SubMenu.history.Clear();
        SceneManager.LoadSceneAsync("Scenes/MainMenu");
    }

    public void exitGame()
    {
        // Dropping the PVP link makes checkLoggedIn log in again, giving the menus a fresh PVP
        // connection.
        dissconectPVPServer();
        this.currentGame = null;
        openMenu();
    }

    public void showNotEnoughCash()
    {
        if (Localisation.needsTranslation())
        {
            Notification.showMessage(Localisation.Translate("You Do Not Have Enough to play this table"), currentMenu.canvas);
        }
        else
        {
            Notification.showMessage("You don't have enough " + Notification.CASH_STRING + "\nto play this table", currentMenu.canvas);
        }
    }

    // ---------------- PLAY GAME -----------

    public int waitingStake;
    /// <summary>
    /// -1 means no hosted or joined friend game. hostGameRes and joinGame set it; leaveGame and
    /// startGame reset it.
    /// </summary>
    public int waitingGID = -1;

    /// <summary>
    /// A stake of 0 or less starts the local tutorial at once. Otherwise the method requests a
    /// random table and begins the 5-second phase that Update counts down.
    /// </summary>
    public void joinRandomGame(int stake)
    {
        if (stake <= 0)
        {
            this.startGame(null);
            return;
        }

        this.isWaitingToJoinGame = true;

        Dictionary<string, string> data = new Dictionary<string, string>();
        data["m"] = 1 + "";
        data["pid"] = gameData.pid + "";
        data["stake"] = stake + "";
        server.post(data);

        this.waitingDelay = stake <= 0? 1 : 5;
        this.postedPlay = false;
        this.waitingStake = stake;
    }

    /// <summary>
    /// The second matchmaking request, which Update sends when the first phase expires; Update then
    /// allows 3 more seconds.
    /// </summary>
    public void postPlayGame()
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        data["m"] = 4 + "";
        data["pid"] = gameData.pid + "";

        server.post(data);
        this.waitingDelay = 3;
        this.postedPlay = true;
    }

    /// <summary>
    /// Ends every waiting state and builds the PVPGame. A null payload builds the tutorial: you at
    /// order 0 and three fixed Tutor players at orders 1 to 3 with pids 0 to 2. Otherwise the JSON
    /// list holds stake, user, pass, server and port as strings, followed by one object per player.
    /// </summary>
    void startGame(string msg)
    {
        // Starting any game, tutorial or not, marks the tutorial as played.
        Game.setPlayedTutorial(true);

        bool waitingOnGame = this.waitingGID >= 0;

        this.isWaitingToJoinGame = false;
        this.waitingDelay = 0;
        this.postedPlay = false;
        this.waitingGID = -1;
        this.waitingStake = 0;

        int stake = 0;
        int myOrder = 0;
        List<PlayerData> players = new List<PlayerData>();
        if (msg == null)
        {
            PlayerData pd = this.gameData;
            pd.order = myOrder;
            pd.isYou = true;
            players.Add(pd);
            for (int i = 0; i < 3; i++)
            {
                pd = new PlayerData();
                pd.name = "Tutor " + (i + 1);
                pd.pid = i;
                pd.winnings = 100000;
                pd.cash = 1000000;
                pd.gamesPlayed = 1;
                pd.biggestWin = 100;
                pd.highestLeague = 1000000;
                pd.places[0] = 1;
                pd.order = i + 1;
                players.Add(pd);
            }
        }
        else
        {
            JSONObject obj = new JSONObject(msg, -2, false, false);
            int i = 0;
            stake = int.Parse(obj.list[i++].str);
            string user = obj.list[i++].str;
            string pass = obj.list[i++].str;
            string server = obj.list[i++].str;
            string port = obj.list[i++].str;
            for (; i < obj.list.Count; i++)
            {
                Dictionary<string, string> data = obj.list[i].ToDictionary();
                PlayerData pd = PlayerData.fromData(data);
                // Your own entry is swapped for the local gameData, so the match updates the same
                // object, while keeping the order the server assigned.
                if (pd.pid == gameData.pid)
                {
                    myOrder = pd.order;
                    pd = this.gameData;
                    pd.isYou = true;
                    pd.order = myOrder;
                }
                players.Add(pd);
            }
            // A user of "x" in any letter case keeps the current PVP server. Any other value
            // switches to the given server and reports the move.
            if (!user.ToLower().Equals("x"))
            {
                PVPUser v = new PVPUser();
                v.user = user;
                v.pass = pass;
                this.changePVPServer(server, int.Parse(port), v, true);
            }
        }

        this.currentGame = new PVPGame();
        this.currentGame.server = pvpServer;
        this.currentGame.stake = stake;
        // shownFinding is set for friend games and for stake 0.
        this.currentGame.shownFinding = waitingOnGame || stake == 0;
        // Players are sorted by a PlayerDataComparer built from your order before they are added
        // to the match.
        players.Sort(new PlayerDataComparer(myOrder));

        for (int i = 0; i < players.Count; i++)
        {
            this.currentGame.addPlayer(players[i]);
        }
    }

    /// <summary>
    /// True once a friend game is hosted or joined and postPlayGame has been sent.
    /// </summary>
    public bool isWaitingForGame()
    {
        return this.waitingGID >= 0 && this.postedPlay;
    }

    /// <summary>
    /// Leaves any current friend game first, then asks the server for a new one; hostGameRes
    /// receives the new gid.
    /// </summary>
    public void hostGame(int stake)
    {
        if (this.waitingGID >= 0)
        {
            leaveGame();
        }

        this.waitingGID = -1;
        this.postedPlay = false;
        this.refreshGameFriends = false;

        Dictionary<string, string> data = new Dictionary<string, string>();
        data["m"] = 5 + "";
        data["pid"] = gameData.pid + "";
        data["stake"] = stake + "";
        this.waitingStake = stake;

        server.post(data, hostGameRes, null);
    }

    /// <summary>
    /// Opens the friends play menu in host mode with the stake and the new gid; it reads
    /// currentMenu.canvas.
    /// </summary>
    void hostGameRes(Dictionary<string, string> data, object obj)
    {
        this.waitingGID = int.Parse(data["gid"]);
        PlayFriendsMenu subMenu = SubMenu.openSubmenu(this.currentMenu.canvas, "PlayFriendsMenu").GetComponent<PlayFriendsMenu>();
        subMenu.setStake(this.waitingStake, this.waitingGID);
        subMenu.setAsHost();

    }

    /// <summary>
    /// Resets every waiting field locally before telling the server, so Update stops polling from
    /// the next frame.
    /// </summary>
    public void leaveGame()
    {
        this.isWaitingToJoinGame = false;
        this.refreshGameFriends = false;
        this.waitingGID = -1;
        this.waitingStake = 0;
        this.postedPlay = false;

        Dictionary<string, string> data = new Dictionary<string, string>();
        data["m"] = 2 + "";
        data["pid"] = gameData.pid + "";

        server.post(data);
    }

    /// <summary>
    /// Refuses with a notice when the stake exceeds cash. waitingGID is set right after posting, so
    /// Update starts polling for Start before the reply arrives.
    /// </summary>
    public void joinGame(int gid, int stake)
    {
        if (stake > this.gameData.cash)
        {
            this.showNotEnoughCash();
            return;
        }

        if (this.waitingGID >= 0)
        {
            leaveGame();
        }

        this.postedPlay = false;

        Dictionary<string, string> data = new Dictionary<string, string>();
        data["m"] = 1 + "";
        data["pid"] = gameData.pid + "";
        data["stake"] = stake + "";
        data["gid"] = gid + "";
        server.post(data, joinGameRes, null);

        this.waitingStake = stake;
        this.waitingGID = gid;
    }

    /// <summary>
    /// Opens the friends play menu as a joiner; unlike hostGameRes, it does not call setAsHost.
    /// </summary>
    void joinGameRes(Dictionary<string, string> data, object obj)
    {
        PlayFriendsMenu subMenu = SubMenu.openSubmenu(this.currentMenu.canvas, "PlayFriendsMenu").GetComponent<PlayFriendsMenu>();
        subMenu.setStake(this.waitingStake, this.waitingGID);
    }

    public void rejectGameInvite(int gid)
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        data["m"] = 18 + "";
        data["pid"] = gameData.pid + "";
        data["gid"] = gid + "";

        server.post(data);
    }

    public void sendChatMessage(string msg)
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        data["m"] = 19 + "";
        data["pid"] = gameData.pid + "";
        data["msg"] = msg;

        server.post(data);
    }

    /// <summary>
    /// Builds the invite notification from prefabs/Notif under the current menu canvas.
    /// </summary>
    void gotInvite(PVPMessage msg)
    {
        if (msg.isInvite())
        {
            GameObject go = (GameObject)Resources.Load("prefabs/Notif");
            GameObject g = MonoBehaviour.Instantiate(go, currentMenu.canvas.transform);
            Notification notif = g.GetComponent<Notification>();
            notif.setInvite(msg.inviteName, msg.inviteGiD, msg.inviteStake);
        }
    }

    /// <summary>
    /// Callbacks are queued and matched to replies by position, so replies must come back in the
    /// order the requests were posted.
    /// </summary>
    public void whoHasJoinedGame(int gid, FriendsListCallBack callb)
    {
        jgCallBs.Add(callb);

        Dictionary<string, string> data = new Dictionary<string, string>();
        data["m"] = 3 + "";
        data["pid"] = gameData.pid + "";
        data["gid"] = gid + "";

        server.post(data, whoHasJoinedGameRes, null);
    }

    List<FriendsListCallBack> jgCallBs = new List<FriendsListCallBack>();

    /// <summary>
    /// Pops the oldest callback; a null callback is skipped but still removed.
    /// </summary>
    void whoHasJoinedGameRes(JSONObject jobj, object obj)
    {
        List<PlayerData> players = new List<PlayerData>();

        JSONObject plObj = jobj["players"];
        foreach (var jo in plObj.list)
        {
            players.Add(PlayerData.fromData(jo.ToDictionary()));
        }

        if (jgCallBs.Count > 0)
        {
            if (jgCallBs[0] != null) jgCallBs[0].Invoke(players);
            jgCallBs.RemoveAt(0);
        }
    }

    public void inviteFriendToGame(PlayerData friend, int gid, int stake)
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        data["m"] = 15 + "";
        data["pid"] = gameData.pid + "";
        data["fid"] = friend.pid + "";
        data["stake"] = stake + "";
        data["gid"] = gid + "";

        server.post(data);
    }

    // --------------------- PLAY GAME -------------------

    public void postDebugData(string text)
    {
    }

    /// <summary>
    /// Escapes newlines so each message stays on one log line, and copies it to the running match's
    /// debug output.
    /// </summary>
    public static void debug(string msg)
    {
        msg = msg.Replace("\n", "\\n");
        Debug.Log(msg);
        if (Game.game.currentGame != null)
        {
            Game.game.currentGame.debug(msg);
        }
    }

    /// <summary>
    /// Returns the title of the band just below the first stake that exceeds the value. For
    /// example, 600 first falls below 2500 at index 3, giving stakeTitles[2] "Japan". 0 gives
    /// "Tutorial", and 1000000 or more finds no larger stake and falls back to "USA".
    /// </summary>
    public string getTableName(int stake)
    {
        string title = null;
        for (int i = 0; i < stakes.Length; i++)
        {
            int sk = stakes[i];
            if (stake < sk && i > 0)
            {
                title = stakeTitles[i - 1];
                break;
            }
        }
        if (title == null)
        {
            title = stakeTitles[stakeTitles.Length - 1];
        }

        if (Localisation.needsTranslation())
        {
            title = Localisation.Translate(title);
        }

        return title;
    }

    /// <summary>
    /// Returns the index of the first stake at or above the value: 600 gives 3, 100 gives 1, 0 or
    /// negative gives 0, and anything above 1000000 is clamped to 9.
    /// </summary>
    public static int getStakeID(int stake)
    {
        for (int i = 0; i < stakes.Length; i++)
        {
            int sk = stakes[i];
            if (stake <= sk)
            {
                return i;
            }
        }
        return stakes.Length - 1;
    }

    /// <summary>
    /// Looks up the turn time by band, e.g. 600 maps to index 3 and 10 seconds, and 0 to 20
    /// seconds. The default of 10 applies only when the index falls outside turnTimes.
    /// </summary>
    public static int getTurnTime(int stake)
    {
        int turntime = 10;
        int id = getStakeID(stake);
        if (id >= 0 && id < turnTimes.Length)
        {
            turntime = turnTimes[id];
        }
        return turntime;
    }

    /// <summary>
    /// Uses the running match's stake, or 0 (20 seconds) when there is no match or no instance.
    /// </summary>
    public static int getTurnTime()
    {
        int stake = 0;
        if (game != null && game.currentGame != null)
        {
            stake = game.currentGame.stake;
        }
        return getTurnTime(stake);
    }

    // ------------ Friends ----------

    public void sendFriendRequest(PlayerData friend)
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        data["m"] = 10 + "";
        data["pid"] = gameData.pid + "";
        data["friend"] = friend.pid + "";

        server.post(data);
    }

    public void acceptFriendRequest(PlayerData friend)
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        data["m"] = 11 + "";
        data["pid"] = gameData.pid + "";
        data["friend"] = friend.pid + "";

        server.post(data);
    }

    public void rejectFriendRequest(PlayerData friend)
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        data["m"] = 12 + "";
        data["pid"] = gameData.pid + "";
        data["friend"] = friend.pid + "";

        server.post(data);
    }

    /// <summary>
    /// There is one callback slot: a second call before the reply replaces the first callback, and
    /// the reply goes to the newest one.
    /// </summary>
    public void getFriends(FDResultsDelegate callB)
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        data["m"] = 13 + "";
        data["pid"] = gameData.pid + "";

        this.frCallB = callB;
        server.post(data, getFriendsRes, null);
    }

    FDResultsDelegate frCallB;

    /// <summary>
    /// Builds a fresh FriendsData from the friends and requests arrays, and clears shownNewFriends
    /// so the next processMessage call announces unseen friends.
    /// </summary>
    void getFriendsRes(JSONObject jobj, object obj)
    {
        Debug.Log("Got FD Rsult");
        List<JSONObject> friends = jobj.GetField("friends").list;
        List<JSONObject> requests = jobj.GetField("requests").list;

        FriendsData fd = new FriendsData();

        foreach (var jsonObj in friends)
        {
            Dictionary<string, string> data = jsonObj.ToDictionary();
            fd.friends.Add(PlayerData.fromData(data));
        }

        foreach (var jsonObj in requests)
        {
            Dictionary<string, string> data = jsonObj.ToDictionary();
            fd.requests.Add(PlayerData.fromData(data));
        }

        shownNewFriends = false;
        frCallB(fd);
    }

    /// <summary>
    /// This is the callback processMessage passes to getFriends; it stores the list with the time
    /// it arrived.
    /// </summary>
    void gotFriends(FriendsData fd)
    {
        this.friendsData = fd;
        this.friendsData.updated = DateTime.Now;
    }

    /// <summary>
    /// Ids are sent as a comma list, e.g. pids 3 and 7 give "3,7", and isNew is cleared locally at
    /// the same time. An empty list posts nothing.
    /// </summary>
    public void seenFriends(List<PlayerData> friends)
    {
        if (friends.Count == 0)
        {
            return;
        }
        Dictionary<string, string> data = new Dictionary<string, string>();
        data["m"] = 14 + "";
        data["pid"] = gameData.pid + "";

        string sids = "";
        for (int i = 0; i < friends.Count; i++)
        {
            if (i != 0)
            {
                sids += ",";
            }
            sids += friends[i].pid;
            friends[i].isNew = false;
        }
        data["friends"] = sids;

        server.post(data);
    }

    /// <summary>
    /// Returns without showing anything when no menu is up; by then processMessage has already
    /// removed the request from its queue.
    /// </summary>
    public void showFriendRequestNotification(PlayerData friend)
    {
        if (currentMenu == null)
        {
            return;
        }
        GameObject go = (GameObject)Resources.Load("prefabs/Notif");
        GameObject g = MonoBehaviour.Instantiate(go, currentMenu.canvas.transform);
        Notification notif = g.GetComponent<Notification>();
        notif.setFriend(friend);
    }

    public bool isLoggedInToFB()
    {
        return FBConnector.isLoggedInToFB();
    }

    public void signOutOfFB()
    {
        FBConnector.signOutOfFB();
    }

    public void signInToFB()
    {
        FBConnector.signInToFB();
    }

    public void getFBFriends()
    {
        FBConnector.getFBFriends();
    }

    /// <summary>
    /// start -1 and limit 20 are sent when the caller does not give them. Callbacks are queued and
    /// matched to replies by position, as in whoHasJoinedGame.
    /// </summary>
    public void getHighscores(LBCallBack callB, int type, int start = -1, int limit = 20)
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        data["m"] = 21 + "";
        data["pid"] = gameData.pid + "";
        data["start"] = start + "";
        data["limit"] = limit + "";
        data["type"] = type + "";
        this.hsCallBs.Add(callB);
        server.post(data, getHighscoresRes, null);
    }

    List<LBCallBack> hsCallBs = new List<LBCallBack>();

    void getHighscoresRes(JSONObject jobj, object obj)
    {
        Debug.Log("Got HS Rsult");
        List<JSONObject> playersObjs = jobj.GetField("players").list;
        // The reply's count field is passed to the callback as its rank argument.
        int rank = (int)jobj["count"].n;

        List<PlayerData> players = new List<PlayerData>();

        foreach (var jsonObj in playersObjs)
        {
            Dictionary<string, string> data = jsonObj.ToDictionary();
            players.Add(PlayerData.fromData(data));
        }

        if (hsCallBs.Count > 0)
        {
            LBCallBack cb = hsCallBs[0];
            cb(players, rank);
            hsCallBs.RemoveAt(0);
        }
    }

    /// <summary>
    /// callB also travels as the request's context object, so getRankRes fires only while it is
    /// still the latest callback. Once a newer request is made, an older request's reply is
    /// ignored.
    /// </summary>
    public void getRank(RankCallBack callB, int type)
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        data["m"] = 22 + "";
        data["pid"] = gameData.pid + "";
        data["type"] = type + "";

        this.hsRCallB = callB;
        server.post(data, getRankRes, callB);
    }

    RankCallBack hsRCallB;

    void getRankRes(Dictionary<string, string> data, object obj)
    {
        Debug.Log("Got HSR Rsult");
        int rank = int.Parse(data["rank"]);
        if (hsRCallB != null && (object)hsRCallB == obj)
        {
            hsRCallB(rank);
            hsRCallB = null;
        }
    }

    /// <summary>
    /// Sends the store receipt Base64-encoded over its UTF-8 bytes, with cd carried through as the
    /// callback context.
    /// </summary>
    public void ValidateIAPPurchase(IAPCallData cd)
    {
        if (cd.iapProduct == null)
        {
            return;
        }

        string sstr = "";


        if (cd.iapProduct != null)
        {
            sstr = cd.iapProduct.receipt;
        }
        Debug.Log("IAP Raw Receipt:" + sstr);
        byte[] st = System.Text.Encoding.UTF8.GetBytes(sstr);
        sstr = System.Convert.ToBase64String(st);
        Debug.Log("IAP Receipt:" + sstr);

        Dictionary<string, string> data = new Dictionary<string, string>();
        data["m"] = 24 + "";
        data["pid"] = gameData.pid + "";
        data["receipt"] = sstr;

        object end = cd;
        server.post(data, ValidateIAPPurchaseRes, end);
    }

    /// <summary>
    /// Succeeds only when the server answers YES and echoes back a receipt that decodes to exactly
    /// the one sent. The callback gets the result and the product either way.
    /// </summary>
    void ValidateIAPPurchaseRes(JSONObject jobj, object obj)
    {
        IAPCallData cd = (IAPCallData)obj;
        Debug.Log("Got IAP Rsult");

        bool result = (jobj.GetField("result").str == "YES");

        if (result)
        {
            string strrr = jobj.GetField("receipt").str;
            byte[] dsr = System.Convert.FromBase64String(strrr);
            strrr = System.Text.Encoding.UTF8.GetString(dsr);
            if (strrr != cd.iapProduct.receipt)
            {
                Debug.Log("IAP Not SAME");
            }
            result = cd.iapProduct == null || strrr == cd.iapProduct.receipt;
        }

        if (cd.iapCallB != null)
        {
            cd.iapCallB(result, cd.iapProduct);
        }
    }

    /// <summary>
    /// Uses a single callback slot that is kept after use, so later replies also go to the last
    /// callback set.
    /// </summary>
    public void getDummyList(FriendsListCallBack callB)
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        data["m"] = 23 + "";
        data["pid"] = gameData.pid + "";

        this.dummyCB = callB;
        server.post(data, getDummyListRes, null);
    }

    FriendsListCallBack dummyCB;

    void getDummyListRes(JSONObject jobj, object obj)
    {
        Debug.Log("Got Dummy Rsult");
        List<JSONObject> playersObjs = jobj.GetField("players").list;

        List<PlayerData> players = new List<PlayerData>();

        foreach (var jsonObj in playersObjs)
        {
            Dictionary<string, string> data = jsonObj.ToDictionary();
            players.Add(PlayerData.fromData(data));
        }

        if (dummyCB != null)
        {
            dummyCB(players);
        }
    }

    /// <summary>
    /// Shows the amount with the cash label, untranslated; does nothing when no menu canvas exists.
    /// </summary>
    public void showGotCash(int cash)
    {
        if (this.currentMenu != null && this.currentMenu.canvas != null)
        {
            Notification popup = Notification.showMessage(PlayerData.getCashString(cash) + " " + Notification.CASH_STRING, currentMenu.canvas);
            popup.removeTranslation();
        }
    }

    public void playSound(string name)
    {
        if (!Game.hasSound())
        {
            return;
        }

        // Alternates sources on each call through asIndex: 0 uses audioSource and moves to 1, and
        // 1 uses audioSource2 and resets to 0.
        AudioSource src = this.audioSource;
        if (this.asIndex > 0)
        {
            src = this.audioSource2;
            this.asIndex = 0;
        }
        else
        {
            asIndex++;
        }

        AudioClip ac;
        // Clips are loaded from Resources/Sounds once per name and cached, including a null result
        // when no clip of that name exists.
        if (!this.acHash.ContainsKey(name))
        {
            ac = Resources.Load<AudioClip>("Sounds/" + name);
            this.acHash[name] = ac;
        }
        ac = this.acHash[name];
        src.PlayOneShot(ac);
    }


    Dictionary<string, AudioClip> acHash = new Dictionary<string, AudioClip>();



    public void playDealSound()
    {
        // Random.Range with int bounds excludes the upper bound, so this picks deal1 to deal5.
        int index = UnityEngine.Random.Range(1, 6);
        playSound("deal" + index);
    }

    public void playPlaceSound()
    {
        // Picks place1 to place7, since the upper bound is excluded.
        int index = UnityEngine.Random.Range(1, 8);
        playSound("place" + index);
    }

    public void playDrawSound()
    {
        // Picks draw1 to draw4.
        int index = UnityEngine.Random.Range(1, 5);
        playSound("draw" + index);
    }

    public void playBurnSound()
    {
        // Picks burn1 to burn5.
        int index = UnityEngine.Random.Range(1, 6);
        playSound("burn" + index);
    }

    int asIndex = 0;

    public static bool hasSound()
    {
        // A missing key reads as 0, so sound counts as off until setDefaultSettings has stored a
        // value.
        return PlayerPrefs.GetInt("Sound") > 0;
    }

    public static bool hasVibrate()
    {
        return PlayerPrefs.GetInt("Vibrate") > 0;
    }

    public static void setSound(bool b)
    {
        PlayerPrefs.SetInt("Sound", b ? 1 : 0);
    }

    public static void setVibrate(bool b)
    {
        PlayerPrefs.SetInt("Vibrate", b ? 1 : 0);
    }

    public static void setDefaultSettings()
    {
        // Runs only on first launch, detected by the missing Sound key: sound on, vibration off.
        if (!PlayerPrefs.HasKey("Sound"))
            {
                setSound(true);
                setVibrate(false);
            }
        }

    public static bool hasPlayedTutorial()
    {
        return PlayerPrefs.GetInt("PlayedTutorial") > 0;
    }

    public static void setPlayedTutorial(bool b)
    {
        PlayerPrefs.SetInt("PlayedTutorial", b ? 1 : 0);
    }

    public static bool hasPurchasedStarterPack()
    {
        // Checks only that the key exists; the stored value is never read.
        return PlayerPrefs.HasKey("starterPack");
    }

    public void setPurchasedStarterPack()
    {
        PlayerPrefs.SetInt("starterPack", 1);
    }

    public void openRatingLink()
    {

        // Opens the store page for this app's identifier using the market: scheme.
        Application.OpenURL("market://details?id=" + Application.identifier);

    }

    public void showRateAppPopup()
    {
        // Once either answer sets AskedRated to 1, the prompt never shows again.
        if (PlayerPrefs.HasKey("AskedRated") && PlayerPrefs.GetInt("AskedRated") == 1)
        {
            return;
        }
        // Shown only after login and when places[0] is at least 4; it reads currentMenu.canvas.
        if (gameData != null && gameData.places[0] >= 4)
        {
            System.Text.StringBuilder msg = new System.Text.StringBuilder();

            msg.Append(Localisation.Translate("Enjoying Chicken Head?"));
            msg.Append("\n");
            msg.Append(Localisation.Translate("Rate us on the App Store!"));
            msg.Append("\n");

            msg.Append(PlayerData.getCashString(Economy.ratingReward));
            msg.Append(Notification.CASH_STRING);
            Notification.askQuestion(msg.ToString(), currentMenu.canvas, this.showRateAppPopupConfirm);
        }
    }

    void showRateAppPopupConfirm(bool confirm)
    {
        // Either answer stops future prompts. Confirming also sets Rating, so the next resume pays
        // the reward in OnApplicationPause.
        PlayerPrefs.SetInt("AskedRated", 1);
        if (confirm)
        {
            PlayerPrefs.SetInt("Rating", 1);
            this.openRatingLink();
        }
    }
}

} //namespace TELTATRA
