using Perception;

// Scene context: the perception of the user's vehicle (its sensors). List it after the vehicle installer.
public class PerceptionInstaller : JALTALORMonoInstaller
{
    public override void InstallBindings() => Container.BindInterfacesAndSelfTo<PerceptionService>().AsSingle();
}
