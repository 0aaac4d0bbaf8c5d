// Stand-in for the Unity engine (UnityEngine): Camera, its view settings kept as state (nothing is rendered); screen rays from its pose and field of view.
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public int cullingMask { get; set; } = -1;
        public int targetDisplay { get; set; }
        public RenderTexture targetTexture { get; set; }
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect => (float)pixelWidth / pixelHeight;

        public static Camera[] allCameras => EngineLoop.FindAll(typeof(Camera), false).Cast<Camera>().Where(c => c.isActiveAndEnabled).ToArray();

        // The ray from the near plane through a pixel (origin bottom-left), in world space.
        public Ray ScreenPointToRay(Vector3 position)
        {
            float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            var local = new Vector3((2f * position.x / pixelWidth - 1f) * tan * aspect, (2f * position.y / pixelHeight - 1f) * tan, 1f);
            return new Ray(transform.TransformPoint(local * nearClipPlane), transform.rotation * local);
        }
    }
}
