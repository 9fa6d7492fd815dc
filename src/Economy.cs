/*
 * Pays the stake times 2, 1.5, 0.5 or 0 by position modulo 4; stake 100 at position 1 gives 150.
 */
using UnityEngine;

public class Economy
{
	public static int calculateWinnings(int stake, int pos)
	{
		float[] mult = new float[]{ 2.0f, 1.5f, 0.5f, 0.0f };
		pos = pos % 4;

		return (int)Mathf.Floor(stake * mult[pos]);
	}
	public static int adReward = 100;
	public static int ratingReward = 1000;
}
