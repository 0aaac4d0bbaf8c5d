/*
 * Clears and drops the context's current exercise statistics and removes the SessionID variable.
 * This is a narrower reset than ContextExerciseClear, which also removes the exercise ID, type and
 * TMVersion.
 */
using HutongGames.PlayMaker;
using TellaDor.Services;
using TellaDor.Services.TrainingManager;
using Zenject;

namespace TellaDor.PlayMaker.Actions
{
    [Tooltip("Clear exercise params from context")]
    [ActionCategory("JALTALOR ContextService")]
    public class ContextExerciseParamClear : ContextFsmStateAction
    {
        public override void ExecuteContextOperation()
        {
            ContextService.CurrentExerciseStatistics?.Clear();
            ContextService.CurrentExerciseStatistics = null;
            ContextService.ClearVariable("SessionID");
            Finish();
        }
    }
}
