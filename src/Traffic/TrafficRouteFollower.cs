using System;
using RouteCreator;
using UnityEngine;

namespace Traffic
{
    // Drives a traffic car along a route's points (its AI is paused meanwhile) at the route's speed, or the first point's
    // lane limit when the route sets none; raises onRouteCompleted at the last point. Stop halts it where it is.
    public class TrafficRouteFollower : MonoBehaviour
    {
        public event Action<TrafficRouteFollower> onRouteCompleted;
        public bool Playing { get; private set; }
        public int NextPoint { get; private set; }
        Route route;
        float speed;

        public void Play(Route route, TSLaneInfo[] lanes)
        {
            this.route = route;
            var lane = route[0].laneId;
            float kmh = route.info.speed > 0 ? route.info.speed : lanes != null && lane >= 0 && lane < lanes.Length ? lanes[lane].maxSpeed : 30f;
            speed = kmh / 3.6f;
            NextPoint = 1;
            Playing = true;
            SetAI(false);
        }

        public void Stop() => Playing = false;

        void SetAI(bool on) { var ai = GetComponent<TSTrafficAI>(); if (ai != null) ai.enabled = on; }

        void Update()
        {
            if (!Playing) return;
            float step = speed * Time.deltaTime;
            while (NextPoint < route.points.Count)
            {
                var toPoint = route.points[NextPoint] - transform.position;
                if (toPoint.sqrMagnitude > 1e-6f) transform.rotation = Quaternion.LookRotation(toPoint);
                if (toPoint.magnitude > step) { transform.position += toPoint.normalized * step; return; }
                transform.position = route.points[NextPoint++];
                step -= toPoint.magnitude;
            }
            Playing = false;
            onRouteCompleted?.Invoke(this);
        }

        void OnDestroy() => SetAI(true);
    }
}
