/*
 * Flags turning the vehicle by more than MaxTurnAngle degrees of yaw while the lift is above
 * ForkHeigh. Update polls the lift each frame. When the lift goes above the limit and no cooldown
 * runs, Update stores the current yaw as the reference and starts CheckInfraction, which compares
 * yaw with that reference at each end of frame. A breach sets _isInfringing, reports once and
 * starts a real-time cooldown. While a check or cooldown runs, Update does nothing, and lowering
 * the lift resets every flag. Init must run before Update, since Update reads the lifter and model
 * that Init fetches.
 */
using UnityEngine;
using VehicleDynamics;
using Zenject;
using System.Collections;

namespace TellaDor.Services.Infraction
{
    public class DirectionChangeWithElevatedForks : InfractionMonobehaviour
    {
        [Inject]
        void Construct(IVehicleService vehicleService)
        {
            _vehicleService = vehicleService;
            // Disabled here so Update cannot run before Init has fetched the lifter, steer and
            // model.
            this.enabled = false;
        }

        public float ForkHeigh = 0.2f;
        public float MaxTurnAngle = 30f;
        public float CooldownTimeInSeconds = 5f;
        
        IVehicleService _vehicleService;
        WaitForEndOfFrame _waitEndOfFrame;
        bool _isInfringing = false;
        bool _isCoolingDown;
        bool _isChecking = false;
        ISteer _steer;
        ILifter _lifter;
        GameObject _vehicleModel;
        /// <summary>
        /// Yaw in degrees taken when a check starts; CheckInfraction measures the turn from this
        /// value.
        /// </summary>
        public float _initialCheckRotation = 0;
        public float _initialCheckTurn = 0;
        public float _actualCheckRotation = 0;
        bool _isTurning = false;

        public override void Init()
        {
            var vehicle = _vehicleService.MainVehicle.Dynamics;
            _vehicleModel = _vehicleService.MainVehicle.Model3D;

            _lifter = vehicle.GetInteriorComponent<ILifter>();
            _steer = vehicle.GetInteriorComponent<ISteer>();

            _waitEndOfFrame = new WaitForEndOfFrame();
            this.enabled = true;
            _initialized = true;
        }

        /// <summary>
        /// This variant counts yaw change only while steering. Each frame with NormalizedSteer at
        /// zero moves the reference to the current yaw, and it compares the raw difference of Euler
        /// angles without DeltaAngle.
        /// </summary>
        private IEnumerator CheckInfractionOriginal()
        {
            _isChecking = true;
            while (!_isInfringing && _lifter.LiftValue > ForkHeigh)
            {
                yield return _waitEndOfFrame;
                if(_steer.NormalizedSteer != 0)
                {
                    if (Mathf.Abs(_initialCheckRotation - _vehicleModel.transform.rotation.eulerAngles.y) > MaxTurnAngle)
                    {
                        _isInfringing = true;
                        FireInfractionEvent();
                        StartCoroutine(StartCoolingDown());
                    }
                }
                else
                {
                    _initialCheckRotation = _vehicleModel.transform.rotation.eulerAngles.y;
                }
            }

            _isChecking = false;
        }

        private IEnumerator CheckInfraction()
        {
            _isChecking = true;
            // Runs alongside the check and ends at its next one-second tick once _isChecking is
            // false.
            StartCoroutine(CheckTurning(1.0f));
            while (!_isInfringing && _lifter.LiftValue > ForkHeigh)
            {
                yield return _waitEndOfFrame;
                    // DeltaAngle keeps the turn within -180..180 across the 0/360 wrap. A
                    // reference of 350 and a current yaw of 25 give 35, which is over the default
                    // 30, so this is a breach.
                    if (Mathf.Abs(Mathf.DeltaAngle(_initialCheckRotation, _vehicleModel.transform.rotation.eulerAngles.y)) > MaxTurnAngle)
                    {
                        _isInfringing = true;
                        FireInfractionEvent();
                        StartCoroutine(StartCoolingDown());
                    }
            }

            // Reached when the lift drops or after a breach. Update then either resets everything
            // or waits out the cooldown before starting a new check with a fresh reference.
            _isChecking = false;
        }

        /// <summary>
        /// Once a second, compares the current yaw with _initialCheckRotation and sets _isTurning
        /// when the difference is over degreesPerSecond. With 1.0, a 1.5 degree change sets it.
        /// </summary>
        private IEnumerator CheckTurning(float degreesPerSecond)
        {
            _isTurning = false;
            while (_isChecking)
            {
                yield return new WaitForSecondsRealtime(1.0f);
                _actualCheckRotation = _vehicleModel.transform.rotation.eulerAngles.y;
                if (Mathf.Abs(Mathf.DeltaAngle(_initialCheckRotation, _actualCheckRotation)) > degreesPerSecond)
                    _isTurning = true;
                else
                    _isTurning = false;

                _initialCheckTurn = _actualCheckRotation;
            }
        }

        IEnumerator StartCoolingDown()
        {
            _isCoolingDown = true;
            // This is a real-time wait, so Time.timeScale does not scale the cooldown. Only when
            // it ends does _isInfringing clear and allow a new check.
            yield return new WaitForSecondsRealtime(CooldownTimeInSeconds);
            _isCoolingDown = false;
            _isInfringing = false;
        }

        void Update()
        {
            if (_isChecking)
                return;
  
            if(_lifter.LiftValue > ForkHeigh)
            {
                if (_isCoolingDown)
                    return;
                _initialCheckRotation = _vehicleModel.transform.rotation.eulerAngles.y;
                _initialCheckTurn = _initialCheckRotation;
                StartCoroutine(CheckInfraction());
            }
            else
            {
                // Lowering the lift cancels any cooldown (its coroutine too), so raising it again
                // starts a new check straight away.
                StopAllCoroutines();
                _isCoolingDown = false;
                _isInfringing = false;
                _isTurning = false;
            }
        }

        public override bool IsInfringing()
        {
            return _isInfringing;
        }
    }
}
