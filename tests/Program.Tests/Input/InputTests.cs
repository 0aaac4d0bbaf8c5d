/*
 * Tests the input pipeline end to end inside a test scene. Each test builds the backbone scene
 * with the input and vehicle installers. It then drives simulated keys, joystick axes, VR
 * controller presses and mouse motion, stepping the engine loop frame by frame. It checks what the
 * input service, the vehicle's interior components, the debug panel and the fly camera report.
 * BackboneScene is reset in both the constructor and Dispose, so each test starts from an empty
 * scene and leaves none behind.
 */
using System;
using System.Linq;
using HutongGames.PlayMaker;
using Rewired;
using TrainingManager.Signals;
using TellaDor.Services;
using TellaDor.Vehicles;
using UnityEngine;
using Valve.VR;
using VehicleDynamics;
using Xunit;
using Zenject;

namespace Program.Tests
{
    /// <summary>
    /// xUnit creates a new instance for each test and calls Dispose after it, so the reset runs
    /// before and after every test.
    /// </summary>
    public class InputTests : IDisposable
    {
        public InputTests() => BackboneScene.Reset();
        public void Dispose() => BackboneScene.Reset();

        /// <summary>
        /// An empty FSM action used as the body of the 2D state, so entering it does nothing and
        /// only the active state name can be observed.
        /// </summary>
        class Held : FsmStateAction { }

        /// <summary>
        /// Puts each installer on its own new GameObject named after the type, so every start gets
        /// fresh installers.
        /// </summary>
        static T Installer<T>() where T : MonoInstaller => new GameObject(typeof(T).Name).AddComponent<T>();

        // The start's contexts with the input installer; the orchestrator spawns the default exercise's forklift.
        static (SceneContext scene, IUserVehicle vehicle) Start(string config = null, MonoInstaller more = null)
        {
            // The global installers go in the array, the vehicle installer is the scene's own and
            // the optional extra comes last. One engine step follows so the main vehicle exists
            // before it is resolved.
            var scene = BackboneScene.Start(config, new MonoInstaller[] { Installer<VehicleGlobalInstaller>(), Installer<InputInstaller>() }, Installer<VehicleInstaller>(), more);
            EngineLoop.Step();
            return (scene, scene.Resolve<IVehicleService>().MainVehicle);
        }

        static void Key(KeyCode key, bool down, int frames = 1) { Input.SetKey(key, down); for (int i = 0; i < frames; i++) EngineLoop.Step(); }

        [Fact]
        public void WheelDrivesTheVehicleThroughTheDecoratedServiceAndTheVehicleMapSwitches()
        {
            var (scene, vehicle) = Start();
            var input = scene.Resolve<IInputService>();
            var loader = scene.Resolve<GlobalOrchestrator>().Loader;
            // The service bound to IInputService is the mapping decorator. The loader lists
            // exactly one ready input service, and it is that decorator.
            Assert.IsType<MappedInputService>(input);
            Assert.Single(loader.Ready, s => s is IInputService);
            Assert.Contains(input, loader.Ready);
            int readies = 0;
            input.OnServiceReady += s => readies++;
            ((MappedInputService)input).decoratedService.GlobalInitialization();
            // Running the inner service's GlobalInitialization again after the start raises no
            // OnServiceReady on the decorator.
            Assert.Equal(0, readies);
            var wheel = ReInput.controllers.ConnectJoystick("Wheel");
            int sirens = 0;
            // Adds one only for a pressed Siren event. The final count of 1 after two frames of
            // held input shows the press is delivered once, not once per frame.
            input.SubscribeButtonPressed(e => sirens += e.ActionId == RewiredActions.Siren && e.Button ? 1 : 0, RewiredActions.Siren);

            wheel.SetAxis(1, 0.6f);
            wheel.SetButton(3, true);
            Input.SetKey(KeyCode.H, true);
            // Axis 1 at 0.6, wheel button 3 and H are all set before a single step.
            EngineLoop.Step();
            Assert.Equal(0.6f, input.GetAxis(RewiredActions.Throttle));
            Assert.True(input.GetButtonDown(RewiredActions.Handbrake));
            // On the second frame Handbrake is no longer "down", but GetButton still reports it
            // held.
            EngineLoop.Step();
            Assert.False(input.GetButtonDown(RewiredActions.Handbrake));
            Assert.True(input.GetButton(RewiredActions.Handbrake) && input.GetAnyButton());
            // The vehicle's interior input reads the same 0.6 throttle to three decimals, so
            // service input reaches the vehicle.
            Assert.Equal(0.6f, vehicle.Dynamics.GetInteriorComponent<IVehicleInput>().Throttle(), 3);
            Assert.True(vehicle.Dynamics.GetInteriorComponent<IVehicleInput>().IsHandbrake());
            Assert.Equal(1, sirens);

            // Deactivating vehicle input zeroes the throttle axis and reports the handbrake
            // released on the next frame, though the wheel and key are still held. Re-enabling
            // restores 0.6 after one step without touching the devices.
            scene.Resolve<InputHelper>().SetActiveVehicleInput(false);
            EngineLoop.Step();
            Assert.Equal(0f, input.GetAxis(RewiredActions.Throttle));
            Assert.True(input.GetButtonUp(RewiredActions.Handbrake));
            Assert.Equal(0f, vehicle.Dynamics.GetInteriorComponent<IVehicleInput>().Throttle());
            scene.Resolve<InputHelper>().SetActiveVehicleInput(true);
            EngineLoop.Step();
            Assert.Equal(0.6f, vehicle.Dynamics.GetInteriorComponent<IVehicleInput>().Throttle(), 3);
        }

        // The decorator passes the inner service's failure on, so the start completes with the input service failed.
        [Fact]
        public void AMissingInputPlayerFailsTheDecoratedService()
        {
            // The config overrides the player name with one that matches no input player.
            var (scene, _) = Start(BackboneScene.ConfigWith("Input_PlayerName", "Nobody"));
            var loader = scene.Resolve<GlobalOrchestrator>().Loader;
            Assert.True(loader.Done);
            Assert.Contains(scene.Resolve<IInputService>(), loader.Failed);
        }

        [Fact]
        public void IgnitionKeyShortPressTurnsTheKeyOnAndAHeldPressRunsTheStarter()
        {
            var (scene, vehicle) = Start();
            var input = scene.Resolve<IInputService>();
            var ignition = vehicle.Dynamics.GetInteriorComponent<IIgnitionController>();
            // Five held frames then three released is a short press. The state stays Off while the
            // key is held, becomes On after release, and Ignition is not left reported as held.
            Key(KeyCode.I, true, 5);
            Assert.Equal(IgnitionState.Off, ignition.State);
            Key(KeyCode.I, false, 3);
            Assert.Equal(IgnitionState.On, ignition.State);
            Assert.False(input.GetButton(RewiredActions.Ignition));

            // After thirty held frames the key is still On with no Starter. Ten more frames bring
            // Ignition and Starter held, an IgnitionKey press time above 0.7 s and the Ignite
            // state.
            Key(KeyCode.I, true, 30);
            Assert.Equal(IgnitionState.On, ignition.State);
            Assert.False(input.GetButton(RewiredActions.Starter));
            Key(KeyCode.I, true, 10);
            Assert.True(input.GetButton(RewiredActions.Ignition) && input.GetButton(RewiredActions.Starter));
            Assert.True(input.GetButtonTimePressed(RewiredActions.IgnitionKey) > 0.7);
            Assert.Equal(IgnitionState.Ignite, ignition.State);
            // Releasing from Ignite returns to On, not Off.
            Key(KeyCode.I, false, 3);
            Assert.Equal(IgnitionState.On, ignition.State);

            // A short press from On turns the key back Off.
            Key(KeyCode.I, true, 2);
            Key(KeyCode.I, false, 3);
            Assert.Equal(IgnitionState.Off, ignition.State);
        }

        // A start with a gear engaged, by the held ignition key or by K twice: the key turns on, then to ignite, and the
        // infraction is reported once a start.
        [Fact]
        public void OneStartWithAGearEngagedIsOneKeySequenceAndOneInfraction()
        {
            // The infractions installer is passed as the extra installer so that InfractionService
            // can be resolved.
            var (scene, vehicle) = Start(null, Installer<InfractionsInstaller>());
            var keys = new System.Collections.Generic.List<IgnitionState>();
            vehicle.Dynamics.GetInteriorComponent<IIgnitionController>().OnStatusChanged += keys.Add;
            var infractions = new System.Collections.Generic.List<int>();
            // Records only the count carried by infraction id 10, which must grow by one per
            // start.
            scene.Resolve<TellaDor.Services.Infraction.InfractionService>().SubscribeAnyInfraction(e => { if (e.Id == 10) infractions.Add(e.Count); });
            // Gear 1 is written into the gearbox channel before any key input, so every start here
            // happens with a gear engaged.
            vehicle.GetComponentInVehicle<VehiclePhysics.VehicleBase>().data.Set(VehiclePhysics.Channel.Vehicle, VehiclePhysics.VehicleData.GearboxGear, 1);

            Key(KeyCode.I, true, 40);
            Key(KeyCode.I, false, 3);
            Assert.Equal(new[] { IgnitionState.On, IgnitionState.Ignite, IgnitionState.On }, keys);
            Assert.Equal(new[] { 1 }, infractions);
            // Turns the key Off and clears the list, so only the K sequence is compared next.
            Key(KeyCode.I, true, 2);
            Key(KeyCode.I, false, 3);
            keys.Clear();
            // Two one-frame K presses move the key Off to On to Ignite. The infraction count
            // reaches 2, so this path reports the same infraction as the held key.
            for (int i = 0; i < 2; i++) { Key(KeyCode.K, true); Key(KeyCode.K, false); }
            Assert.Equal(new[] { IgnitionState.On, IgnitionState.Ignite }, keys);
            Assert.Equal(new[] { 1, 2 }, infractions);
        }

        [Fact]
        public void DebugPanelTogglesDrawnAndForcesChosenButtons()
        {
            // With this config entry set, Siren reads pressed though no device presses it. The
            // panel starts hidden with nothing drawn.
            var (scene, _) = Start(BackboneScene.ConfigWith("InputDebug_AlwaysTrue", "397"));
            var input = scene.Resolve<IInputService>();
            var panel = UnityEngine.Object.FindObjectOfType<InputRuntimeDebug>();
            EngineLoop.Step();
            Assert.True(input.GetButton(RewiredActions.Siren));
            Assert.False(panel.drawInputDebug);
            Assert.Empty(GUI.Drawn);

            // One frame of F12 turns the panel on. The first seven labels are the axis header, the
            // set-mode line, a separator and four axis values with two decimals.
            Key(KeyCode.F12, true);
            Assert.True(panel.drawInputDebug);
            var drawn = GUI.Drawn.ToList();
            Assert.Equal(new[] { "[Axis]", "Use Set Mode: False", "<>", "Throttle: 0.00", "Steer: 0.00", "Brake: 0.00", "ZoomCameraY: 0.00" }, drawn.Take(7));
            Assert.Contains("Siren: True", drawn);
            Assert.Contains("[Buttons]", drawn);
            // F12 must be released before the next press toggles the panel off. GUI.Drawn is empty
            // once it is hidden.
            Key(KeyCode.F12, false);
            Key(KeyCode.F12, true);
            Assert.False(panel.drawInputDebug);
            Assert.Empty(GUI.Drawn);
        }

        [Fact]
        public void ControllerFinderKeepsACheckerOnTrackedControllersMergingLeftAndRight()
        {
            var rig = new GameObject("Controllers");
            GameObject Child(string name, Transform parent) { var g = new GameObject(name); g.transform.SetParent(parent, false); return g; }
            var left = Child("Left", rig.transform);
            var model = Child("Model", left.transform);
            var right = Child("Right", rig.transform);
            // ControllerFinder is added by its type name from the Program assembly. Only Left has
            // a Model child.
            rig.AddComponent(Type.GetType("ControllerFinder, Program"));
            // After the first 0.2 s step there is no checker yet. After the second, Left has one
            // while Right, which has no model, does not.
            EngineLoop.Step(0.2f);
            Assert.Null(left.GetComponent<ControllerChecker>());
            EngineLoop.Step(0.2f);
            var checker = left.GetComponent<ControllerChecker>();
            Assert.NotNull(checker);
            Assert.Null(right.GetComponent<ControllerChecker>());

            // Left presses A and right presses Axis1. The single checker on Left reports the
            // trigger, A or X and its down edge, so both devices feed it.
            var l = SteamVR_Controller.Connect(SteamVR_Controller.DeviceRelation.Leftmost);
            var r = SteamVR_Controller.Connect(SteamVR_Controller.DeviceRelation.Rightmost);
            l.SetPress(EVRButtonId.k_EButton_A, true);
            r.SetPress(EVRButtonId.k_EButton_Axis1, true);
            EngineLoop.Step();
            Assert.True(checker.triggerPressed && checker.AorXPressed && checker.AorXPressedDown);
            Assert.False(checker.touchpadPressed || checker.appmenuPressed || checker.BorYPressed);
            // Adding right Axis0 sets touchpad and B or Y. A or X stays held, but its down flag
            // clears because the press is no longer new.
            r.SetPress(EVRButtonId.k_EButton_Axis0, true);
            EngineLoop.Step();
            Assert.True(checker.AorXPressed && checker.touchpadPressed && checker.BorYPressed);
            Assert.False(checker.AorXPressedDown);

            // Destroying the Model and stepping a further 0.3 s removes the checker from Left.
            UnityEngine.Object.Destroy(model);
            EngineLoop.Step();
            EngineLoop.Step(0.3f);
            Assert.Null(left.GetComponent<ControllerChecker>());
        }
        [Fact]
        public void FreeCameraFliesAlongItsViewCyclesSpeedAndSwitchesTo2D()
        {
            // Only the input installer is global, the fly camera installer is the scene's, and no
            // vehicle is spawned.
            var scene = BackboneScene.Start(null, new MonoInstaller[] { Installer<InputInstaller>() }, Installer<FlyCameraInstaller>());
            var menu = scene.Resolve<TellaDor.Services.TMRuntimeMenu>();
            var fsm = new GameObject("camera").AddComponent<PlayMakerFSM>();
            // The 3D state holds the fly action, whose To2D event is the TO_2D transition into the
            // Held state.
            fsm.AddState("3D", new Fly3DCameraAction { To2DStateEvent = FsmEvent.GetFsmEvent("TO_2D") });
            fsm.AddState("2D", new Held());
            fsm.AddTransition("3D", "TO_2D", "2D");
            EngineLoop.Step();
            var cam = fsm.transform;
            // After the first step the pitch is 45 x (1 - 4 x 0.02) = 45 x 0.92 = 41.4 degrees.
            Assert.Equal(45f * (1 - 4f * 0.02f), cam.eulerAngles.x, 3);

            // Ten frames of W move the camera forward and down along the pitched view (z above
            // 0.5, y below 0) and lower the pitch below 45.
            Key(KeyCode.W, true, 10);
            Assert.True(cam.position.z > 0.5f && cam.position.y < 0f);
            Assert.True(cam.eulerAngles.x < 45f);
            Key(KeyCode.W, false);
            // Mouse look with the right button held: 50 px right a frame for 10 frames turns the view 10 x 5 x 0.25 degrees.
            Input.mousePosition += new Vector3(50, 0, 0);
            // Moving the mouse without the right button held leaves the yaw at 0.
            EngineLoop.Step();
            Assert.Equal(0f, cam.eulerAngles.y, 3);
            Input.SetKey(KeyCode.Mouse1, true);
            for (int i = 0; i < 10; i++) { Input.mousePosition += new Vector3(50, 0, 0); EngineLoop.Step(); }
            // Two more seconds of loop let the turn settle, checked to one decimal.
            EngineLoop.Run(2f);
            Assert.Equal(12.5f, cam.eulerAngles.y, 1);
            // Each C press advances the speed label x2, x4, x8 and wraps to x1 on the fourth.
            for (int i = 0; i < 4; i++) { Key(KeyCode.C, true); Assert.Equal(new[] { "x2", "x4", "x8", "x1" }[i], menu.cameraSpeedLabel); Key(KeyCode.C, false); }

            // The default-camera button moves the camera toward the set default over time. After
            // four seconds y is 100 to the nearest unit.
            menu.defaultCameraPosition = new Vector3(0, 100, 0);
            menu.OnCameraToDefaultButton();
            EngineLoop.Run(4f);
            Assert.Equal(100f, cam.position.y, 0);
            // Firing Camera2DModeSignal switches the FSM to 2D with no engine step in between.
            scene.Resolve<SignalBus>().Fire<Camera2DModeSignal>();
            Assert.Equal("2D", fsm.ActiveStateName);
        }
    }
}
