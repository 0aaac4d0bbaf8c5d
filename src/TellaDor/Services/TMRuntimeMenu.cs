using System;
using UnityEngine;

namespace TellaDor.Services
{
    // The training manager's runtime menu, camera part: "camera to default" and "focus on object" buttons, speed label.
    public class TMRuntimeMenu : MonoBehaviour
    {
        public Vector3 defaultCameraPosition = new Vector3(0, 50, 0);
        public string cameraSpeedLabel = "x1";
        public event Action CameraToDefault;
        public event Action<GameObject> FocusOnGameObject;
        public Vector3 DefaultCameraPosition => defaultCameraPosition;

        public void OnCameraToDefaultButton() => CameraToDefault?.Invoke();
        public void OnFocusButton(GameObject target) { if (target != null) FocusOnGameObject?.Invoke(target); }
        public void SetCameraSpeedLabel(int level) => cameraSpeedLabel = "x" + level;
    }
}
