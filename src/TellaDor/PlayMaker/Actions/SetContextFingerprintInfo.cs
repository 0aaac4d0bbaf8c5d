/*
 * Copies the FingerprintTextFIR, FingerprintBase64WSQ and FingerprintBase64JPG strings from FSM
 * variables onto either the context's current student or its current instructor, as chosen by
 * IsStudentFingerPrint.
 */
using HutongGames.PlayMaker;
using TellaDor.Services.PlayerDataService;
using UnityEngine;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace TellaDor.PlayMaker.Actions
{
    [Tooltip("Set fingerprint info in context")]
    [ActionCategory("JALTALOR ContextService")]
    public class SetContextFingerprintInfo : ContextFsmStateAction
    {
        public bool IsStudentFingerPrint;

        /// <summary>
        /// UIHint.Variable makes the inspector offer FSM variables for these fields, so values set
        /// earlier in the FSM flow through.
        /// </summary>
        [UIHint(UIHint.Variable)]
        public FsmString FingerprintTextFIR;
        [UIHint(UIHint.Variable)]
        public FsmString FingerprintBase64WSQ;
        [UIHint(UIHint.Variable)]
        public FsmString FingerprintBase64JPG;

        public override void ExecuteContextOperation()
        {
            // All three fields go to the same person; the other record is left untouched.
            if(IsStudentFingerPrint)
            {
                ContextService.CurrentStudent.FingerprintTextFIR = FingerprintTextFIR.Value;
                ContextService.CurrentStudent.FingerprintBase64WSQ = FingerprintBase64WSQ.Value;
                ContextService.CurrentStudent.FingerprintBase64JPG = FingerprintBase64JPG.Value;
            }
            else
            {
                ContextService.CurrentInstructor.FingerprintTextFIR = FingerprintTextFIR.Value;
                ContextService.CurrentInstructor.FingerprintBase64WSQ = FingerprintBase64WSQ.Value;
                ContextService.CurrentInstructor.FingerprintBase64JPG = FingerprintBase64JPG.Value;
            }
            Finish();
        }
    }
}
