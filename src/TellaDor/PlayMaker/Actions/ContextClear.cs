/*
 * Empties the shared context service of all its data when its state is entered, then finishes the
 * action at once.
 */
using TellaDor.Services;
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace TellaDor.PlayMaker.Actions
{
    [Tooltip("Clear all data from context")]
    [ActionCategory("JALTALOR ContextService")]
    public class ContextClear : ContextFsmStateAction
    {        

        public override void ExecuteContextOperation()
        {
            ContextService.Clear();

            Finish();
        }
    }
}
