using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using Zenject;

// The start: plays the engine's part, as the player opening the first scene. The installer lists below stand for the
// contexts that the scene file holds; every service, installer and the orchestrator are the program's own (src/).
public static class Start
{
    public static int Main(string[] args)
    {
        float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 5f;
        Application.SetDataRoot(AppContext.BaseDirectory);
        Directory.SetCurrentDirectory(AppContext.BaseDirectory); // the player runs in its own folder
        EngineLoop.Reset();

        var project = new GameObject("ProjectContext");
        // project installers
        project.AddComponent<GlobalServicesInstaller>();
        project.AddComponent<VehicleGlobalInstaller>();
        project.AddComponent<OutputInstaller>();
        project.AddComponent<InputInstaller>();
        project.AddComponent<VRInstaller>();
        project.AddComponent<TrainingManagerEditorGlobalInstaller>();
        ProjectContext.Create(project.GetComponents<MonoInstaller>());

        var scene = new GameObject("SceneContext");
        // scene installers
        scene.AddComponent<SceneServicesInstaller>();
        scene.AddComponent<VehicleInstaller>(); scene.AddComponent<TelemetryInstaller>();
        scene.AddComponent<EnvironmentInstaller>();
        scene.AddComponent<NetworkSyncInstaller>();
        scene.AddComponent<PassengersInstaller>();
        scene.AddComponent<TrafficInstaller>();
        scene.AddComponent<InfractionsInstaller>();
        scene.AddComponent<FlyCameraInstaller>();
        scene.AddComponent<PerceptionInstaller>();
        scene.AddComponent<CamerasInstaller>();
        scene.AddComponent<VRSceneInstaller>();
        scene.AddComponent<TrainingManagerInstaller>();
        scene.AddComponent<TrainingManagerEditorInstaller>(); scene.AddComponent<CircuitLinesInstaller>(); scene.AddComponent<FreeRoutesInstaller>();
        var sceneContext = SceneContext.Create(scene.GetComponents<MonoInstaller>()).Run();

        Debug.Log($"Running the frame loop for {seconds.ToString(CultureInfo.InvariantCulture)} s");
        EngineLoop.Run(seconds);
        Debug.Log($"Stopped at frame {Time.frameCount}, t={Time.time:F2} s");
        // Quitting: the engine ends the scene's context, then the project's.
        sceneContext.Dispose();
        ProjectContext.Reset();
        return 0;
    }
}
