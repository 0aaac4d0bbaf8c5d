/*
 * Reports driving with the forks raised. Each frame Update builds one condition from speed, fork
 * lift and engine state and feeds it to a FilteredSignalEdge, whose OnHigh event fires the
 * infraction. Components are fetched in Init, and the component stays disabled until then.
 */
using UnityEngine;
using VehicleDynamics;
using Zenject;

namespace TellaDor.Services.Infraction
{

    public class DrivingWithForkRaisedInfraction : InfractionMonobehaviour
    {
        [Inject]
        void Inject(IVehicleService vehicleService)
        {
            this.enabled = false;
            this.vehicleService = vehicleService;
        }

        IVehicle vehicle;
        IEngine engine;
        IFork fork;
        IVehicle vehicleQuery;

        IVehicleService vehicleService;
        FilteredSignalEdge flankedDrivingWithForkRaised;

        public override void Init()
        {
            this.vehicle = vehicleService.MainVehicle.Dynamics;
            this.engine = vehicle.GetInteriorComponent<IEngine>();
            this.fork = vehicle.GetInteriorComponent<IFork>();
            // Same Dynamics object as vehicle; speed is read through this reference.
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

            // Any forward reading above 0 counts, but reverse counts only below -2. At -1.5 km/h
            // this is false; at -2.5 or 0.1 it is true.
            bool isVelocity = vehicleQuery.VehicleRigidbody.SpeedInKilometersPerHour() > 0 || vehicleQuery.VehicleRigidbody.SpeedInKilometersPerHour() < -2;
            bool isForkRaised = fork.Lift >= 0.045f;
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
            // Before Init no filter exists, so unsubscribing is skipped.
            if(_initialized)
            {
                flankedDrivingWithForkRaised.OnHigh -= OnDrivingWithForkRaisedDetected;
            }
            base.Dispose();
        }
    }
}
