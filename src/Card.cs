/*
 * Represents one playing card: its ID and type, the rules for which card may be played on which,
 * and animated movement between CardPositions. Static helpers build either a randomly shuffled
 * list of all card IDs or a fixed tutorial order. Callers move a card with setPosition; with
 * animateMovement set, Update eases it toward the target, queues positions given mid-move, and
 * calls endAnimDelegate once the queue empties. Paired cards are kept both in three fields, read
 * by cards(), and in a list, read by setLayer; clearPairs empties both.
 */
using UnityEngine;
using TELTATRA;
using System.Collections.Generic;

public class Card : MonoBehaviour {
  // card ID's from 0-35, card type from 1-18
  public static int CARD_NONE = -1;
  /// <summary>
  /// Indexed by card ID, three IDs per type, so types 1-9 sit at IDs 0-26 and the wild types 16,
  /// 17, 18 at IDs 27-35; for example ID 28 has type 16.
  /// </summary>
  public static int[] cardTypes = { 
    1,1,1,2,2,2,3,3,3,
    4,4,4,5,5,5,6,6,6,
    7,7,7,8,8,8,9,9,9,
    16,16,16,17,17,17,18,18,18};
  public static int totalCards = cardTypes.Length;

  public Card pair = null, pair2 = null, pair3 = null;
  public List<Card> pairs = new List<Card>();
  public Player target = null;
  public int cardID = CARD_NONE;
  public int cardType = CARD_NONE;

  public CardAnimDelegate endAnimDelegate;

  public CardPosition refPosition;

  private bool inited = false;
  private Collider colldr;
  public bool animateMovement = false;
  private float movementTime = 0;

  private float maxMovementTime = 0.2f;
  private CardPosition start, stop;
  private List<CardPosition> nextCardPositions = new List<CardPosition>();
  
  /// <summary>
  /// Each pass removes a random remaining ID and appends it, so every ID appears exactly once; the
  /// integer Random.Range excludes its upper bound, keeping the index in range.
  /// </summary>
  public static List<int> getShuffledDeck() {
    List<int> cards = new List<int>();
    List<int> shuffled = new List<int>();

    // add the 36 numbers for 36 cards in the deck (36)
    for (int a = 0; a < Card.totalCards; a++) {
      cards.Add(a);
    } 
    
    // shuffle the cards
    while (cards.Count >= 1) {
			int c = Random.Range(0,cards.Count);
      shuffled.Add(cards[c]);
			cards.RemoveAt(c);
		}
    return shuffled;
  }

  /// <summary>
  /// Turns the letter list into IDs, giving repeats of a type successive copies of that type.
  /// </summary>
  public static List<int> getTutorialDeck() {
    List<int> cards = new List<int>();
    string tdeck = "R,4,7,9,9,9,B,B,B,R,P,P,7,5,5,4,P,8,8,8,3,7,3,6,2,1,2,2,5,1,6,6,R,4,1,3";

    string[] ar = tdeck.Split(","[0]);
    int[] cnts = new int[cardTypes.Length];
    for (int i = 0; i < cnts.Length; i ++) {
      cnts[i] = 0;
    }
    foreach (string a in ar) {
      string ac = a.ToUpper();
      int type = 0;
      if (ac.Equals("B")) {
        type = 16;
      } else if (ac.Equals("P")) {
        type = 17;
      } else if (ac.Equals("R")) {
        type = 18;
      } else {
        type = int.Parse(ac);
      }
      // B, P and R become 10, 11 and 12 so that (type - 1) * 3 lands on IDs 27, 30 and 33, where
      // cardTypes holds 16, 17 and 18.
      if (type > 15) {
        type -= 6;
      }
      int cardid = (type - 1) * 3;
      // First use of a type takes its base ID, the second base + 1, the third base + 2; for the
      // three 9s this gives 24, 25 and 26. A fourth would reuse base + 2.
      for (int i = 0; i < 3; i ++) {
        if (cnts[cardid] == 0 || i == 2) {
          cnts[cardid]++;
          break;
        } else {
          cardid ++;
        }
      }
      cards.Add(cardid);
    }

    return cards;
  }

  void Start() {
    init();
  }

  void Update() {
    // While time remains the card eases from start to stop; once it runs out it snaps to stop,
    // then either animates to the next queued position or fires the end delegate.
    if (movementTime > 0) {
      movementTime -= Time.deltaTime;
      // val rises from 0 to 1 as the move elapses, before EXPLerp reshapes it.
      float val = 1 - (movementTime / maxMovementTime);
      val = EXPLerp(3, val); 
      transform.position = Vector3.Lerp(start.position, stop.position, val);
      transform.rotation = Quaternion.Lerp(start.rotation, stop.rotation, val);
      transform.localScale = Vector3.Lerp(start.scale, stop.scale, val);
    } else if (stop != null) {
      setPosition(stop);
      stop = start = null;
      movementTime = 0;

      // check if there are pending card positions
      if (nextCardPositions.Count > 0) {
        CardPosition cp = nextCardPositions[0];
        nextCardPositions.RemoveAt(0);
        animateMovement = true;
        setPosition(cp);
      } else {
        if (endAnimDelegate != null) {
          // The delegate is cleared before it is called, so the callback may set a new one without
          // losing it.
          CardAnimDelegate del = endAnimDelegate;
          endAnimDelegate = null;
          del();
        }
      }
    }
  }

  /// <summary>
  /// Maps p from 0..1 onto 0..1 along an exponential curve: with e = 3 and p = 0.5 it gives (1.732
  /// - 1) / 2, about 0.37, so the move starts slowly and speeds up. e must not be 1.
  /// </summary>
  public static float EXPLerp(float e, float p) {
    return (Mathf.Pow(e, p) - 1)/(e-1);
  }

  /// <summary>
  /// Fetches the collider so getBounds works even if called before Start.
  /// </summary>
  private void init() {
    if (inited) {
      return;
    }
    colldr = GetComponent<Collider>();
  }

  public Vector3 getBounds() {
    init();
    return colldr.bounds.extents;
  }

  public void setLayer(int l) {
    gameObject.layer = l;
    foreach (Card c in pairs) {
      c.gameObject.layer = l;
    }
  }

  public void faceUp() {
    // Strips the face-down base rotation, then adds the face-up one as Euler angles, keeping any
    // extra spin the card had.
    Vector3 calc = (transform.rotation * Quaternion.Inverse(faceDownRotation())).eulerAngles;
    Vector3 sum = calc + faceUpRotation().eulerAngles;
    transform.rotation = Quaternion.Euler(sum);
  }

  public void faceDown() {
    Vector3 calc = (transform.rotation * Quaternion.Inverse(faceUpRotation())).eulerAngles;
    Vector3 sum = calc + faceDownRotation().eulerAngles;
    transform.rotation = Quaternion.Euler(sum);
  }

  public static Quaternion faceUpRotation() {
    return Quaternion.Euler(-90,180,0);
  }

  public static Quaternion faceDownRotation() {
    return Quaternion.Euler(90,0,0);
  }

  public void setCard(int id) {
    cardID = id;
    this.cardType = Card.cardTypes[cardID];
    Transform card = transform.GetChild(0);
    MeshRenderer rend = card.GetComponent<MeshRenderer>();
    // The texture is chosen by type, so all three copies of a type look the same.
    rend.material.mainTexture = Resources.Load("15Deck/card"+cardType) as Texture;
  }

  public CardPosition getPosition() {
    return new CardPosition(transform.position, transform.rotation, transform.localScale);
  }

  /// <summary>
  /// A call made mid-move is queued and played by Update afterwards. Otherwise animateMovement
  /// decides between snapping and animating, and it is reset after one animated move, so it must be
  /// set again before each one.
  /// </summary>
  public void setPosition(CardPosition p, bool withArc = false) {
    if (movementTime > 0) {
      nextCardPositions.Add(p);
      return;
    }
    if (!animateMovement) {
      movementTime = 0;
      transform.position = p.position;
      transform.rotation = p.rotation;
      transform.localScale = p.scale;
    } else {
      animateMovement = false;
      start = getPosition();
      stop = p;
      float dis = Mathf.Abs((start.position - stop.position).magnitude);
      // Duration scales with distance: a 15-unit move takes 0.5 s, unless the target sets its own
      // delay. A zero-length move gets zero time and Update snaps it next frame.
      maxMovementTime = dis/30;
      if (stop.delay > 0) {
        maxMovementTime = stop.delay;
      }
      movementTime = maxMovementTime;
    }
  }

  public bool isSmallerThan(Card c) {
    return cardType < c.cardType;
  }

  /// <summary>
  /// Checks run in order: an empty pile takes anything; a pick-up card goes on anything, but only a
  /// pick-up goes on one; wild cards go on or take anything else. On a 4 the card must be lower or
  /// another 4 (3 on 4 passes, 7 fails); otherwise it must be equal or higher (7 on 5 passes).
  /// </summary>
  public bool canPlayOn(Card c) {
    if (c == null) {
      return true;
    }
    if (isPickUp()) {
      return true;
    }
    if (c.isPickUp()) {
      return false;
    }
    if (isWild() || c.isWild()) {
      return true;
    }
    if (c.isLess()) {
      return isSmallerThan(c) || isLess();
    } else {
      return !isSmallerThan(c);
    }
  }

  public bool isWild() {
    return cardType > 15;
  }

  public bool isLess() {
    return cardType == 4;
  }

  public bool isSkip() {
    return cardType == 5;
  }

  public bool isPickUp() {
    return cardType == 17;
  }

  public bool isBurn() {
    return cardType == 16;
  }

  public bool isReset() {
    return cardType == 18;
  }
  
  /// <summary>
  /// Uses the same letters as the tutorial deck for the wild types and the number for the rest.
  /// </summary>
  public string toString() {
    if (isBurn()) {
      return "B";
    } else if (isPickUp()) {
      return "P";
    } else if (isReset()) {
      return "R";
    }
    return cardType+"";
  }

  /// <summary>
  /// Lists this card first, then each non-null pair field in order.
  /// </summary>
  public List<Card> cards() {
    List<Card> list = new List<Card>();
    list.Add(this);
    if (pair != null) list.Add(pair);
    if (pair2 != null) list.Add(pair2);
    if (pair3 != null) list.Add(pair3);
    return list;
  }
  
  public void clearPairs() {
    pair = pair2 = pair3 = null;
    pairs.Clear();
  }
}

/// <summary>
/// The no-argument constructor gives scale 1; the three-argument one leaves scale as given,
/// isFaceUp false and delay 0, which copy then sets from the source.
/// </summary>
public class CardPosition {
  public Vector3 position = Vector3.zero;
  public Quaternion rotation = Quaternion.identity;
  public Vector3 scale = Vector3.zero;
  public bool isFaceUp;
  public float delay = 0;

  public CardPosition() {
    position = Vector3.zero;
    rotation = Quaternion.identity;
    scale = new Vector3(1,1,1);
    isFaceUp = false;
  }

  public CardPosition(Vector3 p, Quaternion r, Vector3 s) {
    position = p;
    rotation = r;
    scale = s;
  }

  public CardPosition copy() {
    CardPosition cp = new CardPosition(position, rotation, scale);
    cp.delay = delay;
    cp.isFaceUp = isFaceUp;
    return cp;
  }

  /// <summary>
  /// Jitters x and z by up to 0.5 each way and spins up to 30 degrees about local z, keeping scale
  /// and delay; isFaceUp is left false.
  /// </summary>
  public CardPosition getRandomCopy() {
    Vector3 n = position;
    float maxOffset = 0.5f;
    n.x += Random.Range(-maxOffset*10, maxOffset*10)/10;
    n.z += Random.Range(-maxOffset*10, maxOffset*10)/10;
    Quaternion q = rotation * Quaternion.Euler(0, 0, Random.Range(0f,30f));
    CardPosition cp = new CardPosition(n, q, scale);
    cp.delay = delay;
    return cp;
  }
}
