/*
 * Turns the current traffic stimuli into flags for priority signs, traffic lights, reserved nodes
 * and emergency vehicles. Init stores the three stimulus sequences. Each Update resets every
 * output and rebuilds it from what those sequences hold at that moment, so nothing carries over
 * between frames. Where several stimuli match, the last one enumerated sets the status, the light
 * colour and the emergency distance.
 */
using Perception.Stimulus;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using VehicleDynamics;

namespace Perception.Sensor
{
    [System.Serializable]
    public class PrioritySensor : SensorBase
    {
        [HideInInspector]
        public bool detectedStop;
        [HideInInspector]
        public bool detectedTrafficLight;
        [HideInInspector]
        public TSTrafficLight.LightType detectedTrafficLightColor;
        [HideInInspector]
        public PrioritySignalStimulus.IntersectionStatus detectedStopStatus;
        [HideInInspector]
        public PrioritySignalStimulus.IntersectionStatus detectedTrafficLightStatus;
        [HideInInspector]
        public bool detectedVehicleReservedNode;
        [HideInInspector]
        public bool detectedPedestrianReservedNode;
        [HideInInspector]
        public bool isEmergencyVehicleBehind;
        [HideInInspector]
        public float emergencyVehicleDistance;
        [HideInInspector]
        public bool detectedRailwayStop;

        private IEnumerable<PrioritySignalStimulus> signals;
        private IEnumerable<TrafficReservedNodeStimulus> nodes;
        private IEnumerable<TrafficVehicleStimulus> vehicles;

        public void Init(IEnumerable<PrioritySignalStimulus> signalsDetected, IEnumerable<TrafficReservedNodeStimulus> nodesDetected, IEnumerable<TrafficVehicleStimulus> vehiclesDetected)
        {
            signals = signalsDetected;
            nodes = nodesDetected;
            vehicles = vehiclesDetected;
        }

        public override void Update()
        {
            if (!enabled)
            {
                return;
            }
            CheckEnvironment();
            CheckVehiclesBehind();
        }

        void CheckEnvironment()
        {
            // Every output is reset first, so an empty sequence leaves all flags false and the
            // statuses None.
            detectedStop = false;
            detectedRailwayStop = false;
            detectedTrafficLight = false;
            detectedStopStatus = PrioritySignalStimulus.IntersectionStatus.None;
            detectedTrafficLightStatus = PrioritySignalStimulus.IntersectionStatus.None;
            detectedTrafficLightColor = TSTrafficLight.LightType.NoLights;
            detectedVehicleReservedNode = false;
            detectedPedestrianReservedNode = false;

            foreach (var signal in signals)
            {
                CheckSignal(signal);
            }

            foreach (var node in nodes)
            {
                CheckNode(node);
            }
        }

        void CheckSignal(PrioritySignalStimulus signalDetected)
        {
            // One signal can set both the stop and the traffic-light outputs, and a later signal
            // overwrites the status of an earlier one.
            if (signalDetected.ShouldStop)
            {
                detectedStop = true;
                detectedStopStatus = signalDetected.Status;
            }

            if(signalDetected.ShouldDoTrafficLight)
            {
                detectedTrafficLight = true;
                detectedTrafficLightStatus = signalDetected.Status;
                detectedTrafficLightColor = signalDetected.TrafficLightColor;
                // The railway case is picked by an ordinal, case-sensitive substring of the
                // traffic light object's name.
                if (signalDetected.trafficLight.name.Contains("Railway"))
                {
                    detectedRailwayStop = true;
                }
            }
        }

        void CheckNode(TrafficReservedNodeStimulus node)
        {
            // A pedestrian node sets only its own flag; every other node counts as a vehicle node.
            if (node.PedestrianNode)
            {
                detectedPedestrianReservedNode = true;
                return;
            }
            detectedVehicleReservedNode = true;
        }

        void CheckVehiclesBehind()
        {
            isEmergencyVehicleBehind = false;
            // A distance of 0 means no emergency vehicle was seen this frame.
            emergencyVehicleDistance = 0;

            // The distance comes from the last emergency vehicle enumerated, not the nearest: one
            // at 30 followed by one at 10 gives 10, and the reverse order gives 30.
            foreach (var vehicle in vehicles)
            {
                if (vehicle.IsEmergencyVehicle())
                {
                    isEmergencyVehicleBehind = vehicle.IsEmergencyVehicle();
                    emergencyVehicleDistance = vehicle.Distance;
                }
            }
        }

        public override void FinalizeInScene()
        {
        }
    }
}
