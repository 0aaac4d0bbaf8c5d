using TellaDor.Services.EnvironmentService;

// Scene context: the scene's environment (daytime, weather, intensity, modifiers, dust cloud). List it before
// InfractionsInstaller, whose fixed environment then steps aside.
public class EnvironmentInstaller : JALTALORMonoInstaller
{
    public override void InstallBindings() => Container.BindInterfacesAndSelfTo<EnvironmentSceneService>().AsSingle();
}
