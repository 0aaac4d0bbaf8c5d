/*
 * Builds a driving scene around one straight traffic lane and a training-manager exercise whose
 * user route and single traffic route are set in code, then advances it with EngineLoop.Step. Each
 * test calls Load first. Load resets the shared scene, installs the services and gives the
 * exercise to the context service. It then waits for the orchestrator and keeps the RouteTMStep
 * that the tests drive. The user-route test checks turn locutions and the popup that puts the
 * vehicle back; the others check how traffic vehicles spawn, follow the route and are removed.
 */
using System;
using System.Linq;
using RouteCreator;
using TellaDor;
using TellaDor.Configuration;
using TellaDor.Services;
using TellaDor.Services.Locutions;
using TellaDor.Services.SceneryService;
using TellaDor.Services.TrainingManager;
using TrainingManager;
using Traffic;
using UnityEngine;
using VehicleDynamics;
using VehicleFactory;
using Xunit;
using Zenject;

namespace Program.Tests
{
    // A training-manager exercise with a user route (north 50 m, then east) and a traffic route on the lane along z.
    public class RouteStepTests : IDisposable
    {
        SceneContext scene;
        RouteTMStep step;
        /// <summary>
        /// Filled by Load; its info name "Van" is the key that PlayTrafficRoute and
        /// StopTrafficRoute take.
        /// </summary>
        Route traffic = new Route();

        /// <summary>
        /// Once each test ends, resets the scene that Load started.
        /// </summary>
        public void Dispose() => BackboneScene.Reset();
        static T Make<T>() where T : MonoInstaller => new GameObject(typeof(T).Name).AddComponent<T>();
        /// <summary>
        /// Each frame advances 0.05 s, so Frames(2) is 0.1 s and Frames(50) is 2.5 s of scene time.
        /// </summary>
        static void Frames(int n) { for (int i = 0; i < n; i++) EngineLoop.Step(0.05f); }

        void Load(int loopType, int amount = 0)
        {
            // Reset comes first, so a scene from an earlier Load is gone before the lane manager
            // and installers are created.
            BackboneScene.Reset();
            var lanes = new GameObject("Lanes").AddComponent<TSMainManager>();
            // One lane of 30 points spaced 5 m along z, from z 0 to z 145, so both traffic route
            // points at z 10 and z 30 lie on it.
            lanes.lanes = new[] { new TSLaneInfo { vehicleType = TSLaneInfo.VehicleType.Medium, maxSpeed = 50, connectors = new TSLaneConnector[0],
                points = Enumerable.Range(0, 30).Select(i => new TSPoints { point = new Vector3(0, 0, 5 * i) }).ToArray() } };
            var installer = Make<TrafficInstaller>();
            installer.settings.AddRange(new ConfigurableSetting[] { ScriptableObject.CreateInstance<TrafficSetting>(), ScriptableObject.CreateInstance<BasicScenerySetting>() });
            scene = BackboneScene.Start(BackboneScene.ConfigWith("TrainingManager_Exercise", "true"),
                new MonoInstaller[] { Make<VehicleGlobalInstaller>(), Make<InputInstaller>() }, Make<VehicleInstaller>(), installer, Make<TrainingManagerInstaller>());
            var tm = new TrainingManagerExercise();
            foreach (var p in new[] { new Vector3(0, 0, 0), new Vector3(0, 0, 50), new Vector3(50, 0, 50) }) tm.Routes.userVehicle.points.Add(p);
            // amount defaults to 0; only the repeating test passes 1, together with frecuency 1.
            traffic.info = new RouteInfo { name = "Van", vehicleType = new[] { (int)TrafficVehicleInfo.Id.Van }, speed = 36, amount = amount, frecuency = 1, loopType = loopType };
            traffic.AddPoint(new Vector3(0, 0, 10), 0, 2);
            traffic.AddPoint(new Vector3(0, 0, 30), 0, 6);
            tm.Routes.traffic.Add(traffic);
            // The cast gives access to Parameters and ExerciseTemplate, which are both set before
            // the exercise is stored in the context.
            var exercise = (ExerciseConfiguration)scene.Resolve<IConfiguration>().DefaultExercise;
            exercise.Parameters["SCENARIO"] = "CITY";
            exercise.ExerciseTemplate = new ExerciseTemplate { Id = "R", TrainingManagerExercise = tm };
            scene.Resolve<IContextService>().SetVariableValue<IExerciseConfiguration>(ContextParamKeys.PARAM_EXERCISE_CONFIGURATION, exercise);
            scene.Resolve<IContextService>().SetVariableValue("ExerciseType", true);
            // Steps at most 20 frames of 0.02 s (0.4 s), stopping early once IsLoadComplete holds.
            for (int i = 0; i < 20 && !scene.Resolve<IOrchestrator>().IsLoadComplete; i++) EngineLoop.Step(0.02f);
            step = scene.Resolve<TrainingManagerSceneService>().GetStep<RouteTMStep>();
        }

        [Fact]
        public void UserRouteGivesTurnsAndPutsTheVehicleBackWhenOutOfIt()
        {
            Load(LoopType.nothing);
            var car = scene.Resolve<IVehicleService>().MainVehicle.Model3D.transform;
            var locutions = (GlobalLocutionService)scene.Resolve<IGlobalLocutionService>();
            // z 30 is on the first leg, heading along +z toward the corner at (0, 0, 50); the next
            // leg runs along +x, which is a right turn.
            car.position = new Vector3(0, 0, 30);
            Frames(2);
            Assert.Equal("TURN_RIGHT", locutions.Playing);
            var gui = scene.Resolve<GUIService>();
            Assert.Empty(gui.OpenPopups);
            // (200, 0, 0) is far from every leg, so the step opens a popup.
            car.position = new Vector3(200, 0, 0);
            Frames(2);
            Assert.Single(gui.OpenPopups);
            gui.AnswerPopup("OK");
            Frames(4);
            // After the answer the vehicle is back at the route corner with yaw 90°, which in
            // Unity points along +x, the second leg's direction.
            Assert.Equal(new Vector3(0, 0, 50), car.position);
            Assert.Equal(90f, car.rotation.eulerAngles.y, 1);
        }

        [Theory]
        [InlineData(LoopType.destroywhenfinish)]
        [InlineData(LoopType.nothing)]
        [InlineData(LoopType.loop)]
        public void TrafficRouteVehicleFollowsItAndEndsByItsLoopType(int loopType)
        {
            Load(loopType);
            step.PlayTrafficRoute("Van");
            Frames(5);
            // After 0.25 s only the van is active; its TSTrafficAI component stays disabled, and
            // it is still near the first point at z 10.
            var van = UnityEngine.Object.FindObjectsOfType<TSTrafficAI>().Single(a => a.gameObject.activeSelf);
            Assert.False(van.enabled);
            Assert.InRange(van.transform.position.z, 10f, 13f);
            Frames(50);
            var followers = UnityEngine.Object.FindObjectsOfType<TrafficRouteFollower>();
            // With nothing, the follower stops on the last point; with loop, it is still between
            // the two points after 2.5 s; with destroywhenfinish, the van is inactive and no
            // follower is left.
            if (loopType == LoopType.nothing) Assert.Equal(new Vector3(0, 0, 30), followers.Single().transform.position);
            else if (loopType == LoopType.loop) Assert.InRange(followers.Single().transform.position.z, 10f, 30f);
            else Assert.False(van.gameObject.activeSelf || followers.Any());
            step.StopTrafficRoute("Van");
            Frames(1);
            // For all three loop types, stopping removes every follower within one frame.
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<TrafficRouteFollower>());
        }

        // A route with an amount spawns a vehicle every frecuency seconds until it is stopped, or until the scene ends.
        [Fact]
        public void RepeatingTrafficRouteSpawnsNoMoreOnceStoppedOrTheSceneEnds()
        {
            Load(LoopType.nothing, 1);
            // Counts only vehicles whose GameObject is active.
            int Active() => UnityEngine.Object.FindObjectsOfType<TSTrafficAI>().Count(a => a.gameObject.activeSelf);
            step.PlayTrafficRoute("Van");
            // Stopping right after playing leaves nothing active 1.5 s later.
            step.StopTrafficRoute("Van");
            Frames(30);
            Assert.Equal(0, Active());
            step.PlayTrafficRoute("Van");
            Frames(30);
            // With frecuency 1, the 1.5 s of frames spans spawns at 0 s and 1 s, which gives two
            // active vans.
            Assert.Equal(2, Active());
            step.StopTrafficRoute("Van");
            Frames(60);
            Assert.Equal(0, Active());

            step.PlayTrafficRoute("Van");
            Frames(10);
            var errors = new System.Collections.Generic.List<string>();
            // Collects every message of type Error, Assert or Exception; plain logs and warnings
            // pass.
            Application.LogCallback onLog = (m, t, type) => { if (type != LogType.Log && type != LogType.Warning) errors.Add(m); };
            Application.logMessageReceived += onLog;
            try
            {
                // Ends the scene while the route is still playing; the finally block removes the
                // handler even if this throws.
                scene.Resolve<IOrchestrator>().FinalizeScene();
                Frames(60);
            }
            finally { Application.logMessageReceived -= onLog; }
            // The failure message joins the collected errors so they are shown.
            Assert.True(errors.Count == 0, string.Join("\n", errors));
            Assert.Equal(0, Active());
        }
    }
}
