using System.Collections.Generic;
using TellaDor.PlayMaker;
using TellaDor.Services;
using UnityEngine;
using Zenject;

// Scene context: the orchestrator (it loads the scene's services by itself), object creation, the PlayMaker bridge and the
// GUI control signals.
public class SceneServicesInstaller : JALTALORMonoInstaller
{
    public List<GameObject> entities = new List<GameObject>();

    public override void InstallBindings()
    {
        if (!Container.HasBinding<SignalBus>()) SignalBusInstaller.Install(Container);
        Container.DeclareSignal<ErrorGUIControlSignal>();
        Container.DeclareSignal<ExitGUIControlSignal>();
        Container.BindInterfacesAndSelfTo<Orchestrator>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
        Container.BindInterfacesTo<GameObjectCreationService>().AsSingle().WithArguments(entities);
        Container.BindInterfacesTo<PlayMakerActionInjector>().AsSingle();
    }
}
