/*
 * Writes the FSM string's current value to the context under a variable name typed in the
 * inspector, then finishes; GetContextStringVariableAction reads such values back.
 */
using HutongGames.PlayMaker;

using TellaDor.Services;
using TellaDor.Util;
using UnityEngine;

using TellaDor.Services.Serialization;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace TellaDor.PlayMaker.Actions
{
	[ActionCategory("JALTALOR ContextService")]
	[Tooltip("Set variable to context")]
	public class SetContextStringVariableAction : ContextFsmStateAction
	{
		public string variableName;
		public FsmString variableValue;
		public override void ExecuteContextOperation()
		{
			
			ContextService.SetVariableValue<string>(variableName,variableValue.Value);
			
			Finish();
		}
	}
}
