/*
 * Reports driving fast with the lifter raised. Each frame Update requires LiftValue at or above
 * heightLimit, speed beyond speedLimit in either direction and a working engine. It feeds that
 * result to a FilteredSignalEdge, whose OnHigh event fires the infraction. Both limits are
 * serialized fields, so they can differ per instance.
 */
using UnityEngine;
using VehicleDynamics;
using Zenject;

namespace TellaDor.Services.Infraction
{

    public class DrivingWithLifterRaisedInfraction : InfractionMonobehaviour
    {
        [Inject]
        void Inject(IVehicleService vehicleService)
        {
            // Disabled until Init fetches the engine and lifter.
            this.enabled = false;
            this.vehicleService = vehicleService;
        }
        [SerializeField] float heightLimit = 0.3f;
        [SerializeField] float speedLimit = 10f;

        IVehicle vehicle;
        IEngine engine;
        ILifter fork;
        IVehicle vehicleQuery;

        IVehicleService vehicleService;
        FilteredSignalEdge flankedDrivingWithForkRaised;

        public override void Init()
        {
            this.vehicle = vehicleService.MainVehicle.Dynamics;
            this.engine = vehicle.GetInteriorComponent<IEngine>();
            this.fork = vehicle.GetInteriorComponent<ILifter>();
            this.vehicleQuery = vehicleService.MainVehicle.Dynamics;

            this.enabled = true;

            flankedDrivingWithForkRaised = new FilteredSignalEdge(1.0f, 1.0f);
            flankedDrivingWithForkRaised.OnHigh += OnDrivingWithForkRaisedDetected;

            _initialized = true;
        }

        private void OnDrivingWithForkRaisedDetected()
        {
            FireInfractionEvent();
        }

        private void Update()
        {
            if (_initialized == false)
                return;

            // This equals an absolute speed above speedLimit. With 10, exactly 10 or -10 km/h is
            // false, and -12 is true.
            bool isVelocity = vehicleQuery.VehicleRigidbody.SpeedInKilometersPerHour() > speedLimit || vehicleQuery.VehicleRigidbody.SpeedInKilometersPerHour() < -speedLimit;
            bool isForkRaised = fork.LiftValue >= heightLimit;
            bool isRunning = engine.IsWorking();
            bool infraction = isForkRaised && isVelocity && isRunning;
            flankedDrivingWithForkRaised.Update(infraction);
        }
        public override bool IsInfringing()
        {
            // Follows the latest frame's condition and returns false before Init.
            return flankedDrivingWithForkRaised != null && flankedDrivingWithForkRaised.RawSignal;
        }

        public override void Dispose()
        {
            if (_initialized)
            {
                // Skipped before Init, when there is no filter to unsubscribe from.
                flankedDrivingWithForkRaised.OnHigh -= OnDrivingWithForkRaisedDetected;
            }
            base.Dispose();
        }
    }
}
