/*
 * Exercises the output service end to end: each test resets the scene, the Babel board and the
 * 3-DOF driver, boots a scene from config strings with the output installer, lets the engine run,
 * then checks what the calls reached on the device, the board and the Babel signals. The Start
 * helpers keep the log and the resolved orchestrator in fields, so assertions on the loader's
 * Ready or Failed lists or on logged text come after a Start call. The monitor and dashboard tests
 * skip Start and drive the debug windows through drawn and pressed GUI text.
 */
using System.Collections.Generic;
using System.Linq;
using FENVENIA.PerformanceDebugger.Windows;
using TellaDor.Services;
using UnityEngine;
using Xunit;
using Zenject;

namespace Program.Tests
{
    // The program's project context with its output installer, over the 3-DOF driver and Babel board stand-ins.
    public class PlatformTests
    {
        /// <summary>
        /// Every Start call adds another handler to the application log and none is removed, so
        /// messages from all Start calls in one test collect here.
        /// </summary>
        readonly List<string> log = new List<string>();
        GlobalOrchestrator global;

        /// <summary>
        /// Device start code 2 with one command before ready is what every test uses unless it is
        /// checking a platform failure.
        /// </summary>
        IOutputService Start(params string[] config) => Start(2, 1, config);

        // deviceStartCode and commandsUntilReady set up the 3-DOF driver stand-in.
        IOutputService Start(int deviceStartCode, int commandsUntilReady, params string[] config)
        {
            // The resets and the handler close come before the scene starts, so a second Start in
            // the same test begins with zeroed command counts.
            BackboneScene.Reset();
            BabelBoard.Reset();
            JALTALOR3DOFDevice.Reset(deviceStartCode, commandsUntilReady);
            JALTALOR3DOFHandler.Close3DOF();
            Application.logMessageReceived += (m, s, t) => log.Add(m);
            var scene = BackboneScene.Start(BackboneScene.ConfigWith(config), Output(), new MonoInstaller[0]);
            // Half a second of engine time lets the load steps run before the orchestrator and
            // output service are resolved; the failure test reads Failed straight after this.
            EngineLoop.Run(0.5f);
            global = scene.Resolve<GlobalOrchestrator>();
            return scene.Resolve<IOutputService>();
        }

        /// <summary>
        /// Each call makes a new GameObject carrying its own OutputInstaller, so every scene gets a
        /// fresh installer component.
        /// </summary>
        static MonoInstaller[] Output() => new MonoInstaller[] { new GameObject("Output").AddComponent<OutputInstaller>() };

        /// <summary>
        /// Rounds each actual value to three decimals before an exact compare: 0.74996 becomes 0.75
        /// and matches 0.75, while 0.7494 becomes 0.749 and fails.
        /// </summary>
        static void Near(float[] expected, float[] actual) => Assert.Equal(expected, actual.Select(v => (float)System.Math.Round(v, 3)).ToArray());

        [Fact]
        public void OutputServiceStartsPlatformAndBabelAndForwardsTheFeel()
        {
            // Hardware 1 with platform 3DOF yields OutputService itself, listed as ready, with the
            // Babel board opened during start.
            var output = Start("Output_Hardware", "1", "Output_Platform", "3DOF");
            Assert.IsType<OutputService>(output);
            Assert.Contains(output, global.Loader.Ready);
            Assert.True(BabelBoard.Open);
            output.SetPlatformRotation(new Vector3(0.5f, 0.3f, -1f));
            output.SetPlatformAcceleration(new Vector3(0, 0, 1));
            Near(new[] { 0f, 0.75f, 0f, 0.5f, 0.5f }, JALTALOR3DOFDevice.Motion);
            output.RumbleOnRoughTerrain(0.4f);
            // Rough terrain selects rumble mode 3 and passes the intensity 0.4 through unchanged.
            Assert.Equal((3, 0.4f), (JALTALOR3DOFDevice.Rumble, JALTALOR3DOFDevice.RumbleIntensity));
            output.RumbleBrakePedal(0.6f);
            output.RumbleOnSmoothTerrain(0);
            // After smooth terrain at 0 the rumble reads -1, the same value expected after stall,
            // scene reset and StopRumbling, and the brake vibration axis reads 0.
            Assert.Equal((-1, 0f), (JALTALOR3DOFDevice.Rumble, BabelInput.GetAxisValue(BabelSignal.BrakeVibration)));
            output.RumbleOnStallSituation();
            Assert.Equal(-1, JALTALOR3DOFDevice.Rumble);
            output.LockGearbox(true);
            output.LockSteering(true);
            // Locking the gearbox raises the GearLock button; locking the steering sets the
            // force-feedback lock flag to 1.
            Assert.Equal((true, 1), (BabelInput.GetButtonValue(BabelSignal.GearLock), BabelBoard.FfbLock));
            output.WriteValue(BabelSignal.SessionInfo, "Ana");
            Assert.Equal("Ana", BabelInput.GetValueChar(BabelSignal.SessionInfo));
            output.RumbleOnIgnitionSituation(0.8f);
            // The platform service comes from the project container, so it outlives the scene
            // reset below.
            var platform = ProjectContext.Instance.Container.Resolve<IPlatformService>();
            Assert.True(platform.IsPlatfomInitialized());
            // Resetting the scene recentres motion and stops rumble, but the platform stays
            // initialized until StopPlatform is called.
            BackboneScene.Reset();
            Near(new[] { 0.5f, 0.5f, 0.5f, 0.5f, 0.5f }, JALTALOR3DOFDevice.Motion);
            Assert.Equal(-1, JALTALOR3DOFDevice.Rumble);
            platform.StopPlatform();
            Assert.False(platform.IsPlatfomInitialized());
        }

        [Fact]
        public void OutputServiceClosesBabelAndReloadsItsConfigAfterASecond()
        {
            var output = Start("Output_Hardware", "1", "Output_Platform", "3DOF");
            // Module index 8 is rejected even with the board open.
            Assert.False(output.ChangeBabelModuleParameter(8, 1));
            // The board closes at once; loading the config with module parameter 2 waits about a
            // second.
            output.CloseBabelAndReloadConfig("default", 2);
            Assert.False(BabelBoard.Open);
            // At 0.9 s nothing is loaded yet; the further 0.2 s passes the one-second mark, and
            // the config name and the parameter in slot 0 appear.
            EngineLoop.Run(0.9f);
            Assert.Null(BabelBoard.Config);
            EngineLoop.Run(0.2f);
            Assert.Equal(("default", 2), (BabelBoard.Config, BabelBoard.ModuleParameters[0]));
            // An unknown config name fails on the delayed reload and is reported only through the
            // log.
            output.CloseBabelAndReloadConfig("missing");
            EngineLoop.Run(1.1f);
            Assert.Contains("Babel Error. Config file can't be reloaded", log);
            // A direct reload after that failure also returns false.
            Assert.False(output.ReloadBabelConfig("other"));
        }

        [Fact]
        public void WithoutHardwareTheFakeOutputIsReadyAndTouchesNothing()
        {
            // Hardware 0 picks FakeOutputService, which still counts as ready so loading is not
            // held up.
            var output = Start("Output_Hardware", "0");
            Assert.IsType<FakeOutputService>(output);
            Assert.Contains(output, global.Loader.Ready);
            output.SetPlatformAcceleration(Vector3.one);
            output.LockGearbox(true);
            Assert.False(output.ReloadBabelConfig("default"));
            // Neither the driver nor the board saw any traffic from the calls above.
            Assert.Equal((0, 0, false), (JALTALOR3DOFDevice.Commands, JALTALOR3DOFDevice.MotionUpdates, BabelBoard.Open));
        }

        [Fact]
        public void PlatformStartErrorOrTenUnansweredStartCommandsReportCode41Subcode1()
        {
            // Start code -3 fails the output at once: error 41 severity 1 is logged and no start
            // command is sent.
            var output = Start(-3, 1, "Output_Hardware", "1", "Output_Platform", "3DOF");
            Assert.Contains(output, global.Loader.Failed);
            Assert.Contains(log, m => m.Contains("(error 41, severity 1): Platform Failed"));
            Assert.Equal(0, JALTALOR3DOFDevice.Commands);
            // With commandsUntilReady -1 the output fails after exactly ten start commands, the
            // last carrying value 1.
            output = Start(2, -1, "Output_Hardware", "1", "Output_Platform", "3DOF");
            Assert.Contains(output, global.Loader.Failed);
            Assert.Equal((10, 1), (JALTALOR3DOFDevice.Commands, JALTALOR3DOFDevice.LastCommand));
        }

        [Fact]
        public void WithoutBabelBoardOutputFailsAndDropsSignalWrites()
        {
            // Built by hand with a disconnected board and no engine run, so the Babel failure with
            // severity 3 is logged during BackboneScene.Start itself.
            BackboneScene.Reset();
            BabelBoard.Reset(connected: false);
            Application.logMessageReceived += (m, s, t) => log.Add(m);
            var scene = BackboneScene.Start(BackboneScene.ConfigWith("Output_Hardware", "1", "Output_Platform", "None"), Output(), new MonoInstaller[0]);
            var output = scene.Resolve<IOutputService>();
            Assert.Contains(log, m => m.Contains("(error 41, severity 3): Babel Failed"));
            // With the board failed, writes are dropped: the wheel vibration axis stays 0 and
            // parameter changes return false.
            output.WriteValue(BabelSignal.WheelVibration, 1);
            Assert.Equal(0, BabelInput.GetAxisValue(BabelSignal.WheelVibration));
            Assert.False(output.ChangeBabelModuleParameter(0, 1));
        }

        [Fact]
        public void SimesBikePlatformDrivesTheMotorcycleRigOverBabel()
        {
            // SimesBike sends everything over Babel: start sets rig command 1, and motion and
            // rumble land in the rig fields.
            var output = Start("Output_Hardware", "1", "Output_Platform", "SimesBike");
            Assert.Contains(output, global.Loader.Ready);
            Assert.Equal(1, BabelBoard.RigCommand);
            output.SetPlatformRotation(new Vector3(1f, 0, 0.7f));
            output.SetPlatformAcceleration(new Vector3(0.9f, 0.9f, 0.5f));
            Near(new[] { 0f, 0.5f, 0.75f, 0.5f, 0.5f }, BabelBoard.RigMotion);
            output.RumbleOnIgnitionSituation(0.7f);
            Assert.Equal((1, 0.7f), (BabelBoard.RigRumble, BabelBoard.RigRumbleIntensity));
            output.StopRumbling();
            // StopRumbling sets rig rumble to -1, and the 3-DOF driver received no commands at any
            // point.
            Assert.Equal((-1, 0), (BabelBoard.RigRumble, JALTALOR3DOFDevice.Commands));
        }

        [Fact]
        public void ForceFeedbackServiceDrivesTheWheelPedalsAndGearLock()
        {
            var output = Start("Output_Hardware", "1", "Output_Platform", "None");
            Assert.Contains(output, global.Loader.Ready);
            // Starting the feel output marks force feedback active and the vehicle started, with
            // the lock cleared.
            output.StartFeelingOutput();
            Assert.Equal((1, 0, 1), (BabelBoard.FfbActive, BabelBoard.FfbLock, BabelBoard.FfbVehicleStarted));
            output.SetDefaultFeeling();
            output.UpdateSelfAligningTorque(0.3f);
            // Wheel, road and dynamic arrays joined give ten values; only the 0.3 comes from the
            // torque, the rest are the default feeling.
            Assert.Equal(new[] { 0.5f, 0.5f, 0.5f, 0.5f, 0f, 0.3f, 0f, 0f, 0f, 0f }, BabelBoard.FfbWheel.Concat(BabelBoard.FfbRoad).Concat(BabelBoard.FfbDynamic).ToArray());
            output.SetWheelVibration(0.25f);
            output.LockGearbox(false);
            Assert.Equal((0.25f, false), (BabelInput.GetAxisValue(BabelSignal.WheelVibration), BabelInput.GetButtonValue(BabelSignal.GearLock)));
            BabelInput.CloseBabel();
            output.UpdateFBBDynamic(1, 1, 1, 1, 1);
            // With Babel closed, UpdateFBBDynamic no longer reaches the board: dynamic slot 0
            // keeps the 0.3 torque set above.
            Assert.Equal(0.3f, BabelBoard.FfbDynamic[0]);
        }

        [Fact]
        public void BabelMonitorsShowSignalsAndStatusAndDriveTheBoard()
        {
            BackboneScene.Reset();
            BabelBoard.Reset();
            // Set before any monitor exists, so the printer's first frame already lists GearLock
            // as 1.
            BabelInput.SetButtonValue(BabelSignal.GearLock, 1);
            var printer = new GameObject("Printer").AddComponent<BabelPrinter>();
            EngineLoop.Step();
            Assert.Contains("Babel Status: False", GUILayout.Drawn);
            Assert.Contains("GearLock: 1", GUILayout.Drawn);
            GUILayout.Press("Enable Babel");
            // The status switches to True only after a second step.
            EngineLoop.Step();
            EngineLoop.Step();
            Assert.Contains("Babel Status: True", GUILayout.Drawn);
            // Disabling the printer closes the board it opened.
            printer.enabled = false;
            Assert.False(BabelBoard.Open);
            var window = new GameObject("Window").AddComponent<BabelWindow>();
            // On the closed board the window shows status False and the GearLock axis at 0.
            EngineLoop.Step();
            Assert.Contains("Babel Status: False", GUILayout.Drawn);
            Assert.Contains("Axis: 0", GUILayout.Drawn);
            GUILayout.Press("Init Babel");
            GUILayout.Press("GearLock");
            EngineLoop.Step();
            EngineLoop.Step();
            Assert.True(BabelBoard.Open);
            // The last three drawn entries are the GearLock button, its axis at 1 and its button
            // state True.
            Assert.Equal(new[] { "GearLock", "Axis: 1", "Button: True" }, GUILayout.Drawn.Skip(GUILayout.Drawn.Count - 3));
            GUILayout.Press("Close Babel");
            EngineLoop.Step();
            Assert.False(BabelBoard.Open);
        }

        [Fact]
        public void BabelDashboardsWindowReloadsTheConfigAndSetsAModuleParameter()
        {
            BackboneScene.Reset();
            BabelBoard.Reset();
            new GameObject("Closed").AddComponent<BabelDashboardsDebugWindow>();
            EngineLoop.Step();
            // Without an initialised Babel the window draws only a not-found notice.
            Assert.Contains("Babel Not Found", GUILayout.Drawn);
            BackboneScene.Reset();
            BabelInput.InitBabel();
            new GameObject("Dashboards").AddComponent<BabelDashboardsDebugWindow>();
            // Field 0 holds the config name, field 1 the module index and field 2 the value; an
            // unknown name ends in Reloading Error.
            GUILayout.Type(0, "nope");
            GUILayout.Press("Reload Babel Config");
            EngineLoop.Step();
            Assert.Equal("Reloading Error", GUILayout.Drawn.Last());
            GUILayout.Type(0, "default");
            GUILayout.Type(1, "5");
            GUILayout.Type(2, "12");
            GUILayout.Press("Reload Babel Config");
            // Both presses act in the same step: config default loads and module 5 is set to 12.
            GUILayout.Press("Set Module Parameter");
            EngineLoop.Step();
            Assert.Equal(("default", 12), (BabelBoard.Config, BabelBoard.ModuleParameters[5]));
            Assert.Equal("parameter modified successfully", GUILayout.Drawn.Last());
            // A non-numeric index is refused and Wrong Parameters is drawn.
            GUILayout.Type(1, "x");
            GUILayout.Press("Set Module Parameter");
            EngineLoop.Step();
            Assert.Equal("Wrong Parameters", GUILayout.Drawn.Last());
            // A six-digit index is drawn back as <123>, five entries from the end, and the change
            // reports an error.
            GUILayout.Type(1, "123456");
            GUILayout.Press("Set Module Parameter");
            EngineLoop.Step();
            Assert.Equal(("<123>", "parameter modification error"), (GUILayout.Drawn[GUILayout.Drawn.Count - 5], GUILayout.Drawn.Last()));
        }
    }
}
