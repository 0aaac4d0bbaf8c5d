using System.Collections.Generic;
using UnityEngine;

namespace Perception
{
    public enum Tags { ExpansionJoint, SnowPlow, PowerLine, StopSign, TrafficLight, ReservedNode, Pedestrian, Vehicle, EmergencyVehicle }

    // The perceivable kinds of an object; the vehicle's perception sees every object that has one.
    public class MultiTag : MonoBehaviour
    {
        public List<Tags> Tags = new List<Tags>();
    }
}
