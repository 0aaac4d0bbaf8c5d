/*
 * Checks for driving against the handbrake by reading the brake, throttle and gearbox components
 * directly rather than driver input. Update requires a running engine, NormalizedThrotle over
 * 0.05, a non-zero gear, HandBrakeEngaged and a normalized handbrake torque of at least 0.8. It
 * feeds the result to a FilteredSignalEdge, whose OnHigh event fires the infraction. The per-frame
 * flags are kept in fields, so between frames they hold the last frame's values.
 */
using UnityEngine;
using VehicleDynamics;
using Zenject;

namespace TellaDor.Services.Infraction
{
    public class DrivingWithHandbrakeInfractionComponents : InfractionMonobehaviour
    {

        [Inject]
        void Inject(IVehicleService vehicleService)
        {
            this.enabled = false;
            this.vehicleService = vehicleService;
        }

        IGearbox gearbox;
        IVehicleBrakes brakes;
        IThrotle throttle;
        IEngine engine;

        IVehicleService vehicleService;
        FilteredSignalEdge flankedDrivingWithHandbrake;

        private bool isThrottle;
        private bool isGearEngaged;
        private bool isHandbrake;
        private bool isEngineWorking;
        private bool infraction;

        public override void Init()
        {
            var vehicle = vehicleService.MainVehicle.Dynamics;
            gearbox = vehicle.GetInteriorComponent<IGearbox>();
            brakes = vehicle.GetInteriorComponent<IVehicleBrakes>();
            engine = vehicle.GetInteriorComponent<IEngine>();
            throttle = vehicle.GetInteriorComponent<IThrotle>();

            flankedDrivingWithHandbrake = new FilteredSignalEdge(0.1f, 0.1f);
            flankedDrivingWithHandbrake.OnHigh += OnDrivingWithHandbrakeDetected;

            this.enabled = true;

            _initialized = true;
        }

        private void OnDrivingWithHandbrakeDetected()
        {
            FireInfractionEvent();
        }

        private void Update()
        {
            if (_initialized == false)
                return;
            isThrottle = throttle.NormalizedThrotle > 0.05f;
            // Gear() is used for every gearbox without checking IsAutomatic, so any non-zero gear
            // counts.
            isGearEngaged = gearbox.Gear()!= 0;
            isHandbrake = brakes.HandBrakeEngaged;
            isEngineWorking = engine.IsWorking();
            const float handBrakeThreshold = 0.8f;
            // Engaged alone is not enough: with HandBrakeEngaged true but a torque of 0.75, the
            // condition stays false.
            bool isHandbrakePulled = brakes.NormalizedHandBrakeTorque >= handBrakeThreshold;
            infraction = (isEngineWorking && isThrottle && isGearEngaged && isHandbrake) && isHandbrakePulled;
            flankedDrivingWithHandbrake.Update(infraction);
        }
        public override bool IsInfringing()
        {
            return flankedDrivingWithHandbrake != null && flankedDrivingWithHandbrake.RawSignal;
        }

        public override void Dispose()
        {
            if (_initialized)
            {
                // The filter exists and holds this handler only after Init.
                flankedDrivingWithHandbrake.OnHigh -= OnDrivingWithHandbrakeDetected;
            }
            base.Dispose();
        }
    }
}
