using UnityEngine;

namespace FENVENIA.PerformanceDebugger.VR
{
    // The VR debug cameras (e.g. a spectator view of the cockpit): one of them shows at a time.
    public class PerformanceDebuggerVR : MonoBehaviour
    {
        public Camera[] cameras = new Camera[0];
        int current = -1;

        public void NextCamera()
        {
            if (cameras.Length == 0) return;
            current = (current + 1) % cameras.Length;
            for (int i = 0; i < cameras.Length; i++) if (cameras[i] != null) cameras[i].enabled = i == current;
        }
    }
}
