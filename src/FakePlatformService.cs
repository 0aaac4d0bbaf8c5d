/*
 * Platform service that reports a successful start by invoking the callback synchronously with
 * true. IsPlatfomInitialized still returns false, acceleration reads as zero, and motion and
 * rumble calls are ignored.
 */
using System;
using TellaDor.Services;
using UnityEngine;

public class FakePlatformService : IPlatformService {
    public void StartPlatform(Action<bool> startedAction)
    {
        // Runs inside StartPlatform, so an OutputService caller records platform readiness before
        // it starts force feedback.
        startedAction(true);
    }

    public void StopPlatform()
    {
    }

    public bool IsPlatfomInitialized()
    {
        return false;
    }

    public void ToInitialPosition()
    {
    }

    public void UpdatePitch(float roll, float pitch)
    {
    }

    public void UpdateAcceleration(float x, float y, float z)
    {
    }

    public void UpdateAcceleration(Vector3 acceleration)
    {
    }

    public Vector3 GetCurrentAcceleration()
    {
        return Vector3.zero;
    }

    public void PlayRumble(RumbleType type, float intensity)
    {
    }

    public void StopRumble()
    {
    }
}
