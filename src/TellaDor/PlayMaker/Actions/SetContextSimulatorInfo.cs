/*
 * Takes a SimulatorInfo object from an FSM variable, stores it as the context's current simulator
 * info, and copies its HWID, serial number and IP into three string context variables.
 */
using TellaDor.Services;
using UnityEngine;

using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace TellaDor.PlayMaker.Actions
{
    [Tooltip("Set Simulator info in context")]
    [ActionCategory("JALTALOR ContextService")]
    public class SetContextSimulatorInfo : ContextFsmStateAction
    {
        [UIHint(UIHint.FsmObject)]
        public FsmObject SimulatorInfo;
        public override void ExecuteContextOperation()
        {
            // When the variable is missing or holds another type, nothing is written and the
            // action simply finishes.
            if(ObjectUtil.IsNotNull( SimulatorInfo)&& SimulatorInfo.Value is SimulatorInfo)
            {
                ContextService.CurrentSimulatorInfo =(SimulatorInfo)SimulatorInfo.Value;
                ContextService.SetVariableValue<string>("Simulator_HWID", ((SimulatorInfo)SimulatorInfo.Value).HWID);
                ContextService.SetVariableValue<string>("Simulator_Serial_Number", ((SimulatorInfo)SimulatorInfo.Value).SerialNumber);
                ContextService.SetVariableValue<string>("Simulator_IP", ((SimulatorInfo)SimulatorInfo.Value).IP);
            }
            Finish();
        }
    }
}
