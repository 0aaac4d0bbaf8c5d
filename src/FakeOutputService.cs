/*
 * Output service with no hardware behind it. It always reports ready, raises OnServiceReady
 * synchronously from GlobalInitialization, and accepts every force-feedback, platform, rumble and
 * Babel call without effect. Callers can therefore run the normal output flow with no platform or
 * Babel attached.
 */
using System;
using TellaDor.Services;
using UnityEngine;

public class FakeOutputService : IOutputService, IDisposable
{
    public string ServiceName
    {
        get { return "FakeOutputService"; }
    }

   

    public bool IsServiceReady {
         get { return true; }
    }

    public void GlobalInitialization()
    {
        // Fires only for handlers attached at this moment. A handler added later never hears it,
        // though IsServiceReady is already true.
        if (OnServiceReady != null)
        {
            OnServiceReady(this);
        }
    }

    #region IServiceEvents

    public event ServiceReady OnServiceReady;

    /// <summary>
    /// The add and remove accessors discard handlers, so subscribing is allowed but no failure is
    /// ever delivered.
    /// </summary>
    public event ServiceInitializationFailed OnServiceFailed {
         add { }
         remove { }
    }
    #endregion // IServiceEvents

    public void StartFeelingOutput()
    {
    }

    public void SetDefaultFeeling()
    {
    }

    public void UpdateSelfAligningTorque(float intensity)
    {
    }

    public void PlatformToInitialPosition()
    {
    }

    public void SetPlatformAcceleration(Vector3 acceleration)
    {
    }

    public void SetPlatformRotation(Vector3 normalizedRotation)
    {
    }

    public void RumbleOnSmoothTerrain(float intensity)
    {
    }

    public void RumbleOnRoughTerrain(float intensity)
    {
    }

    public void RumbleOnStallSituation()
    {
    }

    public void RumbleOnIgnitionSituation(float intensity)
    {
    }

    public void RumbleBrakePedal(float intensity)
    {
    }

    public void StopRumbling()
    {
    }

    public void LockGearbox(bool isLocked)
    {
    }

    public void LockSteering(bool isLocked)
    {
    }

    public void WriteValue(BabelSignal signal, float value)
    {
    }

    public void WriteValue(BabelSignal signal, string value)
    {
    }

    public void Dispose()
    {
    }

    public void SetWheelVibration(float intensity)
    {
    }

    


    public void UpdateFBBDynamic(float speed, float leftLateralForce, float leftShock, float rightLateralForce,
        float rightShock)
    {
    }

    public void UpdateFBBWheel(float leftPressure, float rightPressure, float wheelType)
    {
    }

    public void UpdateRoad(float friction, float rugosity)
    {
    }

    /// <summary>
    /// Implemented explicitly, so these two are reachable only through an IOutputService reference.
    /// Both report failure.
    /// </summary>
    bool IOutputService.ChangeBabelModuleParameter(int paramIndex, int paramValue)
    {
        return false;
    }

    bool IOutputService.ReloadBabelConfig(string babelConfigName)
    {
        return false;
    }

    /// <summary>
    /// Takes the same -1 default as OutputService for leaving the touchscreen parameter alone, and
    /// does nothing.
    /// </summary>
    public void CloseBabelAndReloadConfig(string babelConfigName, int touchScreenindex = -1)
    {
        
    }
}
