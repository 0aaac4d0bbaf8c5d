/*
 * Unity component that puts an injected platform service and force-feedback service behind the
 * output interface and tracks their start-up. GlobalInitialization starts both. Each one's
 * callback records its own status, raises OnServiceFailed on failure and raises OnServiceReady
 * once both flags are true; IsServiceReady is the same conjunction. Feeling calls go to the
 * force-feedback service, motion and rumble calls to the platform, and raw Babel writes and config
 * reloads to BabelInput. The reload is split across a coroutine that waits before reloading.
 */
using System.Collections;
using UnityEngine;
using System;
using TellaDor.Services;
using Zenject;

public class OutputService : MonoBehaviour, IOutputService
{
    [Inject] private IPlatformService platform;
    
	[Inject] private IForceFeedbackService ffb;	
	#region IGlobalService
    public string ServiceName
    {
        get { return "OutputService"; }
    }

    private bool platformReady;
    /// <summary>
    /// Both start false and are written only by the start callbacks. Those may arrive synchronously
    /// or later, depending on the injected services.
    /// </summary>
    private bool forceFeedbackReady;


    public bool IsServiceReady {
        get { return platformReady && forceFeedbackReady; }
    }

    /// <summary>
    /// Captured once in GlobalInitialization and read by the WriteValue overloads, whereas
    /// ChangeBabelModuleParameter re-checks BabelInput.Exists on each call.
    /// </summary>
    private bool _babelExists;

    public void GlobalInitialization()
    {
        StartPlatform(OnPlatform);
        StartForceFeedback(OnBabel);
        // Sampled only after both start requests have been issued.
        _babelExists = BabelInput.Exists();
    }
    #endregion // IGlobalService

    	public void Dispose()
    	{
            PlatformToInitialPosition();
            StopRumbling();
        }

    /// <summary>
    /// Readiness is raised by whichever of OnPlatform and OnBabel runs while both flags are true.
    /// If either callback runs again with both flags true, readiness is raised again.
    /// </summary>
    private void OnPlatform(bool status)
    {
        platformReady = status;
        if (!status && OnServiceFailed != null)
        {
            OnServiceFailed(this, 41, 1, "Platform Failed");
        }
        if (platformReady && forceFeedbackReady && OnServiceReady != null)
        {
            OnServiceReady(this);
        }
    }

    private void OnBabel(bool status)
    {
        forceFeedbackReady = status;
        if (!status && OnServiceFailed != null)
        {
            OnServiceFailed(this, 41, 3, "Babel Failed");
        }
        if (platformReady && forceFeedbackReady && OnServiceReady != null)
        {
            OnServiceReady(this);
        }
    }

    #region IServiceEvents

    public event ServiceReady OnServiceReady;

    public event ServiceInitializationFailed OnServiceFailed;
    #endregion // IServiceEvents

    private void StartForceFeedback(Action<bool> startedAction) {
		ffb.StartForceFeedback(startedAction);
    }

    public void StartFeelingOutput()
	{
		ffb.SetFBBActive(true);
		ffb.SetFBBLock(false);
		ffb.SetVehicleStarted(true);
	}

	public void SetDefaultFeeling()
	{
		// Mid-range wheel parameters, a road with friction 0.5 and no rugosity, and all dynamic
		// forces at zero.
		UpdateFBBWheel(0.5f, 0.5f, 0.5f);
		UpdateRoad(0.5f, 0.0f);
		UpdateFBBDynamic(0, 0, 0, 0, 0);
	}

	public void UpdateSelfAligningTorque(float intensity)
	{
		// Only the speed slot carries the intensity. Lateral forces and shocks are zeroed on every
		// call, overwriting any values set through UpdateFBBDynamic.
		ffb.UpdateFBBDynamic(intensity, 0, 0, 0, 0);
	}

	public void LockGearbox(bool isLocked)
	{
        ffb.SetGearboxLocked(isLocked);
	}

	public void LockSteering(bool isLocked)
	{
        ffb.SetFBBLock(isLocked);
	}
    
	public void RumbleBrakePedal(float intensity)
	{
        ffb.SetBrakeVibration(intensity);
	}

	public void UpdateFBBWheel(float leftPressure, float rightPressure, float wheelType)
	{
		ffb.UpdateFBBWheel(leftPressure, rightPressure, wheelType);
	}

	public void UpdateRoad(float friction, float rugosity)
	{
		ffb.UpdateRoad(friction, rugosity);
	}

	public void SetWheelVibration(float intensity)
	{
		ffb.SetWheelVibration(intensity);
	}

	public void UpdateFBBDynamic(float speed, float leftLateralForce, float leftShock, float rightLateralForce, float rightShock)
	{
        ffb.UpdateFBBDynamic(speed, leftLateralForce, leftShock, rightLateralForce, rightShock);
	}
    
    private void StartPlatform(Action<bool> startedAction)
    {
        platform.StartPlatform(startedAction);
    }

    public void PlatformToInitialPosition()
	{
        platform.ToInitialPosition();
    }

	public void SetPlatformAcceleration(Vector3 acceleration)
	{
        platform.UpdateAcceleration(acceleration);
	}

	public void SetPlatformRotation(Vector3 normalizedRotation)
	{
		// Rotation x is pitch and z is roll, and y is ignored. The platform call takes roll first.
		float pitch = normalizedRotation.x;
		float roll = normalizedRotation.z;

        platform.UpdatePitch(roll, pitch);
	}

	public void RumbleOnSmoothTerrain(float intensity)
	{
		PlayRumble(RumbleType.SmoothTerrain, intensity);
	}

	public void RumbleOnRoughTerrain(float intensity)
	{
		PlayRumble(RumbleType.RoughTerrain, intensity);
	}

	public void RumbleOnStallSituation()
	{
        platform.PlayRumble(RumbleType.StallEffect, 1f);
        PlayRumble(RumbleType.StallEffect, 0f);
	}

	public void RumbleOnIgnitionSituation(float intensity)
	{
		PlayRumble(RumbleType.IgnitionEffect, intensity);
	}

	public void StopRumbling()
	{
		platform.StopRumble();
		RumbleBrakePedal(0);
	}

	/// <summary>
	/// A non-positive intensity does not play the requested rumble; it routes to StopRumbling,
	/// which also zeroes the brake-pedal vibration. Example: RumbleOnRoughTerrain(0) stops all
	/// rumble.
	/// </summary>
	void PlayRumble(RumbleType type, float intensity)
    {
		if (intensity <= 0)
		{
			StopRumbling();
			return;
		}

        platform.PlayRumble(type, intensity);

	}

    #region IOutputService
    /// <summary>
    /// Writes are silently dropped when Babel was absent at initialization.
    /// </summary>
    public void WriteValue(BabelSignal signal, float value)
    {
        if (_babelExists)
        {
            BabelInput.SetButtonValue(signal, value);
        }
    }

    public void WriteValue(BabelSignal signal, string value)
    {
        if (_babelExists)
        {
            BabelInput.SetValueChar(signal, value);
        }
    }

    public bool ChangeBabelModuleParameter(int paramIndex, int paramValue)
    {
        if (!BabelInput.Exists())
        {
            return false;    
        }
        return BabelInput.SetModuleParameter(paramIndex, paramValue);
    }

    public bool ReloadBabelConfig(string babelConfigName)
    {
        return BabelInput.ReloadBabelConfig(babelConfigName);
    }


    /// <summary>
    /// Babel config reloading
    ///     1. Close Babel
    ///     2. Wait for some time
    ///     3. Reload Babel Config
    ///     4. Modify the touchscreen status if needed
    /// </summary>
    /// <param name="babelConfigName">Babel configuration file</param>
    /// <param name="touchScreenindex">New babel index status (if needed)</param>
    public void CloseBabelAndReloadConfig(string babelConfigName, int touchScreenindex = -1)
    {
	    if (!BabelInput.Exists())
	    {
		    return;
	    }
        
	    // Nothing happens for an empty name or an inactive Babel. Otherwise Babel is closed here
	    // and the reload continues in a coroutine on this component.
	    if (!string.IsNullOrEmpty(babelConfigName) && BabelInput.IsActive())
	    {
		    BabelInput.CloseBabel();
		    Debug.Log("Closing Babel - Time: " + Time.realtimeSinceStartup);
		    StartCoroutine(BabelReloadAsync(babelConfigName, touchScreenindex));
	    }
    }

    private IEnumerator BabelReloadAsync(string babelconfigFile, int touchscreenIndex)
    {
	    // Realtime wait, so Time.timeScale does not stretch or pause the one-second gap between
	    // closing and reloading.
	    yield return new WaitForSecondsRealtime(1f);
	    if (BabelInput.ReloadBabelConfig(babelconfigFile))
	    {
		    Debug.Log("BabelConfig Reloaded -- Restarting Babel - Time: " + Time.realtimeSinceStartup);
		    // The default -1 skips the change. Any index of 0 or more is written to module
		    // parameter 0, and only after a successful reload.
		    if (touchscreenIndex >= 0)
		    {
			    Debug.Log("Changing babel parameter 0 value " + touchscreenIndex);
			    ChangeBabelModuleParameter(0, touchscreenIndex);
		    }
	    }
	    else
	    {
		    Debug.Log("Babel Error. Config file can't be reloaded");
	    }
    }
    #endregion // IOutputService

}
