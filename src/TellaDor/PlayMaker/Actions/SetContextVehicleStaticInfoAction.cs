/*
 * Reads vehicle-related entries from the context's original exercise parameters and publishes them
 * as context variables, each tagged with a BabelSignal. These cover session info, transmission,
 * ABS, ASR, ESP and four-wheel drive. Each entry is optional, and a missing key leaves its
 * variable unset.
 */
using TellaDor.Services;
using UnityEngine;
using TellaDor.Util;
using Zenject;
using Babel.Messaging;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
namespace TellaDor.PlayMaker.Actions
{
    [ActionCategory("JALTALOR ContextService")]
    [Tooltip("Set vehicle static info to context")]
    public class SetContextVehicleStaticInfoAction : ContextFsmStateAction
    {
        [Inject]
        private IVehicleDatabaseService vehicleDb;

        public override void ExecuteContextOperation()
        {
            string exerciseKey;
            if (ContextService.OriginalExerciseParameteres.TryGetValue("VEHICLE_TYPE", out exerciseKey))
            {
                string studentName = ContextService.GetVariableValue<string>("StudentName");
                string centerName = ContextService.GetVariableValue<string>("CenterName");
                // Session_Info is three newline-joined lines: student name, center name and
                // vehicle key. A missing name becomes an empty line, so without a center name the
                // middle line is blank.
                ContextService.SetVariableValue<string>("Session_Info", string.Join("\n", new string[] {studentName ?? string.Empty, centerName ?? string.Empty, exerciseKey }), BabelSignal.SessionInfo);
            }
            string transmission;
            if (ContextService.OriginalExerciseParameteres.TryGetValue("TRANSMISSION_TYPE", out transmission))
            {
                // Only the exact, case-sensitive text AUTOMATIC gives true; any other value gives
                // false.
                ContextService.SetVariableValue<bool>("Transmission", transmission.Equals("AUTOMATIC"), BabelSignal.Transmission);
            }
            string abs;
            if (ContextService.OriginalExerciseParameteres.TryGetValue("ABS", out abs))
            {
                // ABS, ASR and ESP likewise give true only for the exact text ACTIVATE.
                ContextService.SetVariableValue<bool>("AbsEnabled", abs.Equals("ACTIVATE"), BabelSignal.AbsEnabled);
            }
            string asr;
            if (ContextService.OriginalExerciseParameteres.TryGetValue("ASR", out asr))
            {
                ContextService.SetVariableValue<bool>("AsrEnabled", asr.Equals("ACTIVATE"), BabelSignal.AsrEnabled);
            }
            string esp;
            if (ContextService.OriginalExerciseParameteres.TryGetValue("ESP", out esp))
            {
                ContextService.SetVariableValue<bool>("EspEnabled", esp.Equals("ACTIVATE"), BabelSignal.EspEnabled);
            }
            // exerciseKey is null when VEHICLE_TYPE is absent, so the four-wheel-drive lookup is
            // skipped; otherwise the vehicle is found by its menu key.
            if (exerciseKey != null && vehicleDb.GetByMenuKey(exerciseKey).MotorVehicle.SerializedSettings != null)
            {
                ContextService.SetVariableValue<bool>("x4Enabled", vehicleDb.GetByMenuKey(exerciseKey).MotorVehicle.SerializedSettings.has4WheelDrive, BabelSignal.x4Enabled);
            }
            Finish();
        }
    }
}
