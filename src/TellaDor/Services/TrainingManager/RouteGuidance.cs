using System.Collections.Generic;
using RouteCreator;
using TellaDor.HUD;
using TellaDor.Services.Locutions;
using TrainingManager;
using UnityEngine;
using VehicleDynamics;

namespace TellaDor.Services.TrainingManager
{
    // Watches the user vehicle's distance to its route; once farther than MaxDistance it shows a popup, and its OK puts
    // the vehicle back at the nearest route point heading along the route. Back on the route, it may warn again.
    public class OutOfRouteManager
    {
        public const float MaxDistance = 15f;
        readonly Route route;
        readonly IVehicleTransform vehicle;
        readonly IVehicleSpawnerService spawner;
        readonly IGUIService gui;
        readonly ILocalizationService localization;
        bool warned;

        public OutOfRouteManager(Route route, IVehicleTransform vehicle, IVehicleSpawnerService spawner, TrainingManagerExercise exercise,
            IGUIService gui, ILocalizationService localization, ICoroutineService coroutines)
        {
            this.route = route; this.vehicle = vehicle; this.spawner = spawner; this.gui = gui; this.localization = localization;
        }

        public void Update()
        {
            int segment = Nearest(route.points, vehicle.Position, out float distance);
            if (distance <= MaxDistance) { warned = false; return; }
            if (warned) return;
            warned = true;
            var data = ScriptableObject.CreateInstance<PopUpData>();
            data.title = localization.Get("ROUTE");
            data.message = localization.Get("OUT_OF_ROUTE");
            gui.ShowPopup(data, "PopUp", button =>
            {
                var from = route.points[segment];
                var to = route.points[Mathf.Min(segment + 1, route.points.Count - 1)];
                spawner.RequestSpawnAt(from, to != from ? Quaternion.LookRotation(to - from) : vehicle.Rotation);
                return true;
            }, POPUP_CLOSE_MODE.SELF);
        }

        // The segment (by its first point) nearest to p and the distance to it; a one-point route is its point.
        public static int Nearest(List<Vector3> points, Vector3 p, out float distance)
        {
            int best = 0;
            distance = Vector3.Distance(points[0], p);
            for (int i = 0; i + 1 < points.Count; i++)
            {
                var a = points[i]; var ab = points[i + 1] - a;
                float t = ab.sqrMagnitude > 0 ? Mathf.Clamp01(Vector3.Dot(p - a, ab) / ab.sqrMagnitude) : 0f;
                float d = Vector3.Distance(a + ab * t, p);
                if (d < distance) { distance = d; best = i; }
            }
            return best;
        }
    }

    // Speaks the route's instructions in order when the user vehicle comes within Announce metres of their point: a turn
    // (TURN_LEFT / TURN_RIGHT) where the route bends more than 30 degrees, ROUTE_END at its last point.
    public class InstructionsManager
    {
        public const float Announce = 25f;
        readonly IVehicleTransform vehicle;
        readonly IGlobalLocutionService locutions;
        readonly List<(Vector3 at, string key)> instructions = new List<(Vector3, string)>();
        int next;

        public InstructionsManager(Route route, IVehicleService vehicleService, IVehicleTransform vehicle, IGlobalLocutionService locutions,
            IGUIService gui, ILocalizationService localization)
        {
            this.vehicle = vehicle; this.locutions = locutions;
            var p = route.points;
            for (int i = 1; i + 1 < p.Count; i++)
            {
                Vector3 a = p[i] - p[i - 1], b = p[i + 1] - p[i];
                a.y = b.y = 0;
                if (Vector3.Angle(a, b) > 30f) instructions.Add((p[i], Vector3.Cross(a, b).y > 0 ? "TURN_RIGHT" : "TURN_LEFT"));
            }
            if (p.Count > 1) instructions.Add((p[p.Count - 1], "ROUTE_END"));
        }

        public void Update()
        {
            if (next < instructions.Count && Vector3.Distance(vehicle.Position, instructions[next].at) <= Announce)
                locutions.Play(instructions[next++].key);
        }

        public void Finish()
        {
            locutions.ClearLocutions();
            locutions.Stop();
        }
    }
}
