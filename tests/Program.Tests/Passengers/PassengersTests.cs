/*
 * Checks which passengers service the scene binds and how that service drives the scene's
 * passenger logic. PassengerLogic records each init, update and finish call it receives. Start
 * builds the scene with the vehicle, passenger logic, passengers and infraction installers, and
 * steps until the orchestrator reports the load complete. Configuration pairs choose between the
 * basic, dummy and instructor dummy services. The last test raises the service's private request
 * delegates by reflection and reads the results from the event history.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TellaDor.EventLog;
using TellaDor.Services;
using TellaDor.Services.Passengers;
using TellaDor.Services.Passengers.Managers;
using UnityEngine;
using Xunit;
using Zenject;

namespace Program.Tests
{
    // The scene's passenger logic as a scene would bind it: it records what the passengers service asks of it.
    class PassengerLogic : IPassengersServiceManager, IPassengersServiceUpdateManager
    {
        /// <summary>
        /// Calls are kept in arrival order, and the tests count entries by name.
        /// </summary>
        public readonly List<string> Calls = new List<string>();
        public void Init() => Calls.Add("init");
        public void Finish() => Calls.Add("finish");
        public void OnUpdate() => Calls.Add("update");
    }

    class PassengerLogicInstaller : MonoInstaller
    {
        /// <summary>
        /// Bound to both manager interfaces and to itself, so the service finds it through the
        /// interfaces and the test resolves it by class.
        /// </summary>
        public override void InstallBindings() => Container.BindInterfacesAndSelfTo<PassengerLogic>().AsSingle();
    }

    public class PassengersTests : IDisposable
    {
        public void Dispose() => BackboneScene.Reset();

        static SceneContext Start(params string[] config)
        {
            // Resets first so a test can call Start twice, as the mode test does.
            BackboneScene.Reset();
            var scene = BackboneScene.Start(config.Length > 0 ? BackboneScene.ConfigWith(config) : null,
                new MonoInstaller[] { Make<VehicleGlobalInstaller>() }, Make<PassengerLogicInstaller>(), Make<VehicleInstaller>(),
                Make<PassengersInstaller>(), Make<InfractionsInstaller>());
            // Steps at most ten frames, and the assert fails any load that takes longer.
            for (int i = 0; i < 10 && !scene.Resolve<IOrchestrator>().IsLoadComplete; i++) EngineLoop.Step();
            Assert.True(scene.Resolve<IOrchestrator>().IsLoadComplete);
            return scene;
        }

        static T Make<T>() where T : MonoInstaller => new GameObject(typeof(T).Name).AddComponent<T>();

        [Fact]
        public void BasicServiceRunsTheScenePassengerLogic()
        {
            var scene = Start("Passengers_Enabled", "true");
            var service = scene.Resolve<IPassengersService>();
            Assert.IsType<BasicPassengersService>(service);
            var logic = scene.Resolve<PassengerLogic>();
            // Three steps add exactly three updates, so OnUpdate runs once per frame.
            int updates = logic.Calls.Count(c => c == "update");
            EngineLoop.Step(); EngineLoop.Step(); EngineLoop.Step();
            Assert.Equal(updates + 3, logic.Calls.Count(c => c == "update"));
            Assert.Equal("init", logic.Calls[0]);
            Assert.False(service.AnyRequest());
            Assert.Null(service.GetSelectedBusStop());
            // Resetting the scene calls Finish once.
            BackboneScene.Reset();
            Assert.Equal(1, logic.Calls.Count(c => c == "finish"));
        }

        [Fact]
        public void ServiceIsChosenByModeAndConfiguration()
        {
            // With no config the dummy service is bound and ready at once, and it never calls the
            // scene logic.
            var scene = Start();
            Assert.IsType<DummyPassengersService>(scene.Resolve<IPassengersService>());
            Assert.True(scene.Resolve<IPassengersService>().IsServiceReady);
            Assert.Empty(scene.Resolve<PassengerLogic>().Calls);

            // In instructor mode with passengers enabled, the instructor dummy is bound and there
            // is no IPassengersService binding at all.
            scene = Start("SimMode", "Instructor", "Passengers_Enabled", "true");
            var pi = scene.Resolve<IPIPassengersService>();
            Assert.IsType<DummyPIPassengersService>(pi);
            Assert.True(pi.IsServiceReady);
            Assert.False(pi.BusSystemAvailable);
            Assert.False(scene.Container.HasBinding<IPassengersService>());
        }

        // Nothing in the program raises the passenger requests (the bus scene's controls would); the test raises them on the bound service.
        static void Raise(object service, string name, params object[] args) =>
            ((Delegate)service.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(service)).DynamicInvoke(args);

        [Fact]
        public void PassengerRequestsReachTheExerciseHistory()
        {
            var scene = Start();
            var service = scene.Resolve<IPassengersService>();
            var logger = scene.Resolve<EventHistoryLogger>();
            // Counts the existing entries so that only the five raised here are compared.
            int before = logger.eventHistoryLog.Count;
            Raise(service, "OnUnboardPassengersRequest", PassengerType.Normal);
            Raise(service, "OnUnboardPassengersRequest", PassengerType.Injured);
            Raise(service, "OnBoardPassengersRequest", PassengerType.Normal);
            Raise(service, "OnBoardPassengersRequest", PassengerType.Injured);
            Raise(service, "OnReleaseAllPassengersRequests");
            var logged = logger.eventHistoryLog.Skip(before).ToList();
            // Entries appear in the order raised, each with its id and body text.
            Assert.Equal(new[] { "107", "244", "106", "243", "138" }, logged.Select(l => l.Id));
            Assert.Equal(new[] { "Passenger stop requested", "Injured passenger stop requested", "Passenger boarding requested",
                "Injured passenger boarding requested", "All passenger requests released" }, logged.Select(l => l.Body));
        }
    }
}
