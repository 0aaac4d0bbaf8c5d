 /*
  * Stores the FSM string's value in the context under the fixed key ConfirmedRegistration, then
  * finishes. The key is hard-coded, so every instance of this action writes the same context
  * variable.
  */
 using UnityEngine;

using HutongGames.PlayMaker;
using TellaDor.Services;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace TellaDor.PlayMaker.Actions
{
    [ActionCategory("JALTALOR ContextService")]
    [Tooltip("Set Confirmed Registration param in context")]
    public class SetContextConfirmedRegistrationAction : ContextFsmStateAction
    {
        [UIHint(UIHint.FsmString)]
        public FsmString ConfirmedRegistrationValue;

        public override void ExecuteContextOperation()
        {
            ContextService.SetVariableValue<string>("ConfirmedRegistration", ConfirmedRegistrationValue.Value);
            
            Finish();
        }
    }
}
