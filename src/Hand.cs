/*
 * Keeps one player's cards in a hand ordered by card type, lays them out on screen and turns touch
 * input into selecting, dragging, dropping, swapping and playing cards. giveCard inserts a card
 * and calls adjustHand, which stores each card's reference position and fills
 * cardSelectionPositions; selectCard later uses those boundaries to map a touch x to a card.
 * Update must run every frame: it counts down the turn timer with a heartbeat sound, plays
 * automatically when time runs out, then handles touch down, drag and release. The current
 * selection (selectedCard and its pair cards) is shared by selectCard, positionSelection,
 * clearSelectedCard and the release handling in Update.
 */
using System.Collections.Generic;
using UnityEngine;
using TELTATRA;
using UnityEngine.UI;

public class Hand
{
    public List<Card> cards = new List<Card>();
    /// <summary>
    /// Screen-space x boundaries rebuilt by adjustHand: entry k is the left edge of hand card k,
    /// and one extra entry holds the right edge of the last card, so n cards give n+1 boundaries.
    /// </summary>
    private List<float> cardSelectionPositions = new List<float>();
    public Dealer dealer;
    public Player player;
    /// <summary>
    /// Set when a pick-up card has been played in mode 1 and still needs a target; cleared by
    /// pickPlayer or by the timeout in Update.
    /// </summary>
    public bool showPickupGUI;
    private bool showSetupGUI;
    public Card pickUpCard;
    /// <summary>
    /// Seconds left in the current turn; decremented in Update and clamped so it never goes below
    /// zero.
    /// </summary>
    public float timeLeft = 0;

    public bool isDragging = false;
    /// <summary>
    /// Screen y of the top edge of the hand row; a touch below it can select a hand card.
    /// </summary>
    private float cardSelectionY = 0.0f;
    private bool isTDown = false;
    private Card selectedCard = null;
    private Vector3 startTPoint;
    /// <summary>
    /// Screen y of the hand cards' centres, set by adjustHand.
    /// </summary>
    private float startDragHeight = 0.0f;

    /// <summary>
    /// World offset added to the selected card and its pair cards to lift them; its y also fixes
    /// the height of a dragged card.
    /// </summary>
    private Vector3 selectionOS = new Vector3(0.0f, 0.2f, 0.4f);
    private Vector3 dragOS = Vector3.zero;

    public bool isDoingDrag = false;

    /// <summary>
    /// Set when a new card is selected, so the first release after a selection only re-lifts the
    /// cards instead of changing which pair cards are included.
    /// </summary>
    bool firstClick = false;
    /// <summary>
    /// True once the touch point has differed from where the touch went down.
    /// </summary>
    bool hasMoved = false;

    /// <summary>
    /// Heartbeat timing: beats start when timeLeft reaches hbStartTime (8 s) with an interval of
    /// maxHBI (1 s), which shrinks each beat by (1 - 0.7) / (8 / 1) = 0.0375 s until it is no
    /// longer above minHBI.
    /// </summary>
    private float maxHBI = 1;
    private float minHBI = 0.7f; 
    private float hbStartTime = 8;
    private bool playHB = false;
    private float hbInterval;
    private float hbTime;

    public Hand (Dealer d, Player pl)
	{
        dealer = d;
        player = pl;
        startTPoint = Vector3.zero;
	}

    public void Clear()
    {
        cards.Clear();
    }

    /// <summary>
    /// Starts a turn with the game's turn time; in the setup phase the time is doubled, so a turn
    /// time of 15 gives 30 seconds.
    /// </summary>
    public void setTurn()
    {
        int turnTime = TELTATRA.Game.getTurnTime();
        timeLeft = turnTime;

        if (dealer.gamePhase == Dealer.GAME_PHASE_SETUP)
        {
            timeLeft += turnTime;
        }
    }

    /// <summary>
    /// Adds t, which may be negative, to the remaining time and clamps at zero; there is no upper
    /// limit.
    /// </summary>
    public void adjustTimeLeft(float t)
    {
        timeLeft += t;
        if (timeLeft < 0)
            timeLeft = 0;
    }

    /// <summary>
    /// Scans for the first card whose type is strictly greater than the new card's and inserts
    /// there, so the new card lands after any equal types: types 2,5,5,9 plus a 5 inserts at index
    /// 3. The hand is then laid out again with animation.
    /// </summary>
    public void giveCard(Card card)
    {
        int ct = Card.cardTypes[card.cardID];
        int i = 0;
        foreach (Card c in cards)
        {
            int cct = Card.cardTypes[c.cardID];
            if (ct < cct)
                break;
            ++i;
        }

        cards.Insert(i, card);
        adjustHand(true);
    }

    /// <summary>
    /// Linear scan that replaces the current best only when isSmallerThan reports a card smaller;
    /// returns null for an empty hand.
    /// </summary>
    public Card getSmallestCard()
    {
        Card ret = null;

        foreach(Card c in cards)
        {
            if(ret == null || c.isSmallerThan(ret))
            {
                ret = c;
            }
        }

        return ret;
    }

    /// <summary>
    /// Opponent hands are fanned face down by adjustOponentHand. The local hand is laid out as a
    /// row in screen space, each point converted to the world with getPointAt and stored as the
    /// card's reference position.
    /// </summary>
    public void adjustHand(bool animate = true)
    {
        if (!player.isPlayer)
        {
            adjustOponentHand();
            return;
        }

        cardSelectionPositions.Clear();
        Vector3 cardPos = Vector3.zero;

        float am = 0.0f;

        Vector3 hs = dealer.screenSize;
        // Usable width is the screen width less one cardGap on each side.
        hs.x -= 2.0f * dealer.cardGap; 

        for (int i = 0; i < cards.Count; ++i)
        {
            Card c = cards[i];
            c.animateMovement = animate;

            // The step and starting x are worked out once, on the first card; later cards only
            // advance cardPos.x by am.
            if (i == 0)
            {
                cardPos = new Vector3(dealer.cardGap, dealer.cardGap + dealer.cardSPSize.y/2.0f, 0);
                startDragHeight = cardPos.y;
                cardSelectionY = cardPos.y + dealer.cardSPSize.y/2.0f;

                // ad is the step between card left edges at the largest allowed overlap. With card
                // width 100 and maxCardOverlap 0.6 the step is 40, so 5 cards span 40*4 + 100 =
                // 260.
                float ad = dealer.cardSPSize.x * (1.0f - dealer.maxCardOverlap);
                float cw = ad * (cards.Count - 1) + dealer.cardSPSize.x;

                // If the row is too wide, the step simplifies to (usable width - card width) / (n
                // - 1), so the row fills the usable width exactly: width 300, card 100, 6 cards
                // gives (600-300)/5 = 60 and a step of 100 - 60 = 40 = (300-100)/5.
                if (cw > hs.x)
                {
                    cw = dealer.cardSPSize.x * cards.Count;

                    am = (cw - hs.x) / (cards.Count - 1);
                    am = (1.0f - am / dealer.cardSPSize.x) * dealer.cardSPSize.x;
                }
                else
                {
                    // The row fits, so the step stays at ad and the first card's left edge is set
                    // to half the unused width, (hs.x - cw) / 2.
                    am = ad;
                    cw = am * (cards.Count - 1) + dealer.cardSPSize.x;
                    cardPos.x = (hs.x - cw) / 2.0f;
                }

                // Moves from the left edge to the card centre, because positions are card centres.
                cardPos.x += dealer.cardSPSize.x / 2.0f;
            }

            Vector3 pos = dealer.getPointAt(cardPos);

            // Face-up rotation with a slight -0.5 degree turn about y, scaled for
            // dealer.cardHeight.
            CardPosition cp = new CardPosition(pos, Card.faceUpRotation() * Quaternion.Euler( 0, -0.5f, 0 ), dealer.getCardScale(dealer.cardHeight));
            c.setPosition(cp, false);

            //complete hack to make hand card selection work correctly
            cardSelectionPositions.Add(cardPos.x - dealer.cardSPSize.x / 2.0f);
            //end hack

            c.refPosition = cp;

            // Advances to the next card's centre by the step chosen above.
            cardPos.x += am;

        }

        // Adds the closing boundary at the right edge of the last card, so a touch past it selects
        // nothing.
        if (cardSelectionPositions.Count > 0)
        {
            cardSelectionPositions.Add(cardSelectionPositions[cardSelectionPositions.Count - 1] + dealer.cardSPSize.x);
        }
    }

    /// <summary>
    /// Fans the opponent's cards face down in an arc, 10 degrees apart, offset by
    /// player.handRotation. The start angle is -10 * floor(n/2): 5 cards get -20,-10,0,10,20 and 4
    /// cards get -20,-10,0,10.
    /// </summary>
    private void adjustOponentHand()
    {
        float off = dealer.cardThickness;
        float dag = 10.0f;

        float pos = -dag * Mathf.Floor(cards.Count/2);
        pos = pos + player.handRotation;

        float ypos = dealer.cardSPSize.y * 0.65f;

        for (int i = 0; i < cards.Count; ++i)
        {
            Card c = cards[i];
            c.faceDown();

            Vector3 ols = new Vector3(0, ypos);
            // Pivot of the arc: from player.position, step back twice the card offset along the
            // direction rotated by handRotation.
            Vector3 ows = player.position + Quaternion.Euler(0, 0, player.handRotation) * -(2.0f * ols);

            Vector3 scsp = dealer.getPointAt(ows);

            // Each card sits one offset out from the pivot, rotated by that card's angle.
            ows += Quaternion.Euler(0, 0, pos) * ols;

            Vector3 cp = dealer.getPointAt(ows);

            // Draws the pivot-to-card line in the scene view for 10 seconds.
            Debug.DrawLine(scsp, cp, Color.red, 10, false);

            // Raises each card by i card thicknesses along y, so later cards sit higher than
            // earlier ones.
            cp.y += i * off;

            c.setPosition(new CardPosition(cp, Card.faceDownRotation() * Quaternion.Euler(0, 0, pos), dealer.getCardScale(dealer.oCardHeight)), false);
            pos += dag;
        }
    }

    /// <summary>
    /// Per-frame driver: turn timer and heartbeat, timeout auto-play, then touch handling for the
    /// local player.
    /// </summary>
    public void Update()
    {
        if(player.isTurn && !player.finished)
        {
            if (timeLeft > 0)
            {
                timeLeft -= Time.deltaTime;

                if (player.isPlayer)
                { 
                    // The heartbeat plays only for the local player, once the remaining time is at
                    // or below hbStartTime.
                    if (timeLeft <= hbStartTime)
                    {
                        // True only on the frame the timer crosses hbStartTime; it resets the
                        // interval and plays the first beat.
                        if(timeLeft + Time.deltaTime > hbStartTime)
                        {
                            hbInterval = maxHBI;
                            hbTime = hbInterval;

                            TELTATRA.Game.game.playSound("heartb");
                        }

                        // Plays a beat each time hbTime runs out and shortens the interval. Once
                        // the interval has fallen to about minHBI, hbTime is not refilled, stays
                        // at or below zero, and the beats stop.
                        if(hbTime > 0)
                        {
                            hbTime -= Time.deltaTime;

                            if(hbTime <= 0)
                            {
                                TELTATRA.Game.game.playSound("heartb");
                                if(hbInterval > minHBI)
                                {
                                    hbInterval -= (maxHBI - minHBI) / (hbStartTime / maxHBI);
                                    hbTime = hbInterval;
                                }
                            }
                        }
                    }
                }
            }

            if (timeLeft <= 0)
            {
                timeLeft = 0;
            }
        }

        // Everything below applies only to the local human player.
        if (!player.isPlayer)
            return;

        showSetupGUI = dealer.gamePhase == Dealer.GAME_PHASE_SETUP && !player.isSetup;

        // On timeout outside the tutorial, the game acts for the player: it ends setup, or plays
        // the selection, the pending pick-up card, the lowest playable card, or picks up the
        // stack.
        if(player.isTurn && !player.finished && timeLeft <= 0 && !TELTATRA.Game.game.currentGame.isTutorial())
        {
            if (dealer.gamePhase == Dealer.GAME_PHASE_SETUP && !player.isSetup)
            {
                player.isSetup = true;
                player.isTurn = false;
                player.sendDone();
            }
            else
            {
                // The selection is cleared first, returning its cards to their reference
                // positions, and then the card is sent and played.
                if(selectedCard != null)
                {
                    Card sc1 = selectedCard;
                    clearSelectedCard();

                    player.sendPlayedCard(sc1);

                    dealer.playCard(player, sc1);
                }
                else if (pickUpCard != null && showPickupGUI)
                {
                    // A pending pick-up card with no chosen target goes to the next player and is
                    // played in mode 2, the same as pickPlayer.
                    pickUpCard.target = player.getNextPlayer();
                    showPickupGUI = false;

                    player.sendPlayedCard(pickUpCard);

                    dealer.playCard(player, pickUpCard, 2);
                }
                else
                {
                    // With nothing selected, the lowest playable card against the top stack card
                    // is played; if there is none, the player picks up the stack.
                    Card c = player.getLowestPlayableCard(dealer.getStackCard(), true);
                    if (c == null)
                    {
                        player.sendPlayedCard(null);
                        dealer.pickUpStack(player);
                    }
                    else
                    {
                        player.sendPlayedCard(c);
                        dealer.playCard(player, c);
                    }
                }
            }
        }

        // Touch input is handled only while the dealer reports an active touch.
        if (!dealer.isTouchActive())
            return;

        

        Vector3 tp = dealer.GetTouchPosition();
        // True only on frames where the touch is held down.
        isDoingDrag = false;

        if (dealer.IsTouchDown())
        {
            bool isTChanged = false;
            isDoingDrag = true;

            // On the frame the touch goes down: record the start point, reset movement, and close
            // any tutorial message and pointer.
            if (!isTDown)
            {
                isTDown = true;
                startTPoint = tp;
                hasMoved = false;

                isTChanged = true;

                dealer.closeTutorialMessage();
                dealer.hidePointer();
            }

            if(!hasMoved)
            {
                if(startTPoint.x != tp.x || startTPoint.y != tp.y)
                {
                    hasMoved = true;
                }
            }

            // With an empty hand and no movement, selectCard takes its table-card path.
            if (cards.Count == 0 && !hasMoved)
            {
                selectCard(tp);
                isDragging = false;
            }
            else
            {
                // Selects a hand card when the touch is below the top of the row and either below
                // the card centres, nothing is selected yet, or the touch has just gone down, and
                // only while not dragging.
                if ((tp.y < cardSelectionY && (tp.y < startDragHeight || selectedCard == null || isTChanged)) && !isDragging && cards.Count > 0)
                {
                    selectCard(tp);
                }
                else
                {
                    // Dragging starts only after the touch has moved, a card is selected and it is
                    // the player's turn.
                    if (hasMoved && selectedCard != null && player.isTurn)
                    {
                        if (!isDragging)
                        {
                            isDragging = true;
                            dragOS = dealer._camera.WorldToScreenPoint(selectedCard.transform.position) - tp;

                        }

                        // The card follows the touch, but its height stays at its reference y plus
                        // the lift.
                        Vector3 np = dealer.getPointAt(tp);
                        np.y = selectedCard.refPosition.position.y + selectionOS.y;
                        selectedCard.transform.position = np;

                        List<Card> crcs = selectedCard.cards();

                        // For hand cards, each entry after the first in selectedCard.cards() keeps
                        // its reference offset from the selected card, so the group moves
                        // together.
                        if (cards.Count > 0)
                        {

                            for (int j = 1; j < crcs.Count; ++j)
                            {
                                Card c = crcs[j];

                                Vector3 os = (c.refPosition.position - selectedCard.refPosition.position);
                                c.transform.position = selectedCard.transform.position + os;
                            }
                        }
                        else
                        {
                            // For table cards, the other entries are placed in screen space, each
                            // half a card width further right than the one before, at distFromCam
                            // minus the lift.
                            Vector3 tip = dealer._camera.WorldToScreenPoint(selectedCard.transform.position);
                            tip.x = tip.x + dealer.cardSPSize.x / 2.0f;

                            for (int j = 1; j < crcs.Count; ++j)
                            {
                                Card c = crcs[j];

                                Vector3 tp2 = dealer.getPointAt(tip, dealer.distFromCam - selectionOS.y);
                                c.transform.position = tp2;
                                c.transform.rotation = c.refPosition.rotation * Quaternion.Euler(0, -0.5f, 0);
                                tip.x = tip.x + dealer.cardSPSize.x / 2.0f;
                            }
                        }


                    }


                }
            }

        }
        else if (isTDown)
        {
            // On touch release: restore the pointer and decide between drop, tap or stack pick-up.
            isTDown = false;
            dealer.showPointer();

            if (selectedCard != null)
            {
                //if we dropped the card on top a pile of cards
                Vector3 p1 = dealer._camera.WorldToScreenPoint(selectedCard.refPosition.position);
                Vector3 p2 = dealer._camera.WorldToScreenPoint(selectedCard.transform.position);

                // A release more than a quarter card height above the card's reference screen
                // position counts as dropping it on the table or stack.
                float dy = p2.y - p1.y;

                if (dy > dealer.cardSPSize.y / 4)
                {
                   

                    // In setup, dropping a hand card onto one of the player's own table cards
                    // swaps them: reference positions are exchanged, the hand card moves to that
                    // table slot, and the table card goes into the hand through giveCard, which
                    // re-sorts and lays out the hand.
                    if (dealer.gamePhase == Dealer.GAME_PHASE_SETUP)
                    {
                        Card c = getCardUnderCard(selectedCard, true);

                        if (c != null)
                        {
                            for(int i = 0; i < player.table.Length; ++i)
                            {
                                Card c2 = player.table[i];

                                if(c2 != null && c2.cardID == c.cardID)
                                {
                                    CardPosition temp = c2.refPosition;
                                    c2.refPosition = selectedCard.refPosition;
                                    selectedCard.refPosition = temp;

                                    selectedCard.animateMovement = true;
                                    selectedCard.setPosition(c2.getPosition(), false);

                                    player.sendSwapCards(selectedCard, c2);

                                    player.table[i] = selectedCard;
                                    cards.Remove(selectedCard);
                                    selectedCard = null;

                                    giveCard(c2);

                                    break;
                                }
                            }               
                        }
                    }
                    else if (dealer.gamePhase == Dealer.GAME_PHASE_PLAY)
                    {
                        
                        Card sc = dealer.getStackCard();
                        selectedCard.target = null;

                        // Dropping a pick-up card onto a stack card that is not a pick-up plays it
                        // in mode 1; if that succeeds, the card is kept as pickUpCard and target
                        // selection is opened.
                        if (sc != null && !sc.isPickUp() && selectedCard.isPickUp())
                        {
                            if (dealer.playCard(player, selectedCard, 1))
                            {
                                pickUpCard = selectedCard;
                                selectedCard = null;
                                showPickupGUI = true;
                            }
                        }
                        else if (selectedCard.canPlayOn(sc) || (cards.Count == 0 && player.getTableCardCount() == 0))
                        {
                            player.sendPlayedCard(selectedCard);

                            // selectedCard is cleared only if the play succeeded; otherwise
                            // clearSelectedCard below returns it to the hand.
                            if(dealer.playCard(player, selectedCard))
                                selectedCard = null;
                        }
                    }
                }
                else
                {
                    // A short release on a selected card that has same-type pairs, in the play
                    // phase, changes how many pair cards go with it.
                    if (selectedCard != null && dealer.gamePhase == Dealer.GAME_PHASE_PLAY && selectedCard.pairs.Count > 0)
                    {


                        // The first release after selecting only re-lifts the cards and keeps
                        // every pair.
                        if (firstClick)
                        {
                            firstClick = false;
                            positionSelection();
                        }
                        else if (!isDragging)
                        {
                            // Each later tap drops one pair from the highest slot down (pair3,
                            // then pair2, then pair). When none are left, up to three are restored
                            // from pairs. With two pairs the cycle is both, one, none, both.
                            Card toDrop = null;

                            if (selectedCard.pair3 != null)
                            {
                                toDrop = selectedCard.pair3;
                                selectedCard.pair3 = null;
                            }
                            else if (selectedCard.pair2 != null)
                            {
                                toDrop = selectedCard.pair2;
                                selectedCard.pair2 = null;
                            }
                            else if (selectedCard.pair != null)
                            {
                                toDrop = selectedCard.pair;
                                selectedCard.pair = null;
                            }
                            else
                            {
                                selectedCard.pair = selectedCard.pairs[0];

                                if(selectedCard.pairs.Count > 1)
                                    selectedCard.pair2 = selectedCard.pairs[1];

                                if(selectedCard.pairs.Count > 2)
                                    selectedCard.pair3 = selectedCard.pairs[2];

                                positionSelection();
                            }

                            // A dropped pair card animates back to its place in the hand.
                            if (toDrop != null)
                            {
                                toDrop.animateMovement = true;
                                toDrop.setPosition(toDrop.refPosition, false);
                            }
                        }
                        else
                        {
                            positionSelection();
                        }

                        isDragging = false;

                        // Returning here skips clearSelectedCard, so the selection stays in place.
                        return;
                    }
                }
            }
            else if(selectedCard == null && dealer.gamePhase != Dealer.GAME_PHASE_SETUP)
            {
                Card c = getCardUnderPoint(tp, false);
                bool trs = false;

                if (c != null)
                {    
                    foreach (Card ci in dealer.stack)
                    {
                        if(ci.cardID == c.cardID)
                        {
                            trs = true;
                            break;
                        }
                    }
                }

                if(trs)
                {
                    player.sendPlayedCard(null);
                    dealer.pickUpStack(player);
                }
            }


            // Any other release drops the selection and sends its cards back.
            clearSelectedCard();
        }
    }

    /// <summary>
    /// Animates the selected card and its group back to their reference positions, resets their
    /// layer to 0 and clears the pairs; isDragging is reset even when nothing was selected.
    /// </summary>
    private void clearSelectedCard()
    {
        if (selectedCard != null)
        {
            foreach (Card c in selectedCard.cards())
            {
                c.animateMovement = true;
                c.setPosition(c.refPosition, false);
                c.gameObject.layer = 0;
            }

            selectedCard.clearPairs();
            selectedCard = null;
        }

        isDragging = false;
    }

    /// <summary>
    /// Chooses the card under a touch: from the hand by x boundary, or, with an empty hand, from
    /// the face-up or hidden table cards by raycast. The choice becomes selectedCard, lifted by
    /// positionSelection.
    /// </summary>
    private void selectCard(Vector3 tp)
    {
        Card c = null;

        if (cards.Count > 0)
        {
            int i = 0;
            // Finds the first boundary to the right of the touch; the card before it is chosen.
            // With boundaries [10,50,90,190], x = 70 stops at 90 (i = 2) and picks card 1; x below
            // 10 or past 190 picks nothing.
            foreach (float f in cardSelectionPositions)
            {
                if (tp.x < f)
                {
                    if (i > 0 && i <= cards.Count)
                    {
                        c = cards[i - 1];
                    }

                    break;
                }

                ++i;
            }

            // On the player's own turn in the play phase, for a card that is not a pick-up, the
            // choice moves to the last card in the hand with the same cardType.
            if (dealer.gamePhase == Dealer.GAME_PHASE_PLAY && player.isTurn && c != null && !c.isPickUp())
            {
                i = cards.Count - 1;

                for (; i >= 0; i--)
                {
                    Card c2 = cards[i];
                    if (c2.cardType == c.cardType)
                    {
                        c = c2;
                        // Stepping past the chosen card makes the next scan start at the card to
                        // its left.
                        --i;
                        break;
                    }
                }

                // Pairs are rebuilt only when a different card is selected. Cards are inserted in
                // Card.cardTypes order, so the leftward scan collects neighbouring same-type cards
                // and stops at the first card of another type; only the first three fill pair
                // slots.
                if (selectedCard == null || selectedCard.cardID != c.cardID)
                {
                    for (; i >= 0; --i)
                    {
                        Card c2 = cards[i];
                        if (c2.cardType == c.cardType)
                        {
                            c.pairs.Add(c2);

                            if(c.pair == null)
                                c.pair = c2;
                            else if(c.pair2 == null)
                                c.pair2 = c2;
                            else if(c.pair3 == null)
                                c.pair3 = c2;
                        }
                        else
                            break;

                    }
                }
            }
        }
        else
        {
            // Empty hand: the card is found by raycast among the table cards.
            Card c2 = getCardUnderPoint(tp, false);
            if (c2 != null)
            {
                // While face-up table cards remain, the touched one is found by ID, the choice
                // moves to the first table card of its type, and the other same-type table cards
                // become pairs unless the choice is a pick-up card.
                if (player.getTableCardCount() > 0)
                {
                    for (int i = 0; i < player.table.Length; ++i)
                    {
                        Card c3 = player.table[i];
                        if (c3 != null && c3.cardID == c2.cardID)
                        {
                            c = c3;
                            break;
                        }
                    }

                    if (c != null)
                    {
                        for (int i = 0; i < player.table.Length; ++i)
                        {
                            Card c3 = player.table[i];
                            if (c3 != null  && c3.cardType == c.cardType)
                            {
                                c = c3;
                                break;
                            }
                        }

                        if (selectedCard == null || selectedCard.cardID != c.cardID)
                        {


                            for (int i = 0; i < player.table.Length; ++i)
                            {
                                Card c3 = player.table[i];
                                if (c3 != null && c3.cardID != c.cardID && c3.cardType == c.cardType && !c.isPickUp())                                    
                                {
                                    c.pairs.Add(c3);

                                    if(c.pair == null)
                                        c.pair = c3;
                                    else if(c.pair2 == null)
                                        c.pair2 = c3;
                                    else
                                        c.pair3 = c3;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Only hidden table cards remain, so the touched hidden card is selected
                    // alone, with no pairs.
                    for (int i = 0; i < player.tableHidden.Length; ++i)
                    {
                        Card c3 = player.tableHidden[i];
                        if (c3 != null && c3.cardID == c2.cardID)
                        {
                            c = c3;
                            break;
                        }
                    }
                }
            }
        }

        if (c != null)
        {
            // Touching the card that is already selected keeps it and its pairs unchanged.
            if (selectedCard != null && (selectedCard.cardID == c.cardID))
            {
                return;
            }

            firstClick = true;

            clearSelectedCard();
            selectedCard = c;
            positionSelection();
        }
        else
        {
            clearSelectedCard();
        }
    }

    /// <summary>
    /// Snaps the selected card and the entries after the first in its group to their reference
    /// positions plus the lift, without animation.
    /// </summary>
    private void positionSelection()
    {
        selectedCard.animateMovement = false;
        selectedCard.setPosition(selectedCard.refPosition, false);
        selectedCard.transform.position += selectionOS;

        List<Card> crcs = selectedCard.cards();
        for (int i = 1; i < crcs.Count; ++i)
        {
            Card c = crcs[i];

            c.animateMovement = false;
            c.setPosition(c.refPosition, false);
            c.transform.position += selectionOS;
        }
    }

    /// <summary>
    /// Casts one ray from the screen point and returns the Card on the first collider hit, or null;
    /// with onlyYours, only cards the player owns count.
    /// </summary>
    private Card getCardUnderPoint(Vector3 tp, bool onlyYours = false)
    {
        Ray ray = dealer._camera.ScreenPointToRay(tp);
        RaycastHit hit;

        if (Physics.Raycast(ray, out hit))
        {
            if (hit.collider != null)
            {
                Card c = hit.collider.gameObject.GetComponent<Card>();
                if (c != null)
                {
                    if (!onlyYours || player.doesOwnCard(c))
                        return c;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Finds the card under a dragged card. The dragged card is moved to layer 2, Unity's Ignore
    /// Raycast layer, so the rays pass through it. Rays are cast at its centre and four scaled
    /// corners in x and z, and the hit card nearest to it in world distance is returned. The
    /// dragged card's layer is then set back to 0.
    /// </summary>
    private Card getCardUnderCard(Card card, bool onlyYours = false)
    {
        card.setLayer(2);

        Vector3[] corners = new Vector3[5];

        int i = 0;
        corners[i++] = card.transform.position;

        float scale = dealer.getCardScale(dealer.cardHeight).x;

        corners[i++] = card.transform.position + new Vector3(-dealer.cardExtents.x * scale, 0.0f, dealer.cardExtents.z * scale);
        corners[i++] = card.transform.position + new Vector3(dealer.cardExtents.x * scale, 0.0f, dealer.cardExtents.z * scale);
        corners[i++] = card.transform.position + new Vector3(-dealer.cardExtents.x * scale, 0.0f, -dealer.cardExtents.z * scale);
        corners[i++] = card.transform.position + new Vector3(dealer.cardExtents.x * scale, 0.0f, -dealer.cardExtents.z * scale);

        List<Card> crds = new List<Card>();
        for (i = 0; i < corners.Length; ++i)
        {
            Vector3 p = corners[i];
            Ray ray = dealer._camera.ScreenPointToRay(dealer._camera.WorldToScreenPoint(p));
           

            RaycastHit hit;

            if (Physics.Raycast(ray, out hit))
            {
                if (hit.collider != null)
                {
                    Card c = hit.collider.gameObject.GetComponent<Card>();
                    if (c != null)
                    {
                        if (!onlyYours || player.doesOwnCard(c))
                            crds.Add(c);
                    }
                }
            }
        }

        Card rc = null;
        float minDist = 0.0f;

        for (i = 0; i < crds.Count; ++i)
        {
            Card c = crds[i];
            float dist = Mathf.Abs((c.transform.position - card.transform.position).magnitude);

            if (rc == null || dist < minDist)
            {
                rc = c;
                minDist = dist;
            }
        }

        card.setLayer(0);

        return rc;

    }

    /// <summary>
    /// Scales a reference-resolution size by the larger of the width and height ratios to the
    /// CanvasScaler's reference: a 1920x1080 screen against 1280x720 gives 1.5. Without a scaler, s
    /// is returned unchanged.
    /// </summary>
    float getPixelSize(float s)
    {
        CanvasScaler scaler = dealer.canvas.GetComponent<CanvasScaler>();

        if(scaler != null)
        {
            float wr = Screen.width / scaler.referenceResolution.x;
            float hr = Screen.height / scaler.referenceResolution.y;
            float mr = Mathf.Max(wr, hr);

            return s * mr;
        }

        return s;
    }

    /// <summary>
    /// Finishes a pending pick-up play with the chosen target, plays it in mode 2 and clears
    /// pickUpCard; pickUpCard must not be null.
    /// </summary>
    public void pickPlayer(Player pl)
    {
        pickUpCard.target = pl;
        showPickupGUI = false;

        player.sendPlayedCard(pickUpCard);

        dealer.playCard(player, pickUpCard, 2);

        pickUpCard = null;
    }

    /// <summary>
    /// Returns a playable card of type t, or of any type when t is negative (-3 means any,
    /// searching with type 3 preferred). It looks at the hand first, then the face-up table, and
    /// only when no face-up table card is left, the hidden ones.
    /// </summary>
    public Card getNextCardOfType(int t, Card stack)
    {
        bool any = t < 0;
        t = Mathf.Abs(t);

        List<Card> cl = new List<Card>();
        if (cards.Count > 0)
        {
            foreach (Card c in cards)
            {
                if (c.canPlayOn(stack))
                {
                    if (c.cardType == t || any)
                    {
                        cl.Add(c);
                    }
                }
            }
        }

        if(cl.Count == 0)
        {
            bool anyCardLeft = false;

            for (int i = 0; i < player.table.Length; ++i)
            {
                Card c = player.table[i];
                if (c != null)
                {
                    anyCardLeft = true;

                    if (c.canPlayOn(stack))
                    {
                        if (c.cardType == t || any)
                        {
                            cl.Add(c);
                        }
                    }
                }
            }

            if(!anyCardLeft)
            {
                for (int i = 0; i < player.tableHidden.Length; ++i)
                {
                    Card c = player.tableHidden[i];
                    if (c != null)
                    {
                        if (c.canPlayOn(stack))
                        {
                            if (c.cardType == t || any)
                            {
                                cl.Add(c);
                            }
                        }
                    }
                }
            }
        }

        // Among the candidates, an exact type match wins; otherwise the first candidate found, so
        // t = -3 prefers a type-3 card.
        if (cl.Count > 0)
        {
            foreach (Card c in cl)
            {
                if (c.cardType == t)
                    return c;
            }

            return cl[0];
        }

        return null;
    }

    public void OnGUI()
    {
        if (player.isTurn)
        {
        }
    }


}
