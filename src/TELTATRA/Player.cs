/*
 * Holds one seat's cards (hand, three face-up table cards and three hidden table cards) along with
 * its turn timing, and drives that seat each frame. Update refreshes the profile icon's highlight
 * and timer. For other seats, on their turn, it runs AIUpdate when this client hosts a seat with
 * no connected user; otherwise it replays the next network message through executeMessage. Moves
 * travel as short strings: C with card ids, comma-separated pairs and an optional colon plus
 * target id; S for a swap; D for setup done; E for an emoji. Cards come from the hand first, then
 * face-up table cards, then hidden ones.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace TELTATRA{
    //controls a player and there cards
    public class Player{
        public PVPUser player;
        /// <summary>
        /// Next seat in turn order; getNextPlayer follows this link to skip finished seats.
        /// </summary>
        public Player nextPlayer;
        public Card[] table = new Card[3]; // 3 cards to the table
        public Card[] tableHidden = new Card[3]; // 3 cards to the table
        /// <summary>
        /// Board positions for table and tableHidden slots with the same index; reposition snaps
        /// cards onto them.
        /// </summary>
        public CardPosition[] tablePositions = new CardPosition[3];
        public CardPosition[] tableHPositions = new CardPosition[3];
        public float rotation; //the rotation angle to the central player
        public float handRotation;
        public Vector3 position = Vector3.zero;
        public bool isPlayer;
        public Hand hand;
        public bool isTurn;
        public bool isSetup; //players start of game setup done
        public bool finished;
        public RectTransform ppTrans;
        private ProfileIcon icon;
        private bool hasVibrate;
        public bool showingEmoji;
        public DateTime startTurnTime;
        public List<int> tutorialCards;
        /// <summary>
        /// Id of the card the AI last played. Outside the tutorial, getLowestPlayableCard skips it,
        /// and it resets to CARD_NONE when the AI picks up.
        /// </summary>
        private int lastPlayedCard = Card.CARD_NONE;
        /// <summary>
        /// thinking and thinkDelay form the AI pause state. thinking becomes true when a delay is
        /// chosen and false once the move is made.
        /// </summary>
        private bool thinking;
        private float thinkDelay;
        /// <summary>
        /// The AI's best three setup cards, built once per setup; swapI is the index of the next
        /// one to place.
        /// </summary>
        private List<Card> startingCards;
        private int swapI;
        public Player(){
            reset();
        }
        /// <summary>
        /// The wrapped user's pid; it is the sender id of outgoing messages and the target id
        /// inside pick-up messages.
        /// </summary>
        public int id{
            get{
                return player.player.pid;
            }
        }
        public void setTutorialCards(int[] crds){
            tutorialCards = new List<int>();
            foreach(int i in crds){
                tutorialCards.Add(i);
            }
        }
        /// <summary>
        /// Empties the hand and all table slots, clears setup and finished state, restarts the turn
        /// clock and rereads the vibrate setting.
        /// </summary>
        public void reset(){
            if(hand != null){
                hand.Clear();
            }
            for(int i = 0; i < table.Length; i++){
                table[i] = null;
                tableHidden[i] = null;
            }
            isSetup = false;
            startingCards = null;
            finished = false;
            startTurnTime = DateTime.Now;
            hasVibrate = Game.hasVibrate();
        }
    	public int getTableCardCount(){
    	    return getCardCount(table);
    	}
    	public int getHiddenTableCardCount(){
    	    return getCardCount(tableHidden);
    	}
        int getCardCount(Card[] list){
    	    int n = 0;
    	    for(int i = 0; i < list.Length; i++){
    	    if(list[i] != null){
    	        n++;
                }
            }
            return n;
        }
        public void reposition(){
            for(int i = 0; i < table.Length; i++){
                Card c = table[i];
                if(c != null){
                    c.animateMovement = false;
                    c.setPosition(tablePositions[i], false);
                }
                c = tableHidden[i];
                if(c != null){
                    c.animateMovement = false;
                    c.setPosition(tableHPositions[i], false);
                }
            }
            hand.adjustHand(true);
        }
        public void Update(){
            if(ppTrans != null && icon == null){
                icon = ppTrans.GetComponent<ProfileIcon>();
            }
            if(icon != null){
                bool show = isTurn && !finished;
                icon.highlight.SetActive(show);
                // Before setup is done the timer spans twice the turn time. Example: with a turn
                // time of 15, tt is 30 until isSetup is true, then 15. With timeLeft 15 and tt 30,
                // delta is 0.5. The local player's timer is not updated while dragging a card.
                float tt = Game.getTurnTime() * 2;
                if(isSetup){
                    tt = Game.getTurnTime();
                }
                icon.timer.gameObject.SetActive(show);
                float delta = 1-(hand.timeLeft / tt);
                if(!isPlayer || (isPlayer && !hand.isDoingDrag)){
                    icon.timer.SetPercentage(delta);
                }
            }
            // The local hand is updated every frame; other seats are only processed while it is
            // their turn.
            if(isTurn || isPlayer){
                if(!finished){
                    hand.Update();
                    if(!isPlayer){
                        if(isAI()){
                            AIUpdate();
                        } else {
                            PVPMessage msg = player.getNextMessage();
                            if(msg != null){
                                executeMessage(msg);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Matches by cardID rather than by reference, across face-up, hidden and hand cards.
        /// </summary>
        public bool doesOwnCard(Card card){
            for(int i = 0; i < table.Length; i++){
                Card c = table[i];
                if(c != null && c.cardID == card.cardID){
                    return true;
                }
                c = tableHidden[i];
                if(c != null && c.cardID == card.cardID){
                    return true;
                }
            }
            for(int i = 0; i < hand.cards.Count; i++){
                Card c = hand.cards[i];
                if(c.cardID == card.cardID){
                    return true;
                }
            }
            return false;
        }
        private bool isAI(){
            // A seat is played by AI only when it has no user or is disconnected, and this client
            // is the game's host.
            if(player.user == null || !player.Connected){
                //is the host
                if(Game.game.currentGame != null && Game.game.currentGame.host != null && Game.game.currentGame.host.player.isYou){
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Looks the id up only in the zone currently in play: the hand while it has cards,
        /// otherwise the face-up table cards, and the hidden cards only once no face-up card
        /// remains. Returns null when the id is not in that zone.
        /// </summary>
        private Card getNextValidCard(int cid){
            Card crd = null;
            if(hand.cards.Count > 0){
                foreach(Card c in hand.cards){
                    if(c.cardID == cid){
                        crd = c;
                        break;
                    }
                }
            } else {
                bool hasTCards = false;
                for(int i = 0; i < table.Length; i++){
                    Card c = table[i];
                    if(c != null){
                        hasTCards = true;
                        if(c.cardID == cid){
                            crd = c;
                            break;
                        }
                    }
                }
                if(crd == null && hasTCards == false){
                    for(int i = 0; i < tableHidden.Length; i++){
                        Card c = tableHidden[i];
                        if(c != null && c.cardID == cid){
                            crd = c;
                            break;
                        }
                    }
                }
            }
            return crd;
        }
        void executeMessage(PVPMessage msg){
                if(msg.msg.Length > 0){
                    char firstChar = msg.msg[0];
                    string d = string.Empty;
                    if(msg.msg.Length > 1){
                        d = msg.msg.Substring(1);
                    }
                    // S carries "handCardId,tableCardId", which is the same order sendSwapCards
                    // writes.
                    if(firstChar == 'S'){
                        string[] strs = d.Split(',');
                        if(strs.Length > 1){
                            int hand = int.Parse(strs[0]);
                            int tbl = int.Parse(strs[1]);
                            swapCards(hand, tbl);
                        }
                    } else if(firstChar == 'D'){
                        isSetup = true;
                    } else if(firstChar == 'C'){
                        if(d.Length == 0){
                            //player took from pile
                            hand.dealer.pickUpStack(this, false);
                        } else {
                            string[] strRef = d.Split(':');
                            string targetStr = null;
                            if(strRef.Length > 1){
                                targetStr = strRef[1];
                            }
                            strRef = strRef[0].Split(',');
                            int cid = int.Parse(strRef[0]);
                            Card crd = getNextValidCard(cid);
                            if(crd != null){
                                for(int i = 1; i < strRef.Length; i++){
                                    Card pr = getNextValidCard(int.Parse(strRef[i]));
                                    // Pairs of a different cardType are ignored. Matching cards
                                    // fill at most three pair slots, but every match is added to
                                    // pairs.
                                    if(pr != null && pr.cardType == crd.cardType){
                                        if(crd.pair == null){
                                            crd.pair = pr;
                                        } else if(crd.pair2 == null){
                                            crd.pair2 = pr;
                                        } else if(crd.pair3 == null){
                                            crd.pair3 = pr;
                                        }
                                        crd.pairs.Add(pr);
                                    }
                                }
                                // A target id is only resolved for pick-up cards.
                                if(crd.isPickUp() && targetStr != null){
                                    int pid = int.Parse(targetStr);
                                    foreach(Player p in hand.dealer.players){
                                        if(p.player.player.pid == pid){
                                            crd.target = p;
                                            break;
                                        }
                                    }
                                }
                                //players placed a card onto the pile
                                hand.dealer.playCard(this, crd, 0);
                            }
                        }
                    }
                }
        }
        /// <summary>
        /// Only sends during this seat's turn. A null card sends a bare "C", which executeMessage
        /// treats as picking up the pile.
        /// </summary>
        public void sendPlayedCard(Card card){
            if(!isTurn){
                return;
            }
            string msg = "C";
            if(card != null){
                List<Card> cs = card.cards();
                for(int i = 0; i < cs.Count; i++){
                    if(i > 0){
                        msg += ",";
                    }
                    msg += cs[i].cardID;
                }
                if(card.isPickUp() && card.target != null){
                	msg += ":" + card.target.id;
                }
            }
            Game.game.currentGame.server.sendMessage(msg, id);
        }
        public void sendSwapCards(Card card, Card with){
        	string msg = "S" + card.cardID + "," + with.cardID;
            Game.game.currentGame.server.sendMessage(msg, id);
        }
        public void sendDone(){
        	string msg = "D";
            Game.game.currentGame.server.sendMessage(msg, id);
        }
        public void sendEmoji(int i){
            Game.game.currentGame.server.sendMessage("E" + i, id);
            player.setEmoji(i);
        }
        /// <summary>
        /// Unity's integer Range excludes its max, so the tutorial delay is 0.50 to 1.49 s and the
        /// normal delay is 0.1 to 2.9 s.
        /// </summary>
        private float getThinkDelay(){
            if(Game.game.currentGame.isTutorial()){
                return UnityEngine.Random.Range(50, 150)/100f;
            }
            return UnityEngine.Random.Range(1, 30)/10f;
        }
        void AIUpdate(){
            // Setup phase: after the think delay, the AI ranks the face-up and hand cards, keeps
            // the best three, and moves them onto the table one swap per delay before sending
            // done.
            if(!isSetup && hand.dealer.gamePhase == Dealer.GAME_PHASE_SETUP){
                if(!thinking){
                    thinking = true;
                    thinkDelay = getThinkDelay();
                } else {
                    if(thinkDelay > 0){
                        thinkDelay -= Time.deltaTime;
                    } else {
                        if(startingCards == null){
                            swapI = 0;
                            startingCards = new List<Card>();
                            foreach(Card crd in table){
                                startingCards.Add(crd);
                            }
                            foreach(Card c in hand.cards){
                                startingCards.Add(c);
                            }
                            // The comparator sorts better cards first, so trimming from the tail
                            // keeps the best three.
                            startingCards.Sort(isBetterStartingCard);
                            //keep only the best 3
                            while(startingCards.Count > 3){
                                startingCards.RemoveAt(startingCards.Count-1);
                            }
                        }
                        // Each step takes the next kept card and swaps it into the first table
                        // slot whose card is not in the kept set. swapI advances whether or not a
                        // swap happened. In the tutorial no swaps are made.
                        if(swapI < startingCards.Count && !Game.game.currentGame.isTutorial()){
                            Card c = startingCards[swapI];
                            for(int i = 0; i < table.Length; i++){
                                Card t = table[i];
                                bool isGood = false;
                                for(int n = 0; n < startingCards.Count; n++){
                                    if(startingCards[n].cardID == t.cardID){
                                        isGood = true;
                                        break;
                                    }
                                }
                                if(!isGood){
                                    swapCards(c.cardID, t.cardID);
                                    sendSwapCards(c, t);
                                    // After a swap, the next step waits 1.0 to 1.9 s.
                                    thinkDelay = UnityEngine.Random.Range(10, 20)/10f;
                                    break;
                                }
                            }
                            swapI++;
                        } else {
                            thinking = false;
                            isSetup = true;
                            isTurn = false;
                            // Marks setup as done locally and tells the other clients.
                            sendDone();
                        }
                    }
                }
            } else if(isTurn && hand.dealer.gamePhase == Dealer.GAME_PHASE_PLAY){
                if(!thinking){
                    thinking = true;
                    thinkDelay = getThinkDelay();
                } else {
                    // In play the delay is compared with the elapsed turn time instead of being
                    // counted down. Example: with a delay of 2.3 s, the AI acts on the first frame
                    // more than 2.3 s after setTurn.
                    if(thinkDelay > getWaitingForTurnTime()){
                        return;
                    }
                    Dealer d = hand.dealer;
                    Card sc = d.getStackCard();
                    Card lc = getLowestPlayableCard(sc, false);
                    // A scripted tutorial card replaces the computed choice while any remain.
                    if(Game.game.currentGame.isTutorial() && tutorialCards != null && tutorialCards.Count > 0){
                        lc = getNextTutorialCard();
                    }
                    if(lc != null){
                        lastPlayedCard = lc.cardID;
                        // A pick-up card targets a random unfinished opponent that is neither this
                        // seat nor the local player; if none qualifies, it targets the local
                        // player.
                        if(lc.isPickUp()){
                            List<Player> plist = new List<Player>();
                            Player pP = null;
                            foreach(Player v in d.players){
                                if(v.isPlayer){
                                    pP = v;
                                }
                                if(v != this && !v.finished && !v.isPlayer){
                                    plist.Add(v);
                                }
                            }
                            if(plist.Count == 0){
                                lc.target = pP;
                            } else {
                                lc.target = plist[UnityEngine.Random.Range(0, plist.Count)];
                            }
                        }
                        // The move is sent to the other clients and then applied here through the
                        // dealer.
                        sendPlayedCard(lc);
                        d.playCard(this, lc, 0);
                    } else {
                        // With no playable card the AI picks up the pile and clears
                        // lastPlayedCard, so no card is skipped next turn.
                        lastPlayedCard = Card.CARD_NONE;
                        sendPlayedCard(null);
                        d.pickUpStack(this, false);
                    }
                    thinking = false;
                }
            }
        }
        /// <summary>
        /// cid is a hand card and wid is a face-up table card; nothing happens unless both are
        /// found. The table card turns face down and goes to the hand, while the hand card turns
        /// face up, takes the slot and animates to the position captured before the swap.
        /// </summary>
        public void swapCards(int cid, int wid){
            int index1 = -1;
            int index2 = -1;
            for(int i = 0; i < table.Length; i++){
                Card crd = table[i];
                if(crd.cardID == wid){
                    index1 = i;
                    break;
                }
            }
            for(int i = 0; i < hand.cards.Count; i++){
                Card card = hand.cards[i];
                if(card.cardID == cid){
                    index2 = i;
                    break;
                }
            }
            if(index1 >= 0 && index2 >= 0){
                //can do swap
                Card c = table[index1];
                Card o = hand.cards[index2];
                CardPosition pos = c.getPosition();
                c.faceDown();
                o.faceUp();
                table[index1] = o;
                hand.cards.RemoveAt(index2);
                hand.giveCard(c);
                o.animateMovement = true;
                o.setPosition(pos, false);
            }
        }
        /// <summary>
        /// Comparator where a negative result sorts c first. Non-pick-up cards beat pick-up cards,
        /// wild or skip cards beat the rest, then a higher cardType is better, and equal types tie.
        /// </summary>
        int isBetterStartingCard(Card c, Card than){
            int isBetter = -1;
            int isWorse = 1;
            int isSame = 0;
            if(than.isPickUp() && !c.isPickUp()){
                return isBetter;
            }
            if(c.isPickUp() && !than.isPickUp()){
                return isWorse;
            }
            if((than.isWild() || than.isSkip()) && !(c.isWild() || c.isSkip())){
                return isWorse;
            }
            if((c.isWild() || c.isSkip()) && !(than.isWild() || than.isSkip())){
                return isBetter;
            }
            if(c.cardType > than.cardType){
                return isBetter;
            }
            if(c.cardType == than.cardType){
                return isSame;
            }
            return isWorse;
        }
        /// <summary>
        /// Candidates come from the hand, else face-up table cards, else hidden cards. Hidden cards
        /// are returned at random (the first one in the tutorial) without checking the stack.
        /// Otherwise it returns the smallest playable card, or the largest when reverse is set.
        /// Wild cards are a last resort normally and preferred in reverse.
        /// </summary>
        public Card getLowestPlayableCard(Card stack, bool reverse = false){
            List<Card> playableCards = new List<Card>();
            bool hasHand = false;
            if(hand.cards.Count > 0){
                hasHand = true;
                foreach(Card c in hand.cards){
                    playableCards.Add(c);
                }
            } else {
                bool hasTCards = false;
                for(int i = 0; i < table.Length; i++){
                    Card c = table[i];
                    if(c != null){
                        hasTCards = true;
                        playableCards.Add(c);
                    }
                }
                if(!hasTCards){
                    for(int i = 0; i < tableHidden.Length; i++){
                        Card c = tableHidden[i];
                        if(c != null){
                            playableCards.Add(c);
                        }
                    }
                    if(playableCards.Count > 0){
                        if(Game.game.currentGame.isTutorial()){
                            return playableCards[0];
                        }
                        int i2 = UnityEngine.Random.Range(0, playableCards.Count);
                        return playableCards[i2];
                    }
                }
            }
            Card res = null;
            foreach(Card c in playableCards){
                if(c.cardID == lastPlayedCard && !Game.game.currentGame.isTutorial()){
                    continue;
                }
                // A null stack lets any candidate be played.
                if(stack == null || c.canPlayOn(stack)){
                    // Same-type cards met after the current best are attached as its pairs, unless
                    // the best is a pick-up card. clearPairs drops them whenever the best card
                    // changes.
                    if(res != null && res.cardType == c.cardType && !res.isPickUp()){
                        if(res.pair == null){
                            res.pair = c;
                        } else if(res.pair2 == null){
                            res.pair2 = c;
                        } else if(res.pair3 == null){
                            res.pair3 = c;
                        }
                    }
                    if(reverse){
                        if(res == null || ((c.isWild() && !res.isWild()) || res.isSmallerThan(c))){
                            if(res != null)
                                res.clearPairs();
                            res = c;
                        }
                    } else {
                        if(res == null || ((res.isWild() && !c.isWild()) || c.isSmallerThan(res))){
                            if(res != null)
                                res.clearPairs();
                            res = c;
                        }
                    }
                }
            }
            return res;
        }
        /// <summary>
        /// Consumes the next scripted cardType, where a negative entry means pick up. It returns
        /// the first card of that type from the hand, face-up or hidden cards, clearing its pairs,
        /// or null if none match.
        /// </summary>
        Card getNextTutorialCard(){
            if(tutorialCards != null && tutorialCards.Count > 0){
                int n = tutorialCards[0];
                tutorialCards.RemoveAt(0);
                if(n < 0){
                    return null;
                }
                foreach(Card c in hand.cards){
                    if(c.cardType == n){
                        c.clearPairs();
                        return c;
                    }
                }
                foreach(Card c in table){
                    if(c != null && c.cardType == n){
                        c.clearPairs();
                        return c;
                    }
                }
                foreach(Card c in tableHidden){
                    if(c != null && c.cardType == n){
                        c.clearPairs();
                        return c;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Pairs are removed first, recursively and without re-laying out the hand. The card itself
        /// is found by reference in the hand or by id in the table slots. Returns true only when
        /// the main card was found.
        /// </summary>
        public bool removeCard(Card c, bool doAdjust = true){
            if(c.pair != null){
                removeCard(c.pair, false);
            }
            if(c.pair2 != null){
                removeCard(c.pair2, false);
            }
            if(c.pair3 != null){
                removeCard(c.pair3, false);
            }
            if(hand.cards.Count > 0){
                int ind = hand.cards.IndexOf(c);
                if(ind >= 0){
                    hand.cards.RemoveAt(ind);
                    if(doAdjust){
                        hand.adjustHand(true);
                    }
                    return true;
                }
            }
            for(int i = 0; i < table.Length; i++){
                Card crd = table[i];
                if(crd != null && crd.cardID == c.cardID){
                    table[i] = null;
                    return true;
                }
            }
            for(int i = 0; i < tableHidden.Length; i++){
                Card crd = tableHidden[i];
                if(crd != null && crd.cardID == c.cardID){
                    tableHidden[i] = null;
                    return true;
                }
            }
            return false;
        }
        public Player getNextPlayer(){
            Player np = nextPlayer;
            // Follows at most four links past finished seats. Example: if the next two seats are
            // finished, the third is returned. If the fifth seat checked is still finished, the
            // result is null.
            for(int i = 0; np.finished && i < 4; np = np.nextPlayer, i++){}
            if(np.finished){
                return null;
            }
            return np;
        }
        /// <summary>
        /// Face-up table cards are not counted here; only the hidden cards and the hand are
        /// checked.
        /// </summary>
        public bool isFinished(){
            return getHiddenTableCardCount() == 0 && hand.cards.Count == 0;
        }
        public void setTurn(){
            // The guard stops a repeated call from restarting the turn clock or replaying the
            // vibration and sound.
            if(!isTurn){
                isTurn = true;
                startTurnTime = DateTime.Now;
                hand.setTurn();
                if(isPlayer){
                    if(hasVibrate){
                        Handheld.Vibrate();
                    }
                    Game.game.playSound("turn");
                }
            }
        }
        public float getWaitingForTurnTime(){
            if(!isTurn){
                return 0;
            }
            // Elapsed turn time in seconds, from ticks to milliseconds to seconds; 0 when it is
            // not this seat's turn.
            float diff = (DateTime.Now.Ticks - startTurnTime.Ticks)/(float)TimeSpan.TicksPerMillisecond;
            return diff/1000;
        }
        public bool hasPlayerTakenTooLong(){
            // Only remote human seats can time out, after the turn time plus 5 seconds. Example: a
            // 20 s turn time gives true after 25 s.
            if(!isAI() && !isPlayer){
                float dt = getWaitingForTurnTime();
                int tt = Game.getTurnTime();
                if(dt > tt+5){
                    return true;
                }
            }
            return false;
        }
        public void booted(){
            // Moving the start forward by 4 s cuts the elapsed turn time by 4 s.
            startTurnTime = startTurnTime.AddSeconds(4.0);
        }
        public void adjustWaitingForTurnTime(float s){
            startTurnTime = startTurnTime.AddSeconds(s);
        }
    }
}
