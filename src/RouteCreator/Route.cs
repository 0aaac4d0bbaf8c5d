using System;
using System.Collections.Generic;
using UnityEngine;

namespace RouteCreator
{
    public class RouteInfo
    {
        public string name = "";
        public int[] vehicleType = new int[0];
        public int loopType;
        public float speed;
        public int amount = 1;
        public float frecuency;
    }

    // A route of the exercise (the user vehicle's or a traffic one): its settings and the points it passes.
    public class Route
    {
        public RouteInfo info = new RouteInfo();
        public List<Vector3> points = new List<Vector3>();
        // The traffic lane and lane point under each point (-1: none), for spawning traffic on it.
        public List<int> laneIds = new List<int>(), pointIds = new List<int>();
        public bool HasPoints => points.Count > 0;
        public void Clear() { points.Clear(); laneIds.Clear(); pointIds.Clear(); }
        public void AddPoint(Vector3 position, int laneId, int pointId) { points.Add(position); laneIds.Add(laneId); pointIds.Add(pointId); }
        public RoutePoint this[int i] => new RoutePoint { position = points[i], laneId = i < laneIds.Count ? laneIds[i] : -1, pointId = i < pointIds.Count ? pointIds[i] : -1 };
        // Heading from the first point toward the second.
        public Quaternion InitialRotation() => points.Count > 1 ? Quaternion.LookRotation(points[1] - points[0]) : Quaternion.identity;
    }

    public struct RoutePoint { public Vector3 position; public int laneId, pointId; }

    // How a traffic route's vehicle ends: left stopped, replaced by a new one at the start, or released.
    public static class LoopType { public const int nothing = 0, loop = 1, destroywhenfinish = 2; }

    public interface IRouteEditor
    {
        string Name { get; set; }
        int[] VehicleType { get; set; }
        int LoopType { get; set; }
        float Speed { get; set; }
        int Amount { get; set; }
        float Frecuency { get; set; }
        void Edit();
        void Delete();
    }

    // Edits one route in the editor: while editable, clicked points join it; completed, it is shown by a line (the visor).
    public class RouteCreatorManager : MonoBehaviour
    {
        public Route Route { get; private set; }
        public IRouteEditor Editor { get; private set; }
        public bool Editing { get; private set; }
        public LineRenderer Visor { get; private set; }
        public event Action<Route> onRouteCompleted;

        public void Initialize(Route route, IRouteEditor editor)
        {
            Route = route ?? new Route();
            Editor = editor;
        }

        public void CreateRoute()
        {
            Route.Clear();
            RebuildWithEditableLanes();
        }

        // A clicked point is tied to the nearest traffic lane point of the scene (none: lane -1), where traffic spawns.
        public void AddPoint(Vector3 point)
        {
            if (!Editing) return;
            int lane = -1, index = -1, connector = -1;
            float best = float.PositiveInfinity;
            var lanes = FindObjectOfType<TSMainManager>()?.lanes;
            for (int l = 0; lanes != null && l < lanes.Length; l++)
                JALTALORTrafficPlayerFinder.Nearest(lanes[l].points, point, ref best, ref index, ref lane, ref connector, l, -1);
            Route.AddPoint(point, lane, index);
        }

        // A route needs at least two points to be completed.
        public bool CompleteRoute()
        {
            if (!Editing || Route.points.Count < 2) return false;
            RebuildWithRouteVisor();
            onRouteCompleted?.Invoke(Route);
            return true;
        }

        public void RebuildWithEditableLanes()
        {
            Editing = true;
            if (Visor != null) Visor.gameObject.SetActive(false);
        }

        public void RebuildWithRouteVisor()
        {
            Editing = false;
            if (Visor == null) Visor = new GameObject(name + "_Visor").AddComponent<LineRenderer>();
            Visor.transform.SetParent(transform, false);
            Visor.gameObject.SetActive(Route.HasPoints);
            Visor.positionCount = Route.points.Count;
            Visor.SetPositions(Route.points.ToArray());
        }

        public void RemoveRoot()
        {
            Editing = false;
            Route.Clear();
            if (Visor != null) Destroy(Visor.gameObject);
            Visor = null;
        }

        public void Dispose()
        {
            RemoveRoot();
            Destroy(gameObject);
        }
    }
}
