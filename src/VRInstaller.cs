using TellaDor.Configuration;
using TellaDor.Services.VR;

// Project context: the global VR service. Configuration_VR_Build=0 stands for a build without VR support (the dummy service:
// never VR, no calibration); otherwise GlobalVRService, which starts XR when Configuration_Uses_VR is set.
public class VRInstaller : JALTALORMonoInstaller
{
    public override void InstallBindings()
    {
        var configuration = Container.TryResolve<IConfiguration>();
        int vrBuild;
        if (configuration != null && configuration.TryGetValue("Configuration_VR_Build", out vrBuild) && vrBuild == 0)
            Container.BindInterfacesTo<DummyGlobalVRService>().AsSingle();
        else
            Container.BindInterfacesTo<GlobalVRService>().AsSingle();
    }
}
