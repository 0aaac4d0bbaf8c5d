// Stand-in for the Unity engine (UnityEngine): Gizmos spheres recorded (other shapes drawn nowhere, colour and matrix kept as state),
// and the editor's Scene-view repaint that asks every behaviour to draw its gizmos.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Gizmos
    {
        public struct Sphere { public Vector3 center; public float radius; public Color color; }
        public static readonly List<Sphere> Spheres = new List<Sphere>();
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }

        public static void DrawSphere(Vector3 center, float radius) => Spheres.Add(new Sphere { center = center, radius = radius, color = color });

        // Clears what was drawn and sends OnDrawGizmos to every live behaviour, as the Scene view does on a repaint.
        public static void RepaintSceneView()
        {
            Spheres.Clear();
            foreach (var b in EngineLoop.FindAll(typeof(MonoBehaviour), false)) EngineLoop.Send(b, "OnDrawGizmos");
        }
    }
}
