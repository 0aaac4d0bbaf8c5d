// Stand-in for the Unity engine (UnityEngine): Physics layer-collision matrix and trigger contacts (OnTriggerEnter/Exit
// sent after each fixed step to both objects when an enabled trigger's bounds start or stop overlapping another collider's).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static partial class Physics
    {
        static readonly bool[,] ignored = new bool[32, 32];
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        [ModuleInitializer]
        internal static void HookTriggers()
        {
            EngineLoop.PhysicsStep += StepTriggers;
            EngineLoop.ResetHook += () => { Array.Clear(ignored, 0, ignored.Length); touching.Clear(); };
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (layer1 < 0 || layer1 > 31 || layer2 < 0 || layer2 > 31) throw new ArgumentException("layer numbers must be between 0 and 31");
            ignored[layer1, layer2] = ignored[layer2, layer1] = ignore;
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => ignored[layer1, layer2];

        static void StepTriggers()
        {
            var all = Object.FindObjectsOfType<Collider>();
            var now = new HashSet<(Collider, Collider)>();
            foreach (var t in all)
            {
                if (!t.enabled || !t.isTrigger) continue;
                foreach (var o in all)
                {
                    if (o.isTrigger || !o.enabled || ignored[t.gameObject.layer, o.gameObject.layer]) continue;
                    Rigidbody rt = t.attachedRigidbody, ro = o.attachedRigidbody;
                    if ((rt == null && ro == null) || rt == ro || !t.bounds.Intersects(o.bounds)) continue;
                    now.Add((t, o));
                    if (!touching.Contains((t, o))) Send(t, o, "OnTriggerEnter");
                }
            }
            foreach (var p in touching)
                if (!now.Contains(p) && p.Item1 != null && p.Item2 != null && p.Item1.enabled && p.Item2.enabled && p.Item1.gameObject.activeInHierarchy && p.Item2.gameObject.activeInHierarchy)
                    Send(p.Item1, p.Item2, "OnTriggerExit");
            touching = now;
        }

        static void Send(Collider trigger, Collider other, string message)
        {
            EngineLoop.SendMessageTo(trigger.gameObject, message, other);
            EngineLoop.SendMessageTo(other.gameObject, message, trigger);
            var body = other.attachedRigidbody;
            if (body != null && body.gameObject != other.gameObject) EngineLoop.SendMessageTo(body.gameObject, message, trigger);
        }
    }
}
