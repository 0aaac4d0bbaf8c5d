/*
 * Reports driving with the dump body raised. Each frame Update requires throttle above 0.1,
 * DumpPosition at or above 0.05, a working engine and an automatic gear other than N. It feeds the
 * combined result to a FilteredSignalEdge, whose OnHigh event fires the infraction. IsInfringing
 * returns the filter's raw input, so it follows the latest frame's condition.
 */
using UnityEngine;
using VehicleDynamics;
using Zenject;

namespace TellaDor.Services.Infraction
{
    public class DrivingWithBucketRaisedInfraction : InfractionMonobehaviour
    {
        [Inject]
        void Inject(IVehicleService vehicleService)
        {
            // Stays disabled until Init has fetched the vehicle components that Update reads.
            this.enabled = false;
            this.vehicleService = vehicleService;
        }

        IVehicle vehicle;
        IEngine engine;
        IVehicleInput input;
        IDumper dumper;
        IGearbox gearbox;

        IVehicleService vehicleService;
        FilteredSignalEdge flankedDrivingWithBucketRaised;

        public override void Init()
        {
            this.vehicle = vehicleService.MainVehicle.Dynamics;
            this.input = vehicle.GetInteriorComponent<IVehicleInput>();
            this.engine = vehicle.GetInteriorComponent<IEngine>();
            this.dumper = vehicle.GetInteriorComponent<IDumper>();
            this.gearbox = vehicle.GetInteriorComponent<IGearbox>();

            this.enabled = true;

            flankedDrivingWithBucketRaised = new FilteredSignalEdge(1.0f, 1.0f);
            flankedDrivingWithBucketRaised.OnHigh += OnDrivingWithBucketRaisedDetected;

            _initialized = true;
        }

        private void OnDrivingWithBucketRaisedDetected()
        {
            FireInfractionEvent();
        }

        private void Update()
        {
            if (_initialized == false)
                return;

            bool isThrottle = input.Throttle() > 0.1f;
            bool isDumpRaised = dumper.DumpPosition >= 0.05f;
            bool isRunning = engine.IsWorking();
            // Only the automatic mode is read, so the gear counts as engaged whenever that mode is
            // not N.
            bool isGearEngaged = !(gearbox.GetAutomaticMode() == GearboxAutomaticGear.N);
            bool infraction = isDumpRaised && isThrottle && isRunning && isGearEngaged;
            flankedDrivingWithBucketRaised.Update(infraction);
        }
        public override bool IsInfringing()
        {
            // False before Init, when the filter does not exist yet.
            return flankedDrivingWithBucketRaised != null && flankedDrivingWithBucketRaised.RawSignal;
        }

        public override void Dispose()
        {
            // The filter and handler exist only after Init, so nothing is unsubscribed otherwise.
            if (_initialized)
            {
                flankedDrivingWithBucketRaised.OnHigh -= OnDrivingWithBucketRaisedDetected;
            }
            base.Dispose();
        }
    }
}
