/*
 * Exercises the VR services and the performance debugger windows. Start reports a connected
 * headset, puts the VR prefabs in Resources, and builds a backbone scene with the vehicle,
 * environment, camera and VR scene installers under the given config keys. Application.dataPath is
 * redirected into a per-instance temporary folder, so calibration and camera files land in a Temp
 * folder next to it. Temp names those files, and Earlier writes one before the scene starts.
 * Cockpit adds a calibrable wheel, a controller and a device. Hold, ToggleDebugger and Click drive
 * them, and results are read through GUI.Drawn.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AwesomeTechnologies.VegetationSystem;
using FENVENIA.PerformanceDebugger.VR;
using FENVENIA.PerformanceDebugger.Windows;
using Leap.Unity;
using TellaDor.Services;
using TellaDor.Services.VR;
using UnityEngine;
using UnityEngine.XR;
using Valve.VR;
using VehiclePhysics;
using Xunit;
using Zenject;
using Piece = CalibrableObject.CalibrablePiece;

namespace Program.Tests
{
    public class VRTests : IDisposable
    {
        /// <summary>
        /// Unique per instance, so each case gets its own folder.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "vr-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The real dataPath, kept so Dispose can put it back.
        /// </summary>
        readonly string dataPath = Application.dataPath;
        /// <summary>
        /// Files go in root/Temp, beside the redirected dataPath root/Data.
        /// </summary>
        string Temp(string file) => Path.Combine(root, "Temp", file);
        // A file that an earlier session left in Temp.
        string Earlier(string file) => Path.Combine(Directory.CreateDirectory(Path.Combine(root, "Temp")).FullName, file);

        public VRTests()
        {
            BackboneScene.Reset();
            // The redirect is made before any scene is started.
            Application.dataPath = root + "/Data";
        }

        public void Dispose()
        {
            BackboneScene.Reset();
            Application.dataPath = dataPath;
            // The recursive delete also removes the files a case wrote in Temp.
            Directory.Delete(root, true);
        }

        static GameObject Go(string name, Transform parent = null)
        {
            var g = new GameObject(name);
            // worldPositionStays false keeps the child at its parent's origin.
            if (parent != null) g.transform.SetParent(parent, false);
            return g;
        }

        static void Click(string button, int frames = 1)
        {
            GUILayout.Press(button);
            // Callers pass more frames where a window opened by the press must draw before it is
            // read.
            for (int i = 0; i < frames; i++) EngineLoop.Step();
        }

        // The user shows or hides the performance debugger with its key.
        static void ToggleDebugger()
        {
            // The key is down for one frame and then up for one frame, so the toggle sees a single
            // press.
            Input.SetKey(KeyCode.F11, true);
            EngineLoop.Step();
            Input.SetKey(KeyCode.F11, false);
            EngineLoop.Step();
        }

        static void Hold(SteamVR_Controller.Device d, EVRButtonId b, bool down, float seconds = 0.1f)
        {
            d.SetPress(b, down);
            // The button keeps the state set here while a tenth of a second of frames runs.
            EngineLoop.Run(seconds);
        }

        // The start's contexts with the VR installers (after the vehicle's and the camera's); a headset is plugged in and the
        // VR prefabs (base stations, Leap rig) are in Resources.
        (SceneContext scene, IAWSCameraService cams) Start(params string[] config)
        {
            // The prefabs go into Resources by name; the Leap rig gets an Index child as its
            // finger reference.
            Resources.Add("TrackedDevicesRoot", Go("TrackedDevicesRoot"));
            Resources.Add("TrackedDevices", Go("TrackedDevices"));
            var rig = Go("LeapRig").AddComponent<HDES_LeapRig>();
            rig.fingerIndex = Go("Index", rig.transform).transform;
            Resources.Add("LeapRig", rig.gameObject);
            // The headset is reported connected before the scene starts.
            XRDevice.headsetConnected = true;
            var scene = BackboneScene.Start(BackboneScene.ConfigWith(config), new MonoInstaller[] { Go("VG").AddComponent<VehicleGlobalInstaller>(), Go("I").AddComponent<InputInstaller>(), Go("VR").AddComponent<VRInstaller>() },
                Go("V").AddComponent<VehicleInstaller>(), Go("E").AddComponent<EnvironmentInstaller>(), Go("C").AddComponent<CamerasInstaller>(), Go("VRScene").AddComponent<VRSceneInstaller>());
            return (scene, scene.Resolve<IAWSCameraService>());
        }

        (CalibrableObject wheel, Transform controller, SteamVR_Controller.Device device) Cockpit(SceneContext scene)
        {
            // The wheel sits under a Cabin at the origin, so its local and world positions match.
            var wheel = Go("Wheel", Go("Cabin").transform).AddComponent<CalibrableObject>();
            // The wheel is made after the scene has started, so it is injected from the scene
            // container.
            scene.Container.InjectGameObject(wheel.gameObject);
            var controller = Go("Controller");
            controller.AddComponent<ControllerChecker>();
            // The rightmost controller device is what the calibration presses act through.
            return (wheel, controller.transform, SteamVR_Controller.Connect(SteamVR_Controller.DeviceRelation.Rightmost));
        }

        [Fact]
        public void GlobalVRServiceStartsXRFromConfigurationHidesTheBaseStationsAndLoadsTheCalibration()
        {
            var (scene, _) = Start("Configuration_Uses_VR", "1");
            var vr = scene.Resolve<IGlobalVRService>();
            EngineLoop.Step();
            // Two frames are run, then XR is checked as started from the Configuration_Uses_VR
            // key.
            EngineLoop.Step();
            Assert.True(XRSettings.enabled && XRSettings.loadedDeviceName == "OpenVR" && vr.IsVR());
            // Starting VR also sets the screen to 2160 by 1200 and the quality level to 0.
            Assert.Equal((2160, 1200, 0), (Screen.width, Screen.height, QualitySettings.GetQualityLevel()));
            Assert.Equal(ETrackingUniverseOrigin.TrackingUniverseSeated, SteamVR_Render.instance.trackingSpace);
            var stations = GameObject.Find("TrackedDevices(Clone)");
            // The service is not ready at once; half a second later it is ready and has hidden the
            // base stations.
            Assert.False(vr.IsServiceReady);
            EngineLoop.Run(0.5f);
            Assert.True(vr.IsServiceReady && !stations.activeSelf);
            // Once ready, it is listed in the global orchestrator loader's Ready set.
            Assert.Contains(vr, scene.Resolve<GlobalOrchestrator>().Loader.Ready);

            // Each line is a piece index, then position x;y;z, then rotation x;y;z. Index 0 is the
            // wheel at (1,2,3) turned (10,20,30); the line with index 5 gives the seat position
            // (0,1,0).
            File.WriteAllLines(Temp("calibration.vrc"), new[] { "0;1;2;3;10;20;30", "5;0;1;0;0;0;0" });
            // With no vehicle name, LoadCalibration reads calibration.vrc.
            vr.LoadCalibration();
            Assert.Equal((new Vector3(1, 2, 3), new Vector3(10, 20, 30)), (vr.GetCalibratedPosition(Piece.Wheel), vr.GetCalibratedRotation(Piece.Wheel)));
            Assert.Equal(Vector3.up, vr.GetCalibratedPosition(Piece.Seat));
            // A piece missing from the file reads as CalibrableObject.INVALID_POSITION.
            Assert.Equal(CalibrableObject.INVALID_POSITION, vr.GetCalibratedPosition(Piece.Handlers));
            // DebugBaseStations(true) shows the stations again.
            vr.DebugBaseStations(true);
            Assert.True(stations.activeSelf);
        }

        [Fact]
        public void WithoutADeviceKeyXRLoadsTheDefaultDevice()
        {
            // A null value for Configuration_VR_Device still loads OpenVR.
            Start("Configuration_Uses_VR", "1", "Configuration_VR_Device", null);
            EngineLoop.Step();
            Assert.Equal("OpenVR", XRSettings.loadedDeviceName);
        }

        [Fact]
        public void ANonVRBuildGetsTheDummyServiceAndCockpitPiecesHide()
        {
            // Configuration_VR_Build 0 overrides Configuration_Uses_VR 1.
            var (scene, _) = Start("Configuration_VR_Build", "0", "Configuration_Uses_VR", "1");
            EngineLoop.Run(0.2f);
            Assert.IsType<DummyGlobalVRService>(scene.Resolve<IGlobalVRService>());
            Assert.False(XRSettings.enabled);
            // The scene still finishes loading, and the scene VR service reports ready.
            Assert.True(scene.Resolve<Orchestrator>().IsLoadComplete && scene.Resolve<ISceneVRService>().IsServiceReady);
            var (wheel, _, _) = Cockpit(scene);
            // Without VR, the calibrable wheel is inactive once injected.
            Assert.False(wheel.gameObject.activeSelf);
        }

        [Fact]
        public void SceneVRServicePlacesTheLeapRigLoadsTheVehicleCalibrationAndWaitsForTheRecenterPopup()
        {
            // A FORKLIFT calibration from an earlier session: the wheel at (1,2,3), turned 90°
            // about y.
            File.WriteAllLines(Earlier("FORKLIFT_calibration.vrc"), new[] { "0;1;2;3;0;90;0" });
            var (scene, cams) = Start("Configuration_Uses_VR", "1", "Configuration_Uses_LeapMotion", "1", "Configuration_Autocalibrate_VR", "1");
            EngineLoop.Run(1f);
            var camera = cams.MainCamera;
            var sceneVr = scene.Resolve<ISceneVRService>();
            var orchestrator = scene.Resolve<Orchestrator>();
            var gui = scene.Resolve<GUIService>();
            var popup = Assert.Single(gui.OpenPopups);
            Assert.Equal(("locution_2024", "locution_2025"), (popup.title, popup.message));
            // With autocalibration on, a popup holds the scene: neither the scene VR service nor
            // the orchestrator is ready while it is open.
            Assert.False(sceneVr.IsServiceReady || orchestrator.IsLoadComplete);
            var rig = camera.GetComponentInChildren<HDES_LeapRig>();
            // The finger reference is the rig's Index child.
            Assert.Same(rig.fingerIndex.gameObject, sceneVr.FingerIndexRef);
            // The base stations are placed under the main camera.
            Assert.NotNull(camera.Find("TrackedDevices(Clone)"));
            var (wheel, _, _) = Cockpit(scene);
            // Until the popup is answered, the wheel keeps its original place.
            Assert.Equal(Vector3.zero, wheel.transform.localPosition);
            // Room scale is set here so the change made on answering can be seen.
            XRDevice.SetTrackingSpaceType(TrackingSpaceType.RoomScale);

            gui.AnswerPopup("OK");
            EngineLoop.Step();
            Assert.Empty(gui.OpenPopups);
            // Answering recenters tracking once and switches to a stationary tracking space.
            Assert.Equal((1, TrackingSpaceType.Stationary), (InputTracking.recenterCount, XRDevice.GetTrackingSpaceType()));
            Assert.True(sceneVr.IsServiceReady && orchestrator.IsLoadComplete);
            // The wheel then takes its FORKLIFT calibration.
            Assert.Equal(new Vector3(1, 2, 3), wheel.transform.localPosition);
            Assert.Equal(90f, wheel.transform.localEulerAngles.y, 3);

            orchestrator.EndExercise();
            Assert.Null(camera.Find("TrackedDevices(Clone)"));
            // Ending the exercise takes the base stations off the camera, but the Leap controller
            // stays open.
            Assert.Single(Leap.Controller.Open);
            orchestrator.FinalizeScene();
            EngineLoop.Step();
            Assert.Empty(Leap.Controller.Open);
            // Finalizing the scene closes the Leap controller, and a frame later the rig is
            // destroyed.
            Assert.True(rig == null);
        }

        [Fact]
        public void InGameCalibrationDragsThePieceHonouringLocksSavesOnReleaseAndTogglesRestorePoints()
        {
            // The saved wheel is at (0,1,0).
            File.WriteAllLines(Earlier("FORKLIFT_calibration.vrc"), new[] { "0;0;1;0;0;0;0" });
            var (scene, _) = Start("Configuration_Uses_VR", "1");
            EngineLoop.Run(1f);
            var (wheel, controller, device) = Cockpit(scene);
            // The wheel's y may not change while it is dragged.
            wheel.LockTranslateY = true;
            Assert.Equal(Vector3.up, wheel.transform.localPosition);
            var model = Go("WheelInModel");
            model.transform.localPosition = new Vector3(0, 2, 3);
            var calibrator = Go("Calibrator").AddComponent<CalibrableInGameObject>();
            calibrator._calibrableObject = wheel;
            // The calibrator works on the wheel, with model's place (0,2,3) as its default
            // position.
            calibrator._prefabForDefaultPosInModel = model;
            scene.Container.InjectGameObject(calibrator.gameObject);
            EngineLoop.Run(0.6f);

            Hold(device, EVRButtonId.k_EButton_Axis1, true);
            controller.position = new Vector3(2, 5, 0);
            EngineLoop.Run(0.1f);
            // Holding Axis1 grabs the wheel; moving the controller from the origin to (2,5,0)
            // moves it to (2,1,0), as x and z follow while the lock keeps y at 1.
            Assert.Equal(new Vector3(2, 1, 0), wheel.transform.localPosition);
            Hold(device, EVRButtonId.k_EButton_Axis1, false);
            // Releasing saves the new place to calibration.vrc as piece 0 at (2,1,0).
            Assert.Equal("0;2;1;0;0;0;0", File.ReadAllText(Temp("calibration.vrc")).Trim());

            Hold(device, EVRButtonId.k_EButton_A, true);
            // Pressing A puts the wheel back at the loaded (0,1,0).
            Assert.Equal(Vector3.up, wheel.transform.localPosition);
            Hold(device, EVRButtonId.k_EButton_A, false);
            // After a release, the next A press moves the wheel to the model's place, (0,2,3).
            Hold(device, EVRButtonId.k_EButton_A, true);
            Assert.Equal(new Vector3(0, 2, 3), wheel.transform.localPosition);
        }

        [Fact]
        public void InGameCalibratorDestroyedBeforeAnyPassEndsWithoutAnError()
        {
            var (scene, _) = Start("Configuration_Uses_VR", "1");
            EngineLoop.Run(1f);
            var calibrator = Go("Calibrator").AddComponent<CalibrableInGameObject>();
            calibrator._calibrableObject = Cockpit(scene).wheel;
            scene.Container.InjectGameObject(calibrator.gameObject);
            EngineLoop.Run(0.6f);
            var exceptions = new List<string>();
            // Logged exceptions are collected while the calibrator is destroyed, and the handler
            // is removed again before the check.
            Application.LogCallback onLog = (text, stack, type) => { if (type == LogType.Exception) exceptions.Add(text); };
            Application.logMessageReceived += onLog;
            UnityEngine.Object.Destroy(calibrator.gameObject);
            // Unity's Destroy takes effect at the end of the frame, so a frame is run before the
            // check.
            EngineLoop.Step();
            Application.logMessageReceived -= onLog;
            Assert.Empty(exceptions);
        }

        [Fact]
        public void CalibrationWindowDragsAPieceSavesItForTheVehicleAndRestoresIt()
        {
            var (scene, _) = Start("Configuration_Uses_VR", "1");
            EngineLoop.Run(1f);
            var (wheel, controller, device) = Cockpit(scene);
            // The cabin is at the origin, so this is also the wheel's world position.
            wheel.transform.localPosition = Vector3.up;
            ToggleDebugger();
            Click("VR Calibration", 2);
            var stations = GameObject.Find("TrackedDevices(Clone)");
            // Opening the calibration window shows the base stations.
            Assert.True(stations.activeSelf);
            EngineLoop.Run(0.5f);
            // After half a second, the window reports the single connected controller.
            Assert.Contains("Detecting controllers: 1 detected", GUI.Drawn);

            Click("Calibrate Steering Wheel");
            Hold(device, EVRButtonId.k_EButton_A, true);
            Hold(device, EVRButtonId.k_EButton_A, false);
            Hold(device, EVRButtonId.k_EButton_Axis1, true);
            controller.position = new Vector3(2, 0, 1);
            EngineLoop.Run(0.1f);
            // While Axis1 is held, the wheel follows the controller's move: (0,1,0) plus (2,0,1)
            // gives (2,1,1).
            Assert.Equal(new Vector3(2, 1, 1), wheel.transform.position);
            // Axis1 is released without running frames.
            device.SetPress(EVRButtonId.k_EButton_Axis1, false);
            Hold(device, EVRButtonId.k_EButton_A, true);
            Click("Save Current Calibration");
            // Saving writes the wheel as piece 0 to FORKLIFT_calibration.vrc.
            Assert.Equal("0;2;1;1;0;0;0", File.ReadAllText(Temp("FORKLIFT_calibration.vrc")).Trim());
            var vr = scene.Resolve<IGlobalVRService>();
            vr.LoadCalibration("FORKLIFT");
            // Loading that vehicle's calibration gives the saved place back.
            Assert.Equal(new Vector3(2, 1, 1), vr.GetCalibratedPosition(Piece.Wheel));

            Click("Restore Original Positions", 2);
            Assert.Equal(Vector3.up, wheel.transform.position);
            // Restore puts the wheel back at (0,1,0) and hides its own button.
            Assert.DoesNotContain("[Restore Original Positions]", GUI.Drawn);
            Click("VR Calibration");
            // Closing the window hides the base stations again.
            Assert.False(stations.activeSelf);
        }

        [Fact]
        public void CalibrationNeedsExactlyOneControllerAndSettingsChooseTheFiles()
        {
            var (scene, _) = Start("Configuration_Uses_VR", "1");
            EngineLoop.Run(1f);
            var wheel = Go("Wheel").AddComponent<CalibrableObject>();
            scene.Container.InjectGameObject(wheel.gameObject);
            var settings = Go("Settings").AddComponent<VRCalibrationSettings>();
            settings.nameAdditionToFile = "_truck";
            // This wheel is not under a cabin and is the only object in the settings, whose file
            // name gets the addition _truck.
            settings.calibrableObjects = new[] { wheel };
            ToggleDebugger();
            Click("VR Calibration", 2);
            EngineLoop.Run(0.5f);
            Click("Calibrate Steering Wheel", 2);
            Assert.Contains("Error: There are 0 controllers connected. There must be only one.", GUI.Drawn);
            // No controller is connected, so calibration shows an error naming the count and the
            // Save button is not drawn.
            Assert.DoesNotContain("[Save Current Calibration]", GUI.Drawn);
            EngineLoop.Run(2f);
            Click("Save Current Calibration");
            // After two seconds, Save is handled again and writes the wheel with zero position and
            // rotation to calibration_truck.vrc.
            Assert.Equal("0;0;0;0;0;0;0", File.ReadAllText(Temp("calibration_truck.vrc")).Trim());
            // calibration.vrc exists, and no FORKLIFT file is written under these settings.
            Assert.True(File.Exists(Temp("calibration.vrc")) && !File.Exists(Temp("FORKLIFT_calibration.vrc")));
        }

        [Fact]
        public void DebuggerToolbarOpensTheCameraBundleAndVRWindows()
        {
            // No config keys are given, so every setting has its default.
            var (scene, camera) = Start();
            var exceptions = new List<string>();
            Application.LogCallback onLog = (m, st, t) => { if (t == LogType.Exception) exceptions.Add(m); };
            // Exceptions are collected until the VR window has been used without a debug rig.
            Application.logMessageReceived += onLog;
            EngineLoop.Step();
            // The toolbar is not drawn until the debugger is shown.
            Assert.DoesNotContain("[Cameras]", GUI.Drawn);
            ToggleDebugger();

            Click("Cameras", 2);
            // The cameras window lists the driver camera by its path.
            Assert.Contains("DriverPivot.Camera_0.D0", GUI.Drawn);
            Click("▶");
            Click("+");
            Click("+");
            Click("Use to Export");
            Click("Export");
            // After the arrow, two + presses and Use to Export, each Export press writes the next
            // numbered file, CamerasConfig0 and then CamerasConfig1.
            Click("Export", 2);
            Assert.Equal("0;61;0;0;0;0;0;0", File.ReadAllText(Temp("CamerasConfig0.csv")).Trim());
            Assert.True(File.Exists(Temp("CamerasConfig1.csv")));
            // The window reports the last export.
            Assert.Contains("CamerasConfig1 Exported", GUI.Drawn);
            Click("Cameras");

            Resources.Add("Cube", Go("Cube"));
            // A bundle file holding a Truck prefab is built in Temp.
            AssetBundle.Build(Temp("models.bundle"), new Dictionary<string, UnityEngine.Object> { { "Truck.prefab", Go("Truck") } });
            Click("Bundles", 2);
            // Field 0 holds the model name; field 1, used below, holds the bundle path.
            GUILayout.Type(0, "Cube");
            Click("From Resources", 2);
            GUILayout.Press("From Resources");
            EngineLoop.Run(0.1f);
            // The second press replaces the first model, so a single Cube(Clone) remains.
            var cube = Assert.Single(UnityEngine.Object.FindObjectsOfType<Transform>(), t => t.name == "Cube(Clone)");
            // The model lands 10 units ahead of the driving camera.
            Assert.Equal(camera.MainCamera.position + camera.MainCamera.forward * 10f, cube.position);
            // A name that is not in Resources leaves the last model in place.
            GUILayout.Type(0, "Missing");
            Click("From Resources", 3);
            Assert.True(cube != null);
            GUILayout.Type(0, "Truck");
            GUILayout.Type(1, Temp("models.bundle"));
            Click("Embedded Bundle", 3);
            // Loading Truck from the bundle replaces the cube.
            Assert.True(cube == null && GameObject.Find("Truck(Clone)") != null);
            Click("Bundles");

            // Without a VR debug camera rig in the scene, Next Camera does nothing.
            Click("VR", 2);
            Click("Next Camera");
            Click("VR");
            // No window has logged an exception so far.
            Assert.Empty(exceptions);
            Application.logMessageReceived -= onLog;
            var debugVr = Go("VRDebug").AddComponent<PerformanceDebuggerVR>();
            debugVr.cameras = new[] { Go("A").AddComponent<Camera>(), Go("B").AddComponent<Camera>() };
            // A debug rig with two cameras and a Leap warping component are added for the VR
            // window to act on.
            var warping = Go("LeapService").AddComponent<LeapVRTemporalWarping>();
            Click("VR", 2);
            // XR is off in this scene.
            Assert.Contains("VRSettings Enabled: False", GUI.Drawn);
            Click("Next Camera");
            // Next Camera leaves only the first camera enabled.
            Assert.True(debugVr.cameras[0].enabled && !debugVr.cameras[1].enabled);
            Click("Find Warping", 2);
            // The offset is typed a character at a time: the partial "-" stays in the field.
            GUILayout.Type(0, "-");
            Click("Allow Manual Offset", 2);
            // Allowing the manual offset shows the offset editor.
            Assert.Contains("<->", GUI.Drawn);
            GUILayout.Type(0, "-0.3");
            GUILayout.Type(1, "abc");
            EngineLoop.Step();
            // Field 0 sets the y offset to -0.3; abc in field 1 does not parse, so the z offset
            // keeps 0.12, and manual offset is on.
            Assert.Equal((-0.3f, 0.12f, true), (warping.deviceOffsetYAxis, warping.deviceOffsetZAxis, warping.allowManualDeviceOffset));
            ToggleDebugger();
            Assert.DoesNotContain("[Cameras]", GUI.Drawn);
            // Hiding the debugger removes both the toolbar and the window buttons.
            Assert.DoesNotContain("[Next Camera]", GUI.Drawn);
        }

        [Fact]
        public void VegetationAndVehicleDynamicsWindowsActOnTheScene()
        {
            var (scene, _) = Start();
            var first = Go("Terrain").AddComponent<VegetationSystemPro>();
            first.VegetationSettings.PlantDistance = 80;
            var second = Go("Terrain2").AddComponent<VegetationSystemPro>();
            var body = Go("Truck").AddComponent<Rigidbody>();
            body.mass = 3;
            // Two vegetation systems, the first with plant distance 80, and a rigidbody of mass 3
            // carrying a VehicleBase.
            body.gameObject.AddComponent<VehicleBase>();
            EngineLoop.Step();
            ToggleDebugger();

            Click("Vegetation", 2);
            // The window shows the first system's distance.
            Assert.Contains("VegetationDistance: 80", GUI.Drawn);
            Click("Reload vegetation");
            // Reload copies 80 to the second system, whose refresh count reaches 2.
            Assert.Equal((80f, 2), (second.VegetationSettings.PlantDistance, second.RefreshCount));
            Click("Disable Vegetation");
            // Disable switches both systems off.
            Assert.False(first.enabled || second.enabled);
            Click("Vegetation");

            Click("Vehicle Dynamics", 2);
            body.inertiaTensor = Vector3.one;
            Click("Reset Inertia Tensor");
            // Reset sets the inertia tensor from (1,1,1) to (3,3,3) for mass 3.
            Assert.Equal(new Vector3(3, 3, 3), body.inertiaTensor);
        }
    }
}
