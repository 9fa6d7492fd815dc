/*
 * Runs one four-seat card game scene. It sizes the table, deck, stack and seat layout from the
 * screen, builds card objects from the current game's deck and deals them one at a time. Each
 * frame it then drives the setup phase and the play phase. Playing a card or picking up the stack
 * does not move anything at once: it adds AnimStep entries to animSteps, and Update runs them in
 * order, one head step at a time. While that queue is non-empty, turn changes, buttons and
 * end-of-game checks wait. A turn hand-off is stored in nextPlayer and applied by Update once the
 * queue drains. Layout needs the seats to exist first, so updateInit does nothing until init has
 * filled players.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TELTATRA;

/// <summary>
/// Seat 0 of players is the local player at the bottom of the screen, seat 1 is on the left, seat 2
/// at the top and seat 3 on the right. Seat positions are held in screen pixels and turned into
/// table points through getPointAt.
/// </summary>
public class Dealer : MonoBehaviour {
    public UnityEngine.Object card;
    public Camera _camera;
    public Canvas canvas;
    public UnityEngine.Object marker;
    public Transform table;
    public Text debugText;
    public Text gameText;
    public ResultsPanel results;
    public Button doneB;
    public Button pick1B;
    public Button pick2B;
    public Button pick3B;
    public RectTransform pointer;
    public GameObject tutorial;
    public Text tutorialText;
    /// <summary>
    /// Set from tutorialText in Start so that Update can restore the text after
    /// refreshTutorialTextSize makes it transparent for one frame.
    /// </summary>
    private Color tutorialTextColor = new Color();
    public GameObject[] pads;
    public EmojiPanel emoPanel;
    /// <summary>
    /// Distance along a camera ray or below the camera used by the one-argument getPointAt and by
    /// getPointAtVP.
    /// </summary>
    [NonSerialized]
    public float distFromCam = 4;
    /// <summary>
    /// Taken from the bounds of the first card created after calculatedCardHeight is reset. It is
    /// the vertical step between cards piled in the deck, in the stack and in hidden and face-up
    /// table slots.
    /// </summary>
    [NonSerialized]
    public float cardThickness = 0;
    [NonSerialized]
    public float maxCardOverlap = 0.25f;
    /// <summary>
    /// Fraction of a table card that stays covered; getCardPosition moves table slots off the seat
    /// point by oCardSPSize.y * (1 - cardCoverP).
    /// </summary>
    [NonSerialized]
    public float cardCoverP = 0.55f;
    [NonSerialized]
    public float cardGap = 5;
    [NonSerialized]
    public float deckPad = 30;
    [NonSerialized]
    public float deckScale = 2;
    [NonSerialized]
    public bool calculatedCardHeight = false;
    /// <summary>
    /// Screen size in pixels, from getScreenSize.
    /// </summary>
    [NonSerialized]
    public Vector3 screenSize = new Vector3(0, 0);
    /// <summary>
    /// Area above the local player's strip: full width, and the screen height minus
    /// oScreenOrigin.y.
    /// </summary>
    [NonSerialized]
    public Vector3 oScreenSize = new Vector3(0, 0);
    /// <summary>
    /// Bottom-left of the opponents' area, one card height plus cardGap above the screen bottom.
    /// </summary>
    [NonSerialized]
    public Vector3 oScreenOrigin = new Vector3(0, 0);
    private Vector3 ppSize = new Vector3();
    private float ppGap = 5;
    /// <summary>
    /// Card size in screen pixels. y comes from a fraction of the screen height and x from the card
    /// mesh's aspect ratio in createCard.
    /// </summary>
    [NonSerialized]
    public Vector3 cardSPSize = new Vector3(0, 0);
    /// <summary>
    /// cardSPSize shrunk by the fit factor from calculateCardScale; deck, stack and seat layout all
    /// use this size.
    /// </summary>
    [NonSerialized]
    public Vector3 oCardSPSize = new Vector3(0, 0);
    /// <summary>
    /// Bounds of the reference card; getCardScale divides by twice its z extent.
    /// </summary>
    [NonSerialized]
    public Vector3 cardExtents = Vector3.zero;
    [NonSerialized]
    private DeviceOrientation orientation;
    [NonSerialized]
    public bool isLandscape = false;
    [NonSerialized]
    public Vector3 screenOriginWP = new Vector3(0, 0);
    [NonSerialized]
    public float cardWidth = 1;
    [NonSerialized]
    public float cardHeight = 1;
    [NonSerialized]
    public float oCardWidth = 1;
    [NonSerialized]
    public float oCardHeight = 1;
    private float yOffset = 0;
    /// <summary>
    /// Every card made by shuffle, so removeCards can destroy them all before a new deal.
    /// </summary>
    [NonSerialized]
    private List<Card> cards = new List<Card>();
    /// <summary>
    /// Four fixed seats. init fills them in order from game.players, so game.players needs at least
    /// four entries.
    /// </summary>
    [NonSerialized]
    public Player[] players = new Player[4];
    /// <summary>
    /// Index 0 is the next card nextCard removes, and positionDeck places it on top of the pile.
    /// </summary>
    [NonSerialized]
    public List<Card> deck = new List<Card>();
    /// <summary>
    /// The last element is the top of the play pile, as getStackCard returns it.
    /// </summary>
    [NonSerialized]
    public List<Card> stack = new List<Card>();
    private CardPosition deckPosition = null;
    private CardPosition stackPosition = null;
    private CardPosition burnPosition = null;
    /// <summary>
    /// Number of cards of the same type in a row on top of the stack that burns it.
    /// </summary>
    [NonSerialized]
    public int burnCount = 3;
    /// <summary>
    /// Index of the host in game.players. Dealing and the smallest-card search in startGame both
    /// start from this seat.
    /// </summary>
    [NonSerialized]
    public int startingHost = 0;
    private bool isDealing = false;
    /// <summary>
    /// Queue of animation, sound, draw and stack-reset steps. Update works only on element 0 and
    /// removes it once it has run.
    /// </summary>
    private List<AnimStep> animSteps = new List<AnimStep>();
    /// <summary>
    /// Time since the last dealt card; deal hands out one card each time it passes 0.1 seconds.
    /// </summary>
    private float dTime = 0;
    private int dealPlayer = 0;
    private GameObject deckP = null;
    private GameObject stackP = null;
    private bool usingTouch = false;
    private bool wasTouch = false;
    private bool isTDown = false;
    public int gamePhase;
    /// <summary>
    /// gamePhase is 0 before dealing ends and again after checkGameFinished ends the game; Update
    /// skips all turn logic while it is 0.
    /// </summary>
    public static int GAME_PHASE_SETUP = 1;
    public static int GAME_PHASE_PLAY = 2;
    /// <summary>
    /// Pending turn hand-off set by playCard and pickUpStack. Update applies it only once animSteps
    /// is empty.
    /// </summary>
    private Player nextPlayer = null;
    /// <summary>
    /// Seat that last played a pick-up card. The turn goes back to it when the targeted seat picks
    /// up the stack, or a counter pick-up is aimed at it.
    /// </summary>
    private Player pickUpPlayer = null;
    private Player thePlayer = null;
    private PVPGame game;
    /// <summary>
    /// Set when the app is paused. On resume, or at the next turn change, the turn timer is reduced
    /// by the time spent away.
    /// </summary>
    private bool wasInBackground = false;
    private DateTime backgroundTime;
    /// <summary>
    /// Card types the local player must play in order during the tutorial. An entry below zero
    /// accepts any card; tutorialPlayerCardIdx advances with each accepted play.
    /// </summary>
    private int[] tutorialPlayersCards = { 2, 5, 18, 3, 17, 17, 7, 16, 9, 18 };
    private int tutorialPlayerCardIdx = 0;
    private int tutorialMsgIndex = 0;
    /// <summary>
    /// One entry is used per showTutorialMessage call. Empty entries are not shown but still use up
    /// a step.
    /// </summary>
    private string[] tutorialMsgs = {
        "The player to get rid of all their cards first is the winner. The player left holding cards is the <b>CHICKEN HEAD</b>!", 
        "Place cards down on the pile that are the <b>same</b> number or <b>HIGHER</b>.",
        "This <b>wild card</b> allows you to <b>skip</b> the next player. It can only be played on an <b>5</b> or <b>higher</b>.",
        string.Empty,string.Empty,string.Empty,string.Empty,
        "You are almost finished! These are your face-down cards. You can only reveal <b>one</b> card at a time. Choose <b>one</b> and see how it goes."
    };
    private string finalTutorialMsg = "What a finish! <b>Good job</b> you’re a natural! Lucky you aren’t the <b>Chicken Head</b>!";
    /// <summary>
    /// Makes updateInit run its layout, shuffle and table setup only once.
    /// </summary>
    private bool secondInit = false;
    private bool shownBooted = false;
    /// <summary>
    /// Zero-based finishing order, passed to Economy.calculateWinnings and shown as place + 1.
    /// </summary>
    private int place = 0;
    private GameObject turnMarker;
    /// <summary>
    /// Set when the emoji panel is opened so that the release of that same tap, seen in Update,
    /// does not close it at once.
    /// </summary>
    private bool emoClick = false;
    /// <summary>
    /// Whether the tutorial pointer should be shown, so showPointer can bring it back after
    /// hidePointer.
    /// </summary>
    private bool pointerOn = false;
    /// <summary>
    /// One-frame flag: refreshTutorialTextSize sets it, and the next Update turns the layout group
    /// back on and restores the text colour.
    /// </summary>
    private bool refreshTMsg = false;

    /// <summary>
    /// With no current game it opens the menu and returns before any setup. Otherwise it sets
    /// orientation, lays out, starts dealing and hooks up exit, tutorial text, analytics and the
    /// back button.
    /// </summary>
    void Start() {
        Game g = Game.game;
        game = g.currentGame;
        if (game == null) {
            g.openMenu();
            return;
        }
        _camera = Camera.main;
        usingTouch = false;
        if (SystemInfo.deviceType == DeviceType.Handheld) {
            usingTouch = true;
        }
        // Must come before init because calculateCardScale reads isLandscape.
        setOrientation(Input.deviceOrientation);
        init();
        // The first call only arms dealing; from then on Update calls deal every frame until all
        // seats hold three hand cards.
        deal();
        results.exit.onClick.AddListener(() => {
            exit();
        });
        tutorialTextColor = tutorialText.color;
        if (Game.game.currentGame.isTutorial()) {
            // Any entry after the first tutorialMsgs.Length in the translated array becomes the
            // closing message. The copy loop needs the array to be at least as long as
            // tutorialMsgs.
            string[] loc = Localisation.transalteTutorialText(tutorialMsgs);
            if (loc.Length > tutorialMsgs.Length) {
                finalTutorialMsg = loc[loc.Length - 1];
            }
            for (int i = 0; i < tutorialMsgs.Length; i++) {
                tutorialMsgs[i] = loc[i];
            }
            GAConnector.eventStartTutorial();
        } else {
            GAConnector.eventStartGame();
        }

        // OnDestroy removes this listener again.
        Game.game.backEvent.AddListener(backButtonEvent);
    }

    void OnDestroy() {
        if (Game.game != null) {
            Game.game.backEvent.RemoveListener(backButtonEvent);
        }
    }

    private void OnGUI() {
        if(thePlayer != null) {
            thePlayer.hand.OnGUI();
        }
    }

    /// <summary>
    /// Checks only the direct children of the canvas for a ProfilePanel. The exit question is shown
    /// only when none is open, so back closes a profile first.
    /// </summary>
    private void backButtonEvent() {
        //check if profile open
        bool shown = false;
        for (int c = 0; c < canvas.transform.childCount; c++) {
            Transform t = canvas.transform.GetChild(c);
            ProfilePanel p = t.GetComponent<ProfilePanel>();
            if (p != null) {
                shown = true;
                break;
            }
        }
        if (!shown) {
            restart();
        }
    }

    void Update() {
        // Does nothing after its first full run; it stays here because at init time players[0] is
        // still null.
        updateInit();
        checkOrientation();
        showEmojis();
        // Second half of refreshTutorialTextSize: one frame after the text is set with its layout
        // group off and the text transparent, the text becomes visible again and the layout runs.
        if (refreshTMsg) {
            refreshTMsg = false;
            tutorialText.color = tutorialTextColor;
            HorizontalLayoutGroup g = tutorialText.gameObject.GetComponentInParent<HorizontalLayoutGroup>();
            g.enabled = true;
        }
        // While dealing, nothing else runs: no input, no animation queue and no turn logic.
        if (isDealing) {
            deal();
        } else {
            // wasTouch is true only on the frame a press is released. Example: isTDown was true
            // last frame and td is false now, so wasTouch becomes true.
            wasTouch = false;
            bool td = IsTouchDown();
            if (!td) {
                wasTouch = isTDown;
            }
            isTDown = td;
            // Any release closes the emoji panel, except the release of the tap that opened it.
            if (wasTouch && emoPanel != null) {
                if (emoClick) {
                    emoClick = false;
                } else {
                    emoPanel.closePanel();
                }
            }
            if (thePlayer != null) {
                thePlayer.Update();
            }
            // Only the head step runs. A waiting step holds the queue until cardGiven clears it;
            // otherwise its delay counts down. It then plays its sound (0 place, 1 draw, 2 deal, 3
            // burn), does its card action and is removed.
            if (animSteps.Count > 0) {
                AnimStep step = animSteps[0];
                if (step.waiting) {
                    return;
                }
                if (step.delay > 0) {
                    step.delay -= Time.deltaTime;
                } else {
                    if (step.sound >= 0) {
                        switch (step.sound) {
                            case 0:
                                Game.game.playPlaceSound();
                                break;
                            case 1:
                                Game.game.playDrawSound();
                                break;
                            case 2:
                                Game.game.playDealSound();
                                break;
                            case 3:
                                Game.game.playBurnSound();
                                break;
                        }
                        step.sound = -1;
                    }
                    // A card with a player goes into that hand, and cardGiven runs when its
                    // animation ends. A card without a player moves to step.position, and a reset
                    // step also resets the stack when the move ends.
                    if (step.card != null) {
                        if (step.player != null) {
                            step.card.endAnimDelegate = cardGiven;
                            step.player.hand.giveCard(step.card);
                        } else {
                            step.card.animateMovement = true;
                            if (step.resetStack == true) {
                                step.card.endAnimDelegate = resetStackPos;
                            }
                            step.card.setPosition(step.position, false);
                        }
                    } else if (step.pickupFromDeck == true) {
                        Card card = nextCard();
                        if (step.player.isPlayer) {
                            card.faceUp();
                        }
                        card.endAnimDelegate = cardGiven;
                        step.player.hand.giveCard(card);
                    }
                    if (step.resetStack == true) {
                        resetStackPos();
                    }
                    animSteps.RemoveAt(0);
                }
                // Returning here means buttons, turn hand-off and game-end checks only run once
                // the queue is empty.
                return;
            }

            // The done button shows only during setup until the local player confirms. Each pick
            // button shows only in play, for an opponent who has not finished, while the local
            // hand asks for a target.
            doneB.gameObject.SetActive(gamePhase == GAME_PHASE_SETUP && !thePlayer.isSetup);
            Player p = players[1];
            pick1B.gameObject.SetActive(gamePhase == GAME_PHASE_PLAY && !p.finished && thePlayer.hand.showPickupGUI);
            p = players[2];
            pick2B.gameObject.SetActive(gamePhase == GAME_PHASE_PLAY && !p.finished && thePlayer.hand.showPickupGUI);
            p = players[3];
            pick3B.gameObject.SetActive(gamePhase == GAME_PHASE_PLAY && !p.finished && thePlayer.hand.showPickupGUI);
            if (gamePhase != 0) {
                checkIfPlayersFinished();
                // Moves past finished seats, at most four hops. Example: seats 1 and 2 finished
                // and nextPlayer is seat 1, so the loop ends on seat 3.
                if (nextPlayer != null) {
                    int rp = 4;
                    do {
                        if (nextPlayer.finished) {
                            nextPlayer = nextPlayer.nextPlayer;
                        }
                        rp--;
                    } while (rp > 0 && nextPlayer.finished);
                    setPlayersTurn(nextPlayer);
                    nextPlayer = null;
                }
                // Once the game has ended or the player was booted, no setup or timeout handling
                // runs.
                if (checkGameFinished()) {
                    return;
                }
                bool setupPhaseFinished = true;
                Player waitingPlayer = null;
                for (int c = 0; c < players.Length; c++) {
                    p = players[c];
                    setupPhaseFinished &= p.isSetup;
                    // During setup, every seat not yet set up is given a turn together, and
                    // adjustWaitingForTurnTime is called with 10.
                    if (gamePhase == GAME_PHASE_SETUP && !p.isSetup && !p.isTurn) {
                        p.setTurn();
                        p.adjustWaitingForTurnTime(10);
                    }

                    // Opponents are updated here; the local player was updated before the
                    // animation queue.
                    if (!p.isPlayer) {
                        p.Update();
                        if (p.isTurn && gamePhase != GAME_PHASE_SETUP) {
                            waitingPlayer = p;
                        }
                    }
                }
                // startGame sets the play phase, so this runs once, after all four seats report
                // isSetup.
                if (gamePhase == GAME_PHASE_SETUP) {
                    if (setupPhaseFinished) {
                        startGame();
                    }
                }
                // Only the last opponent found with a turn in the play phase is checked for a
                // timeout before being booted.
                if (waitingPlayer != null) {
                    if (waitingPlayer.hasPlayerTakenTooLong()) {
                        Game.debug(waitingPlayer.player.player.name + " Taken Too Long");
                        Game.game.currentGame.bootUser(waitingPlayer.player);
                    }
                }
            }
        }
    }

    /// <summary>
    /// isLandscape comes from the camera's pixel width and height, not from the device orientation
    /// passed in.
    /// </summary>
    void setOrientation(DeviceOrientation o) {
        orientation = o;
        Vector3 p = getScreenSize();
        isLandscape = (p.x > p.y);
    }

    void checkOrientation() {
    }

    /// <summary>
    /// Redoes the whole layout and moves every seat's cards and the deck to the new positions.
    /// </summary>
    void changeOrientation() {
        positionCards();
    }

    private Card createCard() {
        return createCard(oCardHeight);
    }

    /// <summary>
    /// Uniform scale that makes the card's length (twice its z extent) equal ch. Example: extents.z
    /// 0.5 gives cw 1, so ch 0.3 gives scale 0.3 on every axis.
    /// </summary>
    public Vector3 getCardScale(float ch) {
        float cw = cardExtents.z * 2;
        float r = ch / cw;
        return new Vector3(r, r, r);
    }

    /// <summary>
    /// Makes a face-down card under the deck parent with a random type, which callers may replace.
    /// Random.Range with ints excludes its upper bound. The first card after calculatedCardHeight
    /// is cleared records the extents before getCardScale divides by them. It also sets cardWidth,
    /// the screen width of a card and cardThickness.
    /// </summary>
    private Card createCard(float ch) {
        GameObject cardG = (GameObject)Instantiate(card);
        Card c = cardG.GetComponent<Card>();
        c.transform.parent = deckP.transform;
        c.setCard(UnityEngine.Random.Range(0, Card.totalCards - 1));
        c.faceDown();
        Vector3 extents = c.getBounds();
        if (!calculatedCardHeight) {
            cardExtents = extents;
        }
        Vector3 cs = getCardScale(ch);
        if (!calculatedCardHeight) {
            calculatedCardHeight = true;
            cardWidth = extents.x * 2 * cs.x;
            // Screen width follows the mesh aspect. Example: extents.x 0.35 and extents.z 0.5 give
            // a width of 0.7 × cardSPSize.y.
            cardSPSize.x = (extents.x / extents.z) * cardSPSize.y;
            cardThickness = extents.y;
        }
        cardG.transform.localScale = cs;
        return c;
    }

    /// <summary>
    /// Icons are anchored at the bottom-left corner of the canvas. Without a player, the icon is a
    /// bare copy used only to measure size. The local player's icon also gets a message button that
    /// opens the emoji panel.
    /// </summary>
    private GameObject createPlayerIcon(Player player = null) {
        GameObject response = (GameObject)Resources.Load("prefabs/ProfileIcon");
        GameObject g = GameObject.Instantiate(response, canvas.transform);
        RectTransform r = g.GetComponent<RectTransform>();
        r.anchorMax = Vector2.zero;
        r.anchorMin = Vector2.zero;
        if (player != null) {
            ProfileIcon i = g.GetComponent<ProfileIcon>();
            i.canvas = canvas;
            i.playerData = player.player.player;
            i.ShowLevel();
        }
        r.position = Vector3.zero;
        if (player != null && player.isPlayer) {
            //add speck for msg button
            response = (GameObject)Resources.Load("prefabs/MSGB");
            GameObject mg = GameObject.Instantiate(response);
            r = mg.GetComponent<RectTransform>();
            r.parent = g.transform;
            r.localScale = new Vector3(1, 1, 1);
            r.anchoredPosition = new Vector3(45, 45, 0);
            mg.GetComponent<Button>().onClick.AddListener(() => {
                openEmoji();
            });
        }
        return g;
    }

    /// <summary>
    /// Destroys only the cards listed in cards, then empties the list.
    /// </summary>
    private void removeCards() {
        for (int c = 0; c < cards.Count; c++) {
            Card ct = cards[c];
            Destroy(ct.gameObject);
        }
        cards.Clear();
    }

    /// <summary>
    /// Finds the host seat, builds the four seats with their rotations, links them in a ring, makes
    /// their icons and wires the buttons. The updateInit call here returns at once because
    /// players[0] is still null, so the real layout runs in the first Update.
    /// </summary>
    void init() {
        updateInit();
        debugText.text = string.Empty;
        startingHost = 0;
        // Walks game.players until the pid matches the host's.
        while (startingHost < game.players.Count) {
            PVPUser p = game.players[startingHost];
            if (p.player.pid == game.host.player.pid) {
                break;
            }
            startingHost++;
        }
        // The first game.players entry becomes the local seat 0, and each later one takes the next
        // seat with its own hand and seat rotation.
        int psn = 0;
        Player ps = new Player();
        ps.hand = new Hand(this, ps);
        ps.isPlayer = true;
        ps.player = game.players[psn++];
        players[psn - 1] = ps;
        thePlayer = ps;
        ps = new Player();
        ps.hand = new Hand(this, ps);
        ps.handRotation = ps.rotation = -90;
        ps.player = game.players[psn++];
        players[psn - 1] = ps;
        ps = new Player();
        ps.hand = new Hand(this, ps);
        ps.handRotation = 180;
        ps.rotation = 0;
        ps.player = game.players[psn++];
        players[psn - 1] = ps;
        ps = new Player();
        ps.hand = new Hand(this, ps);
        ps.handRotation = ps.rotation = 90;
        ps.player = game.players[psn++];
        players[psn - 1] = ps;
        psn = 0;
        // Links 0→1→2→3→0 through nextPlayer. Seat 0's icon is made last, after the loop, and
        // results is then moved to the end so it draws over the icons.
        for (; psn < players.Length; psn++) {
            int np = (psn + 1) % players.Length;
            players[psn].nextPlayer = players[np];
            if (psn != 0) {
                players[psn].ppTrans = createPlayerIcon(players[psn]).GetComponent<RectTransform>();
            }
        }
        players[0].ppTrans = createPlayerIcon(players[0]).GetComponent<RectTransform>();
        results.transform.SetAsLastSibling();
        // These parents must exist before createCard runs, which is why layout waits for Update.
        deckP = new GameObject("Deck Parent");
        stackP = new GameObject("Stack Parent");

        doneB.onClick.AddListener(() => {
            playerReady();
        });
        pick1B.onClick.AddListener(() => {
            pickPlayer1();
        });
        pick2B.onClick.AddListener(() => {
            pickPlayer2();
        });
        pick3B.onClick.AddListener(() => {
            pickPlayer3();
        });
        // In the tutorial, only seat 2 can be picked as a target.
        if (Game.game.currentGame.isTutorial()) {
            pick1B.interactable = false;
            pick3B.interactable = false;
        }
        // Scripted hands for the three opponents in the tutorial.
        if (Game.game.currentGame.isTutorial()) {
            int[] cards0 = {
                        1, 1, 4, 7
                    };
            int[] cards1 = {
                        2, 6, 1, 3, -1, 8, 5
                    };
            int[] cards2 = {
                        2, 6, 3, 6, 8
                    };
            players[1].setTutorialCards(cards0);
            players[2].setTutorialCards(cards1);
            players[3].setTutorialCards(cards2);
        }
    }

    /// <summary>
    /// Scales the table to the camera's view at its distance: view height = 2 · h · tan(fov / 2),
    /// and width = height × aspect, both divided by 10 for localScale. It then chooses table and
    /// pad textures by stake and places the four seat pads.
    /// </summary>
    private void adjustTable() {
        Camera c = Camera.main;
        float h = (table.position - c.transform.position).magnitude;
        float viewHeight = Mathf.Tan(c.fov * Mathf.Deg2Rad * 0.5f) * h * 2f;
        float viewWidth = viewHeight * c.aspect;
        viewHeight = viewHeight / 10;
        viewWidth = viewWidth / 10;
        // Turns pixel heights into the same units as viewHeight, so a pad's depth in pixels can be
        // used as its scale.
        float growY = (viewHeight) / screenSize.y;
        table.localScale = new Vector3(viewWidth, 1, viewHeight);
        int stake = game.stake;
        int st = Game.getStakeID(stake);
        // Stake ids of zero or below fall back to texture set 1.
        if (st <= 0) {
            st = 1;
        }
        MeshRenderer r = table.gameObject.GetComponent<MeshRenderer>();
        r.material.mainTexture = Resources.Load("BGS/table" + st) as Texture;
        Texture pTexture = Resources.Load("BGS/pad" + st) as Texture;
        Transform t = pads[0].transform;
        // Each pad is projected onto a plane at its own height below the camera, so it keeps its
        // height while moving across the screen.
        float x = c.transform.position.y - t.position.y;
        float eSize = 0;
        // Pad depth in pixels is one and a half card heights plus two gaps. eSize is always 0
        // here.
        float deepHeight = (oCardSPSize.y * 1.5f + cardGap * 2) + eSize;
        Rect rect = new Rect(0, 0, viewWidth, deepHeight);
        rect.height *= growY;
        t.localScale = new Vector3(rect.width, 1, rect.height);
        Vector3 tp = getPointAt(new Vector3(screenSize.x / 2, deepHeight / 2, 0), x);
        t.position = tp;
        t.GetComponent<MeshRenderer>().material.mainTexture = pTexture;
        t = pads[1].transform;
        rect = new Rect(0, 0, viewWidth, deepHeight);
        rect.height *= growY;
        t.localScale = new Vector3(rect.width, 1, rect.height);
        tp = getPointAt(new Vector3(players[1].position.x, players[1].position.y, 0), x);
        t.position = tp;
        t.GetComponent<MeshRenderer>().material.mainTexture = pTexture;
        t = pads[2].transform;
        rect = new Rect(0, 0, viewWidth, deepHeight);
        rect.height *= growY;
        t.localScale = new Vector3(rect.width, 1, rect.height);
        tp = getPointAt(new Vector3(screenSize.x / 2, screenSize.y - deepHeight / 2, 0), x);
        t.position = tp;
        t.GetComponent<MeshRenderer>().material.mainTexture = pTexture;
        t = pads[3].transform;
        rect = new Rect(0, 0, viewWidth, deepHeight);
        rect.height *= growY;
        t.localScale = new Vector3(rect.width, 1, rect.height);
        tp = getPointAt(new Vector3(players[3].position.x, players[3].position.y, 0), x);
        t.position = tp;
        t.GetComponent<MeshRenderer>().material.mainTexture = pTexture;
    }

    /// <summary>
    /// Runs once, after the seats exist. Card scale must come before positions, and positions
    /// before shuffle, because shuffle places the new deck at deckPosition. The top icon is then
    /// moved down by the status panel height, and the table pads use the seat positions just set.
    /// </summary>
    public void updateInit() {
        if (secondInit) {
            return;
        }
        if (players[0] == null) {
            return;
        }
        secondInit = true;
        calculateCardScale();
        calculateCardPositions();
        shuffle();
        Player p = players[2];
        Vector3 v = p.ppTrans.position;
        v.y -= Game.uiPanel.getSize().y;
        p.ppTrans.position = v;
        adjustTable();
    }

    /// <summary>
    /// Asks for confirmation; exitConfirm leaves only on yes.
    /// </summary>
    public void restart() {
        Notification.askQuestion(Localisation.Translate("Would like to exit the game?"),canvas, exitConfirm);
    }

    public void exitConfirm(bool confirm) {
        if (confirm) {
            exit();
        }
    }

    /// <summary>
    /// Leaving before finishing records the game with 0 winnings and place 3 and saves. Any game
    /// debug log is posted before exiting.
    /// </summary>
    public void exit() {
        if (thePlayer != null && !thePlayer.finished) {
            Game.game.gameData.updateStats(game.stake, 0, 3);
            Game.game.save();
            thePlayer.finished = true;
        }
        if (Game.game.currentGame.debugLog.Length > 0) {
            Game.game.postDebugData(Game.game.currentGame.debugLog);
        }
        Game.game.exitGame();
    }

    /// <summary>
    /// Clears all cards and seat state, then builds one card per game.deck entry in the same order,
    /// so game.deck[0] is dealt first.
    /// </summary>
    private void shuffle() {
        gameText.text = string.Empty;
        removeCards();
        stack.Clear();
        deck.Clear();
        for (int c = 0; c < players.Length; c++) {
            Player player = players[c];
            player.reset();
        }
        for (int c = 0; c < game.deck.Count; c++) {
            Card card = createCard();
            card.setCard(game.deck[c]);
            deck.Add(card);
            cards.Add(card);
        }
        positionDeck();
    }

    /// <summary>
    /// Piles from the last index up by cardThickness, so deck[0] ends on top. The stack is piled
    /// the same way at stackPosition.
    /// </summary>
    private void positionDeck() {
        Vector3 p = deckPosition.position;
        for (int c = deck.Count - 1; c >= 0; c--) {
            CardPosition np = deckPosition.copy();
            np.position = p;
            deck[c].setPosition(np, false);
            p += new Vector3(0, cardThickness, 0);
        }
        p = stackPosition.position;
        for (int c = stack.Count - 1; c >= 0; c--) {
            CardPosition np = stackPosition.copy();
            np.position = p;
            stack[c].setPosition(np, false);
            p += new Vector3(0, cardThickness, 0);
        }
    }

    /// <summary>
    /// Takes deck[0], detaches it from the deck parent and lifts it 8 card thicknesses before it
    /// animates away. The deck must not be empty; playCard limits refills to deck.Count.
    /// </summary>
    private Card nextCard() {
        Card card = deck[0];
        deck.RemoveAt(0);
        card.transform.parent = null;
        card.transform.position += new Vector3(0, 8 * cardThickness, 0);
        card.animateMovement = true;
        return card;
    }

    /// <summary>
    /// The first call only sets dealPlayer to the host. After that, each call that finds at least
    /// 0.1 seconds passed gives one card to dealPlayer and moves to the next seat. Hidden table
    /// slots fill first, then face-up slots, then the hand. Dealing stops when the seat whose turn
    /// it is already has 3 hand cards. Because every seat is served in turn from the host, that
    /// first happens back at the host after all seats are full.
    /// </summary>
    private void deal() {
        if (!isDealing) {
            dealPlayer = startingHost;
            Game.debug("Started Deal");
            isDealing = true;
        } else {
            dTime += Time.deltaTime;
            if (dTime < 0.1f)
                return;
            dTime = 0;
            Player player = players[dealPlayer];
            if (player.hand.cards.Count >= 3) {
                isDealing = false;
                Game.debug("Deal finished");
                // The tutorial skips setup: every seat counts as set up and seat 1 starts.
                // Otherwise the setup phase begins with the local player's turn.
                if (Game.game.currentGame.isTutorial()) {
                    gamePhase = GAME_PHASE_PLAY;
                    for (int c = 0; c < players.Length; c++) {
                        players[c].isTurn = false;
                        players[c].isSetup = true;
                        if (c == 1) {
                            players[c].setTurn();
                        }
                    }
                    showTutorialMessage();
                } else {
                    gamePhase = GAME_PHASE_SETUP;
                    thePlayer.setTurn();
                }
            } else {
                int hidden = player.getHiddenTableCardCount();
                if (hidden < player.tableHidden.Length) {
                    Card c = nextCard();
                    CardPosition p = player.tableHPositions[hidden];
                    dealCardTo(c, p);
                    c.refPosition = p;
                    player.tableHidden[hidden] = c;
                } else {
                    int t = player.getTableCardCount();
                    if (t < player.table.Length) {
                        Card c = nextCard();
                        CardPosition p = player.tablePositions[t];
                        c.faceUp();
                        dealCardTo(c, p);
                        c.refPosition = p;
                        player.table[t] = c;
                    } else {
                        Card c = nextCard();
                        if (player.isPlayer) {
                            c.faceUp();
                        }
                        player.hand.giveCard(c);
                    }
                }
                dealPlayer = (dealPlayer + 1) % players.Length;
                Game.game.playDealSound();
            }
        }
    }

    /// <summary>
    /// Far moves (over 2.5 card heights on screen) get a single setPosition call. Near ones first
    /// get the slot at the card's current height, then the real slot with a tiny delay.
    /// </summary>
    private void dealCardTo(Card card, CardPosition position) {
        Vector3 sp = _camera.WorldToScreenPoint(card.transform.position);
        Vector3 sp2 = _camera.WorldToScreenPoint(position.position);
        float distP = Mathf.Abs((sp2 - sp).magnitude);
        if (distP > oCardSPSize.y * 2.5f) {
            card.setPosition(position, false);
        } else {
            CardPosition zp = position.copy();
            zp.position.y = card.transform.position.y;
            card.setPosition(zp, false);
            position = position.copy();
            position.delay = 0.0001f;
            card.setPosition(position, false);
        }
    }

    private void positionCards() {
        calculateCardScale();
        calculateCardPositions();
        for (int c = 0; c < players.Length; c++) {
            players[c].reposition();
        }
        positionDeck();
    }

    /// <summary>
    /// Viewport corner (1,1) gives the camera's pixel width and height.
    /// </summary>
    private Vector3 getScreenSize() {
        return _camera.ViewportToScreenPoint(new Vector3(1, 1, 0));
    }

    /// <summary>
    /// Intersects the ray through a screen point with a horizontal plane dist below the camera.
    /// Raycast's result is ignored, so a ray that misses still returns the point at the distance
    /// Raycast reports.
    /// </summary>
    public Vector3 getPointAt(Vector3 sp, float dist) {
        Ray ray = _camera.ScreenPointToRay(sp);
        Plane plane = new Plane(Vector3.up, _camera.transform.position + dist * Vector3.down);
        float dist2 = 0;
        plane.Raycast(ray, out dist2);
        return ray.GetPoint(dist2);
    }

    public Vector3 getPointAt(Vector3 sp) {
        return getPointAt(sp, distFromCam);
    }

    /// <summary>
    /// Point at distFromCam along the ray, not on the horizontal plane.
    /// </summary>
    public Vector3 getPointAtVP(Vector3 vp) {
        Ray ray = _camera.ViewportPointToRay(vp);
        return ray.GetPoint(distFromCam);
    }

    /// <summary>
    /// Sets the card's screen size from the screen height, measures the world size and the icon
    /// size, then finds the scale os that fits the opponents' area. os is capped at 0.98.
    /// </summary>
    private void calculateCardScale() {
        deckScale = 1;
        screenSize = getScreenSize();
        calculatedCardHeight = false;
        yOffset = Game.uiPanel.getSize().y;
        // Cards are 17% of the screen height in portrait and 30% in landscape. Example: 1920 px
        // tall in portrait gives 326.4 px.
        float y = 0.17f;
        if (isLandscape) {
            y = 0.3f;
        }
        cardSPSize.y = screenSize.y * y;
        Vector3 lp = getPointAt(new Vector3(0, 0));
        screenOriginWP = lp;
        Vector3 t = getPointAt(new Vector3(0, cardSPSize.y));
        cardHeight = Mathf.Abs((t - lp).magnitude);
        // This throwaway card only refreshes cardExtents, cardWidth, cardSPSize.x and
        // cardThickness, because calculatedCardHeight was cleared above.
        Card c = createCard(cardHeight);
        Destroy(c.gameObject);
        // ppSize is twice the icon's top-right world corner, taken as its full size since the icon
        // is placed at the origin.
        GameObject pr = createPlayerIcon();
        RectTransform ppT = pr.GetComponent<RectTransform>();
        Vector3[] ppC = new Vector3[4];
        ppT.GetWorldCorners(ppC);
        ppSize = new Vector3(ppC[2].x * 2, ppC[2].y * 2);
        float dpSSize = ppSize.y + ppGap + ppGap;
        Destroy(pr);
        oScreenOrigin = new Vector3(0, cardSPSize.y + cardGap);
        oScreenSize.x = screenSize.x;
        oScreenSize.y = screenSize.y - oScreenOrigin.y;
        // Room left after gaps, deck padding, one icon row and the status panel height.
        float oHeight = (oScreenSize.y - 2 * cardGap) - 2 * deckPad - dpSSize - yOffset;
        float oWidth = (oScreenSize.x - 2 * cardGap) - 2 * deckPad;
        // Needs two covered card heights plus the deck. Example: y 326, cardCoverP 0.55 and
        // deckScale 1 give 358.6 + 326 = 684.6. If oHeight is 600, os becomes 600 / 684.6 ≈ 0.876.
        float expectedHeight = (cardSPSize.y * 2 * cardCoverP) + (cardSPSize.y * deckScale);
        float expectedWidth = (cardSPSize.y * 2 * cardCoverP) + (cardSPSize.y * deckScale * 1);
        float os = 1;
        if (expectedHeight > oHeight) {
            os = oHeight / expectedHeight;
        }
        if (expectedWidth * os > oWidth) {
            os = oWidth / expectedWidth;
        }
        oCardSPSize = cardSPSize * os;
        // If three table cards, a covered side card, six gaps and an icon do not fit across, os is
        // worked out again against a tighter width. The height then has to hold three card widths
        // or the deck, whichever is larger.
        if (oCardSPSize.x * 3 + oCardSPSize.y * 2 * cardCoverP + cardGap * 6 > oScreenSize.x - dpSSize) {
            oHeight = (oScreenSize.y - cardGap * 6) - dpSSize - yOffset;
            oWidth = oScreenSize.x - 2 * cardGap - 2 * deckPad - dpSSize;
            expectedHeight = (cardSPSize.y * 2 * cardCoverP) + (Mathf.Max(cardSPSize.x * 3, cardSPSize.y * deckScale));
            expectedWidth = (cardSPSize.y * 2 * cardCoverP) + (cardSPSize.y * deckScale * 1);
            os = 1;
            if (expectedHeight > oHeight) {
                os = oHeight / expectedHeight;
            }
            if (expectedWidth * os > oWidth) {
                os = oWidth / expectedWidth;
            }
        }
        if (os > 0.98f) {
            os = 0.98f;
        }
        oCardWidth = cardWidth * os;
        oCardHeight = cardHeight * os;
        oCardSPSize = cardSPSize * os;
    }

    private void calculateCardPositions() {
        // The deck and stack use deckScale × the fitted card height; table slots below use the
        // plain fitted height.
        Vector3 cS = getCardScale(oCardHeight * deckScale);
        // Half the card's diagonal on screen, so the deck, turned 45 degrees, clears the seat
        // cards.
        float dist = Mathf.Sqrt(oCardSPSize.x * oCardSPSize.x + oCardSPSize.y * oCardSPSize.y) / 2;
        Vector3 sPoint = new Vector3(0, 0, 0);
        // Portrait deck sits up and to the left of centre by one and a half card widths, a gap and
        // the half diagonal.
        sPoint.y = oScreenOrigin.y + oScreenSize.y / 2 + 1.5f * oCardSPSize.x + cardGap + (dist);
        sPoint.x = oScreenSize.x / 2 - (1.5f * oCardSPSize.x + cardGap + dist);
        deckPosition = new CardPosition(getPointAt(sPoint), Card.faceDownRotation() * Quaternion.Euler(0, 0, 45), cS);
        stackPosition = new CardPosition(getPointAt(new Vector3(oScreenSize.x / 2, oScreenOrigin.y + oScreenSize.y / 2)), Card.faceUpRotation(), cS);
        // Burn target at twice the opponents' area, off screen, so burned cards fly away.
        burnPosition = new CardPosition(getPointAt(new Vector3(oScreenSize.x * 2, oScreenOrigin.y + oScreenSize.y * 2)), Card.faceUpRotation(), cS);
        burnPosition.position.y += 10; //lift the burn pile up to give an explosion effect
        // In landscape the deck is unrotated and placed just left of the centre stack.
        if (isLandscape) {
            deckPosition.position = getPointAt(new Vector3(oScreenSize.x / 2 - (oCardSPSize.y + oCardSPSize.x) / 2 - cardGap, oScreenOrigin.y + oScreenSize.y / 2));
            deckPosition.rotation = Card.faceDownRotation();
        }
        // Column for the icons of the right and top seats: the further right of the area beside
        // the table cards and the screen edge less one icon.
        float leftXPort = Mathf.Max(oScreenSize.x / 2 + cardGap + oCardSPSize.x * 1.5f + ppGap, oScreenSize.x - (ppSize.x + ppGap));
        float xPort = ppGap;
        xPort += ppSize.x / 2;
        leftXPort += ppSize.x / 2;
        float ypo = ppSize.y / 2;
        // Seat points are screen pixels. Seat 0 is above its strip, seat 1 at the left edge, seat
        // 2 below the top less yOffset, seat 3 at the right edge. Each icon is offset past that
        // seat's three table cards.
        int np = 0;
        Player p = players[np++];
        p.position = new Vector3(oScreenSize.x / 2, oScreenOrigin.y);
        p.position.y += oCardSPSize.y / 2 + cardGap + cardGap;
        p.ppTrans.position = new Vector3(xPort, oScreenOrigin.y + ypo, 0);
        p = players[np++];
        p.position = new Vector3(0, oScreenOrigin.y + oScreenSize.y / 2 - ppSize.y / 2);
        p.position.x += oCardSPSize.y / 2 + cardGap;
        p.ppTrans.position = new Vector3(xPort, p.position.y + cardGap + oCardSPSize.x * 1.5f + ppGap + ypo, 0);
        p = players[np++];
        p.position = new Vector3(oScreenSize.x / 2, oScreenOrigin.y + oScreenSize.y - yOffset);
        p.position.y -= oCardSPSize.y / 2 + cardGap;
        p.ppTrans.position = new Vector3(leftXPort, oScreenOrigin.y + oScreenSize.y - (ppSize.y + ppGap) + ypo, 0);
        p = players[np++];
        p.position = new Vector3(oScreenSize.x, oScreenOrigin.y + oScreenSize.y / 2 - ppSize.y / 2);
        p.position.x -= oCardSPSize.y / 2 + cardGap;
        p.ppTrans.position = new Vector3(leftXPort, p.position.y - cardGap - oCardSPSize.x * 1.5f - ppGap - ppSize.y + ypo, 0);
        cS = getCardScale(oCardHeight);
        for (np = 0; np < players.Length; np++) {
            p = players[np];
            // Hidden slots sit one thickness below the face-up slot at the same point. Face-up
            // cards are turned by the seat rotation plus 180, except on seats with rotation 0.
            for (int c = 0; c < p.tablePositions.Length; c++) {
                Vector3 tp = getCardPosition(p, c);
                tp.y -= cardThickness;
                p.tableHPositions[c] = new CardPosition(tp, Card.faceDownRotation() * Quaternion.Euler(0, 0, p.rotation), cS);
                tp.y += cardThickness;
                p.tablePositions[c] = new CardPosition(tp, Card.faceUpRotation() * Quaternion.Euler(0, 0, ((p.rotation == 0) ? 0 : p.rotation + 180)), cS);
            }
        }
        setPickPosition(pick1B, players[1]);
        setPickPosition(pick2B, players[2]);
        setPickPosition(pick3B, players[3]);
    }

    /// <summary>
    /// Clamps the button centre to the screen with a 5-unit margin scaled by getPixelScale, then
    /// divides by that scale for anchoredPosition. Example: ppx 2 and w 50 give a margin of 10, so
    /// x 20 becomes 60 and then 30.
    /// </summary>
    void setPickPosition(Button pick, Player pl) {
        RectTransform rt = pick.GetComponent<RectTransform>();
        float w = rt.rect.width / 2;
        float h = rt.rect.height / 2;
        float ppx = getPixelScale();
        float OFFSET = 5 * ppx;
        Vector3 position = pl.position;
        //adjust player position if overfow
        if (position.x - w < OFFSET) {
            position.x = OFFSET + w;
        }
        if (position.x + w > Screen.width - OFFSET) {
            position.x = Screen.width - (OFFSET + w);
        }
        if (position.y - h < OFFSET) {
            position.y = OFFSET + h;
        }
        if (position.y + h > Screen.height - OFFSET) {
            position.y = Screen.height - (OFFSET + h);
        }
        position.x = position.x / ppx;
        position.y = position.y / ppx;
        rt.anchoredPosition = position;
    }

    /// <summary>
    /// Larger of the width and height ratios to the CanvasScaler reference resolution, or 1 with no
    /// scaler. Example: 2160 / 1080 = 2.
    /// </summary>
    private float getPixelScale() {
        CanvasScaler cs = canvas.GetComponent<CanvasScaler>();
        if (cs != null) {
            float growX = Screen.width / cs.referenceResolution.x;
            float growY = Screen.height / cs.referenceResolution.y;
            return Mathf.Max(growX, growY);
        }
        return 1;
    }

    /// <summary>
    /// Sends the chosen target to the local hand and hides all three pick buttons.
    /// </summary>
    void pickPlayer1() {
        thePlayer.hand.pickPlayer(players[1]);
        hidePickButtons();
    }

    void pickPlayer2() {
        thePlayer.hand.pickPlayer(players[2]);
        hidePickButtons();
    }

    void pickPlayer3() {
        thePlayer.hand.pickPlayer(players[3]);
        hidePickButtons();
    }

    void hidePickButtons() {
        pick1B.gameObject.SetActive(false);
        pick2B.gameObject.SetActive(false);
        pick3B.gameObject.SetActive(false);
    }

    /// <summary>
    /// Spreads cardNum face-up cards along the bottom strip. If spacing at (1 - maxCardOverlap) of
    /// a width would overflow, the step is shrunk to fit exactly. Example: width 100, 11 cards and
    /// 700 px available: 75 × 10 + 100 = 850 is too wide, so the step becomes 60, and 60 × 10 + 100
    /// = 700. Otherwise the row is centred.
    /// </summary>
    private void placeHand() {
        Vector3 points = Vector3.zero;
        int cardNum = UnityEngine.Random.Range(3, 15);
        float overLap = 0;
        Vector3 sp = screenSize;
        sp.x -= 2 * cardGap;
        for (int c = 0; c < cardNum; c++) {
            Card card = createCard(cardHeight);
            if (c == 0) {
                points = new Vector3(cardGap, cardGap + cardSPSize.y / 2, 0);
                float overSP = cardSPSize.x * (1 - maxCardOverlap);
                float tOverSP = overSP * (cardNum - 1) + cardSPSize.x;
                if (tOverSP > sp.x) {
                    tOverSP = cardSPSize.x * cardNum;
                    overLap = (tOverSP - sp.x) / (cardNum - 1);
                    overLap = (1 - overLap / cardSPSize.x) * cardSPSize.x;
                } else {
                    overLap = overSP;
                    tOverSP = overLap * (cardNum - 1) + cardSPSize.x;
                    points.x = (sp.x - tOverSP) / 2;
                }
                points.x += cardSPSize.x / 2;
            }
            card.faceUp();
            Transform t = card.transform;
            Vector3 hp = getPointAt(points);
            // Each later card is raised slightly so it lies over the one before.
            hp.y += 0.01f * c;
            t.position = hp;
            points.x += overLap;
        }
    }

    /// <summary>
    /// Puts one card on the deck, one on the stack and one in each seat's face-up and hidden slots,
    /// and fans a hand for every opponent.
    /// </summary>
    private void placeTable() {
        Card card = createCard();
        card.setPosition(deckPosition, false);

        card = createCard();
        card.setPosition(stackPosition, false);

        for (int c = 0; c < players.Length; c++) {
            Player p = players[c];
            for (int c2 = 0; c2 < p.tablePositions.Length; c2++) {
                card = createCard();
                card.setPosition(p.tablePositions[c2], false);
                card = createCard();
                card.setPosition(p.tableHPositions[c2], false);
            }
            if (c > 0) {
                placeOponentsHand(p);
            }
        }

    }

    /// <summary>
    /// Slot 0 is one card width plus a gap to the left, slot 2 the same to the right, and other
    /// slots are centred. The slot is shifted by the uncovered part of a card, flipped for the seat
    /// facing down, turned by the seat rotation and projected. Example: height 300 and cardCoverP
    /// 0.55 give a 135 px shift.
    /// </summary>
    public Vector3 getCardPosition(Player player, int pos) {
        Vector3 p = Vector3.zero;
        if (pos == 0) {
            p -= new Vector3(cardGap + oCardSPSize.x, 0, 0);
        } else if (pos == 2) {
            p += new Vector3(cardGap + oCardSPSize.x, 0, 0);
        }
        p.y = -oCardSPSize.y * (1 - cardCoverP);
        if (player.handRotation == 180) {
            p.y = p.y * -1;
        }
        p = Quaternion.Euler(0, 0, player.rotation) * p;
        Vector3 tp = getPointAt(player.position + p);
        tp.y -= cardThickness;
        return tp;
    }

    /// <summary>
    /// Fans the cards 10 degrees apart, centred on the seat's hand rotation. Example: 5 cards start
    /// at -20 and end at +20. Each card goes back two half-heights from the seat point, then out
    /// one half-height along its own angle, and each is raised a little more than the last.
    /// </summary>
    private void placeOponentsHand(Player pl) {
        int cards = UnityEngine.Random.Range(3, 20);
        float thickness = 0.002f;
        float dx = 0.001f;
        float dr = 10;
        float sr = -dr * Mathf.Floor(cards / 2);
        sr += pl.handRotation;
        float cardH = cardSPSize.y / 2;
        for (int c = 0; c < cards; c++) {
            Card card = createCard(cardHeight);
            card.faceDown();
            Vector3 tp = new Vector3(0, cardH);
            Vector3 p = pl.position + Quaternion.Euler(0, 0, pl.handRotation) * -(tp * 2);
            Vector3 p2 = getPointAt(p);
            p += Quaternion.Euler(0, 0, sr) * (tp);

            p = getPointAt(p);
            Debug.DrawLine(p2, p, Color.red, 10, false);
            p.y += (thickness + c * dx);
            card.transform.position = p;
            card.transform.Rotate(0, 0, sr);
            sr += dr;
        }
    }

    /// <summary>
    /// True only on the frame a press is released, as set in Update.
    /// </summary>
    public bool wasTouchDown() {
        return wasTouch;
    }

    /// <summary>
    /// The mouse button when not on a handheld; otherwise any touch that has not ended or been
    /// cancelled.
    /// </summary>
    public bool IsTouchDown() {
        if (!usingTouch) {
            return Input.GetMouseButton(0);
        }
        Touch[] touches = Input.touches;
        foreach (Touch touch in touches) {
            if (touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// First touch that is not cancelled; ended touches count, so the position is still there on
    /// the release frame. Vector3.zero with no touches.
    /// </summary>
    public Vector3 GetTouchPosition() {
        if (!usingTouch) {
            return Input.mousePosition;
        }
        Touch[] touches = Input.touches;
        foreach (Touch touch in touches) {
            if (touch.phase != TouchPhase.Canceled) {
                return touch.position;
            }
        }
        return Vector3.zero;
    }

    /// <summary>
    /// Called after the card is added, so the new card sits (Count - 1) thicknesses up. Example:
    /// three cards give two thicknesses.
    /// </summary>
    private CardPosition getNextStackPosition() {
        CardPosition cp = stackPosition.getRandomCopy();
        cp.position.y += (stack.Count - 1) * cardThickness;
        return cp;
    }

    /// <summary>
    /// Moves the top card one thickness below stackPosition and each lower card one more. Example:
    /// three cards end 1, 2 and 3 thicknesses down.
    /// </summary>
    private void resetStackPos() {
        float py = stackPosition.position.y;
        float dp = cardThickness;
        for (int c = stack.Count - 1; c >= 0; c--) {
            py -= dp;
            Card card = stack[c];
            Vector3 p = card.transform.position;
            p.y = py;
            card.transform.position = p;
        }
    }

    /// <summary>
    /// Moves the card and any cards played with it onto the stack, checks them against the previous
    /// top card, refills the hand from the deck, then works out a burn, pick-up or skip. It sets
    /// nextPlayer and returns true if the play was accepted. Mode 2 skips moving cards to the
    /// stack; mode 1 returns right after the move with no check and no turn change.
    /// </summary>
    public bool playCard(Player player, Card card, int mode = 0) {
        if (!player.isTurn) {
            return false;
        }
        Card c;
        // The tutorial accepts only the scripted card type for the local player; a wrong card gets
        // the hand readjusted and is rejected.
        if (Game.game.currentGame.isTutorial() && player == thePlayer) {
            if (tutorialPlayerCardIdx < tutorialPlayersCards.Length) {
                if (card == null) {
                    return false;
                }
                int tcp = tutorialPlayersCards[tutorialPlayerCardIdx];
                if (tcp >= 0) {
                    if (card.cardType != tcp) {
                        thePlayer.hand.adjustHand(true);
                        return false;
                    }
                }
                tutorialPlayerCardIdx++;
                closePointer();
            }
        }
        if (card == null) { //player wants to pick up
            pickUpStack(player);
            return false;
        }
        // Read before the played cards are added, so the check is against the card that was
        // underneath.
        c = getStackCard();
        if (mode != 2) {
            player.removeCard(card, true);
            foreach (Card dc in card.cards()) {
                stack.Add(dc);
                animSteps.Add(AnimStep.PlayPlaceCard());
                animSteps.Add(AnimStep.StepSR(dc, getNextStackPosition()));
                dc.transform.parent = stackP.transform;
            }
        }
        if (mode == 1) {
            return true;
        }
        if (!card.canPlayOn(c)) { //player played a card they could not play!
            animSteps.Add(AnimStep.Delay(1f));
            // The invalid cards are already on the stack, so the forced pick-up takes them back
            // too.
            pickUpStack(player, true);
            return false;
        }
        // Refills to three hand cards, but never more than the deck holds. Example: one card in
        // hand and one in the deck gives min(2, 1) = 1 draw.
        int pickupn = Mathf.Max(0, 3 - player.hand.cards.Count);
        pickupn = Mathf.Min(deck.Count, pickupn);
        for (int c4 = 0; c4 < pickupn; c4++) {
            animSteps.Add(AnimStep.PlayDrawCard());
            animSteps.Add(AnimStep.Pickup(player));
        }
        animSteps.Add(AnimStep.Delay(1f));
        //check if burn is called
        bool burnCalled = card.isBurn();
        // A pick-up card on an otherwise empty stack also burns.
        if (card.isPickUp() && stack.Count <= 1) {
            burnCalled = true;
        }
        if (!burnCalled) {
            if (!card.isPickUp()) {
                // Counts the played card plus same-type cards right below it. Example: the stack
                // ends 7, 7, 7 with burnCount 3, so sb is 3 and the stack burns.
                if (stack.Count >= burnCount) {
                    int sb = 1;
                    for (int c2 = 1; c2 < burnCount; c2++) {
                        Card sc = stack[stack.Count - (c2 + 1)];
                        if (sc.cardType == card.cardType) {
                            sb++;
                        } else {
                            break;
                        }
                    }
                    burnCalled = (sb >= burnCount);
                }
            }
        }
        //check if last card is played
        if (player.getHiddenTableCardCount() == 0) {
            Debug.Log("Last Card Played");
        }
        Game.debug(player.player.player.pid + ":Played: (" + card.cardID + ")" + card.cardType);
        player.isTurn = false;
        nextPlayer = player.getNextPlayer();
        // A burn sends every stack card, top first, to the burn spot. The same player goes again
        // unless that play finished them.
        if (burnCalled) {
            if (!player.isFinished()) {
                nextPlayer = player;
            }
            for (int c2 = stack.Count - 1; c2 >= 0; c2--) {
                Card sc = stack[c2];
                sc.transform.parent = null;
                animSteps.Add(AnimStep.PlayBurnCard());
                animSteps.Add(AnimStep.StepSR(sc, burnPosition));
            }
            stack.Clear();
            animSteps.Add(AnimStep.ResetStack());
        } else if (card.isPickUp()) {
            Player x = card.target;
            if (pickUpPlayer != null) {
                x = pickUpPlayer;
            }
            if (x == null) {
                x = player.getNextPlayer();
            }
            nextPlayer = x;
            pickUpPlayer = player;
        } else if (card.isSkip()) {
            foreach (Card dCard in card.cards()) {
                if (nextPlayer.id == player.id) {
                    break;
                }
                nextPlayer = nextPlayer.getNextPlayer();
            }
        }
        card.clearPairs();
        return true;
    }

    /// <summary>
    /// Hands the turn on, then empties the stack top first: pick-up cards go to the burn spot and
    /// the rest go to the player's hand.
    /// </summary>
    public void pickUpStack(Player player, bool fromPlay = false) {
        if (!player.isTurn) {
            return;
        }
        if (player == thePlayer && Game.game.currentGame.isTutorial()) {
            if (!fromPlay) { //ignore pickup on tutorial
                return;
            }
        }
        Game.debug(player.player.player.pid + ":Picked Up Stack");
        player.isTurn = false;
        // After a pick-up card, the turn goes back to whoever played it rather than onward.
        if (pickUpPlayer != null) {
            nextPlayer = pickUpPlayer;
            pickUpPlayer = null;
        } else {
            nextPlayer = player.getNextPlayer();
        }
        for (int c = stack.Count - 1; c >= 0; c--) {
            Card card = stack[c];
            card.transform.parent = null;
            if (card.isPickUp()) {
                AnimStep step = AnimStep.StepSR(card, burnPosition);
                animSteps.Add(AnimStep.PlayBurnCard());
                animSteps.Add(step);
            } else {
                AnimStep aStep = AnimStep.Give(card, player);
                // For the local player, each give step has no delay. It also waits for cardGiven
                // when the card above it, queued just before, was given too.
                if (player.isPlayer) {
                    aStep.delay = 0;
                    if (c < stack.Count - 1) {
                        if (!stack[c + 1].isPickUp()) {
                            aStep.waiting = true;
                        }
                    }
                }
                animSteps.Add(AnimStep.PlayDrawCard());
                animSteps.Add(aStep);
            }
        }
        stack.Clear();
        animSteps.Add(AnimStep.ResetStack());
    }

    /// <summary>
    /// Card animation callback: clears waiting on the head step only, letting the queue move on.
    /// </summary>
    public void cardGiven() {
        if (animSteps.Count > 0) {
            AnimStep animStep = animSteps[0];
            if (animStep.waiting) {
                animStep.waiting = false;
            }
        }
    }

    public Card getStackCard() {
        if (stack.Count <= 0) {
            return null;
        }
        return stack[stack.Count - 1];
    }

    /// <summary>
    /// Skipped while a pick-up card is on top, so a seat that just emptied its cards still has to
    /// take the stack first.
    /// </summary>
    private void checkIfPlayersFinished() {
        Card c = getStackCard();

        if (c != null && c.isPickUp()) {//allow pickup to take preceedence
            return;
        }
        foreach (Player p in players) {
            if (!p.finished) {
                if (p.isFinished()) {
                    playerFinished(p);
                }
            }
        }
    }

    /// <summary>
    /// A booted game shows its message and marks every seat finished once, then returns true every
    /// frame. In play, once one or no seats are left, the last seat is named chicken head, gets the
    /// final place, and gamePhase goes to 0.
    /// </summary>
    private bool checkGameFinished() {
        bool result = false;
        if (Game.game.currentGame != null && Game.game.currentGame.gotBooted) {
            if (!shownBooted) {
                //show msg and exit
                Notification.showMessage(Localisation.Translate("You Got Booted!"), canvas, exitConfirm);
                foreach (Player p in players) {
                    p.finished = true;
                }
                shownBooted = true;
            }
            return true;
        }
        if (gamePhase == GAME_PHASE_PLAY) {
            int count = players.Length;
            Player lp = null;
            foreach (Player p in players) {
                if (p.finished) {
                    count--;
                } else {
                    lp = p;
                }
            }
            if (count <= 1 && lp != null) {
                if (lp.isPlayer) {
                    gameText.text = "You Are A Chicken Head";
                } else {
                    gameText.text = "Chicken Head is Player " + lp.player.player.name;
                }
                gamePhase = 0;
                playerFinished(lp);
                result = true;
            }
        }
        return result;
    }

    /// <summary>
    /// Each finishing seat takes the next place and its winnings for that place. Only the local
    /// player outside the tutorial gets cash, stats, a save and income events; any local finish
    /// shows the one-based place.
    /// </summary>
    private void playerFinished(Player player) {
        player.finished = true;
        Debug.Log("Player finished (" + player.id + ")!");
        int winnings = Economy.calculateWinnings(Game.game.currentGame.stake, place);
        results.addResult(player.player.player, winnings);
        if (player.isPlayer) {
            if (!Game.game.currentGame.isTutorial()) {
                Game.game.gameData.winnings += winnings;
                Game.game.gameData.cash += winnings;
                Game.game.gameData.updateStats(game.stake, winnings, place);
                Game.game.save();
                GAConnector.sourceGameIncome(winnings);
                GAConnector.eventGameResult(winnings);
            } else {
                GAConnector.eventCompleteTutorial();
            }
            Debug.Log("You Won:$" + winnings);
            results.showResult(place + 1);
        }
        place++;
    }

    /// <summary>
    /// Moves past finished seats, at most five hops, then gives the turn. If the app was in the
    /// background, the local seat, or a disconnected seat when this client is host, loses the
    /// seconds since the last server message.
    /// </summary>
    private void setPlayersTurn(Player pl) {
        Game.debug("Set Turn:" + pl.player.player.pid);
        //skip finished players
        for (int c = 4; pl.finished && c >= 0; c--) {
            pl = pl.nextPlayer;
        }
        pl.setTurn();
        if (pl.player.player.isYou || (Game.game.currentGame.isHost() && !pl.player.Connected)) {
            if (wasInBackground) {
                float mst = Game.game.currentGame.server.getSecondsSinceLastMessage();
                pl.hand.adjustTimeLeft(-mst);
                wasInBackground = false;
            }
        }
        if (pl == thePlayer && Game.game.currentGame.isTutorial()) {
            showTutorialMessage();
        }
    }

    /// <summary>
    /// Starts from the host and keeps the seat whose smallest hand card is strictly smaller than
    /// the best so far, so ties go to the seat reached first. That seat gets the first turn.
    /// </summary>
    private void startGame() {
        Game.debug("Starting Game!");
        gamePhase = GAME_PHASE_PLAY;
        Card smallestCard = null;
        Player smallestP = null;
        int np = startingHost;
        for (int c = 0; c < players.Length; c++) {
            Player p = players[np];
            p.isTurn = false;
            Card scard = p.hand.getSmallestCard();
            if (smallestCard == null || (scard.isSmallerThan(smallestCard))) {
                smallestCard = scard;
                smallestP = p;
            }
            np = (np + 1) % players.Length;
        }
        smallestP.setTurn();
        setPlayersTurn(smallestP);
    }

    /// <summary>
    /// On resume during the local turn, the hand timer loses the time away. Example: 4500 ms
    /// becomes 4.5 seconds. Otherwise wasInBackground stays set for setPlayersTurn.
    /// </summary>
    void OnApplicationPause(bool pauseStatus) {
        if (pauseStatus) {
            wasInBackground = true;
            backgroundTime = DateTime.Now;
        } else {
            if (wasInBackground && thePlayer.isTurn) {
                float msTaken = ((DateTime.Now.Ticks - backgroundTime.Ticks) / (float)TimeSpan.TicksPerMillisecond);
                thePlayer.hand.adjustTimeLeft(-(msTaken / 1000f));
                wasInBackground = false;
            }
        }
    }

    /// <summary>
    /// Creates the panel once, under the local icon and behind it. Its height is the screen height
    /// in reference units, from a blend of the width and height scales by matchWidthOrHeight, less
    /// the icon's top and the status panel.
    /// </summary>
    private void openEmoji() {
        if (emoPanel == null) {
            CanvasScaler cs = canvas.GetComponent<CanvasScaler>();
            GameObject response = (GameObject)Resources.Load("prefabs/EmojiPanel");
            GameObject g = GameObject.Instantiate(response, players[0].ppTrans);
            g.transform.SetAsFirstSibling();
            EmojiPanel eP = g.GetComponentInChildren<EmojiPanel>();
            eP.dealer = this;
            RectTransform statusPanel = Game.uiPanel.GetComponent<RectTransform>();
            Vector3 screen = screenSize;
            float matching = cs.matchWidthOrHeight;
            float heightScale, widthScale;
            heightScale = cs.referenceResolution.y / screen.y;
            widthScale = cs.referenceResolution.x / screen.x;
            float scale = widthScale + (heightScale - widthScale) * matching;
            float scaledBottom = players[0].ppTrans.anchoredPosition.y + (players[0].ppTrans.sizeDelta.y / 2);
            float scaledTop = (statusPanel.sizeDelta.y + statusPanel.anchoredPosition.y);
            eP.height = (screen.y * scale) - (scaledBottom) - scaledTop;
            emoPanel = eP;
            // During dealing Update does not check releases, so the flag would stay set.
            if (!isDealing) {
                emoClick = true;
            }
        }
    }
    /// <summary>
    /// Stops at the first empty seat, so before init nothing is shown. A non-negative getEmoji
    /// value spawns one emoji at that seat while none is showing, and results is moved back on top.
    /// </summary>
    private void showEmojis() {
        for (int c = 0; c < players.Length; c++) {
            Player player = players[c];
            if (player == null) { return; }
            if (!player.showingEmoji) {
                int emoji = player.player.getEmoji();
                if (emoji >= 0) {
                    player.showingEmoji = true;
                    GameObject response = (GameObject)Resources.Load("prefabs/Emoji");
                    GameObject emojiGO = GameObject.Instantiate(response, canvas.transform);
                    Emoji e = emojiGO.GetComponent<Emoji>();
                    RectTransform r = emojiGO.GetComponent<RectTransform>();
                    r.position = player.position;
                    e.player = player;
                    e.emoji = emoji;
                    Game.game.playSound("emoji");
                    results.transform.SetAsLastSibling();
                }
            }
        }
    }

    /// <summary>
    /// Touches are ignored while a popup or the emoji panel is open.
    /// </summary>
    public bool isTouchActive() {
        if (Popup.popup != null || emoPanel != null) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Marks the local setup done, ends its setup turn, tells the others and hides the done button.
    /// </summary>
    private void playerReady() {
        thePlayer.isSetup = true;
        thePlayer.isTurn = false;
        thePlayer.sendDone();
        doneB.gameObject.SetActive(false);
    }

    public void showFinalTutorialMessage() {
        showTMsg(finalTutorialMsg);
    }

    /// <summary>
    /// During the local turn, points at the hand card matching the next scripted type. It then
    /// shows the next message if it is not empty; the index advances either way and stops at the
    /// end of the array.
    /// </summary>
    public void showTutorialMessage() {
        if (!Game.game.currentGame.isTutorial()) {
            return;
        }
        pointer.gameObject.SetActive(false);
        if (thePlayer.isTurn) {
            if (tutorialPlayerCardIdx < tutorialPlayersCards.Length) {
                int cardNum = tutorialPlayersCards[tutorialPlayerCardIdx];
                Card c = thePlayer.hand.getNextCardOfType(cardNum, (stack.Count == 0) ? null : stack[stack.Count - 1]);
                if (c != null) {
                    pointerOn = true;
                    pointer.gameObject.SetActive(true);
                    float ppx = getPixelScale();
                    // Screen point of the card divided by the pixel scale, to match the canvas
                    // units of anchoredPosition.
                    Vector3 np = Camera.main.WorldToScreenPoint(c.getPosition().position);
                    np.x = np.x / ppx;
                    np.y = np.y / ppx;
                    pointer.anchoredPosition = np;
                }
            }
        }
        if (tutorialMsgIndex >= tutorialMsgs.Length) {
            return;
        }
        string msg = tutorialMsgs[tutorialMsgIndex];
        if (msg.Length > 0) {
            showTMsg(msg);
        }
        tutorialMsgIndex++;
    }

    /// <summary>
    /// CancelInvoke drops any pending close or hide, so each new message restarts the 20-second
    /// auto-close. The analytics step uses the index before showTutorialMessage increments it.
    /// </summary>
    private void showTMsg(string msg) {
        CancelInvoke();
        tutorial.SetActive(true);
        tutorialText.text = msg;
        refreshTutorialTextSize();
        Invoke("closeTutorialMessage", 20);
        Animator a = tutorialText.GetComponentInParent<Animator>();
        a.Play("topen");
        GAConnector.eventTutorialStep(tutorialMsgIndex);
    }

    /// <summary>
    /// Plays the close animation and hides the panel 0.3 seconds later, only if an Animator is
    /// found.
    /// </summary>
    public void closeTutorialMessage() {
        CancelInvoke();
        Animator a = tutorialText.GetComponentInParent<Animator>();
        if (a != null) {
            a.Play("tclose");
            Invoke("hideTutorialMessage", 0.3f);
        }
    }

    public void hideTutorialMessage() {
        tutorial.SetActive(false);
    }

    /// <summary>
    /// Turns the pointer off for good until showTutorialMessage sets it again; hidePointer only
    /// hides it for now.
    /// </summary>
    private void closePointer() {
        pointerOn = false;
        pointer.gameObject.SetActive(false);
    }

    public void hidePointer() {
        pointer.gameObject.SetActive(false);
    }

    public void showPointer() {
        pointer.gameObject.SetActive(pointerOn);
    }

    /// <summary>
    /// The text is set while its layout group is off and the text is clear; Update restores both on
    /// the next frame.
    /// </summary>
    private void refreshTutorialTextSize() {
        refreshTMsg = true;
        HorizontalLayoutGroup g = tutorialText.gameObject.GetComponentInParent<HorizontalLayoutGroup>();
        g.enabled = false;
        tutorialText.color = Color.clear;
    }
}
