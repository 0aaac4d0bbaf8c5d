using System;
using System.IO;
using System.Linq;
using TellaDor.Configuration;
using TellaDor.Services;
using UnityEngine;

// Project context: the input library's manager (with the input debug panel, injected by the scene), the input service
// (Rewired service decorated with the mappers), the map switch, the custom-controller sources and InputHelper.
public class InputInstaller : JALTALORMonoInstaller
{
    public override void InstallBindings()
    {
        var configuration = Container.TryResolve<IConfiguration>();
        string Value(string key, string fallback) => configuration?.GetValue(key) ?? fallback;

        Container.Bind<string>().WithId("InputPlayerName").FromInstance(Value("Input_PlayerName", "Player0"));
        var go = new GameObject("Rewired Input Manager");
        go.SetActive(false);
        go.AddComponent<Rewired.InputManager>().dataFile = Path.Combine(AppContext.BaseDirectory, "Data", Value("Input_DataFile", "Input.xml"));
        go.AddComponent<InputRuntimeDebug>().idsAlwaysTrue = Value("InputDebug_AlwaysTrue", "")
            .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => int.Parse(s.Trim())).ToList();
        DontDestroyOnLoad(go);
        go.SetActive(true);

        // The Rewired service is given to the decorator only, so it is neither injected elsewhere nor initialized twice.
        Container.Bind(typeof(IInputService), typeof(IGlobalService), typeof(Zenject.IInitializable), typeof(Zenject.ITickable)).To<MappedInputService>()
            .FromMethod(c => c.Instantiate<MappedInputService>(c.Instantiate<RewiredInputService>())).AsSingle();
        Container.BindInterfacesTo<InputMapService>().AsSingle();
        Container.BindInterfacesAndSelfTo<FalseEventsControllerForRewired>().AsSingle();
        Container.BindInterfacesAndSelfTo<OnGUIControllerForRewired>().AsSingle().NonLazy();
        Container.Bind<IMapper>().To<IgnitionKeyMapper>().AsSingle();
        Container.Bind<InputHelper>().AsSingle();
    }
}
