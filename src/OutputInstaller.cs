using TellaDor.Configuration;
using TellaDor.Services;

// Project context: the vehicle feel. Output_Hardware=0 binds the fake output (machines without a platform or Babel board);
// otherwise the output service with the Babel force feedback and the platform named by Output_Platform: 3DOF (the native
// 3-DOF driver), SimesBike (the motorcycle rig over Babel) or None (no platform).
public class OutputInstaller : JALTALORMonoInstaller
{
    public override void InstallBindings()
    {
        var configuration = Container.TryResolve<IConfiguration>();
        if (configuration == null || !configuration.TryGetValue("Output_Hardware", out bool hardware) || !hardware)
        {
            Container.BindInterfacesTo<FakeOutputService>().AsSingle();
            return;
        }
        var platform = configuration.GetValue("Output_Platform");
        if (platform == "3DOF") Container.Bind<IPlatformService>().To<PlatformService>().AsSingle();
        else if (platform == "SimesBike") Container.Bind<IPlatformService>().To<SimesBikePlatform>().AsSingle();
        else Container.Bind<IPlatformService>().To<FakePlatformService>().AsSingle();
        Container.Bind<IForceFeedbackService>().To<ForceFeedbackService>().AsSingle();
        Container.BindInterfacesTo<OutputService>().FromNewComponentOnNewGameObject().AsSingle();
    }
}
