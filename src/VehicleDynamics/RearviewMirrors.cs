using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace VehicleDynamics
{
    // The vehicle's rear-view mirrors, a "LeftMirror" and a "RightMirror" part, each regulated at the pose it is made with:
    // misadjusting turns each 5 to 15 degrees off it both ways at random; a mirror within a degree of it is regulated.
    public class RearviewMirrors : VehicleComponent
    {
        readonly Dictionary<Transform, Quaternion> regulated = new Dictionary<Transform, Quaternion>();

        void Awake()
        {
            foreach (var name in new[] { "LeftMirror", "RightMirror" })
            {
                var mirror = Part(name);
                regulated[mirror] = mirror.localRotation;
            }
        }

        public bool Regulated => regulated.All(m => Quaternion.Angle(m.Key.localRotation, m.Value) < 1f);

        public void Misadjust()
        {
            foreach (var m in regulated) m.Key.localRotation = m.Value * Quaternion.Euler(Off(), Off(), 0f);
        }

        static float Off() => Random.Range(5f, 15f) * (Random.value < 0.5f ? -1f : 1f);
    }
}
