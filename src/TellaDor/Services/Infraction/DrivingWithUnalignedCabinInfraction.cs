/*
 * Reports moving the tracks while the excavator swing rotation is outside a dead zone. Init sets
 * up a FilteredSignalEdge only when both tracks and excavator exist; otherwise the component stays
 * disabled and IsInfringing returns false. Each frame, Update feeds the filter tracks moving AND
 * not aligned, and the filter's OnHigh event fires the infraction.
 */
using UnityEngine;
using VehicleDynamics;
using Zenject;

namespace TellaDor.Services.Infraction
{
    public class DrivingWithUnalignedCabinInfraction : InfractionMonobehaviour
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

        FilteredSignalEdge flankedDrivingWithUnalignedCabin;

        [Range(0,1)]public float alignmentDeadZoneValue = 0.2f;
        bool alignedCabin;

        public override void Init()
        {
            tracks = vehicleService.MainVehicle.Dynamics.GetInteriorComponent<ITracks>();
            excavator = vehicleService.MainVehicle.Dynamics.GetInteriorComponent<IExcavator>();
            if (tracks != null && excavator != null)
            {
                flankedDrivingWithUnalignedCabin = new FilteredSignalEdge(15f, 0.5f);
                flankedDrivingWithUnalignedCabin.OnHigh += OnDrivingWithUnalignedCabin;
                this.enabled = true;

                _initialized = true;
            }
        }

        private void Update()
        {
            if (_initialized == false)
                return;

            bool isTrackMoving = tracks.AreTracksMoving();
            // Aligned means the absolute y of SwingLocalRotation is under alignmentDeadZoneValue.
            // With 0.2, a value of 0.15 is aligned and -0.25 is not.
            alignedCabin = (Mathf.Abs(excavator.SwingLocalRotation.y) < alignmentDeadZoneValue);
            flankedDrivingWithUnalignedCabin.Update(isTrackMoving && !alignedCabin);
        }

        private void OnDrivingWithUnalignedCabin()
        {
            FireInfractionEvent();
        }

        public override bool IsInfringing()
        {
            return flankedDrivingWithUnalignedCabin != null && flankedDrivingWithUnalignedCabin.RawSignal;
        }

        public override void Dispose()
        {
            if (_initialized)
            {
                // Only an initialized instance has a filter and handler to remove.
                flankedDrivingWithUnalignedCabin.OnHigh -= OnDrivingWithUnalignedCabin;
            }
            base.Dispose();
        }
    }
}
