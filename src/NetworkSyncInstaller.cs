using TellaDor.Services;

// Scene context: the network session (whether a station is linked) and the program's network messages, used by the
// behaviours that sync objects to the instructor station and by the deformable surfaces' map streaming.
public class NetworkSyncInstaller : JALTALORMonoInstaller
{
    public override void InstallBindings()
    {
        Container.BindInterfacesTo<NetService>().AsSingle();
        Container.BindInterfacesTo<NetworkMessageService>().AsSingle();
    }
}
