using MojoSharp;
using MojoSharp.SmartObjects;
using TellaDor.Configuration;
using TellaDor.Services;
using TellaDor.Services.Locutions;
using TellaDor.Services.TrainingManager;
using TellaDor.Services.Tutorials;
using UnityEngine;

// Scene context: the data bus, the locutions and the inside-trigger test; with TrainingManager_Exercise on, the driving scene's training-manager
// object (Mojo manager, smart exercise and user vehicle, prefabs, step manager, audio) and its scene service.
public class TrainingManagerInstaller : JALTALORMonoInstaller
{
    // The scene's training-manager object; built with the default parts when the scene has none.
    public TrainingManagerSceneService trainingManager;

    public override void InstallBindings()
    {
        if (!Container.HasBinding<IDataBusService>()) Container.BindInterfacesTo<DataBusService>().AsSingle();
        if (!Container.HasBinding<IGlobalLocutionService>()) Container.BindInterfacesTo<GlobalLocutionService>().AsSingle();
        Container.BindInterfacesTo<IsInsideTriggerHelper>().AsSingle();
        var configuration = Container.TryResolve<IConfiguration>();
        if (configuration == null || !configuration.TryGetValue("TrainingManager_Exercise", out bool on) || !on) return;
        if (trainingManager == null) trainingManager = BuildSceneObject();
        Container.BindInterfacesAndSelfTo<TrainingManagerSceneService>().FromInstance(trainingManager);
    }

    static TrainingManagerSceneService BuildSceneObject()
    {
        var go = new GameObject("TrainingManager");
        go.AddComponent<MojoManager>();
        go.AddComponent<SmartExercise>();
        go.AddComponent<SmartUserVehicle>();
        var trigger = new GameObject("TMTrigger");
        trigger.SetActive(false);
        trigger.transform.SetParent(go.transform, false);
        trigger.AddComponent<BoxCollider>().isTrigger = true;
        trigger.AddComponent<SmartTrigger>();
        var prefabs = go.AddComponent<TrainingManagerScenePrefabs>();
        prefabs.TriggerPrefab = trigger;
        var service = go.AddComponent<TrainingManagerSceneService>();
        Assign(service, "stepManager", go.AddComponent<TrainingManagerStepManager>());
        Assign(service, "audioManager", go.AddComponent<TrainingManagerAudioManager>());
        return service;
    }

    // The scene file's serialized references.
    static void Assign(object target, string field, object value) =>
        target.GetType().GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(target, value);
}
