using System;
using System.Collections.Generic;
using UnityEngine;
using VehicleFactory;

namespace TellaDor.Services
{
    public enum TDifficulty { Easy, Medium, Hard }

    // The global scenery (the traffic service asks for it; nothing of it is used yet).
    public interface IGlobalSceneryService { }
    public class GlobalSceneryService : IGlobalSceneryService { }

    // The traffic of the deformable surfaces (a field of the traffic service, unused).
    public class DeformableSurfaceTraffic : MonoBehaviour { }

    // What a coroutine hands back (iterators have no out parameters).
    public class CoroutineResult<T> { public T result; }

    // The trainee's lane: its index, data, direction, vehicle types and the connector being driven (null on the lane).
    public class LaneInfo
    {
        public int Id = -1;
        public TSLaneInfo Lane;
        public TSLaneConnector.Direction LaneDirection;
        public List<TSLaneInfo.VehicleType> AllowedVehicleTypes = new List<TSLaneInfo.VehicleType>();
        public TSLaneConnector Connector;
    }

    public class LaneChangedEventArgs : EventArgs
    {
        public int Lane, Connector = -1, Point, PreviousLane, PreviousConnector = -1;
        public TSLaneConnector.Direction LaneDirection;
    }

    public class TrafficLightEventArgs : EventArgs { public TSTrafficLight TrafficLight; }
    public class StopConnectorEventArgs : EventArgs { public TSPoints Point; }
    public class YieldConnectorEventArgs : EventArgs { }

    public class TrafficVehicleData
    {
        public readonly TSLaneInfo.VehicleType Type;
        public readonly float Speed, Depth, Height;
        public TrafficVehicleData(TSLaneInfo.VehicleType type, float speed, float depth, float height) { Type = type; Speed = speed; Depth = depth; Height = height; }
    }

    // A traffic car around the trainee: its data, distance and the point it is at.
    public class VehicleAroundEventsArg : EventArgs
    {
        public readonly TrafficVehicleData Vehicle;
        public readonly float Distance;
        public readonly int Point;
        public bool IsEmergencyCar { get; set; }
        public VehicleAroundEventsArg(TrafficVehicleData vehicle, float distance, int point) { Vehicle = vehicle; Distance = distance; Point = point; }
    }

    // The traffic of a scene: AI car types with their share (percent) of the cars, emergency cars, crossing entities
    // and the crash and broken-car prefabs; AmountOfCars is the spawner's car count at full intensity.
    public class TrafficSetting : ConfigurableSetting
    {
        [Serializable] public class AIVehicleProportion { public TrafficVehicleInfo.Id Id; public int Proportion; }
        [Serializable] public class EmergencyCar { public TrafficVehicleInfo.Id Id; public int VehiclesInScene = 1; }

        public int AmountOfCars = 20;
        public List<AIVehicleProportion> VehiclesIds = new List<AIVehicleProportion>();
        public List<EmergencyCar> EmergencyCars = new List<EmergencyCar>();
        public List<GameObject> CrossingEntities = new List<GameObject>();
        public GameObject CrashPrefab, BrokenCarPrefab;
    }

    // A language's speed limits: lane limit id (its maxSpeed) to the speed shown.
    public class TrafficSpeedsSetting : ConfigurableSetting
    {
        [Serializable] public class TrafficSpeeds { public int id; public int speed; }
        public List<TrafficSpeeds> speeds = new List<TrafficSpeeds>();
    }

    public static class EnumFlagExtensions
    {
        // Whether the flag value is set in e (a zero flag only when e is zero).
        public static bool HasValue(this Enum e, object flag)
        {
            long v = Convert.ToInt64(e), f = Convert.ToInt64(flag);
            return f == 0 ? v == 0 : (v & f) == f;
        }
    }
}

namespace TellaDor.Utils { }

namespace TellaDor.Services.SceneryService
{
    // The scenery's basic settings: where unused assets are parked.
    public class BasicScenerySetting : ConfigurableSetting
    {
        public Vector3 unusedAssetsPosition = new Vector3(0f, -1000f, 0f);
    }
}
