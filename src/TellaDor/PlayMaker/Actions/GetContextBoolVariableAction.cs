/*
 * Reads the named context variable as a bool and writes it into an FSM bool variable, finishing at
 * once.
 */
using HutongGames.PlayMaker;

using TellaDor.Services;
using TellaDor.Util;
using UnityEngine;
using TellaDor.HUD;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace TellaDor.PlayMaker.Actions
{
    [ActionCategory("JALTALOR ContextService")]
    [Tooltip("Get variable from context")]
    public class GetContextBoolVariableAction : ContextFsmStateAction
    {
       
        public string variableName;
        public FsmBool variableValue;
      

        public override void ExecuteContextOperation()
        {

            // The value is read once on entry; later changes to the context variable are not
            // picked up unless the state is entered again.
            variableValue.Value = ContextService.GetVariableValue<bool>(variableName);
            Finish();
        }

        
    }
}
