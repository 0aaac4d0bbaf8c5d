/*
 * Closed set of rumble kinds, each carrying the integer that the platform rumble calls receive
 * through Value. The private constructor limits instances to the four static ones.
 */
using UnityEngine;

public class RumbleType 
{
	private readonly int DOFValue;

    public static RumbleType StallEffect = new RumbleType(0);
    public static RumbleType IgnitionEffect = new RumbleType(1);
    public static RumbleType SmoothTerrain = new RumbleType(2);
    public static RumbleType RoughTerrain = new RumbleType(3);

    public int Value
    {
		get { return DOFValue; } 
	}

	private RumbleType(int dofValue)
	{
		DOFValue = dofValue;
	}
}
