// Stand-in for the traffic-system library (iTS-like "TrafficSystem"): lane points and connectors, AI cars that drive along the lanes in the frame loop (simple kinematics), the spawner and the event trigger.
// Its types name the program's lane data (TSLaneInfo, TSMainManager, TSTrafficLight), as the library's sources did inside the game's assembly, so src/Program.csproj compiles this folder.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

[Serializable]
public class TSPoints
{
    [XmlElement("position")] public Vector3 point;
    [XmlIgnore] public TSTrafficAI carwhoReserved;
    [XmlIgnore] public int reservationID;

    public bool FreeFor(int id) => reservationID == 0 || reservationID == id;
    public void Reserve(int id, TSTrafficAI car) { reservationID = id; carwhoReserved = car; }
    public void Unreserve(int id) { if (reservationID == id) { reservationID = 0; carwhoReserved = null; } }
}

[Serializable]
public class TSLaneConnector
{
    public enum Direction { Straight, Left, Right }

    [XmlArray("ConnectorPoints"), XmlArrayItem("point")] public TSPoints[] points;
    public int nextLane = -1;
    public Direction direction;
    public int priority;
    public bool connectorReservedByTrafficLight;
    public bool userForcedStop;
}

public class TSTrafficLightCheck : MonoBehaviour { }

// The AI's simple car: throttle/brake inputs integrate its speed; without its AI it rolls straight ahead.
public class TSSimpleCar : MonoBehaviour
{
    public float throttle, brake, steering, speed, acceleration = 3f, deceleration = 8f;
    public bool handbrake;

    public void OnAIUpdate(float throttle, float brake, float steering, bool handbrake)
    {
        this.throttle = throttle; this.brake = brake; this.steering = steering; this.handbrake = handbrake;
    }

    protected virtual void Update()
    {
        float dt = Time.deltaTime;
        speed = handbrake ? 0f : Mathf.Max(0f, speed + (throttle * acceleration - brake * deceleration) * dt);
        var ai = GetComponent<TSTrafficAI>();
        if (ai == null || !ai.enabled) transform.position += transform.forward * speed * dt;
    }
}

// The path of an AI car: the points it follows (a lane's or a connector's), the lane it is on and its reservations.
public class TSNavigation : MonoBehaviour
{
    public TSPoints[] waypoints, lastWaypoints;
    public bool wasTravelingOnConnector, travelingOnConector, starting;
    public int lastLane, lastLaneIndex, currentLane, selectedConnector = -1;
    public TSLaneConnector lastSelectedConnector;
    public Vector3 RelativeWaypointPosition, RelativeWaypointPositionOnCar;
    public float relativeWPosMagnitude, CarOcupationLenght = 5f, laneMaxSpeed = 50f;
    public TSLaneInfo[] lanes;
    public readonly List<int> occupiedLanes = new List<int>();
    readonly List<TSPoints> reserved = new List<TSPoints>();

    int Id => GetInstanceID();
    public void EnableCalculations(bool enable) { }

    // Chooses the connector taken at the end of the current lane (straight ahead first).
    public void AddNextTrackToPath()
    {
        var connectors = lanes?[currentLane].connectors;
        if (connectors == null || connectors.Length == 0) { selectedConnector = -1; lastSelectedConnector = null; return; }
        int straight = Array.FindIndex(connectors, c => c.direction == TSLaneConnector.Direction.Straight);
        selectedConnector = straight >= 0 ? straight : 0;
        lastSelectedConnector = connectors[selectedConnector];
    }

    public void AddOcupiedLane(int lane) { if (!occupiedLanes.Contains(lane)) occupiedLanes.Add(lane); }

    public float GetLaneMaxSpeed() => laneMaxSpeed = lanes != null && currentLane >= 0 && currentLane < lanes.Length ? lanes[currentLane].maxSpeed : laneMaxSpeed;

    public bool Reserve(TSPoints p, TSTrafficAI car)
    {
        if (!p.FreeFor(Id)) return false;
        p.Reserve(Id, car);
        if (!reserved.Contains(p)) reserved.Add(p);
        return true;
    }

    public void Unreserve(TSPoints p) { p.Unreserve(Id); reserved.Remove(p); }

    public void UnreserveAll(bool lanesToo, bool keepCurrent)
    {
        foreach (var p in reserved) p.Unreserve(Id);
        reserved.Clear();
        if (lanesToo) occupiedLanes.Clear();
    }

    // Moves on to the next track at the end of the points: the chosen connector, then the lane it leads to. False at a dead end.
    public bool NextTrack()
    {
        if (travelingOnConector)
        {
            lastLane = currentLane;
            currentLane = lastSelectedConnector.nextLane;
            lastWaypoints = waypoints;
            waypoints = lanes[currentLane].points;
            travelingOnConector = false;
            wasTravelingOnConnector = true;
            AddOcupiedLane(currentLane);
            GetLaneMaxSpeed();
            return true;
        }
        AddNextTrackToPath();
        if (lastSelectedConnector == null || lastSelectedConnector.points == null || lastSelectedConnector.points.Length == 0) return false;
        lastWaypoints = waypoints;
        waypoints = lastSelectedConnector.points;
        travelingOnConector = true;
        return true;
    }
}

// An AI car: heads for its navigation's point currenPoint at up to its lane's limit, holding it (and the next), waits
// before points that others hold and at the end of a lane whose light is not green.
public class TSTrafficAI : MonoBehaviour
{
    public TSLaneInfo.VehicleType myVehicleType = TSLaneInfo.VehicleType.Light;
    public float CarSpeed, carDepth = 4.5f, carHeight = 1.5f, _maxCarSpeed = 50f;
    public int currenPoint;
    public List<Transform> players = new List<Transform>();
    public bool fullStop, ForcedRespawn;
    public float lateralOffset;

    public TSNavigation NavigateToWaypoints => GetComponent<TSNavigation>();
    TSSimpleCar Car => GetComponent<TSSimpleCar>() ?? gameObject.AddComponent<TSSimpleCar>();

    public virtual float TargetSpeed(TSNavigation nav) => Mathf.Min(_maxCarSpeed, nav.laneMaxSpeed) / 3.6f;

    protected virtual void OnDeadEnd() { }

    protected virtual void Update()
    {
        var nav = NavigateToWaypoints;
        if (nav == null || nav.waypoints == null || nav.waypoints.Length == 0) return;
        var car = Car;
        float stopIn = fullStop ? 0f : StopDistance(nav);
        float target = Mathf.Min(TargetSpeed(nav), Mathf.Sqrt(2f * car.deceleration * 0.5f * stopIn));
        car.OnAIUpdate(car.speed < target ? 1f : 0f, car.speed > target + 0.05f ? 1f : 0f, 0f, false);
        float step = car.speed * Time.deltaTime;
        while (step > 0f)
        {
            if (currenPoint >= nav.waypoints.Length)
            {
                var left = nav.waypoints;
                if (!nav.NextTrack()) { car.speed = 0f; OnDeadEnd(); break; }
                foreach (var p in left) nav.Unreserve(p);
                currenPoint = 0;
                continue;
            }
            Vector3 to = nav.waypoints[currenPoint].point + Side(nav);
            Vector3 d = to - transform.position;
            if (new Vector3(d.x, 0f, d.z).sqrMagnitude > 1e-6f) transform.rotation = Quaternion.LookRotation(d);
            if (d.magnitude > step) { transform.position += d.normalized * step; break; }
            transform.position = to;
            step -= d.magnitude;
            if (currenPoint > 0) nav.Unreserve(nav.waypoints[currenPoint - 1]);
            currenPoint++;
        }
        CarSpeed = car.speed * 3.6f;
    }

    Vector3 Side(TSNavigation nav)
    {
        if (lateralOffset == 0f || currenPoint < 1) return Vector3.zero;
        Vector3 dir = nav.waypoints[currenPoint].point - nav.waypoints[currenPoint - 1].point;
        return Vector3.Cross(Vector3.up, dir).normalized * lateralOffset;
    }

    // Holds the point it heads to (and the next one when free). The distance it must stop within: 0 when another holds that
    // point, up to it when another holds the next one or the lane's light is not green at the lane's end, else unlimited.
    float StopDistance(TSNavigation nav)
    {
        if (currenPoint >= nav.waypoints.Length) return float.PositiveInfinity;
        if (!nav.Reserve(nav.waypoints[currenPoint], this)) return 0f;
        float toPoint = (nav.waypoints[currenPoint].point - transform.position).magnitude;
        if (currenPoint + 1 < nav.waypoints.Length && !nav.Reserve(nav.waypoints[currenPoint + 1], this)) return toPoint;
        var light = nav.travelingOnConector || nav.lanes == null ? null : nav.lanes[nav.currentLane].trafficLight;
        if (currenPoint == nav.waypoints.Length - 1 && light != null && (light.lightState == TSTrafficLight.LightType.Red || light.lightState == TSTrafficLight.LightType.Yellow)) return toPoint;
        return float.PositiveInfinity;
    }
}

// The library's spawner: a pool of AI cars of which Amount drive on the lanes within reach of the spawner (the player).
public class TSTrafficSpawner : MonoBehaviour
{
    public TSMainManager manager;
    public int totalAmountOfCars;
    public int Amount { get; set; }
    public TSTrafficAI[] trafficCars = new TSTrafficAI[0];
    public float minDistance = 40f, maxDistance = 200f;
    public Vector3 unusedPosition = new Vector3(0f, -1000f, 0f);
    protected bool initialized;

    public IEnumerable<TSTrafficAI> TrafficCars => trafficCars;

    // Whether the spawner keeps this active car in its count (and may take it off the road).
    protected virtual bool Managed(TSTrafficAI car) => true;

    public virtual void InitializeMe(List<GameObject> cars)
    {
        trafficCars = cars.Select(c => c.GetComponent<TSTrafficAI>()).Where(c => c != null).ToArray();
        initialized = true;
    }

    public void AddCarAtPositionWithRotation(TSTrafficAI car, Vector3 position, Quaternion rotation, int lane, int point)
    {
        var nav = car.NavigateToWaypoints ?? car.gameObject.AddComponent<TSNavigation>();
        nav.UnreserveAll(true, false);
        nav.lanes = manager.lanes;
        nav.currentLane = lane;
        nav.waypoints = manager.lanes[lane].points;
        nav.travelingOnConector = false;
        nav.AddOcupiedLane(lane);
        nav.GetLaneMaxSpeed();
        car.currenPoint = Mathf.Clamp(point, 0, nav.waypoints.Length - 1);
        car.transform.position = position;
        car.transform.rotation = rotation;
        car.gameObject.SetActive(true);
    }

    public void RemoveCar(TSTrafficAI car)
    {
        car.NavigateToWaypoints?.UnreserveAll(true, false);
        car.gameObject.SetActive(false);
        car.transform.position = unusedPosition;
    }

    public void RemoveAllCars() { foreach (var c in trafficCars.Where(c => c != null && c.gameObject.activeSelf)) RemoveCar(c); }

    protected virtual void Update()
    {
        if (!initialized || manager == null || manager.lanes == null) return;
        Vector3 here = transform.position;
        var active = trafficCars.Where(c => c != null && c.gameObject.activeSelf && Managed(c)).OrderByDescending(c => (c.transform.position - here).sqrMagnitude).ToList();
        foreach (var c in active.Where(c => (c.transform.position - here).magnitude > maxDistance).ToList()) { RemoveCar(c); active.Remove(c); }
        while (active.Count > Amount) { RemoveCar(active[0]); active.RemoveAt(0); }
        if (active.Count >= Amount) return;
        var car = trafficCars.FirstOrDefault(c => c != null && !c.gameObject.activeSelf);
        if (car == null) return;
        for (int l = 0; l < manager.lanes.Length; l++)
        {
            var lane = manager.lanes[l];
            if (lane.points == null || lane.points.Length < 2 || (lane.vehicleType & car.myVehicleType) == 0) continue;
            for (int p = 0; p < lane.points.Length - 1; p++)
            {
                float d = (lane.points[p].point - here).magnitude;
                if (d < minDistance || d > maxDistance || lane.points[p].reservationID != 0 || lane.points[p + 1].reservationID != 0) continue;
                AddCarAtPositionWithRotation(car, lane.points[p].point, Quaternion.LookRotation(lane.points[p + 1].point - lane.points[p].point), l, p);
                return;
            }
        }
    }
}

// A zone of the lanes that makes something happen to the AI car at its starting point when entered.
public class TSEventTrigger : MonoBehaviour
{
    [Serializable] public class LanePoint { public int lane, point; }

    public TSMainManager manager;
    public LanePoint startingPoint = new LanePoint();
    public bool spawnCarOnStartingPoint = true, isTriggered;
    public TSTrafficAI tAI;
    public TSNavigation nav;

    public virtual void Awake()
    {
        if (manager == null) manager = FindObjectOfType<TSMainManager>();
        InitializeMe();
    }

    public virtual void InitializeMe() { }

    public void DisableCarAI() { if (tAI != null) tAI.enabled = false; }
    public void EnableCarAI() { if (tAI != null) tAI.enabled = true; }
}
