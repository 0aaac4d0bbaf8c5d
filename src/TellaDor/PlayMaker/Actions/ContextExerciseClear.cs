/*
 * Resets exercise-related state on entry. It clears the injected training manager service, drops
 * the context's statistics, infractions and points, and removes four exercise variables by name
 * before finishing.
 */
using Zenject;
using HutongGames.PlayMaker;
using TellaDor.Services;
using TellaDor.Services.TrainingManager;

namespace TellaDor.PlayMaker.Actions
{
    [ActionCategory("JALTALOR ContextService")]
    [Tooltip("Clear exercise stored in context")]
    public class ContextExerciseClear : ContextFsmStateAction
    {
        [Inject]
        private ITrainingManagerGlobalService tmService;



        public override void ExecuteContextOperation()
        {
            tmService.Clear();
            // The null-conditional call skips clearing when no statistics are stored; the
            // reference is set to null either way.
            ContextService.CurrentExerciseStatistics?.Clear();
            ContextService.CurrentExerciseStatistics = null;

            if (ContextService.ExerciseInfractions != null)
            {
                ContextService.ExerciseInfractions = null;
            }
          
            ContextService.ExercisePoints = null;

            ContextService.ClearVariable("ExerciseID");
            ContextService.ClearVariable("SessionID");

            ContextService.ClearVariable("ExerciseType");
            ContextService.ClearVariable("TMVersion");
            Finish();
        }
    }
}
