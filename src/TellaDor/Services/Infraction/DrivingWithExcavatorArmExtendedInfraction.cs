/*
 * Each frame, Update passes tracks moving AND ArmPosition above armExtendedValue to a
 * FilteredSignalEdge, and the edge's OnHigh event fires the infraction. The filter, the
 * subscription and enabling all happen in one branch of Init. The _initialized flag set there
 * gates Update, Dispose and, through the filter's existence, IsInfringing.
 */
using UnityEngine;
using VehicleDynamics;
using Zenject;

namespace TellaDor.Services.Infraction
{
    /// <summary>
    /// Reports a breach when the tracks move with the arm position above armExtendedValue. It only activates on
    /// vehicles that have both tracks and an excavator.
    /// </summary>
    public class DrivingWithExcavatorArmExtendedInfraction : InfractionMonobehaviour
    {
        
        [Inject]
        void Inject(IVehicleService vehicleService)
        {
            this.enabled = false;
            this.vehicleService = vehicleService;
        }

        IVehicleService vehicleService;
        ITracks tracks;
        IExcavator excavator;

        FilteredSignalEdge flankedDrivingWithExcavatorArmExtended;

        public float armExtendedValue = 0.2f;

        public override void Init()
        {
            tracks = vehicleService.MainVehicle.Dynamics.GetInteriorComponent<ITracks>();
            excavator = vehicleService.MainVehicle.Dynamics.GetInteriorComponent<IExcavator>();
            // Without either component the script stays disabled and _initialized stays false, so
            // Update, IsInfringing and Dispose all treat it as inactive.
            if (tracks != null && excavator != null)
            {
                flankedDrivingWithExcavatorArmExtended = new FilteredSignalEdge(0.5f, 0.5f);
                flankedDrivingWithExcavatorArmExtended.OnHigh += OnDrivingWithExcavatorArmExtended;
                this.enabled = true;

                _initialized = true;
            }

        }

        private void Update()
        {
            if (_initialized == false)
                return;

            bool isTrackMoving = tracks.AreTracksMoving();
            // This is a strict comparison: with the default 0.2, a position of exactly 0.2 does
            // not count.
            bool isArmExtended = excavator.ArmPosition > armExtendedValue;
            flankedDrivingWithExcavatorArmExtended.Update(isTrackMoving && isArmExtended);
        }

        private void OnDrivingWithExcavatorArmExtended()
        {
            FireInfractionEvent();
        }

        public override bool IsInfringing()
        {
            // Reads the filter's raw input, which is the last frame's combined condition. Returns
            // false when Init found no tracks or excavator.
            return flankedDrivingWithExcavatorArmExtended != null && flankedDrivingWithExcavatorArmExtended.RawSignal;
        }

        public override void Dispose()
        {
            if (_initialized)
            {
                // Unsubscribes the handler added in Init; this is skipped when no filter was made.
                flankedDrivingWithExcavatorArmExtended.OnHigh -= OnDrivingWithExcavatorArmExtended;
            }
            base.Dispose();
        }
    }
}
