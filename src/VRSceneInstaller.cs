using FENVENIA.PerformanceDebugger.Windows;
using TellaDor.Services;
using TellaDor.Services.VR;
using UnityEngine;

// Scene context: the scene's VR set-up (it places the Leap rig and base stations on the main camera, so it needs the camera
// service: list this installer after the camera's) and the performance debugger with the services its windows use.
public class VRSceneInstaller : JALTALORMonoInstaller
{
    public override void InstallBindings()
    {
        if (Container.HasBinding<IAWSCameraService>()) Container.BindInterfacesTo<SceneVRService>().AsSingle();
        else Debug.LogWarning("[VR] no camera service in this scene: no scene VR service");
        Container.Bind<IBundleService>().To<BundleService>().AsSingle();
        Container.Bind<IVegetationService>().To<VegetationService>().AsSingle();
        Container.Bind<PerformanceDebuggerManager>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
    }
}
