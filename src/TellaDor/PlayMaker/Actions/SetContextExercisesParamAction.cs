/*
 * Stores the object held in an FSM variable in the context, under the key Exercise_Configuration,
 * as the exercise configuration.
 */
using TellaDor.Services;
using UnityEngine;

using TellaDor.Util;
using HutongGames.PlayMaker;

using Zenject;

using TellaDor.Services.Network;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace TellaDor.PlayMaker.Actions
{
    [ActionCategory("JALTALOR ContextService")]
    [Tooltip("Set exercise parameters in context")]
    public class SetContextExercisesParamAction : ContextFsmStateAction
    {
        public FsmObject ExerciseParameterToStoreIn ;

        public override void ExecuteContextOperation()
        {
            // The explicit cast throws InvalidCastException if the variable holds an object of
            // another type; a null value passes through.
            ContextService.SetVariableValue<IExerciseConfiguration>("Exercise_Configuration",(IExerciseConfiguration)ExerciseParameterToStoreIn.Value);
            Finish();
        }

       
    }
}
