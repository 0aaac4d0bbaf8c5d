/*
 * PerceptionService waits for the vehicle service's ready callback. It then finds or adds a
 * VehiclePerception on the main vehicle's model and calls Init, which measures the vehicle, fills
 * the stimulus lists once and hands those same list instances to the sensors. Each Update
 * afterwards clears and refills the lists in place before the sensors run, so the sensors keep
 * reading current data through the references they got at Init. Finalizing the service stops the
 * per-frame work and finalizes each sensor once.
 */
using System.Collections.Generic;
using Perception.Sensor;
using Perception.Stimulus;
using TellaDor;
using TellaDor.Services;
using UnityEngine;
using VehicleDynamics;
using Zenject;

namespace Perception
{
    // Runs the perception sensors on the user's vehicle: every frame it sees the tagged entities (MultiTag) within
    // sightRange, rebuilds the stimulus sets the sensors were given at Init (sight, radar ahead, priority signals,
    // reserved nodes, traffic vehicles behind), then updates each sensor. The parking sweep starts at the vehicle's back, so it
    // leaves out the user's vehicle layer.
    public class VehiclePerception : MonoBehaviour
    {
        /// <summary>
        /// sightRange is the radius of the overlap sphere around the vehicle. radarMargin widens
        /// the forward corridor beyond half the vehicle's width on each side.
        /// </summary>
        public float sightRange = 50f, radarMargin = 0.5f;
        public ExpansionJointSensor expansionJoint = new ExpansionJointSensor { maxDistance = 5f };
        public LaneDepartureWarningSensor laneDeparture = new LaneDepartureWarningSensor();
        public ParkingSensor parking = new ParkingSensor { layerMask = Physics.DefaultRaycastLayers };
        public PowerLineSensor powerLine = new PowerLineSensor { maxDistance = 20f };
        public PrioritySensor priority = new PrioritySensor();
        public ProximityRadarSensor radar = new ProximityRadarSensor();

        /// <summary>
        /// These lists are handed to the sensors at Init and then only cleared and refilled, never
        /// replaced. Assigning new lists would leave the sensors reading stale ones.
        /// </summary>
        readonly List<SightStimulus> sight = new List<SightStimulus>();
        readonly List<RadarStimulus> ahead = new List<RadarStimulus>();
        readonly List<PrioritySignalStimulus> signals = new List<PrioritySignalStimulus>();
        readonly List<TrafficReservedNodeStimulus> nodes = new List<TrafficReservedNodeStimulus>();
        readonly List<TrafficVehicleStimulus> traffic = new List<TrafficVehicleStimulus>();
        /// <summary>
        /// For each entity, the point of its colliders' bounds nearest the vehicle. An entity with
        /// several colliders keeps only the nearest of those points.
        /// </summary>
        readonly Dictionary<MultiTag, Vector3> nearest = new Dictionary<MultiTag, Vector3>();
        /// <summary>
        /// The vehicle's extent: x is used as its width and z as its length.
        /// </summary>
        Vector3 size;
        /// <summary>
        /// Off until Init ends. It keeps Update from touching the sensors array before it exists,
        /// and lets FinalizeInScene run only once.
        /// </summary>
        bool running;
        SensorBase[] sensors;

        public void Init(IVehicleService vehicles)
        {
            size = vehicles.MainVehicle.Dynamics.VehicleSizeQuery.Size;
            // Fills the lists before the sensors receive them, so they hold the first frame's
            // stimuli from the start.
            Perceive();
            expansionJoint.Init(sight, vehicles);
            laneDeparture.Init(vehicles);
            // Clears a single bit of the mask. For example, if that layer is 9, the mask loses 1
            // << 9 = 512 and keeps every other layer.
            parking.layerMask &= ~(1 << LayerMask.NameToLayer("P_UserVehicle"));
            parking.Init(vehicles);
            powerLine.Init(sight);
            priority.Init(signals, nodes, traffic);
            radar.Init(ahead);
            // The array fixes the order in which the sensors are updated and finalized every
            // frame.
            sensors = new SensorBase[] { expansionJoint, laneDeparture, parking, powerLine, priority, radar };
            running = true;
        }

        void Update()
        {
            if (!running) return;
            Perceive();
            foreach (var sensor in sensors) sensor.Update();
        }

        public void FinalizeInScene()
        {
            if (!running) return;
            running = false;
            foreach (var sensor in sensors) sensor.FinalizeInScene();
        }

        void Perceive()
        {
            // All six collections are emptied first. An entity that has left the sphere simply
            // drops out of this frame's stimuli.
            sight.Clear(); ahead.Clear(); signals.Clear(); nodes.Clear(); traffic.Clear(); nearest.Clear();
            Vector3 p = transform.position;
            // The overlap returns colliders, not entities, so several colliders of one entity fold
            // into one entry through their parent MultiTag.
            foreach (var c in Physics.OverlapSphere(p, sightRange))
            {
                var entity = c.GetComponentInParent<MultiTag>();
                // Skips colliders with no MultiTag above them, and skips tagged objects under this
                // vehicle's own transform.
                if (entity == null || entity.transform.IsChildOf(transform)) continue;
                var closest = c.ClosestPointOnBounds(p);
                // Keeps the nearer point. For example, colliders of one entity whose closest
                // points are 12 m and 8 m away leave the 8 m point.
                if (!nearest.TryGetValue(entity, out var old) || (closest - p).sqrMagnitude < (old - p).sqrMagnitude) nearest[entity] = closest;
            }
            float half = size.z * 0.5f;
            foreach (var e in nearest)
            {
                MultiTag entity = e.Key;
                List<Tags> tags = entity.Tags;
                float d = Vector3.Distance(p, e.Value);
                Vector3 local = transform.InverseTransformPoint(e.Value);
                sight.Add(new SightStimulus { Source = entity.transform, multiTag = entity, minDistance = d });
                // For example, with a vehicle 4.4 m long and 1.8 m wide and a margin of 0.5, half
                // is 2.2. A point at local (1.2, 0, 10) passes because 1.2 <= 0.9 + 0.5 = 1.4, and
                // its distance is 10 - 2.2 = 7.8.
                if (local.z > half && Mathf.Abs(local.x) <= size.x * 0.5f + radarMargin)
                    ahead.Add(new RadarStimulus { Source = entity.transform, distance = local.z - half });
                // The status uses the entity's pivot, not its nearest point. A pivot past the
                // front is Approaching, one between the back and the front (inclusive) is Inside,
                // and one behind the back is Crossed.
                float z = transform.InverseTransformPoint(entity.transform.position).z;
                var status = z > half ? PrioritySignalStimulus.IntersectionStatus.Approaching
                    : z >= -half ? PrioritySignalStimulus.IntersectionStatus.Inside : PrioritySignalStimulus.IntersectionStatus.Crossed;
                if (tags.Contains(Tags.StopSign)) signals.Add(new PrioritySignalStimulus { ShouldStop = true, Status = status });
                // A traffic-light signal needs both the tag and a TSTrafficLight on or above the
                // entity. An entity tagged both StopSign and TrafficLight adds two signals.
                var light = entity.GetComponentInParent<TSTrafficLight>();
                if (tags.Contains(Tags.TrafficLight) && light != null)
                    signals.Add(new PrioritySignalStimulus { ShouldDoTrafficLight = true, trafficLight = light, Status = status });
                if (tags.Contains(Tags.ReservedNode)) nodes.Add(new TrafficReservedNodeStimulus { PedestrianNode = tags.Contains(Tags.Pedestrian) });
                // Counts only vehicles whose nearest point lies behind the rear. Distance is the
                // straight line from the vehicle's pivot, not from its rear.
                if (tags.Contains(Tags.Vehicle) && local.z < -half) traffic.Add(new TrafficVehicleStimulus { Distance = d, emergency = tags.Contains(Tags.EmergencyVehicle) });
            }
        }
    }

    public interface IPerceptionService : ISceneService
    {
        VehiclePerception Perception { get; }
    }

    // Puts the perception on the user's vehicle once it is ready (then reports ready; failed if the vehicle failed) and finalizes
    // it with the scene.
    public class PerceptionService : IPerceptionService
    {
        [Inject] IVehicleService vehicles;

        public VehiclePerception Perception { get; private set; }
        public string ServiceName => nameof(PerceptionService);
        public bool IsServiceReady { get; private set; }
        public event ServiceReady OnServiceReady;
        public event ServiceInitializationFailed OnServiceFailed;

        /// <summary>
        /// Nothing else happens until the vehicle service answers. A failure is raised as a
        /// critical installation error carrying the vehicle service's reason.
        /// </summary>
        public void InitializeInScene(IExerciseConfiguration exerciseConfiguration) =>
            vehicles.SubscribeVehicleReady(OnVehicleReady, reason => OnServiceFailed?.Invoke(this, FatalErrors.InstallationError, ErrorSeverity.Critical, "No vehicle: " + reason));

        void OnVehicleReady()
        {
            var vehicle = vehicles.MainVehicle.Model3D;
            // A VehiclePerception already on the model is kept with its values. Otherwise one is
            // added with the field defaults above.
            Perception = vehicle.GetComponent<VehiclePerception>() ?? vehicle.AddComponent<VehiclePerception>();
            Perception.Init(vehicles);
            IsServiceReady = true;
            // Ready is reported only after Init has handed the stimulus lists to the sensors.
            OnServiceReady?.Invoke(this);
        }

        public void FinalizeInScene()
        {
            // Finalizes the sensors first, then drops the reference and clears the ready flag.
            if (Perception != null) Perception.FinalizeInScene();
            Perception = null;
            IsServiceReady = false;
        }

        public void OnExerciseEndInScene() { }
    }
}
