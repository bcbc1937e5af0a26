/*
 * Holds a float interval as a start and a length, built from either that pair or two endpoints.
 */
using System;

[Serializable]
public class FloatRange
{
	public float Start;
	public float Length;

	public float End
	{
		get { return Start + Length; }
	}

	public static FloatRange FromStartLength(float start, float length)
	{
		return new FloatRange {Start = start, Length = length};
	}

	public static FloatRange FromStartEnd(float start, float end)
	{
		return new FloatRange {Start = start, Length = end - start};
	}

	public bool inRange(float testValue)
	{
		// Both ends are inclusive, so Start 2 and Length 3 accept 2 and 5; a negative Length, as
		// from FromStartEnd(5, 2), accepts nothing.
		return testValue >= Start && testValue <= (Start + Length);
	}
}
