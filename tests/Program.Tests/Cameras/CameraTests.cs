/*
 * Tests the camera service in scenes built from the vehicle, environment and camera installers.
 * The tests cover pivot switching, the passenger inset, field of view and impairment effects on a
 * bus, pivot sharing through a local network server with a second client, the ceiling check, scene
 * finalizing, and a duplicate service reported as a failure. Start builds the scene, sets the
 * vehicle type, lets a callback act before load and steps frames until the orchestrator reports
 * load complete. Two more tests cover a gizmo drawer of recent positions and a top-down camera
 * action driven by a PlayMaker FSM, input and signals. Dispose resets the network server and the
 * scene after each test.
 */
using System.Collections.Generic;
using System.Linq;
using TellaDor.Services;
using TellaDor.Services.AWSCamera;
using TellaDor.Services.Network.Messages;
using HutongGames.PlayMaker;
using TrainingManager.Signals;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Rendering.PostProcessing;
using VehicleDynamics;
using Xunit;
using Zenject;

namespace Program.Tests
{
    public class CameraTests : System.IDisposable
    {
        /// <summary>
        /// Kept in a field so tests can resolve services from the scene that Start or the test
        /// itself built.
        /// </summary>
        SceneContext scene;

        public void Dispose() { NetworkServer.Reset(); BackboneScene.Reset(); }

        /// <summary>
        /// Each installer sits on its own GameObject named after its type.
        /// </summary>
        static T Make<T>() where T : MonoInstaller => new GameObject(typeof(T).Name).AddComponent<T>();

        AWSCameraService Start(string vehicle, System.Action<SceneContext> beforeLoad = null)
        {
            // Reset first so any scene left from an earlier start is gone before the new one is
            // built.
            BackboneScene.Reset();
            scene = BackboneScene.Start(null, new MonoInstaller[] { Make<VehicleGlobalInstaller>(), Make<VRInstaller>() }, Make<VehicleInstaller>(), Make<EnvironmentInstaller>(), Make<CamerasInstaller>());
            scene.Resolve<TellaDor.Configuration.IConfiguration>().DefaultExercise.Parameters["VEHICLE_TYPE"] = vehicle;
            // Runs after the scene is built but before any frame is stepped, so parameters or a
            // client set here are in place for loading.
            beforeLoad?.Invoke(scene);
            // At most ten frames; if loading has not finished by then, the readiness assert below
            // fails instead of the loop running on.
            for (int i = 0; i < 10 && !scene.Resolve<IOrchestrator>().IsLoadComplete; i++) EngineLoop.Step();
            var cams = scene.Resolve<AWSCameraService>();
            Assert.True(cams.IsServiceReady);
            return cams;
        }

        [Fact]
        public void BusCamerasSwitchPivotsInsetAndImpairments()
        {
            // The exercise asks for a 75-degree field of view, which is checked below when the
            // view returns to driving.
            var cams = Start("BUS", s => s.Resolve<TellaDor.Configuration.IConfiguration>().DefaultExercise.Parameters[CamParams.FovKey] = "75");
            var eye = cams.MainCamera.GetComponent<Camera>();
            var screens = scene.Resolve<SpecialScreenService>();
            var model = scene.Resolve<IVehicleService>().MainVehicle.Model3D;
            var driver = model.GetComponentsInChildren<Pivot>().Single(p => p.Type == PIVOT_TYPE.DRIVING);
            Assert.Equal(driver.transform.position, cams.MainCamera.position);
            Assert.Same(driver.gameObject, cams.CurrentPivot);
            // Passenger cameras start disabled but already render into a texture.
            var passengerCams = Object.FindObjectsOfType<LogicCamera>().Single(c => c.PivotType == PIVOT_TYPE.PASSENGER).GetComponentsInChildren<Camera>();
            Assert.All(passengerCams, c => { Assert.False(c.enabled); Assert.NotNull(c.targetTexture); });

            cams.EnablePassengerCamera(true);
            Assert.True(screens.TryGetScreen(SpecialScreenID.PassengerCam, out var inset));
            // The inset rectangle expected once the passenger camera is on.
            Assert.Equal((1600, 180, 640, 360), inset);
            Assert.True(passengerCams[0].enabled);

            // An external view: next EXTERNAL pivot, EXTERNAL render mode (cabin layer hidden), inset hidden until back to driving.
            var changes = new List<PIVOT_TYPE>();
            // Records the pivot type of each change so the order can be compared at the end.
            cams.OnCameraPivotChanged += (c, p, t) => changes.Add(t);
            cams.SetCamera(PIVOT_TYPE.EXTERNAL);
            var main = (LogicCamera)cams.MainLogicCamera;
            Assert.Equal("External0", cams.CurrentPivot.name);
            Assert.Equal((LOGIC_CAMERAS.EXTERNAL, 60f), (main.RenderMode, eye.fieldOfView));
            Assert.False(screens.TryGetScreen(SpecialScreenID.PassengerCam, out _));
            cams.SetDrivingCamera();
            // The exercise's field of view (CAMERA_FOV) is back with the driving view.
            Assert.Equal((LOGIC_CAMERAS.MAIN, 75f), (main.RenderMode, eye.fieldOfView));
            Assert.True(screens.TryGetScreen(SpecialScreenID.PassengerCam, out _));
            Assert.Equal(new[] { PIVOT_TYPE.EXTERNAL, PIVOT_TYPE.DRIVING }, changes);

            // Picking the same pivot twice frees the camera where it is.
            cams.ChangeToCameraAndPivot(2, PIVOT_TYPE.EXTERNAL);
            // The first pick attaches the camera to the external pivot; the position is read
            // before the same pivot is picked again.
            var at = cams.MainCamera.position;
            cams.ChangeToCameraAndPivot(2, PIVOT_TYPE.EXTERNAL);
            Assert.Null(cams.CurrentPivot);
            // Moving the vehicle 10 m and stepping a frame shows that the freed camera no longer
            // follows it.
            model.transform.position += Vector3.forward * 10f;
            EngineLoop.Step();
            Assert.Equal(at, cams.MainCamera.position);

            cams.OnBreathalyerLevel(BreathalyzerLevel.HIGH);
            cams.OnTirednessLevel(TirednessLevel.LOW);
            cams.OnNextTirednessLevel(true);
            cams.OnNextBreathalyerLevel(false);
            main.Volume.profile.TryGetSettings(out ChromaticAberration ca);
            main.Volume.profile.TryGetSettings(out Vignette v);
            // These are the effect strengths expected once all four level calls have run.
            Assert.Equal(2f / 3f, ca.intensity.value, 3);
            Assert.Equal(0.4f, v.intensity.value, 3);
        }

        // The forklift's scene with this station's client connected to the server on this machine.
        AWSCameraService StartOnTheNetwork()
        {
            // The server listens on port 7777 on this machine; Dispose resets it after each test.
            NetworkServer.Listen(7777);
            return Start("FORKLIFT", s =>
            {
                var client = new NetworkClient();
                // The client is connected and handed to the message service inside the callback,
                // so it is set before the scene loads.
                client.Connect("127.0.0.1", 7777);
                s.Resolve<NetworkMessageService>().Client = client;
            });
        }

        [Fact]
        public void PivotsSharedWithAnotherStationAndCeilingSeen()
        {
            var cams = StartOnTheNetwork();
            var ceiling = new List<bool>();
            cams.OnCeilingChanged += ceiling.Add;
            var other = new NetworkClient();
            var got = new List<uint>();
            // The second station records the net id carried by each pivots message that reaches
            // it.
            other.RegisterHandler((short)NetMessageType.VEHICLE_CAMERA_PIVOTS, m => got.Add(m.ReadMessage<NetIdentityNetMessage>().instanceId.Value));
            other.Connect("127.0.0.1", 7777);

            // The other station's vehicle (no authority here) with a pivot of its own.
            var remote = new GameObject("RemoteVehicle");
            remote.AddComponent<NetworkIdentity>().netId = 900;
            // Adds a driving pivot named RemoteDriver under the remote object.
            VehicleCameraPivots.Add(remote.transform, "RemoteDriver", PIVOT_TYPE.DRIVING, 0, Vector3.up);
            other.connection.Send((short)NetMessageType.VEHICLE_CAMERA_PIVOTS, new NetIdentityNetMessage(900));
            // Sending the same id twice is still expected to leave RemoteDriver as the first
            // remote driving pivot.
            other.connection.Send((short)NetMessageType.VEHICLE_CAMERA_PIVOTS, new NetIdentityNetMessage(900));
            Assert.Equal("RemoteDriver", scene.Resolve<PivotHandler>().FirstPivot(PIVOT_SOURCE.REMOTE, PIVOT_TYPE.DRIVING).name);
            var model = scene.Resolve<IVehicleService>().MainVehicle.Model3D;
            // The pivot messages the second station receives carry, in order, the external pivots
            // object's id and then the vehicle model's.
            Assert.Equal(new[] { GameObject.Find("ExternalCameraPivots").GetComponent<NetworkIdentity>().netId.Value, model.GetComponent<NetworkIdentity>().netId.Value }, got);

            // The first step records no ceiling. A box 3 m above the camera, 5 m wide and 0.2 m
            // thick, is seen on the next step.
            EngineLoop.Step();
            var roof = new GameObject("Roof").AddComponent<BoxCollider>();
            roof.transform.position = cams.MainCamera.position + Vector3.up * 3f;
            roof.size = new Vector3(5f, 0.2f, 5f);
            EngineLoop.Step();
            Assert.Equal(new[] { false, true }, ceiling);
        }

        // Ending the scene takes the cameras' objects with them, and pivots another station sends afterwards are not handled.
        [Fact]
        public void FinalizingTheSceneRemovesTheCamerasAndStopsHandlingPivots()
        {
            var cams = StartOnTheNetwork();
            var other = new NetworkClient();
            other.Connect("127.0.0.1", 7777);
            var remote = new GameObject("RemoteVehicle");
            remote.AddComponent<NetworkIdentity>().netId = 900;
            VehicleCameraPivots.Add(remote.transform, "RemoteDriver", PIVOT_TYPE.DRIVING, 0, Vector3.up);
            // The user frees the camera from the vehicle (the same external pivot picked twice).
            cams.ChangeToCameraAndPivot(2, PIVOT_TYPE.EXTERNAL);
            cams.ChangeToCameraAndPivot(2, PIVOT_TYPE.EXTERNAL);
            // A step follows finalizing so destroyed objects are gone before FindObjectsOfType
            // runs.
            scene.Resolve<IOrchestrator>().FinalizeScene();
            EngineLoop.Step();
            Assert.Empty(Object.FindObjectsOfType<Camera>());
            // A pivot sent after finalizing is expected to be ignored, so no remote pivot appears.
            other.connection.Send((short)NetMessageType.VEHICLE_CAMERA_PIVOTS, new NetIdentityNetMessage(900));
            Assert.Null(scene.Resolve<PivotHandler>().FirstPivot(PIVOT_SOURCE.REMOTE, PIVOT_TYPE.DRIVING));
        }

        // A second camera service in the scene fails under the camera service's id.
        [Fact]
        public void ASecondCameraServiceIsReportedUnderTheCameraServiceId()
        {
            scene = BackboneScene.Start(null, new MonoInstaller[] { Make<VehicleGlobalInstaller>(), Make<VRInstaller>() }, Make<VehicleInstaller>(), Make<EnvironmentInstaller>(), Make<CamerasInstaller>());
            // A second service is added before load, and the resolved service reports one failure
            // carrying the camera service id.
            new GameObject("Copy").AddComponent<AWSCameraService>();
            var errors = new List<int>();
            scene.Resolve<AWSCameraService>().OnServiceFailed += (s, error, severity, message) => errors.Add(error);
            for (int i = 0; i < 10 && !scene.Resolve<IOrchestrator>().IsLoadComplete; i++) EngineLoop.Step();
            Assert.Equal(new[] { (int)TellaDor.Scenarios.ScenarioAppID.CAMERA_SERVICE }, errors);
        }

        [Fact]
        public void PositionDrawerKeepsTheLastPositionsAsGrowingSpheres()
        {
            BackboneScene.Reset();
            var drawer = new GameObject("Drawn").AddComponent<PositionDrawer>();
            drawer.num = 3;
            drawer.c = Color.green;
            // Five positions, x = 1 to 5, one per frame, with room kept for three.
            for (int i = 1; i <= 5; i++) { drawer.transform.position = new Vector3(i, 0, 0); EngineLoop.Step(); }
            Gizmos.RepaintSceneView();
            // Only the last three remain, oldest first. For the i-th of three kept, alpha is i/3
            // and radius i/30, so the oldest has zero radius and zero alpha.
            Assert.Equal(new[] { 3f, 4f, 5f }, Gizmos.Spheres.Select(s => s.center.x));
            Assert.Equal(new[] { 0f, 0.0333f, 0.0667f }, Gizmos.Spheres.Select(s => (float)System.Math.Round(s.radius, 4)));
            Assert.Equal(new[] { 0f, 1f / 3f, 2f / 3f }, Gizmos.Spheres.Select(s => s.color.a));
            Assert.Equal(1f, Gizmos.Spheres[2].color.g);
        }

        /// <summary>
        /// An empty action that keeps the FSM in its 3D state once it gets there.
        /// </summary>
        class Held : FsmStateAction { }

        [Fact]
        public void TopDownCameraPansByGroundDistanceFollowsTheSliderAndSwitchesTo3D()
        {
            BackboneScene.Reset();
            var fsm = new GameObject("TMCamera").AddComponent<PlayMakerFSM>();
            // The 2D state runs the fly action, whose TO_3D event is wired to the 3D state below.
            var fly = new Fly2DCameraAction { To3DStateEvent = FsmEvent.GetFsmEvent("TO_3D") };
            fsm.AddState("2D", fly);
            fsm.AddState("3D", new Held());
            fsm.AddTransition("2D", "TO_3D", "3D");
            scene = BackboneScene.Start(null, new MonoInstaller[] { Make<VehicleGlobalInstaller>(), Make<InputInstaller>(), Make<VRInstaller>() },
                Make<VehicleInstaller>(), Make<EnvironmentInstaller>(), Make<CamerasInstaller>(), Make<FlyCameraInstaller>());
            EngineLoop.Step();
            var eye = scene.Resolve<IAWSCameraService>().MainCamera;
            Input.mousePosition = new Vector3(960, 540, 0);
            var wall = new GameObject("Wall").AddComponent<BoxCollider>();
            // A wall 465 m ahead along the camera's view gives the rays something to hit.
            wall.transform.position = eye.position + eye.forward * 465f;
            wall.size = new Vector3(2000f, 2000f, 10f);

            // Keyboard strafe: 5 x (mean ray distance / 1150), about 2; the target moves along world X (the view points down).
            Input.SetKey(KeyCode.D, true);
            EngineLoop.Step();
            EngineLoop.Step();
            // 5 × 465 / 1150 ≈ 2.02, inside the expected range.
            Assert.InRange(fly.CamSens.Value, 2f, 2.6f);
            Assert.True(fsm.transform.position.x > 0.2f);
            Object.Destroy(wall.gameObject);
            EngineLoop.Step();
            EngineLoop.Step();
            // With the wall destroyed, two more frames bring the sensitivity to 1.25.
            Assert.Equal(1.25f, fly.CamSens.Value, 3);
            Input.SetKey(KeyCode.D, false);

            scene.Resolve<SignalBus>().Fire(new CameraSliderZoom { Value = 30f });
            // Three seconds let the camera settle at the slider's height of 30.
            EngineLoop.Run(3f);
            Assert.Equal(30f, fsm.transform.position.y, 0);
            // Dragging with the right button held pans against the mouse: 40 px right a frame for 5 frames at the fallback 0.25.
            float x = fsm.transform.position.x;
            Input.SetKey(KeyCode.Mouse1, true);
            for (int i = 0; i < 5; i++) { Input.mousePosition += new Vector3(40, 0, 0); EngineLoop.Step(); }
            EngineLoop.Run(3f);
            // Five frames of 40 px make 200 px in all, expected to move the camera 5 units toward
            // negative x.
            Assert.Equal(x - 5f, fsm.transform.position.x, 1);
            // The 3D mode signal leads the FSM through TO_3D out of its 2D state.
            scene.Resolve<SignalBus>().Fire<Camera3DModeSignal>();
            Assert.Equal("3D", fsm.ActiveStateName);
        }
    }
}
