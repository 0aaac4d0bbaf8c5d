/*
 * Lists the scene's cameras with a foldout for each, so a user can edit field of view, local
 * position and rotation live. Any camera can also be handed to a helper window that exports camera
 * setups. The helper is added as a component on start and drawn through DoOnGUI beside this
 * window. The camera array and the foldout array are rebuilt together, so index i in one always
 * matches index i in the other.
 */
using UnityEngine;

namespace FENVENIA.PerformanceDebugger.Windows
{
    public class CamerasPositionWindow : BaseWindow
    {
        private Vector2 size = new Vector2(400, 250);
        private Vector2 scrollPosition = Vector2.zero;

        private Camera[] allCameras;
        private bool[] camerasFoldouts;
        private CamerasPositionHelperWindow helperWindow;

        protected override Vector2 WindowSize()
        {
            return size;
        }

        protected override void DoStart()
        {
            helperWindow = gameObject.AddComponent<CamerasPositionHelperWindow>();
            ReloadCameras();
        }

        protected override void DoOnGUI()
        {
            // Adding 200 gives the helper a different GUI window id from this window's own id.
            helperWindow.Show(windowPosition, windowIndex + 200);
        }

        protected override void PrintWindow()
        {
            scrollPosition = GUILayout.BeginScrollView(scrollPosition);

            for (int i = 0; i < allCameras.Length; i++)
            {
                // A camera destroyed since the last reload compares equal to null in Unity, so it
                // is skipped rather than drawn.
                if (allCameras[i] != null)
                    PrintCamera(i);
            }

            GUILayout.EndScrollView();

            GUILayout.BeginHorizontal();
            if (GUILayout.Button("Reload Cameras"))
            {
                ReloadCameras();
            }
            GUILayout.EndHorizontal();
        }

        private void PrintCamera(int index)
        {
            GUILayout.BeginHorizontal();
            if (GUILayout.Button(camerasFoldouts[index] ? "▼" : "▶", GUILayout.Width(25)))
            {
                camerasFoldouts[index] = !camerasFoldouts[index];
            }
            GUILayout.Label(BuildCameraName(index));
            if (GUILayout.Button("Use to Export"))
            {
                helperWindow.AddCamera(allCameras[index]);
            }
            GUILayout.EndHorizontal();

            if (!camerasFoldouts[index])
                return;

            GUILayout.BeginHorizontal();
            GUILayout.Label($"Display: {allCameras[index].targetDisplay}");
            GUILayout.EndHorizontal();

            allCameras[index].fieldOfView = PrintFloat("Field of View", allCameras[index].fieldOfView, 0.5f);
            allCameras[index].transform.localPosition = PrintVector3("Position", allCameras[index].transform.localPosition, 0.1f);
            // Rotation is edited as Euler angles and written back as a quaternion built from them.
            allCameras[index].transform.localRotation = Quaternion.Euler(PrintVector3("Rotation", allCameras[index].transform.localEulerAngles, 0.5f));
        }

        private void ReloadCameras()
        {
            allCameras = Camera.allCameras;
            // The new array starts all false, so every foldout is collapsed after a reload.
            camerasFoldouts = new bool[allCameras.Length];
        }

        private string BuildCameraName(int index)
        {
            Transform parent = allCameras[index].gameObject.transform.parent;
            // A camera named "Main" under a parent named "Rig" on display 1 shows as
            // "Rig.Main.D1"; without a parent it shows ".Main.D1".
            return $"{(parent != null ? parent.name : string.Empty)}.{allCameras[index].name}.D{allCameras[index].targetDisplay}";
        }

        private void OnDestroy()
        {
            allCameras = null;
            camerasFoldouts = null;
        }
    }
}
