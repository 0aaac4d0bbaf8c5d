using System;
using UnityEngine;
using UnityEngine.XR;
using TMPro;
using Zenject;
using FENVENIA.PerformanceDebugger.VR;
using TellaDor.Services.VR;
using Leap.Unity;

namespace FENVENIA.PerformanceDebugger.Windows
{
    public class VRWindow : BaseWindow
    {
        /// <summary>
        /// Global controller Service, used to cfg the emulation.
        /// </summary>
        [Inject]
        private IGlobalVRService globalVrService;


        private PerformanceDebuggerVR debugCameras;

        /// <summary>
        /// Offset of the current window position.
        /// </summary>
        private Vector2 scroll = Vector2.zero;

        /// <summary>
        /// Desired size of the window.
        /// </summary>
        private Vector2 size = new Vector2(250f, 200f);


        private LeapVRTemporalWarping warping;

        /// <summary>
        /// Texts of the offset fields as typed (null until the warping is found), kept between frames
        /// so partial numbers can be entered.
        /// </summary>
        private string yText, zText, tiltText;

        #region Unity SDK

        /// <summary>
        /// Gets the size of the window.
        /// </summary>
        /// <returns> Returns the size of the window.</returns>
        protected override Vector2 WindowSize() { return size; }

        /// <summary>
        /// Called when window starts
        /// </summary>
        protected override void DoStart()
        {
            // Can be null when no such object exists; Next Camera then does nothing.
            this.debugCameras = UnityEngine.Object.FindObjectOfType<PerformanceDebuggerVR>();
        }

        /// <summary>
        /// Prints the window.
        /// </summary>
        protected override void PrintWindow()
        {
            scroll = GUILayout.BeginScrollView(scroll);

            GUILayout.BeginHorizontal();
            GUILayout.Label("VRDevice Present: " + XRDevice.isPresent.ToString());
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.Label("VRSettings Enabled: " + XRSettings.enabled.ToString());
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.Label("VRDevice Loaded Device: " + XRSettings.loadedDeviceName);
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            if (GUILayout.Button("Next Camera") && this.debugCameras != null)
            {
                this.debugCameras.NextCamera();
            }
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            if (GUILayout.Button("Recenter"))
            {
                InputTracking.Recenter();
                XRDevice.SetTrackingSpaceType(TrackingSpaceType.Stationary);
            }
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            // BASE
            if (GUILayout.Button("Show Base"))
            {
                globalVrService.DebugBaseStations(true);
            }
            if (GUILayout.Button("Hide Base"))
            {
                globalVrService.DebugBaseStations(false);
            }
            GUILayout.EndHorizontal();


            GUILayout.BeginHorizontal();
            if (GUILayout.Button("Find Warping"))
            {
                // Looked up only on demand, so the offset controls appear only after this button
                // finds a component.
                this.warping = UnityEngine.Object.FindObjectOfType<LeapVRTemporalWarping>();
                yText = zText = tiltText = null;
            }
            GUILayout.EndHorizontal();

            if (this.warping != null)
            {
                // Edits write straight into the component each frame; there is no apply or undo.
                this.warping.allowManualDeviceOffset = GUILayout.Toggle(this.warping.allowManualDeviceOffset, "Allow Manual Offset");

                GUILayout.BeginHorizontal();
                GUILayout.Label("Y Axis: -0.5f, 0.5f");
                // The field keeps the typed text, so partial text like "-" or "0." stays while the
                // value keeps its last number; parsing uses the current culture.
                yText = GUILayout.TextField(yText ?? this.warping.deviceOffsetYAxis.ToString());
                this.warping.deviceOffsetYAxis = ParseOrKeep(yText, this.warping.deviceOffsetYAxis);
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();
                GUILayout.Label("Z Axis: -0.5f, 0.5f");
                zText = GUILayout.TextField(zText ?? this.warping.deviceOffsetZAxis.ToString());
                this.warping.deviceOffsetZAxis = ParseOrKeep(zText, this.warping.deviceOffsetZAxis);
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();

                // The labels show the intended ranges but typed values are not clamped.
                GUILayout.Label("Tilt: -90f, 90f");
                tiltText = GUILayout.TextField(tiltText ?? this.warping.deviceTiltXAxis.ToString());
                this.warping.deviceTiltXAxis = ParseOrKeep(tiltText, this.warping.deviceTiltXAxis);
                GUILayout.EndHorizontal();
            }

            GUILayout.EndScrollView();
        }

        /// <summary>
        /// Parses the typed text, keeping the current value while the text is not a number.
        /// </summary>
        private static float ParseOrKeep(string text, float current)
        {
            float value;
            // Invalid or empty text returns the current value, so a bad entry never changes the
            // offset.
            return float.TryParse(text, out value) ? value : current;
        }
        #endregion
    }
}
