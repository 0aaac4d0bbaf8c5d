/*
 * Measures the space behind the vehicle while it reverses and raises onActivation when reversing
 * starts or stops. Init registers for vehicle readiness and creates the edge filter.
 * OnVehicleReady takes the gearbox and engine from the main vehicle, and the cast frame and box
 * size from the LastVehicle. Each Update counts as active when the gear is negative and the engine
 * is working. While active, a thin box is swept backward from the rear point, and hits are split
 * left or right by their local x to give per-side and overall minimum distances. The activation
 * flag then goes through the filter, whose high and low pulses raise the event.
 */
using System;
using UnityEngine;
using VehicleDynamics;
using VehiclePhysics;
using static VehiclePhysics.VehicleBase;
using TellaDor.Vehicles;
using Object = UnityEngine.Object;

namespace Perception.Sensor
{
    #region ParkingSensor
    [Serializable]
    public partial class ParkingSensor : SensorBase
    {
        public event Action<bool> onActivation;
        /// <summary>
        /// The length of the backward cast; it is also the divisor for relativeDistance.
        /// </summary>
        [Range(0f,15f)] 
        public float distance = 3f;
        /// <summary>
        /// A mask of 0 selects no layers, so the cast finds nothing until layers are set.
        /// </summary>
        public LayerMask layerMask = 0;
        [Range(0f,1f)] 
        public float leftRightDiffResolution = 0;
        [HideInInspector] 
        public int leftRightComparer;
        [HideInInspector] 
        public bool isActivated;
        [HideInInspector] 
        public float minDistanceLeft;
        [HideInInspector] 
        public float minDistanceRight;
        [HideInInspector] 
        public float minDistance;
        [HideInInspector] 
        public bool isEntity;
        [HideInInspector] 
        public float relativeDistance;

        IVehicleService vehicleService;
        IVehicle motorVehicle;
        IGearbox gearbox;
        IEngine engine;

        [HideInInspector]
        public Transform lastVehicle;

        public void Init(IVehicleService vehicleService)
        {
            this.vehicleService = vehicleService;
            this.vehicleService.SubscribeVehicleReady(OnVehicleReady);
            // Created here, so Update needs Init first, because CalculateActivationAnalysis uses
            // it every frame.
            activationAnalysis = new FilteredSignalEdge(0.1f, 0.1f);
        }

        void OnVehicleReady()
        {
            motorVehicle = vehicleService.MainVehicle.Dynamics;
            IUserVehicle lastVehicle = vehicleService.LastVehicle;
            gearbox = motorVehicle.GetInteriorComponent<IGearbox>();
            engine = motorVehicle.GetInteriorComponent<IEngine>();
            // The cast runs in the LastVehicle's frame, while the gear and engine come from the
            // main vehicle.
            this.lastVehicle = lastVehicle.GetComponentInVehicle<VehicleBase>().transform;
            CalculateLocalBackPointAndSize(lastVehicle.Dynamics.VehicleSizeQuery);
        }

        /// <summary>
        /// Width and height come from the vehicle size, and the half depth is fixed at 0.09, so the
        /// box is a thin slab; for size (2.5, 3, 12) the half extents are (1.25, 1.5, 0.09).
        /// </summary>
        void CalculateLocalBackPointAndSize(IVehicleSizeQuery vehicleSize)
        {
            localBackPoint = vehicleSize.LocalBackPosition;
            localBackPoint += offsetLocalBackPoint;
            boxcastSize = vehicleSize.Size;
            boxcastSize.z = distance;
            boxcastHalfExtents = boxcastSize / 2;
            boxcastHalfExtents.z = 0.09f;
        }
        
        public override void Update()
        {
            if (!enabled)
            {
                return;
            }
            // When not active, the distance fields keep the values of the last active frame.
            isActivated = CalculateActivated();
            if (isActivated)
            {
                BoxCast();
                leftRightComparer = MathUtils.ComparerWithResolution(minDistanceLeft, minDistanceRight, leftRightDiffResolution);
            }
            // Runs even when inactive, so the filter can see the falling edge.
            CalculateActivationAnalysis();
        }

        private void BoxCast()
        {
            Vector3 direction = -lastVehicle.forward;
            Vector3 startPoint = lastVehicle.TransformPoint(localBackPoint);
            Quaternion rotation = lastVehicle.rotation;
            // The results go into a fixed buffer of five, so at most five hits are counted and any
            // beyond that are ignored.
            int count = Physics.BoxCastNonAlloc(startPoint, boxcastHalfExtents, direction, results, rotation, distance, layerMask, QueryTriggerInteraction.Ignore);

            // Starting at Infinity means a side with no hit reports Infinity.
            minDistanceLeft = Mathf.Infinity;
            minDistanceRight = Mathf.Infinity;
            for (int i = 0; i < count; i++)
            {
                RaycastHit hit = results[i];
                // Local x of 0 or more counts as the right side, so a hit on the centreline goes
                // to the right.
                if (lastVehicle.InverseTransformPoint(hit.point).x >= 0)
                {
                    if (hit.distance < minDistanceRight)
                    {
                        minDistanceRight = hit.distance;
                    }
                }
                else
                {
                    if (hit.distance < minDistanceLeft)
                    {
                        minDistanceLeft = hit.distance;
                    } 
                }
            }

            minDistance = minDistanceLeft < minDistanceRight
                ? minDistanceLeft
                : minDistanceRight;
            // False when neither side was hit, since the minimum is then still Infinity.
            isEntity = minDistance < Mathf.Infinity;
            // For example, a hit at 1.5 with distance 3 gives 0.5; with no hit the value is
            // Infinity.
            relativeDistance = minDistance / distance;
        }

        RaycastHit[] results = new RaycastHit[5];
        
        FilteredSignalEdge activationAnalysis;
        /// <summary>
        /// A high pulse sends true and a low pulse sends false; when there is no listener, nothing
        /// is sent.
        /// </summary>
        void CalculateActivationAnalysis()
        {
            activationAnalysis.Update(isActivated);
            if (activationAnalysis.HighPulse)
            {
                if(onActivation != null)
                    onActivation.Invoke(true);
            }else if (activationAnalysis.LowPulse)
            {
                if(onActivation != null)
                    onActivation.Invoke(false);
            }
        }

        bool CalculateActivated()
        {
            // The null check comes first, so gearbox and engine are not read until the
            // vehicle-ready callback has run.
            return motorVehicle != null && gearbox.Gear() < 0 && engine.IsWorking();
        }

        public override void FinalizeInScene()
        {
            
        }
        
        
    }
    
    #endregion
}
