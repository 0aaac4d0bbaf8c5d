/*
 * Reports starting the engine with a gear selected. Init subscribes to the ignition controller's
 * OnStatusChanged, and each status change decides the flag, so nothing is polled per frame.
 * Dispose removes the subscription.
 */
using UnityEngine;
using VehicleDynamics;
using Zenject;

namespace TellaDor.Services.Infraction
{
    public class EngineStartWithActivatedTransmissionInfraction : InfractionMonobehaviour
    {
        [Inject]
        void Construct(IVehicleService vehicleService)
        {
            _vehicleService = vehicleService;
            // Disabled until Init runs; the check itself runs from ignition events.
            this.enabled = false;
        }

        bool _isInfringing = false;
        IGearbox _gearbox;
        IIgnitionController _ignition;
        IVehicleService _vehicleService;

        public override void Init()
        {
            var vehicle = _vehicleService.MainVehicle.Dynamics;

            _gearbox = vehicle.GetInteriorComponent<IGearbox>();
            _ignition = vehicle.GetInteriorComponent<IIgnitionController>();

            _ignition.OnStatusChanged += HandleOnKeyStatusChange;
            this.enabled = true;
            _initialized = true;

        }

        private void HandleOnKeyStatusChange(IgnitionState newstatus)
        {
            // Any other state clears the flag, so the breach lasts from the start attempt until
            // the key leaves Ignite or On, and is reported once.
            if(newstatus == IgnitionState.Ignite || newstatus == IgnitionState.On)
            {
                // Any non-zero Gear() value counts. The !_isInfringing test stops On, when it
                // follows Ignite, from reporting a second time.
                if (_gearbox.Gear() != 0 && !_isInfringing)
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
                // Reached only when Init ran and added this handler.
                _ignition.OnStatusChanged -= HandleOnKeyStatusChange;
            }
            base.Dispose();
        }
    }
}
