/*
 * Reports switching the ignition off while the lift is above ForkHeightThreshold. Init subscribes
 * to the ignition controller's OnStatusChanged. An Off event with the lift raised sets the flag
 * and reports, and any other state clears the flag.
 */
using UnityEngine;
using VehicleDynamics;
using Zenject;

namespace TellaDor.Services.Infraction
{
    public class EngineStopedWithElevatedForkInfraction : InfractionMonobehaviour
    {
        [Inject]
        void Construct(IVehicleService vehicleService)
        {
            _vehicleService = vehicleService;
            this.enabled = false;
        }
        public float ForkHeightThreshold = 0.1f;
        bool _isInfringing = false;
        IIgnitionController _ignition;
        ILifter _lifter;
        IVehicleService _vehicleService;

        public override void Init()
        {
            var vehicle = _vehicleService.MainVehicle.Dynamics;

            _lifter = vehicle.GetInteriorComponent<ILifter>();
            _ignition = vehicle.GetInteriorComponent<IIgnitionController>();

            _ignition.OnStatusChanged += HandleOnKeyStatusChange;
            this.enabled = true;
            _initialized = true;

        }

        private void HandleOnKeyStatusChange(IgnitionState newstatus)
        {
            if (newstatus == IgnitionState.Off)
            {
                // The comparison is strict: with 0.1, a lift of 0.15 is a breach and exactly 0.1
                // is not. Unlike the start check, every Off event with the lift raised reports
                // again.
                if (_lifter.LiftValue > ForkHeightThreshold)
                {
                    _isInfringing = true;
                    FireInfractionEvent();
                }
            }
            else
            {
                _isInfringing = false;
            }

        }

        public override bool IsInfringing()
        {
            return _isInfringing;
        }

        public override void Dispose()
        {
            if (_initialized)
            {
                // Only an initialized instance added this handler.
                _ignition.OnStatusChanged -= HandleOnKeyStatusChange;
            }
            base.Dispose();
        }
    }

}
