using System;
using System.Collections.Generic;
using System.Linq;
using TellaDor.Services;
using TellaDor.Services.SceneryService;
using UnityEngine;
using Zenject;

// The program's AI car: jam cars (max 10 km/h) that yield to the siren by moving to the side of their offset, and the
// end of a dead-end lane announced (trains leaving a level crossing).
public class JALTALORTrafficAI : TSTrafficAI
{
    public bool jammed, policeEmergency;
    public float offset, yieldDistance = 1.5f;
    public event Action<object> DeadEndLaneReached;

    public void SetPoliceEmergency()
    {
        policeEmergency = true;
        lateralOffset = offset * yieldDistance;
    }

    protected override void OnDeadEnd() => DeadEndLaneReached?.Invoke(this);
}

// An AI body that stops for good when its environment event ends (entities cleared from the road).
public class JALTALORTrafficSimpleCar : TSSimpleCar
{
    public bool environmentEvent = true;

    public void NoEnviromentEvent()
    {
        environmentEvent = false;
        OnAIUpdate(0f, 1f, 0f, true);
        speed = 0f;
    }
}

// The program's spawner: its amount from the traffic setting, the emergency and overtaking vehicles it drives, and the
// pooled car to take next (one parked, else the farthest, never a pedestrian).
public class JALTALORTrafficSpawner : TSTrafficSpawner
{
    public DiContainer Container { get; set; }
    public Transform EmergencyVehicleParent { get; set; }
    readonly List<GameObject> emergency = new List<GameObject>();
    readonly List<(GameObject vehicle, GameObject pool)> overtaking = new List<(GameObject, GameObject)>();

    public void SetSettings(TrafficSetting setting, BasicScenerySetting scenery)
    {
        totalAmountOfCars = Amount = setting != null ? setting.AmountOfCars : 0;
        if (scenery != null) unusedPosition = scenery.unusedAssetsPosition;
    }

    public void AddEmercencyVehicleToSpawned(GameObject vehicle) { if (!emergency.Contains(vehicle)) emergency.Add(vehicle); }

    public GameObject RemoveFirstEmergencyVehicle()
    {
        var vehicle = emergency.FirstOrDefault();
        if (vehicle == null) return null;
        emergency.RemoveAt(0);
        Park(vehicle, EmergencyVehicleParent);
        return vehicle;
    }

    // Frees the vehicle's lane points, hides it and puts it back under its pool (if any).
    static void Park(GameObject vehicle, Transform pool)
    {
        vehicle.GetComponent<TSTrafficAI>()?.NavigateToWaypoints?.UnreserveAll(true, false);
        vehicle.SetActive(false);
        if (pool != null) TransformUtils.AddChildAndResetItsLocalPositionAndRotation(pool, vehicle.transform);
    }

    public void AddOvertakingVehicleToSpawned(GameObject vehicle, GameObject pool) { overtaking.RemoveAll(o => o.vehicle == vehicle); overtaking.Add((vehicle, pool)); }

    public int GetNextCarFarIndexNotPedestrian()
    {
        Vector3 here = transform.position;
        int best = -1;
        for (int i = 0; i < trafficCars.Length; i++)
        {
            var car = trafficCars[i];
            if (car == null || (car.myVehicleType & TSLaneInfo.VehicleType.Pedestrians) != 0) continue;
            if (!car.gameObject.activeSelf) return i;
            if (best < 0 || (car.transform.position - here).sqrMagnitude > (trafficCars[best].transform.position - here).sqrMagnitude) best = i;
        }
        return best;
    }

    // Jam cars stay where the jam put them.
    protected override bool Managed(TSTrafficAI car) => !(car is JALTALORTrafficAI ai && ai.jammed);

    protected override void Update()
    {
        base.Update();
        foreach (var o in overtaking.Where(o => o.vehicle == null || !o.vehicle.activeSelf || (o.vehicle.transform.position - transform.position).magnitude > maxDistance).ToList())
        {
            overtaking.Remove(o);
            if (o.vehicle != null) Park(o.vehicle, o.pool != null ? o.pool.transform : null);
        }
    }
}

// Finds the trainee on the lanes each frame (the nearest lane or connector point to the vehicle it rides on) and tells
// when the point changes; a respawn forces the lane info to be sent again.
[RequireComponent(typeof(JALTALORPlayerReservePoints))]
public class JALTALORTrafficPlayerFinder : MonoBehaviour
{
    public TSMainManager manager;
    public float CurrentDistanceToPoint = float.PositiveInfinity;
    public int laneFound = -1, pointFound = -1, connectorFound = -1;
    public event EventHandler<LaneChangedEventArgs> LaneChanged;
    public event Action<LaneChangedEventArgs> ForcedLaneUpdating;

    public void Initialize(TSMainManager manager) => this.manager = manager;

    void Awake() => Find();

    public void VehicleRespawn()
    {
        Find();
        if (laneFound >= 0) ForcedLaneUpdating?.Invoke(Args(laneFound, connectorFound));
    }

    void Update() => Find();

    void Find()
    {
        if (manager == null) manager = FindObjectOfType<TSMainManager>();
        if (manager == null || manager.lanes == null) return;
        Vector3 here = transform.position;
        float best = float.PositiveInfinity;
        int lane = -1, connector = -1, point = -1;
        for (int l = 0; l < manager.lanes.Length; l++)
        {
            var info = manager.lanes[l];
            Nearest(info.points, here, ref best, ref point, ref lane, ref connector, l, -1);
            if (info.connectors != null)
                for (int c = 0; c < info.connectors.Length; c++) Nearest(info.connectors[c].points, here, ref best, ref point, ref lane, ref connector, l, c);
        }
        if (lane < 0) return;
        CurrentDistanceToPoint = best;
        if (lane == laneFound && connector == connectorFound && point == pointFound) return;
        var args = Args(lane, connector);
        args.Point = point;
        args.PreviousLane = laneFound;
        args.PreviousConnector = connectorFound;
        laneFound = lane; connectorFound = connector; pointFound = point;
        LaneChanged?.Invoke(this, args);
    }

    LaneChangedEventArgs Args(int lane, int connector) => new LaneChangedEventArgs
    {
        Lane = lane, Connector = connector, Point = pointFound,
        LaneDirection = connector >= 0 ? manager.lanes[lane].connectors[connector].direction : TSLaneConnector.Direction.Straight
    };

    // The point of points (lane l, connector c: -1 for the lane itself) nearer to here than best, if any, becomes the best.
    internal static void Nearest(TSPoints[] points, Vector3 here, ref float best, ref int point, ref int lane, ref int connector, int l, int c)
    {
        if (points == null) return;
        for (int p = 0; p < points.Length; p++)
        {
            float d = (points[p].point - here).magnitude;
            if (d >= best) continue;
            best = d; point = p; lane = l; connector = c;
        }
    }
}

// Holds the lane points ahead of the trainee (so the AI cars yield to it) and announces the stop connectors and the
// traffic lights ahead on its lane.
public class JALTALORPlayerReservePoints : MonoBehaviour
{
    public int Id => 100000 + Mathf.Abs(GetInstanceID());
    public bool AllowedReserveAfterPriority;
    public float reserveDistance = 15f;
    public event EventHandler<StopConnectorEventArgs> StopConnectorFound;
    public event EventHandler<TrafficLightEventArgs> TrafficLightFound;
    readonly List<TSPoints> reserved = new List<TSPoints>();
    TSTrafficLight lastLight;
    TSPoints lastStop;

    // A light or stop is watched again once the trainee has left the lane or connector it was watched from, or respawned.
    void Start()
    {
        var finder = GetComponent<JALTALORTrafficPlayerFinder>();
        if (finder == null) return;
        finder.LaneChanged += (sender, args) => { if (args.Lane != args.PreviousLane || args.Connector != args.PreviousConnector) Forget(); };
        finder.ForcedLaneUpdating += args => Forget();
    }

    void Forget() { lastLight = null; lastStop = null; }

    public IEnumerator<float> UnReservePointsImmediate()
    {
        foreach (var p in reserved) p.Unreserve(Id);
        reserved.Clear();
        yield return float.NegativeInfinity;
    }

    void Update()
    {
        var finder = GetComponent<JALTALORTrafficPlayerFinder>();
        if (finder == null || finder.manager == null || finder.laneFound < 0 || finder.connectorFound >= 0) return;
        var lane = finder.manager.lanes[finder.laneFound];
        float dist = 0f;
        var window = new List<TSPoints>();
        for (int p = Mathf.Max(0, finder.pointFound); p < lane.points.Length && dist <= reserveDistance; p++)
        {
            if (p > finder.pointFound) dist += (lane.points[p].point - lane.points[p - 1].point).magnitude;
            window.Add(lane.points[p]);
            if (lane.points[p].reservationID == 0) { lane.points[p].reservationID = Id; reserved.Add(lane.points[p]); }
        }
        foreach (var p in reserved.Except(window).ToList()) { p.Unreserve(Id); reserved.Remove(p); }
        if (lane.trafficLight != null && lane.trafficLight != lastLight)
        {
            lastLight = lane.trafficLight;
            TrafficLightFound?.Invoke(this, new TrafficLightEventArgs { TrafficLight = lastLight });
        }
        var stop = lane.connectors?.FirstOrDefault(c => c.userForcedStop && c.points != null && c.points.Length > 0);
        if (stop != null && stop.points[0] != lastStop)
        {
            lastStop = stop.points[0];
            StopConnectorFound?.Invoke(this, new StopConnectorEventArgs { Point = lastStop });
        }
    }
}
