/*
 * Carries one bool, fixed at construction because the setter is private.
 */
using UnityEngine;
using Zenject;

public class VehicleEnterInZone
{
	public VehicleEnterInZone(bool value)
	{
		Value = value;
	}

	public bool Value { get; private set; }
}
