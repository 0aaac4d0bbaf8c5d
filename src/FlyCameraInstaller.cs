using TellaDor.Services;
using TrainingManager.Signals;
using Zenject;

// Scene context of the training manager's camera: the runtime menu and the camera signals the fly-camera actions use.
public class FlyCameraInstaller : JALTALORMonoInstaller
{
    public override void InstallBindings()
    {
        if (!Container.HasBinding<SignalBus>()) SignalBusInstaller.Install(Container);
        Container.DeclareSignal<Camera2DModeSignal>();
        Container.DeclareSignal<Camera3DModeSignal>();
        Container.DeclareSignal<CameraSliderZoom>();
        Container.DeclareSignal<CameraEnableMovement>();
        Container.Bind<TMRuntimeMenu>().FromNewComponentOnNewGameObject().AsSingle();
    }
}
