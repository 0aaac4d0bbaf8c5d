/*
 * Reports driving above MaxSpeedThreshold with a heavy load lifted high. Update starts
 * CheckInfraction whenever NormalizedLiftValue exceeds HeightThreshold and no check or cooldown is
 * running. The coroutine tests speed at each end of frame while the lift is still high and
 * MassLoaded exceeds MassThreshold. A breach sets _isInfringing, reports once and starts a
 * real-time cooldown that blocks new checks. Lowering the lift below the threshold clears both.
 */
using DG.Tweening;
using Sirenix.OdinInspector;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using VehicleDynamics;
using Zenject;

namespace TellaDor.Services.Infraction
{
    public class DrivingWithOverturnRiskInfraction : InfractionMonobehaviour
    {
        [Inject]
        void Construct(IVehicleService vehicleService)
        {
            _vehicleService = vehicleService;
            this.enabled = false;
        }

        ILifter _lifter;
        IVehicleService _vehicleService;
        bool _isInfringing = false;
        WaitForEndOfFrame _waitEndOfFrame;
        IVehicleRigidbody _vehicleRigidbody;
        public float CooldownTimeInSeconds = 5f;
        public float MassThreshold = 25f;
        [Range(0, 1)]
        public float HeightThreshold = 0.8f;
        public float MaxSpeedThreshold = 4f;

        bool _isCoolingDown;
        bool _isChecking = false;

        public override void Init()
        {
            var vehicle = _vehicleService.MainVehicle.Dynamics;

            _lifter = vehicle.GetInteriorComponent<ILifter>();
            _vehicleRigidbody = vehicle.GetInteriorComponent<IVehicleRigidbody>();

            _waitEndOfFrame = new WaitForEndOfFrame();
            this.enabled = true;
            _initialized = true;
        }

        private IEnumerator CheckInfraction()
        {
            _isChecking = true;
            // If the load is at or below MassThreshold, the loop is skipped and _isChecking clears
            // in the same call, so Update starts the coroutine again on the next frame.
            while (!_isInfringing && (_lifter.NormalizedLiftValue > HeightThreshold && _lifter.MassLoaded > MassThreshold))
            {
                yield return _waitEndOfFrame;
                // With a lift of 0.9, a load of 30 and the default thresholds, 5 km/h here is a
                // breach and 4 km/h is not.
                if (_vehicleRigidbody.SpeedInKilometersPerHour() > MaxSpeedThreshold)
                {
                    _isInfringing = true;
                    FireInfractionEvent();
                    StartCoroutine(StartCoolingDown());
                }
            }

            _isChecking = false;
        }

        IEnumerator StartCoolingDown()
        {
            _isCoolingDown = true;
            // This is a real-time wait, so Time.timeScale does not scale it. Clearing
            // _isInfringing afterwards lets Update start a new check.
            yield return new WaitForSecondsRealtime(CooldownTimeInSeconds);
            _isCoolingDown = false;
            _isInfringing = false;
        }

        void Update()
        {
            if (_isChecking)
                return;

            if (_lifter.NormalizedLiftValue > HeightThreshold)
            {
                if (_isCoolingDown)
                    return;
                StartCoroutine(CheckInfraction());
            }
            else
            {
                // Lowering below the threshold clears the cooldown (its coroutine too) and the
                // breach, so the next raise is checked at once.
                StopAllCoroutines();
                _isCoolingDown = false;
                _isInfringing = false;
            }
        }

        public override bool IsInfringing()
        {
            return _isInfringing;
        }
    }
}
