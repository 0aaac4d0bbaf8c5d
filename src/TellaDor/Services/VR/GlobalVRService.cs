/*
 * Sets up the VR runtime from configuration and keeps calibration values per calibrable piece. The
 * constructor reads "Configuration_Uses_VR". When that key is absent or 0, XR stays off and
 * GlobalInitialization reports ready at once. Otherwise the constructor creates a persistent
 * tracked-devices root and starts a coroutine that loads the XR device, enables XR a frame later,
 * applies the resolution and picks a quality level. GlobalInitialization then spawns the
 * tracked-devices debug object, sets seated tracking, hides the object after half a second and
 * reports ready. Calibration files are read on request into two dictionaries that the getters
 * query.
 */
using TellaDor.Configuration;
using System;
using UnityEngine;
using UnityEngine.XR;

namespace TellaDor.Services.VR
{
    public class GlobalVRService : IGlobalVRService
    {
        #region IGlobalService implementation
        public string ServiceName
        {
            get;
            private set;

        }

        public bool IsServiceReady
        {
            get;
            private set;

        }

        public event ServiceReady OnServiceReady;
        public event ServiceInitializationFailed OnServiceFailed;

        #endregion

        /// <summary>
        /// False unless the configuration value is present and nonzero.
        /// </summary>
        public bool VREnabled { get; private set; }

        private IConfiguration _configuration;
        private ICoroutineService _coroutine;

        private GameObject _debugVr;
        private Transform _debugVrPosition;

        private GameObject _rootTrackedDevices;
        private System.Collections.Generic.Dictionary<CalibrableObject.CalibrablePiece, Vector3> _calibratedPositions;
        private System.Collections.Generic.Dictionary<CalibrableObject.CalibrablePiece, Vector3> _calibratedRotations;

        public GlobalVRService(IConfiguration configuration, ICoroutineService coroutine)
        {
            _calibratedPositions = new System.Collections.Generic.Dictionary<CalibrableObject.CalibrablePiece, Vector3>();
            _calibratedRotations = new System.Collections.Generic.Dictionary<CalibrableObject.CalibrablePiece, Vector3>();
            _configuration = configuration;
            ServiceName = "GlobalVRService";

            int usesVrSetting;
            if (_configuration.TryGetValue("Configuration_Uses_VR", out usesVrSetting))
            {
                // Any nonzero value, such as 2, enables VR.
                VREnabled = (usesVrSetting == 0) ? false : true;
            }

            if (!VREnabled)
            {
            // Returns before storing the coroutine service, so coroutines are only started on the
            // VR path.
            XRSettings.enabled = false;
                return;
            }

            _coroutine = coroutine;

            _rootTrackedDevices = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("TrackedDevicesRoot"));
            // Kept across scene loads so it can serve as the default debug center in every scene.
            UnityEngine.Object.DontDestroyOnLoad(_rootTrackedDevices);

            _coroutine.StartCoroutine(this, InitVR());
        }
        
        private  System.Collections.Generic.IEnumerator<float> InitVR()
        {
            XRSettings.LoadDeviceByName(GetVRDevice());
            // XR is enabled only on the frame after the device load is requested.
            yield return CoroutineUtils.WaitForTheNextFrame();
            XRSettings.enabled = true;

            SetVRResolution();

            // Uses quality level 0 when an XR device is present and 1 otherwise. The second
            // argument also applies expensive changes.
            QualitySettings.SetQualityLevel(XRDevice.isPresent ? 0 : 1, true);
        }

        public void GlobalInitialization()
        {
            if (!VREnabled)
            {
                IsServiceReady = true;
                OnServiceReady?.Invoke(this);
                return;
            }

            _coroutine.StartCoroutine(this, Initialize());
        }

        private System.Collections.Generic.IEnumerator<float> Initialize()
        {
            _debugVr = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("TrackedDevices"));
            SteamVR_Render.instance.trackingSpace = Valve.VR.ETrackingUniverseOrigin.TrackingUniverseSeated;

            // The debug object is hidden after a half-second wait, and only then is the service
            // reported ready.
            yield return CoroutineUtils.WaitForSeconds(0.5f);
            DebugBaseStations(false);

            IsServiceReady = true;
            OnServiceReady?.Invoke(this);
        }

        private string GetVRDevice()
        {
            // Falls back to "OpenVR" when the key is missing or reading it throws.
            string device = "OpenVR";
            try
            {
                // A missing key keeps the "OpenVR" default.
                if (!_configuration.TryGetValue("Configuration_VR_Device", out device))
                {
                    device = "OpenVR";
                }
            }
            catch (Exception)
            {
                device = "OpenVR";
            }

            return device;
        }

        private void SetVRResolution()
        {
            // Each axis is overridden on its own. Example: with only X set to 2160 on a 1920x1080
            // screen, the result is 2160x1080. The current fullscreen mode is kept.
            Resolution resolution = Screen.currentResolution;
            try
            {
                int resX;
                if (_configuration.TryGetValue("Configuration_VR_Resolution_X", out resX))
                {
                    resolution.width = resX;
                }

                int resY;
                if (_configuration.TryGetValue("Configuration_VR_Resolution_Y", out resY))
                {
                    resolution.height = resY;
                }
            }
            catch (Exception e)
            {
                resolution = Screen.currentResolution;
            }

            Screen.SetResolution(resolution.width, resolution.height, Screen.fullScreen);
        }


        /// <summary>
        /// Loads the default calibration file.
        /// </summary>
        public void LoadCalibration()
        {
            LoadCalibratedValues();
        }

        /// <summary>
        /// Loads the vehicle specific calibration.
        /// </summary>
        /// <param name="vehicle">Vehicle.</param>
        public void LoadCalibration(string vehicle)
        {
            LoadCalibratedValues(vehicle);
        }

        private void LoadCalibratedValues(string vehicle = "")
        {
            _calibratedPositions.Clear();
            _calibratedRotations.Clear();

            // An empty vehicle name reads calibration.vrc, and any other name reads the vehicle
            // name plus "_calibration.vrc", both from the Temp folder beside the data path. A
            // missing file leaves both dictionaries empty because they were cleared first.
            string fileName = vehicle == string.Empty ? "calibration.vrc" : vehicle + "_calibration.vrc";

            if (!System.IO.File.Exists(Application.dataPath + @"/../Temp/" + fileName)) return;

            using (System.IO.StreamReader sr = new System.IO.StreamReader(Application.dataPath + @"/../Temp/" + fileName))
            {
                while (!sr.EndOfStream)
                {
                    // Each line holds seven semicolon-separated fields: piece index, position x,
                    // y, z and rotation x, y, z. Example: "3;0.1;1.2;0.5;0;90;0" maps piece 3 to
                    // position (0.1, 1.2, 0.5) and rotation (0, 90, 0). A later line for the same
                    // piece overwrites the earlier one. float.Parse uses the current culture's
                    // decimal separator.
                    string[] input = sr.ReadLine().Split(';');
                    _calibratedPositions[(CalibrableObject.CalibrablePiece)int.Parse(input[0])] = new Vector3(float.Parse(input[1]), float.Parse(input[2]), float.Parse(input[3]));
                    _calibratedRotations[(CalibrableObject.CalibrablePiece)int.Parse(input[0])] = new Vector3(float.Parse(input[4]), float.Parse(input[5]), float.Parse(input[6]));
                }
            }
        }

        public bool UsesLeapMotion()
        {
            return ConfigUsesLeapMotion();
        }

        /// <summary>
        /// Checks if a VR Headset is Present and Activated
        /// </summary>
        /// <returns><c>true</c>, if VR was enabled, <c>false</c> otherwise.</returns>
        public bool IsVR()
        {
            // Reports only whether a headset is present, independent of the VREnabled setting.
            return XRDevice.isPresent;
        }

        public void DebugBaseStations(bool debug)
        {
            // Any exception is swallowed, so when the debug object was never created the call has
            // no effect.
            try
            {

                // When a debug center is set, the debug object is reparented under it with a reset
                // local transform before it is shown or hidden.
                if (_debugVrPosition != null)
                {
                    _debugVr.transform.parent = _debugVrPosition;
                    _debugVr.transform.ResetLocalTransform();
                }
                _debugVr.SetActive(debug);
            }
            catch
            {
                // Do nothing
            }
        }

        public void SetDebugCenter(Transform parent)
        {
            // A null parent falls back to the persistent tracked-devices root. The debug object
            // stays visible only when a parent is given and the object is currently active.
            _debugVrPosition = parent == null ? _rootTrackedDevices.transform : parent;
            DebugBaseStations(parent != null && _debugVr.activeInHierarchy);
        }

        public Vector3 GetCalibratedPosition(CalibrableObject.CalibrablePiece piece)
        {
            if (_calibratedPositions.ContainsKey(piece)) return _calibratedPositions[piece];

            // A piece with no loaded calibration yields the INVALID_POSITION marker, and
            // GetCalibratedRotation does the same for rotations.
            return CalibrableObject.INVALID_POSITION;
        }

        public Vector3 GetCalibratedRotation(CalibrableObject.CalibrablePiece piece)
        {
            if (_calibratedRotations.ContainsKey(piece)) return _calibratedRotations[piece];

            return CalibrableObject.INVALID_POSITION;
        }

        private bool ConfigUsesLeapMotion()
        {
            int usesLeapSetting;
            bool usesLeap = false;
            if (_configuration.TryGetValue("Configuration_Uses_LeapMotion", out usesLeapSetting))
            {
                // Leap Motion counts as used only when the key is present and nonzero.
                usesLeap = (usesLeapSetting == 0) ? false : true;
            }

            return usesLeap;
        }

    }
}
