/*
 * Tests for the vehicle service, trailers, spawning, telemetry, replay, the instructor link and
 * the vehicle physics helper components, run in a simulated Unity engine loop. Each test builds
 * its objects, pushes values into vehicle data, input or transforms, advances EngineLoop by a step
 * or by a span of time, and asserts what the components derived. The constructor and Dispose reset
 * the static engine loop, project context, network server and simulator mode, so no test inherits
 * another's scene, bindings or mode. Scene tests go through StartScene or BackboneScene, and the
 * physics helper tests go through VpVehicle.
 */
using System;
using System.IO;
using System.Linq;
using EdyCommonTools;
using TellaDor;
using TellaDor.Cargo;
using TellaDor.Configuration;
using TellaDor.Services;
using TellaDor.Services.Telemetry;
using TellaDor.SimulatorModes;
using UnityEngine;
using VehicleDynamics;
using VehiclePhysics;
using Xunit;
using Zenject;

namespace Program.Tests
{
    public class VehicleTests : IDisposable
    {
        /// <summary>
        /// Each test begins from a fresh engine loop in Simulation mode, because the telemetry and
        /// instructor tests change the mode.
        /// </summary>
        public VehicleTests()
        {
            EngineLoop.Reset();
            SimMode.Current = SimulatorMode.Simulation;
        }

        /// <summary>
        /// Clears the shared static contexts and the network server that the scene and instructor
        /// tests create, and restores Simulation mode.
        /// </summary>
        public void Dispose()
        {
            ProjectContext.Reset();
            UnityEngine.Networking.NetworkServer.Reset();
            SimMode.Current = SimulatorMode.Simulation;
        }

        /// <summary>
        /// Installers are MonoBehaviours, so each one gets its own GameObject named after the
        /// installer type.
        /// </summary>
        static T Installer<T>() where T : MonoInstaller => new GameObject(typeof(T).Name).AddComponent<T>();

        /// <summary>
        /// Builds an exercise whose only set parameter is VEHICLE_TYPE, which tells the vehicle
        /// service which vehicle to spawn.
        /// </summary>
        static IExerciseConfiguration Exercise(string vehicle)
        {
            var exercise = ScriptableObject.CreateInstance<ExerciseConfiguration>();
            exercise.Parameters["VEHICLE_TYPE"] = vehicle;
            return exercise;
        }

        // The vehicle's scene as the program joins it: project context (database, global telemetry), scene context
        // (vehicle, telemetry), then the scene services initialized with the exercise.
        static (SceneContext scene, IVehicleService vehicles) StartScene(string vehicle, bool telemetry = false)
        {
            // The project context is created before the scene context, matching the join order
            // described above.
            ProjectContext.Create(Installer<GlobalServicesInstaller>(), Installer<VehicleGlobalInstaller>());
            // With telemetry on, the TelemetryInstaller comes after the VehicleInstaller.
            // Otherwise only the vehicle is installed.
            var installers = telemetry ? new IInstaller[] { Installer<VehicleInstaller>(), Installer<TelemetryInstaller>() } : new IInstaller[] { Installer<VehicleInstaller>() };
            var scene = SceneContext.Create(installers).Run();
            var service = scene.Resolve<IVehicleService>();
            // The service is initialized at once, so every caller gets a scene that already holds
            // the exercise vehicle.
            service.InitializeInScene(Exercise(vehicle));
            return (scene, service);
        }

        /// <summary>
        /// Builds a bare VP vehicle controller, optionally with the given number of wheel-collider
        /// children.
        /// </summary>
        static VPVehicleController VpVehicle(int wheels = 0)
        {
            var go = new GameObject("vp");
            // The object stays inactive while wheels and the controller are added, because Unity
            // delays Awake and OnEnable on inactive objects. The controller therefore only starts
            // once its wheel children exist.
            go.SetActive(false);
            for (int i = 0; i < wheels; i++)
            {
                var w = new GameObject("w" + i);
                w.transform.SetParent(go.transform, false);
                w.AddComponent<VPWheelCollider>();
            }
            var vp = go.AddComponent<VPVehicleController>();
            // Activating now runs the controller's start-up with all wheels in place.
            go.SetActive(true);
            return vp;
        }

        [Fact]
        public void VehicleServiceSpawnsTheExerciseVehicleWithLiveParts()
        {
            var (_, service) = StartScene("FORKLIFT");
            bool ready = false;
            // Finalizing first means the subscription below starts from a service that is not
            // ready, so the ready callback can only come from the second InitializeInScene.
            service.FinalizeInScene();
            service.SubscribeVehicleReady(() => ready = true);
            // Subscribing alone does not raise the ready callback.
            Assert.False(ready);
            service.InitializeInScene(Exercise("FORKLIFT"));
            Assert.True(service.IsServiceReady && ready);
            Assert.Equal("Forklift", service.StaticInfo.Name);
            var vehicle = service.MainVehicle;
            var data = vehicle.GetComponentInVehicle<VehicleBase>().data;
            var lifter = vehicle.Dynamics.GetInteriorComponent<ILifter>();
            var ignition = vehicle.Dynamics.GetInteriorComponent<IIgnitionController>();
            IgnitionState? seen = null;
            ignition.OnStatusChanged += s => seen = s;
            // A forklift has no excavator part, and its engine is off before any data is set.
            Assert.Null(vehicle.Dynamics.GetInteriorComponent<IExcavator>());
            Assert.False(vehicle.Dynamics.GetInteriorComponent<IEngine>().IsWorking());

            // Each input is set before a single step: a 1.5 fork height, 2 m/s backwards, engine
            // state on, gearbox in D, throttle, key position 2 and half load.
            vehicle.Model3D.transform.Find("Forks").localPosition = new Vector3(0, 1.5f, 0);
            vehicle.Model3D.GetComponent<Rigidbody>().velocity = vehicle.Model3D.transform.forward * -2f;
            data.Set(Channel.Vehicle, VehicleData.EngineState, 1);
            data.Set(Channel.Vehicle, VehicleData.GearboxMode, (int)Gearbox.AutomaticGear.D);
            data.Set(Channel.Input, InputData.Throttle, 5000);
            data.Set(Channel.Input, InputData.Key, 2);
            vehicle.Dynamics.GetInteriorComponent<ICargo>().SetLoadPercentage(0.5f);
            EngineLoop.Step();

            // After one step, the lifter's normalized value is 1.5 / 4.5, so the test expects a
            // full lift range of 4.5 here.
            Assert.Equal(1.5f, lifter.LiftValue, 3);
            Assert.Equal(1.5f / 4.5f, lifter.NormalizedLiftValue, 3);
            Assert.Equal(1250f, lifter.MassLoaded);
            // 2 m/s backwards times 3.6 gives -7.2 km/h. The sign shows that reverse motion reads
            // as negative speed.
            Assert.Equal(-7.2f, vehicle.Dynamics.VehicleRigidbody.SpeedInKilometersPerHour(), 3);
            Assert.True(vehicle.Dynamics.GetInteriorComponent<IEngine>().IsWorking());
            Assert.True(vehicle.Dynamics.GetInteriorComponent<IGearbox>().IsAutomatic());
            Assert.Equal(GearboxAutomaticGear.D, vehicle.Dynamics.GetInteriorComponent<IGearbox>().GetAutomaticMode());
            // The test expects a throttle value of 5000 in the integer input data to read as 0.5.
            Assert.Equal(0.5f, vehicle.Dynamics.GetInteriorComponent<IVehicleInput>().Throttle());
            // Key position 2 raises the ignition's status event with Ignite.
            Assert.Equal(IgnitionState.Ignite, seen);
            Assert.True(vehicle.PerceptionController.IsRoofed);
        }

        [Fact]
        public void TrailersSpawnBehindAndAnUnknownVehicleFails()
        {
            var (scene, service) = StartScene("TRUCK_TRAILER");
            // One trailer is spawned, and it becomes the last vehicle, so Count is the main
            // vehicle plus one.
            Assert.Single(service.Trailers);
            Assert.Same(service.Trailers[0], service.LastVehicle);
            Assert.Equal(2, service.Count());
            // The trailer sits 3.25 + 0.5 + 6.8 = 10.55 units behind the main vehicle on z.
            Assert.Equal(-(3.25f + 0.5f + 6.8f), service.LastVehicle.Dynamics.VehicleTransform.Position.z - service.MainVehicle.Dynamics.VehicleTransform.Position.z, 3);
            Assert.NotNull(service.LastVehicle.Dynamics.GetInteriorComponent<ICargo>());

            // A second service is built by hand and injected from the scene container so that its
            // failure path can be observed on its own.
            var failing = new TellaDor.Vehicles.VehicleService();
            string error = null;
            failing.OnServiceFailed += (s, code, severity, message) => error = message;
            scene.Container.Inject(failing);
            // An exercise naming an unknown vehicle raises OnServiceFailed with a message that
            // contains the name, and leaves the service not ready.
            failing.InitializeInScene(Exercise("NOPE"));
            Assert.Contains("NOPE", error);
            Assert.False(failing.IsServiceReady);
        }

        [Fact]
        public void FilteredSignalEdgeFiresAfterItsRiseTimeAndFallsAfterItsFallTime()
        {
            // Rise time 0.1 s and fall time 0.2 s, with each frame stepping 0.05 s.
            var edge = new FilteredSignalEdge(0.1f, 0.2f);
            int highs = 0;
            edge.OnHigh += () => highs++;
            bool low = false;
            void Frame(bool raw) { EngineLoop.Step(0.05f); edge.Update(raw); low |= edge.LowPulse; }
            // One high frame gives 0.05 s, which is under the rise time, so there is no pulse yet.
            Frame(true); Assert.Equal(0, highs);
            // The second high frame reaches 0.1 s, so HighPulse and OnHigh fire once.
            Frame(true); Assert.True(edge.HighPulse); Assert.Equal(1, highs);
            // HighPulse lasts a single frame while the signal stays high.
            Frame(true); Assert.False(edge.HighPulse);
            // The lone high frame between the lows restarts the fall timer, so the three lows that
            // follow add up to only 0.15 s.
            Frame(false); Frame(true); Frame(false); Frame(false); Frame(false);
            Assert.False(low);
            // The fourth low frame reaches 0.2 s, so LowPulse fires and OnHigh stays at one,
            // because the short high blip never counted as a rise.
            Frame(false);
            Assert.True(edge.LowPulse && !edge.RawSignal);
            Assert.Equal(1, highs);
        }

        [Fact]
        public void SpawnPointsRespawnPhysicsSafeAndTheSpawnerRespawnsTheVehicle()
        {
            var target = new GameObject("target");
            var rb = target.AddComponent<Rigidbody>();
            var points = new GameObject("points").AddComponent<SpawnPoints>();
            points.target = target.transform;
            // p0 stays at the origin and p1 is placed at (10,0,0), so the hotkey below can be
            // checked against p1's position.
            new GameObject("p0").transform.SetParent(points.transform, false);
            var p1 = new GameObject("p1").transform;
            p1.SetParent(points.transform, false);
            p1.position = new Vector3(10, 0, 0);
            // The first step lets SpawnPoints start before any keys are held.
            EngineLoop.Step();
            // Left Alt with 2 selects the second point, p1.
            Input.SetKey(KeyCode.LeftAlt, true);
            Input.SetKey(KeyCode.Alpha2, true);
            EngineLoop.Step();
            // A respawn takes three steps: the body is made kinematic, then moved to the point,
            // then released. Moving it while kinematic keeps the physics from acting on the jump.
            Assert.True(rb.isKinematic);
            EngineLoop.Step();
            Assert.Equal(new Vector3(10, 0, 0), rb.position);
            EngineLoop.Step();
            Assert.False(rb.isKinematic);

            // The instancer clones its prefab at its own position on the next step. Unity names
            // the clone "prefab(Clone)".
            var instancer = new GameObject("instancer").AddComponent<VehicleInstancer>();
            instancer.transform.position = new Vector3(1, 2, 3);
            instancer.vehiclePrefab = new GameObject("prefab");
            EngineLoop.Step();
            Assert.Equal(new Vector3(1, 2, 3), GameObject.Find("prefab(Clone)").transform.position);

            var (scene, service) = StartScene("BUS");
            int completed = 0;
            service.OnCompletedSpawn += () => completed++;
            // The spawner request is handled over several steps. The service reports IsSpawning
            // after one step and has finished after two more.
            scene.Resolve<IVehicleSpawnerService>().RequestSpawnAt(new Vector3(5, 0, 5), Quaternion.Euler(0, 90, 0));
            EngineLoop.Step();
            Assert.True(service.IsSpawning);
            EngineLoop.Step(); EngineLoop.Step();
            Assert.False(service.IsSpawning);
            // OnCompletedSpawn fires once for the single request, and the main vehicle ends at the
            // requested position.
            Assert.Equal(1, completed);
            Assert.Equal(new Vector3(5, 0, 5), service.MainVehicle.Dynamics.VehicleTransform.Position);
        }

        [Fact]
        public void TelemetryInstallerBindsByModeAndTheLiveServiceReadsTheVehicle()
        {
            var (scene, service) = StartScene("DUMPER", telemetry: true);
            var telemetry = scene.Resolve<ITelemetryService>();
            // In Simulation mode the installer binds the live TelemetryService, which becomes the
            // global service's Current once it is initialized.
            Assert.IsType<TelemetryService>(telemetry);
            telemetry.InitializeInScene(null);
            Assert.True(telemetry.IsServiceReady);
            Assert.Same(telemetry, ProjectContext.Instance.Container.Resolve<IGlobalTelemetryService>().Current);
            // Telemetry reads live values: gearbox gear 3 gives GearShift 3, and a 25 degree dump
            // body rotation gives DumpPosition 0.5.
            service.MainVehicle.GetComponentInVehicle<VehicleBase>().data.Set(Channel.Vehicle, VehicleData.GearboxGear, 3);
            service.MainVehicle.Model3D.transform.Find("DumpBody").localRotation = Quaternion.Euler(25, 0, 0);
            Assert.Equal(3f, telemetry.GetValue(TelemetryId.GearShift));
            Assert.Equal(0.5f, telemetry.GetValue(TelemetryId.DumpPosition), 3);
            // A dumper has no forklift value, so TryGetValue returns false and the out value is
            // -1.
            Assert.False(telemetry.TryGetValue(TelemetryId.Forklift, out float none));
            Assert.Equal(-1f, none);

            // Resets the static state so that the same installer can be bound again in Instructor
            // mode.
            EngineLoop.Reset();
            ProjectContext.Reset();
            SimMode.Current = SimulatorMode.Instructor;
            // Instructor mode binds PITelemetryService.
            Assert.IsType<PITelemetryService>(SceneContext.Create(Installer<TelemetryInstaller>()).Run().Resolve<ITelemetryService>());
            var off = Installer<TelemetryInstaller>();
            // With installTelemetry turned off, the installer binds DummyTelemetryService whatever
            // the mode.
            off.installTelemetry = false;
            Assert.IsType<DummyTelemetryService>(SceneContext.Create(off).Run().Resolve<ITelemetryService>());
        }

        // Replay mode: the replay's telemetry file (the user's pick in the context) sets the replay's length; the play and pause
        // signals run and hold its frames, whose values are interpolated (gear shifts jump).
        [Fact]
        public void ReplayPlaysItsTelemetryFileThroughThePlayAndPauseSignals()
        {
            // Runs the full backbone with the SimMode config set to Replay. The vehicle global
            // installer goes into the project context.
            var scene = BackboneScene.Start(BackboneScene.ConfigWith("SimMode", "Replay"), new MonoInstaller[] { Installer<VehicleGlobalInstaller>() }, Installer<VehicleInstaller>(), Installer<TelemetryInstaller>());
            // The telemetry file path is set through the context service, which is where the
            // replay reads the user's pick from.
            scene.Resolve<IContextService>().SetVariableValue(ContextParamKeys.PARAM_TELEMETRY_FILE, Path.Combine(AppContext.BaseDirectory, "Vehicle", "replay-telemetry.csv"));
            // 0.3 s lets the orchestrator finish loading. The replay then spans indices 0 to 14.
            EngineLoop.Run(0.3f);
            Assert.True(scene.Resolve<IOrchestrator>().IsLoadComplete);
            var telemetry = ProjectContext.Instance.Container.Resolve<IGlobalTelemetryService>().Current;
            var replay = scene.Resolve<ISceneReplayService>();
            Assert.Equal((0, 14), (replay.CurrentReplayIndex, replay.LastReplayIndex));
            var signals = scene.Resolve<SignalBus>();
            signals.Fire(new PlayReplaySignal());
            EngineLoop.Run(0.24f);
            // After 0.24 s of play the replay is paused, and 0.1 s more leaves it on frame 12, so
            // pausing holds the frame.
            signals.Fire(new PauseReplaySignal());
            EngineLoop.Run(0.1f);
            Assert.Equal(12, replay.CurrentReplayIndex);
            // Velocity reads 4.25, a value between frames, while the gear reads a whole 3 because
            // gear shifts are not interpolated.
            Assert.Equal(4.25f, telemetry.GetValue(TelemetryId.Velocity), 3);
            Assert.Equal(3f, telemetry.GetValue(TelemetryId.GearShift));
            signals.Fire(new PlayReplaySignal());
            // A further second of play stops at the last index, 14, rather than running past it.
            EngineLoop.Run(1f);
            Assert.Equal(14, replay.CurrentReplayIndex);
            Assert.Equal(6.5f, telemetry.GetValue(TelemetryId.Velocity));
            // The file has no RPM column, so RPM is reported as absent with -1.
            Assert.False(telemetry.TryGetValue(TelemetryId.RPM, out float missing));
            Assert.Equal(-1f, missing);
        }

        // A replay whose telemetry file cannot be read (a row without its frame) has no telemetry to show.
        [Fact]
        public void ReplayWithAnUnreadableTelemetryFileReportsNoTelemetry()
        {
            var file = Path.GetTempFileName();
            // A header plus one row whose Frame field is empty, which makes the file unreadable as
            // described above.
            File.WriteAllLines(file, new[] { "Date;Session;Student;Exercise;Velocity;Frame", "x;x;x;x;2;" });
            var scene = BackboneScene.Start(BackboneScene.ConfigWith("SimMode", "Replay"), new MonoInstaller[] { Installer<VehicleGlobalInstaller>() }, Installer<VehicleInstaller>(), Installer<TelemetryInstaller>());
            scene.Resolve<IContextService>().SetVariableValue(ContextParamKeys.PARAM_TELEMETRY_FILE, file);
            // Loading still completes, so an unreadable file does not stop the scene load.
            EngineLoop.Run(0.3f);
            Assert.True(scene.Resolve<IOrchestrator>().IsLoadComplete);
            Assert.False(ProjectContext.Instance.Container.Resolve<IGlobalTelemetryService>().Current.ExistsTelemetryInfo());
            // Resets the backbone and deletes the temporary file, because Dispose does not cover
            // either.
            BackboneScene.Reset();
            File.Delete(file);
        }

        // A simulation station and an instructor station linked through the server: the instructor's telemetry, the global
        // current there, serves the values of the station's vehicle.
        [Fact]
        public void InstructorTelemetryServesTheSimulationStationsVehicle()
        {
            // The server listens first so that the station and the instructor scene can link
            // through it.
            UnityEngine.Networking.NetworkServer.Listen(7777);
            // The station's backbone starts in the default Simulation mode.
            var station = BackboneScene.Start(null, new MonoInstaller[] { Installer<VehicleGlobalInstaller>() }, Installer<VehicleInstaller>(), Installer<TelemetryInstaller>());
            EngineLoop.Run(0.1f);
            // The instructor scene is created after the switch to Instructor mode, so its
            // TelemetryInstaller binds PITelemetryService.
            SimMode.Current = SimulatorMode.Instructor;
            SceneContext.Create(Installer<SceneServicesInstaller>(), Installer<TelemetryInstaller>()).Run();
            EngineLoop.Run(0.1f);
            // After one step, the instructor's telemetry reports the station's engine RPM. The
            // test expects a data value of 1800000 to read as 1800.
            station.Resolve<IVehicleService>().MainVehicle.GetComponentInVehicle<VehicleBase>().data.Set(Channel.Vehicle, VehicleData.EngineRpm, 1800000);
            EngineLoop.Step();
            var instructor = ProjectContext.Instance.Container.Resolve<IGlobalTelemetryService>().Current;
            Assert.IsType<PITelemetryService>(instructor);
            Assert.Equal(1800f, instructor.GetValue(TelemetryId.RPM));
        }

        [Fact]
        public void AccelerationTestStartsTheEngineThenCyclesBetweenItsSpeeds()
        {
            var vp = VpVehicle();
            var test = vp.gameObject.AddComponent<AccelerationTest>();
            // Reset is sent as a Unity message and starts the test: ignition on, automatic gear D,
            // throttle 0.
            test.SendMessage("Reset");
            EngineLoop.Step();
            Assert.Equal(1, vp.data.Get(Channel.Input, InputData.Ignition));
            Assert.Equal((int)Gearbox.AutomaticGear.D, vp.data.Get(Channel.Input, InputData.AutomaticShift));
            Assert.Equal(0, vp.data.Get(Channel.Input, InputData.Throttle));
            // Once the engine runs and speed is at 1000, the test applies a throttle of 10000 and
            // marks itself accelerating.
            vp.data.Set(Channel.Vehicle, VehicleData.EngineState, 1);
            vp.data.Set(Channel.Vehicle, VehicleData.Speed, 1000);
            EngineLoop.Step();
            Assert.Equal(10000, vp.data.Get(Channel.Input, InputData.Throttle));
            Assert.True(test.isAccelerating);
            // At speed 50000 it switches to braking, with throttle 0 and brake 7000.
            vp.data.Set(Channel.Vehicle, VehicleData.Speed, 50000);
            EngineLoop.Step();
            Assert.Equal((0, 7000), (vp.data.Get(Channel.Input, InputData.Throttle), vp.data.Get(Channel.Input, InputData.Brake)));
            Assert.True(test.isBraking && !test.isAccelerating);
        }

        [Fact]
        public void BugRediosLowersTheWheelsByItsRatio()
        {
            var vp = VpVehicle(2);
            var bug = vp.gameObject.AddComponent<BugRedios>();
            // Wheel -1 with ratio 0.5 lowers every wheel. Each wheel ends at a local y of -0.2
            // with a suspension anchor of 0.5.
            bug.wheel = -1;
            bug.bugRatio = 0.5f;
            EngineLoop.Step();
            Assert.All(vp.wheelState, w => { Assert.Equal(-0.2f, w.wheelCol.transform.localPosition.y, 4); Assert.Equal(0.5f, w.wheelCol.suspensionAnchor, 4); });
        }

        [Fact]
        public void WeridCoMForcesTheTorqueConverterAndDisablesTheKeyboard()
        {
            var vp = VpVehicle();
            var input = vp.gameObject.AddComponent<VPStandardInput>();
            // Adding WeridCoM right away disables the keyboard input, sets a torque-converter
            // clutch and sets automatic shift input to 1.
            vp.gameObject.AddComponent<WeridCoM>();
            Assert.False(input.enabled);
            Assert.Equal(VehiclePhysics.Engine.ClutchType.TorqueConverter, vp.clutch.type);
            Assert.Equal(1, vp.data.Get(Channel.Input, InputData.AutomaticShift));
        }

        [Fact]
        public void VehicleTestSettingsChecksTheSetUpAndAppliesSpeedControl()
        {
            var vp = VpVehicle();
            vp.gearbox.autoShift = true;
            var input = vp.gameObject.AddComponent<VPStandardInput>();
            var errors = new System.Collections.Generic.List<string>();
            // Catches the error logs raised while VehicleTestSettings is added, and removes the
            // handler right after.
            Application.LogCallback onLog = (text, stack, type) => { if (type == LogType.Error) errors.Add(text); };
            Application.logMessageReceived += onLog;
            var settings = vp.gameObject.AddComponent<VehicleTestSettings>();
            Application.logMessageReceived -= onLog;
            // Two errors are expected: one about auto-shift, which the test turns on, and one
            // naming VPVehicleToolkit.
            Assert.Equal(2, errors.Count);
            Assert.Contains("Auto-shift", errors[0]);
            Assert.Contains("VPVehicleToolkit", errors[1]);

            // 36 km/h divided by 3.6 gives a cruise speed of 10 m/s. The cruise mode also sets the
            // steering limit to Custom.
            settings.speedInKph = 36f;
            settings.speedControl = VehicleTestSettings.SpeedControl.Cruise;
            EngineLoop.Step();
            Assert.True(vp.speedControl.cruiseControl && !vp.speedControl.speedLimiter);
            Assert.Equal(10f, vp.speedControl.cruiseSpeed, 4);
            Assert.Equal(SteeringAids.LimitMode.Custom, vp.steeringAids.limitMode);
            // Limit mode turns off cruise and sets the speed limit to the same 10 m/s.
            settings.speedControl = VehicleTestSettings.SpeedControl.Limit;
            EngineLoop.Step();
            Assert.True(vp.speedControl.speedLimiter && !vp.speedControl.cruiseControl);
            Assert.Equal(10f, vp.speedControl.speedLimit, 4);
            // Disabled clears both aids and puts the speed limit at 30. With steer input disabled,
            // the steering limit is off too.
            settings.speedControl = VehicleTestSettings.SpeedControl.Disabled;
            input.disableSteerInput = true;
            EngineLoop.Step();
            Assert.False(vp.speedControl.speedLimiter || vp.speedControl.cruiseControl);
            Assert.Equal(30f, vp.speedControl.speedLimit);
            Assert.Equal(SteeringAids.LimitMode.Disabled, vp.steeringAids.limitMode);

            // Another device drives: the keyboard input is off, so its steering limit is too.
            input.disableSteerInput = false;
            input.enabled = false;
            EngineLoop.Step();
            Assert.Equal(SteeringAids.LimitMode.Disabled, vp.steeringAids.limitMode);

            // Switched off, the settings leave no test speed control behind.
            settings.speedControl = VehicleTestSettings.SpeedControl.Limit;
            EngineLoop.Step();
            settings.speedControl = VehicleTestSettings.SpeedControl.Cruise;
            EngineLoop.Step();
            // Disabling takes effect at once, without a step: no aid stays on and the limit is
            // back at 30.
            settings.enabled = false;
            Assert.False(vp.speedControl.cruiseControl || vp.speedControl.speedLimiter);
            Assert.Equal(30f, vp.speedControl.speedLimit);
        }

        [Fact]
        public void MuteAudioSourceBelowRpmsMutesAParkedEngine()
        {
            var vp = VpVehicle();
            var mute = vp.gameObject.AddComponent<MuteAudioSourceBelowRpms>();
            mute.audioSource = vp.gameObject.AddComponent<AudioSource>();
            // The mute follows engine RPM each step: 400000 mutes the source and 600000 unmutes
            // it.
            vp.data.Set(Channel.Vehicle, VehicleData.EngineRpm, 400000);
            EngineLoop.Step();
            Assert.True(mute.audioSource.mute);
            vp.data.Set(Channel.Vehicle, VehicleData.EngineRpm, 600000);
            EngineLoop.Step();
            Assert.False(mute.audioSource.mute);
        }

        [Fact]
        public void DisableStandardInputDevicesBlocksAndRestoresTheKeyboard()
        {
            var vp = VpVehicle();
            var input = vp.gameObject.AddComponent<VPStandardInput>();
            input.disableBrakeInput = true;
            // Adding the blocker disables the keyboard's steer, throttle and gear-shift inputs.
            var blocker = vp.gameObject.AddComponent<DisableStandardInputDevices>();
            Assert.True(input.disableSteerInput && input.disableThrottleInput && input.disableGearShiftInputs);
            // Disabling the blocker releases the other inputs but keeps the brake input blocked,
            // which had been set before the blocker was added.
            blocker.enabled = false;
            Assert.True(input.disableBrakeInput);
            Assert.False(input.disableSteerInput || input.disableThrottleInput || input.disableClutchInput);
        }

        [Fact]
        public void NonUniformScaleTestKeepsTheFluidInsideItsContainer()
        {
            // Static geometry helpers: a box radius of about 0.6036 in the (1,1,0) direction, an
            // ellipse radius of 2 along its long axis, and a sphere radius of 0 for a fill of 1.
            Assert.Equal(0.6036f, NonUniformScaleTest.ContainerRadius(NonUniformScaleTest.Shape.Box, Vector3.one, new Vector3(1, 1, 0), 0.5f), 3);
            Assert.Equal(2f, NonUniformScaleTest.EllipseRadius(2, 1, 1, 0), 4);
            Assert.Equal(0f, NonUniformScaleTest.ContainerRadius(NonUniformScaleTest.Shape.Sphere, Vector3.one, Vector3.up, 1f));
            var container = new GameObject("container").AddComponent<Rigidbody>();
            var fluid = new GameObject("fluid");
            // The fluid object stays inactive until its body, joint and test are set up, so the
            // test starts with the joint already connected.
            fluid.SetActive(false);
            var rb = fluid.AddComponent<Rigidbody>();
            rb.mass = 10f;
            var joint = fluid.AddComponent<ConfigurableJoint>();
            joint.connectedBody = container;
            var test = fluid.AddComponent<NonUniformScaleTest>();
            test.size = new Vector3(2, 2, 2);
            test.shape = NonUniformScaleTest.Shape.Box;
            test.fill = 0f;
            fluid.transform.position = new Vector3(0.5f, 0, 0);
            fluid.SetActive(true);
            // Activation sets the inertia tensor to (1,1,1). After one step the joint's linear
            // limit is 1 for the empty 2x2x2 box.
            Assert.Equal(new Vector3(1, 1, 1), rb.inertiaTensor);
            EngineLoop.Step();
            Assert.Equal(1f, joint.linearLimit.limit, 4);
        }

        [Fact]
        public void ElectricMotorUtilsEvaluatesAndPlotsTheTorqueMap()
        {
            var motor = new ElectricMotor.Settings { maxDriveTorque = 100f, maxRegenTorque = 100f, efficiency = 0.9f };
            // Drive torque 100 at efficiency 0.9 gives 90. Regen torque gives -100 / 0.9 =
            // -111.11.
            Assert.Equal(90f, ElectricMotorUtils.EvaluateTorque(1, 0, motor), 3);
            Assert.Equal(-111.11f, ElectricMotorUtils.EvaluateTorque(-1, 0, motor), 2);
            var canvas = new TextureCanvas();
            // The plot records its strokes on the canvas instead of drawing them. The first four
            // are two grids, the zero line and a vertical line, followed by 21 function strokes.
            ElectricMotorUtils.PlotTorqueMap(canvas, 1000, (input, rpm) => 0f);
            Assert.Equal(-43.01f, canvas.rect.x, 2);
            Assert.Equal(22.22f, canvas.rect.height, 2);
            Assert.Equal(new[] { "Grid(100,1)", "Grid(1000,10)", "Line(-43.01,0,0,0)", "VerticalLine(0)" }, canvas.strokes.Take(4).Select(s => s.ToString()));
            Assert.Equal(21, canvas.strokes.Count(s => s.kind == "Function"));
        }

        [Fact]
        public void FakePhysicsOperationBehaviourTeleportsItsTransform()
        {
            ISimulationPhysicsOperations op = new GameObject("cargo").AddComponent<FakePhysicsOperationBehaviour>();
            // Translate moves the transform straight to the given position and rotation.
            op.Translate(new Vector3(1, 2, 3), Quaternion.Euler(0, 90, 0), true);
            var t = ((Component)op).transform;
            Assert.Equal(new Vector3(1, 2, 3), t.position);
            Assert.Equal(90f, t.eulerAngles.y, 3);
        }
        [Fact]
        public void VehicleEventLogFactoryLogsLoadSpawnFuelRepairAndWind()
        {
            var (scene, service) = StartScene("TRUCK_TRAILER");
            var wind = new PhysicEnvironment();
            // The factory is built by hand from scene services and a standalone wind environment,
            // and OnEvent collects each log entry.
            var factory = new TellaDor.EventLog.VehicleEventLogFactory(scene.Resolve<ILocalizationService>(), service, scene.Resolve<ExerciseTimeManager>(), wind);
            var log = new System.Collections.Generic.List<TellaDor.EventLog.EventHistoryLog>();
            factory.OnEvent += log.Add;
            var trailerCargo = (VehicleDynamics.Cargo)service.LastVehicle.Dynamics.GetInteriorComponent<ICargo>();
            // 65 s run in 0.5 s steps, so the first entry is stamped 01:05.
            EngineLoop.Run(65f, 0.5f);
            // Load, fuel, a breakdown break and repair, a wind change and a spawn each happen in
            // turn. The log ends with five entries in that order.
            trailerCargo.SetLoad(12000f, new Vector3(0, 0, 5));
            service.MainVehicle.GetComponentInVehicle<VehicleBase>().data.Set(Channel.Vehicle, VehicleData.Fuel, 10000);
            EngineLoop.Step();
            var breakdowns = service.MainVehicle.Model3D.GetComponent<VehicleDynamics.Breakdown.BreakdownController>();
            var flat = new VehicleDynamics.Breakdown.Breakdown(3, "Puncture");
            breakdowns.Break(flat);
            breakdowns.Repair(flat);
            wind.SetWindDirection(TellaDor.Services.PhysicEnvironmentService.WindDirection.West);
            scene.Resolve<IVehicleSpawnerService>().RequestSpawnAt(Vector3.zero, Quaternion.identity);
            EngineLoop.Run(0.06f);
            Assert.Equal(new[] { "7", "112", "26", "253", "100" }, log.Select(e => e.Id));
            Assert.Equal("01:05", log[0].Time);
            // 12000 kg with the cargo at z 5 reads as fill 0.5 and position front/centre/centre.
            Assert.Equal("Load changed: 12000 kg, fill 0.5, position front/centre/centre", log[0].Body);
            Assert.Equal("Wind direction changed: West", log[3].Body);
            // The spawn entry reports the requested position with two decimals.
            Assert.StartsWith("Vehicle placed at (0.00, 0.00, 0.00)", log[4].Body);
            // The factory is disposed at the end, since Dispose does not release it.
            factory.Dispose();
        }
    }
}
