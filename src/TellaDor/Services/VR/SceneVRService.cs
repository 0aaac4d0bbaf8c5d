/*
 * Prepares VR in each exercise scene. When a headset is present, it may attach a Leap Motion rig
 * to the main camera, points the VR debug center at that camera, and loads calibration for the
 * exercise's vehicle type or the default. If auto-calibration is configured, readiness waits until
 * the user confirms a popup, which recenters tracking. Otherwise, and whenever no headset is
 * present, the service is ready at once. FinalizeInScene destroys the rig and shuts down the Leap
 * controller this service created.
 */
using UnityEngine;
using UnityEngine.XR;
using TellaDor.Configuration;
using TellaDor.HUD;
using Leap;

namespace TellaDor.Services.VR
{
    public class SceneVRService : ISceneVRService
    {
        [Zenject.Inject]
        private IGlobalVRService globalVrService;

        [Zenject.Inject]
        private IAWSCameraService cameraService;

        [Zenject.Inject]
        private IContextService _contextService;

        [Zenject.Inject]
        private IGUIService _guiService;

        [Zenject.Inject]
        private IConfiguration _configuration;

        /// <summary>
        /// Created with the service and released in FinalizeInScene.
        /// </summary>
        private Leap.Controller checkLeapController = new Leap.Controller();


        #region IGlobalService implementation

        public string ServiceName { get; private set; }

        public bool IsServiceReady { get; private set; }

        public event ServiceReady OnServiceReady;
        public event ServiceInitializationFailed OnServiceFailed;

        #endregion


        private PopUpData _pdata;

        GameObject leapRig;

        public GameObject FingerIndexRef { get; set; }


        public void InitializeInScene(IExerciseConfiguration exerciseConfiguration)
        {
            ServiceName = "SceneVRService";
            if (globalVrService.IsVR())
            {
                if (globalVrService.UsesLeapMotion())
                {
                    // We need to load a new leap motion refference
                    SpawnLeapMotionRig();
                }

                globalVrService.SetDebugCenter(cameraService.MainCamera);
                string vehicle;
                // The "VEHICLE_TYPE" entry in the exercise's modified parameters selects the
                // vehicle-specific calibration file.
                if (_contextService.ModifiedExerciseParameteres.TryGetValue("VEHICLE_TYPE", out vehicle))
                {
                    globalVrService.LoadCalibration(vehicle);
                }
                else
                {
                    globalVrService.LoadCalibration();
                }

                bool autocalibrateVR = false;
                int calibrate;
                if (_configuration.TryGetValue("Configuration_Autocalibrate_VR", out calibrate))
                {
                    autocalibrateVR = (calibrate == 0) ? false : true;
                }
                // Returns without signalling ready. OnAcceptPopup does that once the popup's OK is
                // pressed.
                if (autocalibrateVR)
                {
                    ShowAutoCalibrationPopup();
                    return;
                }
                IsServiceReady = true;
                if (ObjectUtil.IsNotNull(OnServiceReady)) OnServiceReady(this);
            }
            else
            {
                IsServiceReady = true;
                if (ObjectUtil.IsNotNull(OnServiceReady)) OnServiceReady(this);
            }
        }

        public void FinalizeInScene()
        {
            if (leapRig != null)
            {
                MonoBehaviour.Destroy(leapRig);
            }

            // The HMD optimisation policy is cleared before the connection is stopped and the
            // controller disposed.
            checkLeapController.ClearPolicy(Controller.PolicyFlag.POLICY_OPTIMIZE_HMD);
            checkLeapController.StopConnection();
            checkLeapController.Dispose();
            checkLeapController = null;
        }

        public void OnExerciseEndInScene()
        {
            if (!globalVrService.IsVR()) return;

            // A null center moves the debug object back to the global service's tracked-devices
            // root.
            globalVrService.SetDebugCenter(null);
        }

        private void SpawnLeapMotionRig()
        {
            // An existing rig is reused. Otherwise the "LeapRig" resource is instantiated, and
            // either way the rig is parented to the main camera with a reset local transform.
            if (ObjectUtil.IsNull(leapRig)) leapRig = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("LeapRig"));

            leapRig.transform.parent = cameraService.MainCamera;
            leapRig.transform.ResetLocalTransform();

            var rig = leapRig.transform.GetComponent<HDES_LeapRig>();
            // FingerIndexRef is set only when both the rig component and its finger index are
            // found. Otherwise it keeps its previous value.
            var finger = rig?.fingerIndex;
            if (finger != null)
            {
                FingerIndexRef = finger.gameObject;
            }
        }

        private void ResetHeadPosition()
        {
            // Recenters the headset, then switches to a stationary tracking space.
            InputTracking.Recenter();
            XRDevice.SetTrackingSpaceType(TrackingSpaceType.Stationary);
        }

        private void ShowAutoCalibrationPopup()
        {
            _pdata = ScriptableObject.CreateInstance<PopUpData>();
            _pdata.title = "locution_2024";
            _pdata.message = "locution_2025";
            _pdata.hideScreenOnShow = false;
            _pdata.buttons = PopUpData.BUTTONS.OK;
            _guiService.ShowPopup(_pdata, "DefaultBlockPopupPrefab", OnAcceptPopup, POPUP_CLOSE_MODE.ALL);
        }


        private bool OnAcceptPopup(string button)
        {
            // Tracking is recentered before readiness is signalled, so dependants start from the
            // calibrated pose.
            ResetHeadPosition();
            IsServiceReady = true;
            if (ObjectUtil.IsNotNull(OnServiceReady)) OnServiceReady(this);

            return true;
        }
    }
}
