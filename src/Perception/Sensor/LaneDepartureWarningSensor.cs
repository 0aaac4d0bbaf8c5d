/*
 * Flags when a front wheel of the vehicle leaves a lane strip and measures how long it has been
 * out. Init subscribes to the vehicle-ready notice, and OnVehicleReady keeps the transforms of the
 * left and right wheels on axle 0. Each Update first clears the outputs and returns early until
 * the controller exists and reports initialized. It then builds a lane frame at (1,1,1) that faces
 * world forward and uses the vehicle's up, with a half width of 2. A wheel is out when the
 * absolute lateral coordinate in that frame exceeds the half width; with the vehicle upright, a
 * wheel at world x 3.5 lies 2.5 from the lane axis and is out.
 */
using TellaDor.Vehicles;
using UnityEngine;
using UnityEngine.Assertions;
using VehicleDynamics;
using VehiclePhysics;
using static VehiclePhysics.VehicleBase;

namespace Perception.Sensor
{
    public class LaneDepartureWarningSensor : SensorBase
    {
        /// <summary>
        /// Holds one wheel transform and keeps its out state and timer across frames.
        /// </summary>
        private class Wheel
        {
            private readonly Transform wheel;
            public bool isWheelOut;
            public float timeWheelOut;
            float distance;

            public Wheel(Transform wheel)
            {
                this.wheel = wheel;
            }

            public void Update(Matrix4x4 toLaneCoordinates, float halfWidth)
            {
                Vector3 wheelPositionInLaneCoordinates = toLaneCoordinates.MultiplyPoint3x4(wheel.position);
                distance = Mathf.Abs(wheelPositionInLaneCoordinates.x);
                isWheelOut = distance > halfWidth;
                // The time grows by Time.deltaTime on every out frame and falls to 0 when the
                // wheel comes back: three out frames of 0.02 give 0.06.
                timeWheelOut = isWheelOut ? timeWheelOut + Time.deltaTime : 0;
            }
        }

        public bool isReliable;

        private bool isReady;

        public bool leftOut;
        public bool rightOut;
        public bool wheelOut;
        
        public float leftOutTime;
        public float rightOutTime;
        
        private IVehicleService vehicleService;

        private VPVehicleController vehicleController;

        private Wheel leftWheel;
        private Wheel rightWheel;

        public void Init(IVehicleService vehicleService)
        {
             this.vehicleService = vehicleService;
             vehicleService.SubscribeVehicleReady(OnVehicleReady);
        }

        void OnVehicleReady()
        {
            vehicleController = vehicleService.MainVehicle.GetComponentInVehicle<VPVehicleController>();
            // WheelPos.Default on axle 0 supplies the left wheel and WheelPos.Right the right
            // wheel.
            int wheelIndex = vehicleController.GetWheelIndex(0, WheelPos.Default);
            Transform left = vehicleController.wheelState[wheelIndex].wheelCol.transform;
            wheelIndex = vehicleController.GetWheelIndex(0, WheelPos.Right);
            Transform right = vehicleController.wheelState[wheelIndex].wheelCol.transform;
            leftWheel = new Wheel(left);
            rightWheel = new Wheel(right);
        }

        public override void Update()
        {
            if (!enabled)
            {
                return;
            }
            // Runs before the readiness checks, so frames that return early report false and 0;
            // the timers inside each Wheel are not cleared and resume later.
            Reset();
            isReady = CalculateIsReady();
            if (!isReady)
            {
                return;
            }

            isReliable = CalculateIsReliable();
            if (!isReliable)
            {
                return;
            }
            
            float halfWidth = 2f;
            Vector3 laneForward = Vector3.forward;
            Vector3 lanePosition = Vector3.one;
            Vector3 laneUp = vehicleController.transform.up;
            Matrix4x4 toLaneCoordinates = CalculateMatrixToMakePositionLocalToLane(laneForward, laneUp, lanePosition);
            leftWheel.Update(toLaneCoordinates, halfWidth);
            rightWheel.Update(toLaneCoordinates, halfWidth);
            
            leftOut = leftWheel.isWheelOut;
            rightOut = rightWheel.isWheelOut;
            wheelOut = leftOut || rightOut;
            leftOutTime = leftWheel.timeWheelOut;
            rightOutTime = rightWheel.timeWheelOut;
        }

        /// <summary>
        /// Builds the lane's TRS pose and inverts it, so MultiplyPoint3x4 gives positions in the
        /// lane frame, with x as the lateral offset.
        /// </summary>
        private Matrix4x4 CalculateMatrixToMakePositionLocalToLane(Vector3 laneForward, Vector3 laneUp, Vector3 lanePosition)
        {
            Quaternion rotation = Quaternion.LookRotation(laneForward, laneUp);
            Matrix4x4 m = Matrix4x4.TRS(lanePosition, rotation, Vector3.one);
            return m.inverse;
        }

        bool CalculateIsReliable()
        {
            return true;
        }

        bool CalculateIsReady()
        {
            // Stays false until OnVehicleReady has stored the controller and the controller
            // reports initialized, so the Wheel objects exist before they are used.
            return vehicleController != null && vehicleController.initialized;
        }

        private void Reset()
        {
            leftOut = false;
            rightOut = false;
            wheelOut = false;
            leftOutTime = 0f;
            rightOutTime = 0f;
        }

        /// <summary>
        /// There is nothing to release; the vehicle-ready subscription remains.
        /// </summary>
        public override void FinalizeInScene()
        {
            
        }
    }
}
