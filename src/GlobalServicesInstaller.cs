/*
 * Creates the configuration service first and binds it as an instance, so later installers in the
 * project context can resolve it while installing.
 */
using System.Collections.Generic;
using TellaDor.Configuration;
using TellaDor.Log;
using TellaDor.PlayMaker;
using TellaDor.Services;
using TellaDor.SimulatorModes;

// Project context: the configuration (read here, so later installers can choose by it) and the global services.
public class GlobalServicesInstaller : JALTALORMonoInstaller
{
    public string configurationFile;
    public List<ConfigurableSetting> settings = new List<ConfigurableSetting>();

    public override void InstallBindings()
    {
        // An empty or missing file name is passed on as null.
        var configuration = new ConfigurationService(string.IsNullOrEmpty(configurationFile) ? null : configurationFile);
        // The inspector's settings are added after construction, in list order.
        foreach (var s in settings) configuration.AddSetting(s);
        Container.Bind<IConfiguration>().FromInstance(configuration);
        Container.BindInterfacesTo<SimulatorModesService>().AsSingle();
        Container.BindInterfacesTo<ContextService>().AsSingle();
        Container.BindInterfacesTo<LogService>().AsSingle();
        Container.BindInterfacesTo<LocalizationService>().AsSingle();
        Container.BindInterfacesAndSelfTo<GUIService>().AsSingle();
        Container.BindInterfacesTo<CoroutineService>().AsSingle();
        // The remaining global services are bound as singletons.
        Container.BindInterfacesAndSelfTo<GlobalOrchestrator>().AsSingle();
        Container.BindInterfacesTo<PlayMakerActionInjector>().AsSingle();
    }
}
