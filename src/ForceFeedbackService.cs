/*
 * Forwards force-feedback and vibration commands to the Babel layer. Start reports through its
 * callback whether BabelInput.InitBabel succeeded. The FFB setters turn booleans into the 1 or 0
 * integers the JALTALORBabel calls take. The vibration and gear-lock setters write a float to a
 * specific BabelSignal through BabelInput.SetButtonValue. Nothing is cached, so each call goes
 * straight through.
 */
using UnityEngine;
using System;

public class ForceFeedbackService : IForceFeedbackService {

	public void StartForceFeedback(Action<bool> startedAction)
	{
        // The callback runs synchronously with the init result, before this method returns.
        startedAction(BabelInput.InitBabel());
    }

    public void SetFBBActive(bool active)
	{
		JALTALORBabel.FFB_setActive( active ? 1 : 0);
	}

	public void SetFBBLock(bool locked)
	{
		JALTALORBabel.FFB_setLock( locked ? 1 : 0);
	}

	public void SetVehicleStarted(bool started)
	{
		JALTALORBabel.FFB_setVehicleStarted( started ? 1 : 0);
	}

	public void UpdateFBBWheel (float leftPressure, float rightPressure, float wheelType)
	{
		JALTALORBabel.FFB_updateWheelParameters(leftPressure, rightPressure, wheelType);
	}

	public void UpdateRoad(float friction, float rugosity)
	{
		JALTALORBabel.FFB_updateRoadParameters(friction, rugosity);
	}

	public void UpdateFBBDynamic(float speed, float leftLateralForce, float leftShock, float rightLateralForce, float rightShock)
	{
		JALTALORBabel.FFB_updateDynamicParameters(speed, leftLateralForce, leftShock, rightLateralForce, rightShock);
	}

	public void SetWheelVibration(float intensity)
	{
		BabelInput.SetButtonValue(BabelSignal.WheelVibration, intensity);
	}

	public void SetGearVibration(float intensity)
	{
		BabelInput.SetButtonValue(BabelSignal.GearVibration, intensity);
	}

	public void SetBrakeVibration(float intensity)
	{
		BabelInput.SetButtonValue(BabelSignal.BrakeVibration, intensity);
	}

	public void SetClucthVibration(float intensity)
	{
		BabelInput.SetButtonValue(BabelSignal.ClutchVibration, intensity);
	}

	public void SetRPMVibration(float intensity)
	{
		BabelInput.SetButtonValue(BabelSignal.RPMVibration, intensity);
	}

	public void SetGearboxLocked(bool isLocked)
	{
		// Convert.ToSingle maps true to 1 and false to 0, so the lock signal is written as a float
		// like the vibration intensities.
		BabelInput.SetButtonValue(BabelSignal.GearLock, Convert.ToSingle(isLocked));   
	}
}
