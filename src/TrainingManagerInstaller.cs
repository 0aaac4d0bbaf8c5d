using System.IO;
using MojoSharp;
using MojoSharp.SmartObjects;
using TellaDor.Configuration;
using TellaDor.Services;
using TellaDor.Services.Locutions;
using TellaDor.Services.TrainingManager;
using TellaDor.Services.Tutorials;
using UnityEngine;

// Scene context: the data bus, the locutions, the inside-trigger test and the rear-view mirrors; with TrainingManager_Exercise on, the exercise
// that the configuration names, and the driving scene's training-manager object (Mojo manager, smart exercise and user vehicle, prefabs,
// step manager, audio) and its scene service.
public class TrainingManagerInstaller : JALTALORMonoInstaller
{
    // The scene's training-manager object; built with the default parts when the scene has none.
    public TrainingManagerSceneService trainingManager;

    public override void InstallBindings()
    {
        if (!Container.HasBinding<IDataBusService>()) Container.BindInterfacesTo<DataBusService>().AsSingle();
        if (!Container.HasBinding<IGlobalLocutionService>()) Container.BindInterfacesTo<GlobalLocutionService>().AsSingle();
        Container.BindInterfacesTo<IsInsideTriggerHelper>().AsSingle();
        Container.BindInterfacesTo<RearviewService>().AsSingle();
        var configuration = Container.TryResolve<IConfiguration>();
        if (configuration == null || !configuration.TryGetValue("TrainingManager_Exercise", out bool on) || !on) return;
        LoadExercise(configuration, Container.Resolve<IContextService>());
        if (trainingManager == null) trainingManager = BuildSceneObject();
        Container.BindInterfacesAndSelfTo<TrainingManagerSceneService>().FromInstance(trainingManager);
    }

    // Before the scene loads: the template TrainingManager_ExerciseId of the catalogue TrainingManager_ExercisesFile (under the streaming
    // assets) goes into the scene's exercise, which then starts on load; its file path names the exercise's folder beside the catalogue.
    static void LoadExercise(IConfiguration configuration, IContextService context)
    {
        string file = Path.Combine(Application.streamingAssetsPath, configuration.GetValue("TrainingManager_ExercisesFile")), id = configuration.GetValue("TrainingManager_ExerciseId");
        var exercise = (ExerciseConfiguration)(context.CurrentExerciseConfiguration ?? configuration.DefaultExercise);
        exercise.ExerciseTemplate = ExerciseTemplateDB.LoadExerciseTemplateFile(file, true).GetTemplate(id);
        context.SetVariableValue(ContextParamKeys.PARAM_TM_FILE, Path.Combine(Path.GetDirectoryName(file), id, Path.GetFileName(file)));
        context.SetVariableValue(ContextParamKeys.PARAM_SOCRATES_TMEXERCISE, true);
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
