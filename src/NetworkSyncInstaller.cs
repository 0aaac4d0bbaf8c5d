using TellaDor.Services;
using Zenject;

// Scene context: the network session (whether a station is linked) and the program's network messages, used by the
// behaviours that sync objects to the instructor station and by the deformable surfaces' map streaming.
public class NetworkSyncInstaller : JALTALORMonoInstaller
{
    public override void InstallBindings()
    {
        Container.BindInterfacesTo<NetService>().AsSingle();
        BindMessageService(Container);
    }

    // The network messages, also for the scenes without this installer (cameras, traffic): bound once, as itself too so
    // that whoever links the station can set its client.
    public static void BindMessageService(DiContainer container)
    {
        if (!container.HasBinding<INetworkMessageService>()) container.BindInterfacesAndSelfTo<NetworkMessageService>().AsSingle();
    }
}
