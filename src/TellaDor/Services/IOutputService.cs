/*
 * Declares the contracts for the vehicle's feel. IOutputService is the single global entry point
 * and must be disposed by its owner. IPlatformService and IForceFeedbackService are narrower
 * contracts for the motion rig and for the wheel and pedals. Several IOutputService members have
 * the same signatures as IForceFeedbackService ones (wheel, road, dynamics and wheel vibration),
 * and PlatformToInitialPosition matches IPlatformService.ToInitialPosition. IForceFeedbackService
 * is declared in the global namespace, outside TellaDor.Services.
 */
using System;
using UnityEngine;

namespace TellaDor.Services
{
    // The vehicle feel: motion platform, force feedback and the Babel board's signals, as one global service.
    public interface IOutputService : IGlobalService, IDisposable
    {
        void StartFeelingOutput();
        void SetDefaultFeeling();
        void UpdateSelfAligningTorque(float intensity);
        void PlatformToInitialPosition();
        void SetPlatformAcceleration(Vector3 acceleration);
        void SetPlatformRotation(Vector3 normalizedRotation);
        void RumbleOnSmoothTerrain(float intensity);
        void RumbleOnRoughTerrain(float intensity);
        void RumbleOnStallSituation();
        void RumbleOnIgnitionSituation(float intensity);
        void RumbleBrakePedal(float intensity);
        void StopRumbling();
        void LockGearbox(bool isLocked);
        void LockSteering(bool isLocked);
        void WriteValue(BabelSignal signal, float value);
        void WriteValue(BabelSignal signal, string value);
        void SetWheelVibration(float intensity);
        void UpdateFBBDynamic(float speed, float leftLateralForce, float leftShock, float rightLateralForce, float rightShock);
        void UpdateFBBWheel(float leftPressure, float rightPressure, float wheelType);
        void UpdateRoad(float friction, float rugosity);
        bool ChangeBabelModuleParameter(int paramIndex, int paramValue);
        bool ReloadBabelConfig(string babelConfigName);
        /// <summary>
        /// touchScreenindex defaults to -1 when the caller does not give one.
        /// </summary>
        void CloseBabelAndReloadConfig(string babelConfigName, int touchScreenindex = -1);
    }

    // A motion platform (the 3-DOF platform, the motorcycle rig or none).
    public interface IPlatformService
    {
        /// <summary>
        /// Starting is asynchronous in form: the outcome comes back as the callback's bool, not as
        /// a return value.
        /// </summary>
        void StartPlatform(Action<bool> startedAction);
        void StopPlatform();
        bool IsPlatfomInitialized();
        void ToInitialPosition();
        void UpdatePitch(float roll, float pitch);
        void UpdateAcceleration(float x, float y, float z);
        void UpdateAcceleration(Vector3 acceleration);
        Vector3 GetCurrentAcceleration();
        void PlayRumble(RumbleType type, float intensity);
        void StopRumble();
    }
}

// Steering-wheel force feedback, pedal, gear and wheel vibration and the gear lock.
public interface IForceFeedbackService
{
    /// <summary>
    /// Like StartPlatform, reports its start through the callback's bool.
    /// </summary>
    void StartForceFeedback(Action<bool> startedAction);
    void SetFBBActive(bool active);
    void SetFBBLock(bool locked);
    void SetVehicleStarted(bool started);
    void UpdateFBBWheel(float leftPressure, float rightPressure, float wheelType);
    void UpdateRoad(float friction, float rugosity);
    void UpdateFBBDynamic(float speed, float leftLateralForce, float leftShock, float rightLateralForce, float rightShock);
    void SetWheelVibration(float intensity);
    void SetGearVibration(float intensity);
    void SetBrakeVibration(float intensity);
    void SetClucthVibration(float intensity);
    void SetRPMVibration(float intensity);
    void SetGearboxLocked(bool isLocked);
}
