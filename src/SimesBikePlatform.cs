/*
 * Platform service that sends motion to the Babel layer's MP calls. Start initializes Babel and
 * sends command 1 only on success. Pitch and longitudinal acceleration are cached so each update
 * sends both, while the other three motion parameters stay at 0.5. Stop and initial position do
 * nothing, and current acceleration returns zero.
 */
using System;
using TellaDor.Services;
using UnityEngine;

public class SimesBikePlatform : IPlatformService
{
    
    private bool isInit;
    
    public void StartPlatform(Action<bool> startedAction) {
        isInit = BabelInput.InitBabel();
        if (isInit)
        {
            JALTALORBabel.MP_sendCommand(1);
        }
        startedAction(isInit);

    }

    public void StopPlatform() {
        
    }

    public bool IsPlatfomInitialized()
    {
        return isInit;
    }

    public void ToInitialPosition() {
        
    }

    float babelPitch;
    float babelAccLongitudinal;
    public void UpdatePitch(float roll, float pitch)
    {
        // Pitch is negated before scaling and roll is ignored. Until the first pitch update the
        // cached value is the float default 0.
        babelPitch = -1f * pitch;
        babelPitch = OutputTo3DofConverter.To3DofPitch(babelPitch);

        UpdateDynamicParameters(babelPitch, babelAccLongitudinal);
    }

    public void UpdateAcceleration(float x, float y, float z)
    {
        babelAccLongitudinal = MathUtils.Scale(z, -1f, 1f, 0, 1f);
        UpdateDynamicParameters(babelPitch, babelAccLongitudinal);
    }

    public void UpdateAcceleration(Vector3 acceleration)
    {
        // Only z reaches the platform; x and y are dropped.
        UpdateAcceleration(0, 0, acceleration.z);
    }

    private void UpdateDynamicParameters(float pitch, float acc)
    {
        JALTALORBabel.MP_updateDynamicParameters(pitch, 0.5f, acc, 0.5f, 0.5f);
    }

    public Vector3 GetCurrentAcceleration() {
        return Vector3.zero;
    }

    public void PlayRumble(RumbleType type, float intensity) {
        JALTALORBabel.MP_playRumble(type.Value, intensity);
    }

    public void StopRumble() {
        JALTALORBabel.MP_stopRumble();
    }
}
