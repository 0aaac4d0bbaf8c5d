using TellaDor;
using TellaDor.Configuration;
using TellaDor.Services;
using TellaDor.Services.Telemetry;
using TellaDor.Vehicles;
using TellaDor.Signals;
using VehicleFactory;
using Zenject;

// Scene context: the user's vehicle (service, factory, spawner, spawn points, its spawn and zone signals), the exercise
// clock and, in replay mode, the replay frame counter.
public class VehicleInstaller : JALTALORMonoInstaller
{
    public override void InstallBindings()
    {
        if (!Container.HasBinding<SignalBus>()) SignalBusInstaller.Install(Container);
        Container.DeclareSignal<StartSpawnSignal>();
        Container.DeclareSignal<EndSpawnSignal>();
        Container.DeclareSignal<SpawnRequestedSignalByTransform>();
        Container.DeclareSignal<SpawnRequestedSignalByVectorQuaternion>();
        Container.DeclareSignal<VehicleEnterInZone>();
        Container.BindInterfacesTo<SpawnPointService>().AsSingle();
        Container.BindInterfacesTo<VehicleFactoryService>().AsSingle();
        Container.BindInterfacesTo<VehicleSpawnerService>().FromNewComponentOnNewGameObject().AsSingle();
        Container.BindInterfacesTo<VehicleService>().AsSingle();
        Container.Bind<ExerciseTimeManager>().AsSingle().NonLazy();
        if (SimMode.IsReplayMode()) Container.BindInterfacesAndSelfTo<SceneReplayService>().AsSingle();
    }
}

// Project context: the vehicle database, the global telemetry access point and the error handler.
public class VehicleGlobalInstaller : JALTALORMonoInstaller
{
    public override void InstallBindings()
    {
        Container.BindInterfacesTo<VehicleDatabaseService>().AsSingle();
        Container.BindInterfacesTo<GlobalTelemetryService>().AsSingle();
        Container.BindInterfacesTo<TellaDor.Logging.ErrorHandler>().AsSingle();
    }
}
