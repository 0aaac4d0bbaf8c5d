/*
 * Removes the single context variable named in the inspector, then finishes. The name is a plain
 * string rather than an FSM variable, so it is fixed for each action instance.
 */
using HutongGames.PlayMaker;
using TellaDor.Services;
using UnityEngine;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace TellaDor.PlayMaker.Actions
{
    [ActionCategory("JALTALOR ContextService")]
    [Tooltip("Clear the context variable")]
    public class ContextVariableClean : ContextFsmStateAction
    {
        public string contextVariable;
        public override void ExecuteContextOperation()
        {
            ContextService.ClearVariable(contextVariable);
            Finish();
        }
    }
}
