/*
 * Plain data records that VehiclePerception refills every frame and its sensors read: seen
 * entities, entities in the radar corridor ahead, stop signs and traffic lights with where the
 * vehicle stands relative to them, reserved nodes, and traffic vehicles behind.
 */
using UnityEngine;

namespace Perception.Stimulus
{
    // What the vehicle's perception sees of an entity this frame; rebuilt by VehiclePerception every frame.
    public class SightStimulus
    {
        public Object Source;
        public MultiTag multiTag;
        public float minDistance;
    }

    public class RadarStimulus
    {
        public Object Source;
        /// <summary>
        /// Gap along the vehicle's forward axis from its front to the entity's nearest point.
        /// </summary>
        public float distance;
    }

    public class PrioritySignalStimulus
    {
        public enum IntersectionStatus { None, Approaching, Inside, Crossed }

        public TSTrafficLight trafficLight;
        public bool ShouldStop, ShouldDoTrafficLight;
        public IntersectionStatus Status;
        /// <summary>
        /// Reads the light's state on every access, so the colour follows the light after the
        /// stimulus is built. A stop-sign stimulus has no light and reports NoLights.
        /// </summary>
        public TSTrafficLight.LightType TrafficLightColor => trafficLight != null ? trafficLight.lightState : TSTrafficLight.LightType.NoLights;
    }

    public class TrafficReservedNodeStimulus
    {
        public bool PedestrianNode;
    }

    public class TrafficVehicleStimulus
    {
        public bool emergency;
        public float Distance;
        public bool IsEmergencyVehicle() => emergency;
    }
}
