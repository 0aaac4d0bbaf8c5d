/*
 * Collects the cameras chosen for export, at most one per target display, and shows them in a side
 * window next to a parent window. Export writes one semicolon-separated line for every collected
 * camera. Each line holds the camera's display, field of view, local position and local Euler
 * rotation. The lines go into a new numbered CSV file in the Temp folder beside the data path,
 * never overwriting an earlier export.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace FENVENIA.PerformanceDebugger.Windows
{
    public class CamerasPositionHelperWindow : MonoBehaviour
    {
        private float xSize = 200;
        private Rect windowPosition;
        private Vector2 scrollPosition;
        private string feedbackText = "";

        private Dictionary<int, Camera> cameras = new Dictionary<int, Camera>();

        public void AddCamera(Camera camera)
        {
            // The dictionary is keyed by target display, so choosing a second camera for display 1
            // replaces the first one.
            cameras[camera.targetDisplay] = camera;
            feedbackText = "Modified, should export!";
        }

        public void Show(Rect parentRect, int windowIndex)
        {
            // The window sits flush against the parent's right edge with the same top and height,
            // and is only xSize wide.
            windowPosition = new Rect(parentRect.x + parentRect.width, parentRect.y, xSize, parentRect.height);
            windowPosition = GUI.Window(windowIndex, windowPosition, PrintWindow, "Cameras to Export");
        }

        private void PrintWindow(int id)
        {
            scrollPosition = GUILayout.BeginScrollView(scrollPosition);

            foreach (var camera in cameras.Values)
            {
                GUILayout.Label($"Display{camera.targetDisplay} - {camera.name}");
            }

            GUILayout.EndScrollView();

            GUILayout.BeginHorizontal();
            GUILayout.Label(feedbackText);
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            if (GUILayout.Button("Export"))
            {
                Export();
            }
            GUILayout.EndHorizontal();

        }

        private void Export()
        {
            //Increment number and check if already exist
            int i = 0;
            string fileName = Application.dataPath + "/../Temp/CamerasConfig";
            // Numbered names are probed in turn; with exports 0 and 1 already present, the loop
            // stops at i = 2.
            while (System.IO.File.Exists(fileName.AddExtension($"{i}", "csv")))
            {
                i++;
            }

            fileName = fileName.AddExtension($"{i}", "csv");

            using (TextWriter writer = new StreamWriter(fileName))
            {
                foreach (var camera in cameras.Keys)
                {
                    Vector3 position = cameras[camera].transform.localPosition;
                    Vector3 rotation = cameras[camera].transform.localEulerAngles;
                    // A camera on display 0 with field of view 60, placed at the origin with no
                    // rotation, yields "0;60;0;0;0;0;0;0".
                    writer.WriteLine($"{camera};{cameras[camera].fieldOfView};{position.x};{position.y};{position.z};{rotation.x};{rotation.y};{rotation.z}");
                }
            }

            feedbackText = $"CamerasConfig{i} Exported";
        }

        private void OnDestroy()
        {
            cameras.Clear();
            cameras = null;
        }
    }
}
