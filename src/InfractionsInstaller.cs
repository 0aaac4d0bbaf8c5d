using System;
using System.Collections.Generic;
using TellaDor;
using TellaDor.EventLog;
using TellaDor.Services;
using TellaDor.Services.EnvironmentService;
using TellaDor.Services.Infraction;
using UnityEngine;
using Zenject;

// Scene context: the infraction service, the deformable terrains' operations (scenery cargo), the exercise history
// (EventHistoryLogger), the orchestrator's event factory and the feeder that joins every bound IEventFactory to the
// logger. The services the logger needs that no other installer of the scene binds get their stand-still versions: a scene without
// traffic, a fixed environment, a still wind. List it after the installers that bind traffic, environment or passengers.
public class InfractionsInstaller : JALTALORMonoInstaller
{
    public override void InstallBindings()
    {
        Container.BindInterfacesAndSelfTo<InfractionService>().AsSingle();
        Container.BindInterfacesAndSelfTo<DeformableTerrainsOperationsService>().AsSingle();
        NetworkSyncInstaller.BindMessageService(Container);
        if (!Container.HasBinding<ExerciseTimeManager>()) Container.Bind<ExerciseTimeManager>().AsSingle();
        if (!Container.HasBinding<IPhysicEnvironmentService>()) Container.BindInterfacesTo<PhysicEnvironment>().AsSingle();
        if (!Container.HasBinding<ITrafficService>()) Container.Bind<ITrafficService>().To<SceneWithoutTraffic>().AsSingle();
        if (!Container.HasBinding<IEnvironmentService>()) Container.Bind<IEnvironmentService>().To<FixedEnvironment>().AsSingle();
        if (!Container.HasBinding<IEnvironmentComponents>()) Container.Bind<IEnvironmentComponents>().To<FixedEnvironment>().AsSingle();
        Container.BindInterfacesAndSelfTo<EventHistoryLogger>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
        if (!Container.HasBinding<OrchestratorEventFactory>()) Container.BindInterfacesAndSelfTo<OrchestratorEventFactory>().AsSingle();
        Container.BindInterfacesAndSelfTo<EventFactoryFeeder>().AsSingle();
    }
}

namespace TellaDor.EventLog
{
    // Joins the event factories bound in the container (e.g. OrchestratorEventFactory) to the logger's event list; the
    // logger creates and joins its own service factories itself.
    public class EventFactoryFeeder : IInitializable, IDisposable
    {
        [Inject] EventHistoryLogger logger;
        [Inject] List<IEventFactory> factories;

        public void Initialize() { foreach (var f in factories) f.OnEvent += Add; }
        public void Dispose() { foreach (var f in factories) f.OnEvent -= Add; }
        void Add(EventHistoryLog log) => logger.eventHistoryLog.Add(log);
    }

    // A scene with no traffic: ready at once, no traffic event ever happens.
    public class SceneWithoutTraffic : ITrafficService
    {
        public string ServiceName => nameof(SceneWithoutTraffic);
        public bool IsServiceReady => true;
        public event ServiceReady OnServiceReady;
        public event ServiceInitializationFailed OnServiceFailed;
        public event Action OnTrafficCleared, OnCrossingEntityCleared, OnSpawnAccident, OnSpawnBrokenCar, OnVehicleOvertakingSpawned, OnTrafficJamCreated;
        public event Action<TVehicleType> OnVehicledSpawned;
        public event Action<TCrossingEntityType> OnCrossingEntitySpawned;
        public event Action<float> OnTrafficIntensityChanged;
        public TSMainManager TsMainManager => null;
        public IEnumerator<float> SpawnTrafficEntity(VehicleFactory.TrafficVehicleInfo.Id id, Vector3 pos, Quaternion rot, int lane, int point, CoroutineResult<TSTrafficAI> output) { yield break; }
        public void ReleaseTrafficEntity(TSTrafficAI entity) { }
    }

    // An environment that never changes (indoor scenes): ready at once, no environment event objects.
    public class FixedEnvironment : IEnvironmentService, IEnvironmentComponents
    {
        public string ServiceName => nameof(FixedEnvironment);
        public bool IsServiceReady => true;
        public event ServiceReady OnServiceReady;
        public event ServiceInitializationFailed OnServiceFailed;
        public event Action<Services.EnvironmentService.EnvironmentParams.TDaytime> OnDaytime;
        public event Action<Services.EnvironmentService.EnvironmentParams.TWeather> OnWeather;
        public event Action<Services.EnvironmentService.EnvironmentParams.TModifier, bool> OnEnvModifier;
        public event Action<Services.EnvironmentService.EnvironmentParams.TIntensity> OnIntensity;
        public event Action<IEnvironmentConfiguration> OnEnvConfiguration;
        public IEnvironmentConfiguration EnvironmentConfig { get; } = new EnvironmentConfiguration();
        public GameObject EnvEvents => null;
    }
}
