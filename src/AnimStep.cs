/*
 * Holds the settings for one animation step: a card with a target position, a receiving player, a
 * deck-pickup flag, a stack-reset flag, a sound index and a delay. The static factories each build
 * a fresh step with only the fields for one kind of action set, leaving the rest at their
 * defaults.
 */
using UnityEngine;
using TELTATRA;

class AnimStep
{
	public CardPosition position = null;
	public Card card = null;
	public Player player = null;
	/// <summary>
	/// Default pause of 0.02 seconds; the constructor sets it again, and Delay is the only factory
	/// that replaces it.
	/// </summary>
	public float delay = 0.02f;
	/// <summary>
	/// Stays -1 for every factory except the four Play* ones, which set 0 to 3.
	/// </summary>
	public int sound = -1;
	public bool pickupFromDeck = false;
	public bool resetStack = false;
	public bool waiting = false;

	public AnimStep(Card c = null, CardPosition p = null)
	{
		card = c;
		position = p;
		delay = 0.02f;
	}

	public static AnimStep Delay(float d)
	{
		AnimStep astep = new AnimStep();
		astep.delay = d;
		return astep;
	}
	
	public static AnimStep Step(Card c, CardPosition p)
	{
		return new AnimStep(c, p);
	}

	/// <summary>
	/// Like Step, but the same step carries both the card move and the resetStack flag.
	/// </summary>
	public static AnimStep StepSR(Card c, CardPosition p)
	{
		AnimStep astep = new AnimStep(c, p);
		astep.resetStack = true;
		return astep;
	}

	public static AnimStep Give(Card c, Player p)
	{
		AnimStep astep = new AnimStep(c, null);
		astep.player = p;
		return astep;
	}

	public static AnimStep Pickup(Player p)
	{
		AnimStep astep = new AnimStep();
		astep.pickupFromDeck = true;
		astep.player = p;
		return astep;
	}

	public static AnimStep ResetStack()
	{
		AnimStep astep = new AnimStep();
		astep.resetStack = true;
		return astep;
	}

	public static AnimStep PlayPlaceCard()
	{
		AnimStep astep = new AnimStep();
		astep.sound = 0;
		return astep;
	}

	public static AnimStep PlayDrawCard()
	{
		AnimStep astep = new AnimStep();
		astep.sound = 1;
		return astep;
	}

	public static AnimStep PlayDealCard()
	{
		AnimStep astep = new AnimStep();
		astep.sound = 2;
		return astep;
	}

	public static AnimStep PlayBurnCard()
	{
		AnimStep astep = new AnimStep();
		astep.sound = 3;
		return astep;
	}
}
