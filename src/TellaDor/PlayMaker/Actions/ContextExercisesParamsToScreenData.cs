/*
 * Packs the context's current exercise configuration and original parameters into a new
 * HUDExerciseConfirmScreenData, then places it in an FSM object variable for a later screen action
 * to read.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using TellaDor.HUD;
using TellaDor.Services;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace TellaDor.PlayMaker.Actions
{
    [ActionCategory("JALTALOR ContextService")]
    [Tooltip("Convert exercise parameters stored in context to screendata")]
    public class ContextExercisesParamsToScreenData : ContextFsmStateAction
    {

        public FsmObject ScreenDataContainer;
        public override void ExecuteContextOperation()
        {

            // A fresh ScriptableObject is created on every entry, so each pass produces a new
            // instance rather than updating the previous one.
            HUDExerciseConfirmScreenData screenData = ScriptableObject.CreateInstance<HUDExerciseConfirmScreenData> ();
            screenData.ExerciseConfiguration = ContextService.CurrentExerciseConfiguration;
            screenData.Params = ContextService.OriginalExerciseParameteres;
            ScreenDataContainer.Value = screenData;

            Finish();
        }
    }
}
