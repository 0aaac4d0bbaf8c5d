using System.Collections.Generic;
using TellaDor.Configuration;
using TellaDor.Services;
using VehicleFactory;
using Zenject;

// Scene context: the traffic (service, its vehicle factory, collider and player-finder factories, network messages).
// Its settings go to the configuration (TrafficSetting, BasicScenerySetting) or, for the language's speed limits
// (TrafficSpeedsSetting), to the localization. List it after the vehicle installer and before InfractionsInstaller,
// whose scene without traffic then steps aside.
public class TrafficInstaller : JALTALORMonoInstaller
{
    public List<ConfigurableSetting> settings = new List<ConfigurableSetting>();

    public override void InstallBindings()
    {
        var configuration = Container.TryResolve<IConfiguration>();
        var localization = Container.TryResolve<ILocalizationService>();
        foreach (var s in settings)
            if (s is TrafficSpeedsSetting) localization?.AddSetting(s);
            else configuration?.AddSetting(s);
        NetworkSyncInstaller.BindMessageService(Container);
        Container.Bind<IGlobalSceneryService>().To<GlobalSceneryService>().AsSingle();
        Container.BindInterfacesTo<TrafficVehicleFactoryService>().AsSingle();
        Container.BindFactory<EncapsulateColliderUtility, TrafficService.ColliderFactory>();
        Container.BindFactory<JALTALORTrafficPlayerFinder, TrafficService.PlayerFinderFactory>();
        Container.BindInterfacesAndSelfTo<TrafficService>().FromNewComponentOnNewGameObject().AsSingle();
    }
}
