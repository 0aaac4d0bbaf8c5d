/*
 * Reports driving against the handbrake. Update requires a running engine, throttle input over
 * 0.05, an engaged gear and the handbrake input on. It passes that result to a FilteredSignalEdge,
 * whose OnHigh event fires the infraction. IsInfringing mirrors the latest frame's condition
 * through the filter's RawSignal.
 */
using UnityEngine;
using VehicleDynamics;
using Zenject;

namespace TellaDor.Services.Infraction
{
    public class DrivingWithHandbrakeInfraction : InfractionMonobehaviour
    {

        [Inject]
        void Inject(IVehicleService vehicleService)
        {
            // Disabled so Update cannot read the gearbox, input or engine before Init sets them.
            this.enabled = false;
            this.vehicleService = vehicleService;
        }

        IGearbox gearbox;
        IVehicleInput input;
        IEngine engine;

        IVehicleService vehicleService;
        FilteredSignalEdge flankedDrivingWithHandbrake;

        public override void Init()
        {
            var vehicle = vehicleService.MainVehicle.Dynamics;
            gearbox = vehicle.GetInteriorComponent<IGearbox>();
            input = vehicle.GetInteriorComponent<IVehicleInput>();
            engine = vehicle.GetInteriorComponent<IEngine>();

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

            bool isThrottle = input.Throttle() > 0.05f;
            bool isGear;
            // On automatic gearboxes, engaged means an automatic mode other than N; otherwise it
            // means a non-zero gear.
            if (gearbox.IsAutomatic())
            {
                isGear = !(gearbox.GetAutomaticMode() == GearboxAutomaticGear.N);
            }
            else
            {
                isGear = gearbox.Gear() != 0;
            }
            bool isHandbrake = input.IsHandbrake();
            bool isRunning = engine.IsWorking();
            bool infraction = isRunning && isThrottle && isGear && isHandbrake;
            // Called every frame, including frames where the condition is false, so the filter
            // sees the signal fall as well as rise.
            flankedDrivingWithHandbrake.Update(infraction);
        }
        public override bool IsInfringing()
        {
            // False before Init, when no filter exists.
            return flankedDrivingWithHandbrake != null && flankedDrivingWithHandbrake.RawSignal;
        }

        public override void Dispose()
        {
            if (_initialized)
            {
                // Removes the handler added in Init, and only once Init has run.
                flankedDrivingWithHandbrake.OnHigh -= OnDrivingWithHandbrakeDetected;
            }
            base.Dispose();
        }
    }
}
