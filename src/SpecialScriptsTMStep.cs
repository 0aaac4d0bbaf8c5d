/*
 * Training-manager step for scene setup. It loads the configured user-vehicle scripts into the
 * smart user vehicle, then the exercise's runtime scripts into the smart exercise. It has no
 * per-frame or teardown work.
 */
using MojoSharp.SmartObjects;
using TellaDor;
using UnityEngine;

public class SpecialScriptsTMStep : BaseTrainingManagerStep
{
    public override void InitializeInScene(IExerciseConfiguration exerciseConfiguration)
    {
        LoadVehicleScripts(exerciseConfiguration);
        LoadExerciseScripts(exerciseConfiguration);
    }

    public override void Update()
    {
        
    }

    public override void FinalizeInScene()
    {
        
    }

    private void LoadVehicleScripts(IExerciseConfiguration exerciseConfiguration)
    {
        // Load vehicle scripts
        var smartUserVehicle = TmService.SmartUserVehicle;        
        // LoadScripts and TmService are inherited from BaseTrainingManagerStep, since this class
        // doesn't define them.
        LoadScripts(smartUserVehicle, exerciseConfiguration.ExerciseTemplate.TrainingManagerExercise.UserVehicleScripts);
    }

    private void LoadExerciseScripts(IExerciseConfiguration exerciseConfiguration)
    {
        // Load exercise scripts
        var smartExercise = TmService.SmartExercise;
        LoadScripts(smartExercise, exerciseConfiguration.ExerciseTemplate.TrainingManagerExercise.RuntimeScripts);
    }
}
