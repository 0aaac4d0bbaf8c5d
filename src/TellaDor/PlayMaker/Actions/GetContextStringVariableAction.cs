using HutongGames.PlayMaker;

using TellaDor.Services;
using TellaDor.Util;
using UnityEngine;
using TellaDor.HUD;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace TellaDor.PlayMaker.Actions
{
    /// <summary>
    /// Reads a string context variable, with a configuration fallback of the same name when it is null.
    /// </summary>
    [ActionCategory("JALTALOR ContextService")]
    [Tooltip("Get variable from context")]
    public class GetContextStringVariableAction : ContextFsmStateAction
    {
       
        public string variableName;
        public FsmString variableValue;
      

        public override void ExecuteContextOperation()
        {

            string value = ContextService.GetVariableValue<string>(variableName);
            // A null result is replaced by the configuration value of the same name; the fallback
            // may also leave it null.
            if (value == null)
            {
                Configuration.TryGetValue(variableName, out value);
            }

            variableValue.Value = value;
            Finish();
        }

       
    }
}
