// Stand-in for the Unity engine (UnityEngine): Camera, its view settings kept as state (nothing is rendered).
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public int targetDisplay { get; set; }

        public static Camera[] allCameras => EngineLoop.FindAll(typeof(Camera), false).Cast<Camera>().Where(c => c.isActiveAndEnabled).ToArray();
    }
}
