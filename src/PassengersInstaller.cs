using TellaDor.Configuration;

// Scene context: the passengers service. The instructor station (PI) gets its own, which only reports ready; the user's
// station runs the scene's passenger managers (BasicPassengersService) when the configuration's Passengers_Enabled is on,
// else a service that does nothing. List it before InfractionsInstaller, whose history logs the passenger requests.
public class PassengersInstaller : JALTALORMonoInstaller
{
    public override void InstallBindings()
    {
        if (SimMode.IsInstructorMode())
        {
            Container.BindInterfacesTo<DummyPIPassengersService>().AsSingle();
            return;
        }
        var configuration = Container.TryResolve<IConfiguration>();
        if (configuration != null && configuration.TryGetValue("Passengers_Enabled", out bool enabled) && enabled)
            Container.BindInterfacesAndSelfTo<BasicPassengersService>().FromNewComponentOnNewGameObject().AsSingle();
        else
            Container.BindInterfacesTo<DummyPassengersService>().AsSingle();
    }
}
