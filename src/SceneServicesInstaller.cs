using System.Collections.Generic;
using TellaDor.PlayMaker;
using TellaDor.Services;
using UnityEngine;

// Scene context: the orchestrator (it loads the scene's services by itself), object creation and the PlayMaker bridge.
public class SceneServicesInstaller : JALTALORMonoInstaller
{
    public List<GameObject> entities = new List<GameObject>();

    public override void InstallBindings()
    {
        Container.BindInterfacesAndSelfTo<Orchestrator>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
        Container.BindInterfacesTo<GameObjectCreationService>().AsSingle().WithArguments(entities);
        Container.BindInterfacesTo<PlayMakerActionInjector>().AsSingle();
    }
}
