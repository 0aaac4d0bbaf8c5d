/*
 * Copies a CPF string from an FSM variable onto either the context's current student or its
 * current instructor, chosen by the IsStudentCPFCode flag.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace TellaDor.PlayMaker.Actions
{
    [ActionCategory("JALTALOR ContextService")]
    [Tooltip("Set CPF code in context")]
    public class SetContextCPFInfo : ContextFsmStateAction
    {
        public bool IsStudentCPFCode;
        [UIHint(UIHint.FsmString)]
        public FsmString CPFStringContainer;

        public override void ExecuteContextOperation()
        {
            
            
            // Only one of the two records is written per run; the other keeps its CPF.
            if(IsStudentCPFCode)
            {
                ContextService.CurrentStudent.CPF = CPFStringContainer.Value;
            }
            else
            {
                ContextService.CurrentInstructor.CPF= CPFStringContainer.Value;
            }
            Finish();
        }
    }
}
