// Stand-in for the Unity engine (UnityEngine): physics queries and trigger messages, answered from the colliders' world bounds,
// and the layer-collision matrix.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public struct RaycastHit
    {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2, DefaultRaycastLayers = ~IgnoreRaycastLayer, AllLayers = ~0;
        static readonly bool[,] ignored = new bool[32, 32];

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (layer1 < 0 || layer1 > 31 || layer2 < 0 || layer2 > 31) throw new ArgumentException("layer numbers must be between 0 and 31");
            ignored[layer1, layer2] = ignored[layer2, layer1] = ignore;
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => ignored[layer1, layer2];

        static IEnumerable<Collider> Colliders(int layerMask, QueryTriggerInteraction q)
        {
            bool triggers = q != QueryTriggerInteraction.Ignore; // the global setting (queriesHitTriggers) is Unity's default: hit
            foreach (Collider c in EngineLoop.FindAll(typeof(Collider), false))
                if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && (triggers || !c.isTrigger)) yield return c;
        }

        // Sweeps a box of world half extents e from origin along direction: a collider touched at the start gives distance 0
        // and point zero (a ray, of no extents, doesn't see a collider it starts in); otherwise the first contact of the grown
        // bounds, its point the nearest point of the collider.
        internal static List<RaycastHit> Sweep(Vector3 origin, Vector3 e, Vector3 direction, float maxDistance, IEnumerable<Collider> colliders)
        {
            var hits = new List<RaycastHit>();
            var ray = new Ray(origin, direction);
            foreach (var c in colliders)
            {
                Bounds b = c.bounds, grown = b;
                grown.Expand(e * 2f);
                // Every hit's normal points back along the cast, not out of the struck surface as
                // in Unity.
                if (grown.Contains(origin)) { if (e != Vector3.zero) hits.Add(new RaycastHit { collider = c, distance = 0f, point = Vector3.zero, normal = -ray.direction }); }
                else if (grown.IntersectRay(ray, out float t) && t <= maxDistance)
                    hits.Add(new RaycastHit { collider = c, distance = t, point = b.ClosestPoint(ray.GetPoint(t)), normal = -ray.direction });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) =>
            Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);

        internal static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, Func<Collider, bool> accept, out RaycastHit hit)
        {
            var hits = Sweep(origin, Vector3.zero, direction, maxDistance, Colliders(AllLayers, QueryTriggerInteraction.Ignore).Where(accept));
            hit = hits.FirstOrDefault();
            return hits.Count > 0;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            var hits = Sweep(ray.origin, Vector3.zero, ray.direction, maxDistance, Colliders(layerMask, queryTriggerInteraction));
            hitInfo = hits.FirstOrDefault();
            return hits.Count > 0;
        }

        /// <summary>
        /// The sphere sweeps as a cube of half size radius, and the hits come sorted by distance,
        /// where Unity gives them in no set order.
        /// </summary>
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Sweep(origin, Vector3.one * radius, direction, maxDistance, Colliders(layerMask, queryTriggerInteraction)).ToArray();

        public static int BoxCastNonAlloc(Vector3 center, Vector3 halfExtents, Vector3 direction, RaycastHit[] results, Quaternion orientation,
            float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            Vector3 Abs(Vector3 v) => new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));
            // Unity sweeps the oriented box; here it becomes the axis-aligned box around it, so 90
            // degrees about y with half extents (1, 2, 3) gives (3, 2, 1).
            var e = Abs(orientation * new Vector3(halfExtents.x, 0, 0)) + Abs(orientation * new Vector3(0, halfExtents.y, 0)) + Abs(orientation * new Vector3(0, 0, halfExtents.z));
            var hits = Sweep(center, e, direction, maxDistance, Colliders(layerMask, queryTriggerInteraction));
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }

        /// <summary>
        /// Tests the sphere against each collider's world bounds, not against its shape as Unity
        /// does.
        /// </summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Colliders(layerMask, queryTriggerInteraction).Where(c => c.bounds.SqrDistance(position) <= radius * radius).ToArray();

        // Trigger messages after each physics step: a trigger collider and another one whose bounds start (stop) overlapping,
        // at least one with a rigidbody, not both on the same one and not on ignored layers, send OnTriggerEnter (OnTriggerExit) to each other's
        // objects (and to their rigidbodies' objects).
        static readonly List<(Collider, Collider)> s_Contacts = new List<(Collider, Collider)>();
        static Physics() { EngineLoop.ResetHook += () => { s_Contacts.Clear(); Array.Clear(ignored, 0, ignored.Length); }; }

        /// <summary>
        /// Sends no OnTriggerStay, which Unity sends each step while a pair overlaps.
        /// </summary>
        internal static void SimulateTriggers()
        {
            var all = Colliders(AllLayers, QueryTriggerInteraction.Collide).ToList();
            var now = new List<(Collider, Collider)>();
            foreach (var a in all)
                if (a.isTrigger)
                    foreach (var b in all)
                    {
                        if (ReferenceEquals(a, b) || (b.isTrigger && a.GetInstanceID() > b.GetInstanceID())) continue;
                        Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
                        if ((ra == null && rb == null) || (ra != null && ra == rb) || ignored[a.gameObject.layer, b.gameObject.layer] || !a.bounds.Intersects(b.bounds)) continue;
                        now.Add((a, b));
                    }
            foreach (var p in s_Contacts.Except(now).ToList()) { s_Contacts.Remove(p); Send(p, "OnTriggerExit"); }
            foreach (var p in now.Except(s_Contacts).ToList()) { s_Contacts.Add(p); Send(p, "OnTriggerEnter"); }
        }

        static void Send((Collider, Collider) p, string message)
        {
            void To(Collider self, Collider other)
            {
                if (self == null || other == null) return;
                EngineLoop.SendMessageTo(self.gameObject, message, other);
                var body = self.attachedRigidbody;
                if (body != null && body.gameObject != self.gameObject) EngineLoop.SendMessageTo(body.gameObject, message, other);
            }
            To(p.Item1, p.Item2);
            To(p.Item2, p.Item1);
        }
    }
}
