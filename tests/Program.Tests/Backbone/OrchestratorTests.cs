/*
 * Tests that global services load before scene services, that a load with failed services
 * completes exactly once, and how an exercise and a scene end. SlowService becomes ready some
 * frames after its scene initialization, while BrokenService fails inside it; ProbeInstaller binds
 * both into the scene context. Time moves only through EngineLoop.Step and EngineLoop.Run, so each
 * assert sits at a known frame: after one step the load is still open, and after a run it has
 * completed.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TellaDor;
using TellaDor.EventLog;
using TellaDor.Services;
using UnityEngine;
using Xunit;
using Zenject;

namespace Program.Tests
{
    public class OrchestratorTests
    {
        // A scene service that gets ready a few frames after InitializeInScene.
        public class SlowService : MonoService, ISceneService
        {
            public override string ServiceName => "Slow";
            public override event ServiceReady OnServiceReady;
            public override event ServiceInitializationFailed OnServiceFailed;
            public IExerciseConfiguration Exercise;
            /// <summary>
            /// FramesLeft stays -1 until InitializeInScene sets it to 3, and Update counts down
            /// only above 0; Ended and Finalized count calls so that repeated hooks show up.
            /// </summary>
            public int FramesLeft = -1, Ended, Finalized;
            public void InitializeInScene(IExerciseConfiguration exercise) { Exercise = exercise; FramesLeft = 3; }
            /// <summary>
            /// Pre-decrement: the third Update after initialization takes 1 to 0 and reports ready;
            /// later Updates see 0 and do nothing, so the event fires once.
            /// </summary>
            void Update() { if (FramesLeft > 0 && --FramesLeft == 0) { IsServiceReady = true; OnServiceReady?.Invoke(this); } }
            public void OnExerciseEndInScene() => Ended++;
            public void FinalizeInScene() => Finalized++;
        }

        public class BrokenService : ISceneService
        {
            public string ServiceName => "Broken";
            public bool IsServiceReady => false;
            public event ServiceReady OnServiceReady;
            public event ServiceInitializationFailed OnServiceFailed;
            /// <summary>
            /// Fails at once, inside the call, with a critical installation error, and never
            /// reports ready.
            /// </summary>
            public void InitializeInScene(IExerciseConfiguration exercise) => OnServiceFailed?.Invoke(this, FatalErrors.InstallationError, ErrorSeverity.Critical, "no device");
            public void OnExerciseEndInScene() { }
            public void FinalizeInScene() { }
        }

        public class ProbeInstaller : MonoInstaller
        {
            public override void InstallBindings()
            {
                // SlowService needs a GameObject for its Update to run; the self binding lets the
                // test resolve it as SlowService, while BrokenService is reachable only through
                // its interfaces.
                Container.BindInterfacesAndSelfTo<SlowService>().FromNewComponentOnNewGameObject().AsSingle();
                Container.BindInterfacesTo<BrokenService>().AsSingle();
            }
        }

        public OrchestratorTests() => BackboneScene.Reset();

        [Fact]
        public void LoadsGlobalThenSceneServicesAndCompletesOnce()
        {
            var scene = BackboneScene.Start(null, new GameObject("probe").AddComponent<ProbeInstaller>());
            var orchestrator = (Orchestrator)scene.Resolve<IOrchestrator>();
            var slow = scene.Resolve<SlowService>();
            int completed = 0;
            orchestrator.OnLoadComplete += () => completed++;

            // One step loads the global services and initializes the scene services, but Slow
            // still has frames to count, so the load is not complete yet.
            EngineLoop.Step();
            var global = ProjectContext.Instance.Resolve<GlobalOrchestrator>().Loader;
            Assert.Contains(global.Ready, s => s is ContextService);
            Assert.Contains(global.Ready, s => s is LocalizationService);
            Assert.Equal("FORKLIFT", slow.Exercise.Parameters["VEHICLE_TYPE"]);
            // The exercise handed to scene services is the context's current exercise
            // configuration.
            Assert.Same(slow.Exercise, scene.Resolve<IContextService>().CurrentExerciseConfiguration);
            Assert.False(orchestrator.IsLoadComplete);

            // 0.2 seconds of frames covers Slow's three Updates; the failed Broken service does
            // not hold back completion, which is counted once.
            EngineLoop.Run(0.2f);
            Assert.Equal(1, completed);
            Assert.Equal(new[] { "Slow" }, orchestrator.Loader.Ready.Select(s => s.ServiceName));
            Assert.Equal(new[] { "Broken" }, orchestrator.Loader.Failed.Select(s => s.ServiceName));

            // The second EndExercise does not call Slow's hook again, and disposing the scene
            // finalizes Slow once.
            orchestrator.EndExercise();
            orchestrator.EndExercise();
            scene.Dispose();
            Assert.Equal(1, slow.Ended);
            Assert.Equal(1, slow.Finalized);
        }
    
        static T Make<T>() where T : MonoInstaller => new GameObject(typeof(T).Name).AddComponent<T>();

        // The configuration's exercise names the vehicle. Without it in the database, the services that need it fail with the
        // vehicle service, whether they wait for it (telemetry, started before it) or come after it, and the load completes
        // with the failures; ending the scene (FinalizeScene, then the context goes) logs no error either way.
        [Theory]
        [InlineData("FORKLIFT", new string[0])]
        [InlineData("SUBMARINE", new[] { "VehicleService", "TelemetryService", "PerceptionService", "AWSCameraService" })]
        public void TheLoadCompletesWithTheFailedVehicleAndItsDependentsAndTheSceneEndsCleanly(string vehicle, string[] failed)
        {
            // ConfigWith with no keys copies the shipped file unchanged; the replace then swaps
            // the vehicle wherever it is a whole element value, and FORKLIFT leaves the file as it
            // is.
            var config = BackboneScene.ConfigWith();
            File.WriteAllText(config, File.ReadAllText(config).Replace(">FORKLIFT<", ">" + vehicle + "<"));
            // Here the first array holds the project installers and the rest are the scene
            // installers.
            var scene = BackboneScene.Start(config, new MonoInstaller[] { Make<VehicleGlobalInstaller>(), Make<VRInstaller>() }, Make<TelemetryInstaller>(),
                Make<VehicleInstaller>(), Make<PerceptionInstaller>(), Make<EnvironmentInstaller>(), Make<InfractionsInstaller>(), Make<CamerasInstaller>());
            var orchestrator = scene.Resolve<Orchestrator>();
            EngineLoop.Run(0.2f);
            Assert.True(orchestrator.IsLoadComplete);
            // Assert.Equal compares in order, so the vehicle service must fail first, followed by
            // its dependents in the listed order.
            Assert.Equal(failed, orchestrator.Loader.Failed.Select(s => s.ServiceName));

            var errors = new List<string>();
            // Anything above a warning (errors, asserts, exceptions) is collected; the finally
            // removes the handler so it does not outlive the test.
            Application.LogCallback onLog = (message, _, type) => { if (type != LogType.Log && type != LogType.Warning) errors.Add(message); };
            Application.logMessageReceived += onLog;
            try
            {
                orchestrator.FinalizeScene();
                scene.Dispose();
            }
            finally { Application.logMessageReceived -= onLog; }
            Assert.Empty(errors);
        }

        [Fact]
        public void OrchestratorEventFactoryLogsTheInitialEventOnLoadComplete()
        {
            var scene = BackboneScene.Start(null);
            // The factory is built by hand and subscribed before the step, so the event raised
            // when the load completes is caught; Single also rejects a second event.
            var factory = new OrchestratorEventFactory(scene.Resolve<ILocalizationService>(), scene.Resolve<IOrchestrator>(), new ExerciseTimeManager());
            var events = new List<EventHistoryLog>();
            factory.OnEvent += events.Add;
            EngineLoop.Step();
            var initial = events.Single();
            Assert.Equal("999", initial.Id);
            Assert.Equal("Initial Event", initial.Body);
        }
    }
}
