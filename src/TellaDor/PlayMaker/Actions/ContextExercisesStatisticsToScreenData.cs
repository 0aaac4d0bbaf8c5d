/*
 * Wraps the context's current exercise statistics in a new HUDExcerciseStatisticsScreenData and
 * stores it in an FSM object variable for the statistics screen.
 */
using HutongGames.PlayMaker;
using UnityEngine;

using TellaDor.HUD;
using TellaDor.Services;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace TellaDor.PlayMaker.Actions
{
    [ActionCategory("JALTALOR ContextService")]
    [Tooltip("Convert exercise Statistics stored in context to screendata")]
    public class ContextExercisesStatisticsToScreenData : ContextFsmStateAction
    {
        public FsmObject  ScreenDataContainer;
        public override void ExecuteContextOperation()
        {
            
            HUDExcerciseStatisticsScreenData screenData = ScriptableObject.CreateInstance<HUDExcerciseStatisticsScreenData> ();
            // Only the reference is stored; if the statistics were cleared to null beforehand, the
            // screen data carries null.
            screenData.Stats = ContextService.CurrentExerciseStatistics;

            ScreenDataContainer.Value = screenData;

            Finish();
        }
    }
}
