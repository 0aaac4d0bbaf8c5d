/*
 * Sets an FSM bool telling whether beam lights are needed, based on the environment's current time
 * of day. It runs once on entry or, with everyFrame set, on every update until the state exits.
 */
using UnityEngine;
using HutongGames.PlayMaker;

using Zenject;

using TellaDor.Services.EnvironmentService;
using TellaDor.Services.EnvironmentService.EnvironmentParams;
using TellaDor.Services.Interop;
using TellaDor.Util;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace TellaDor.PlayMaker.Actions
{
    [ActionCategory("Environment")]
    [Tooltip("Get if the beam lights are needed")]
    public class GetDayTimeLightsNeeded : FsmStateAction
    {
        private IEnvironmentService environmentService;

        public FsmBool LightsNeeded;

        [Tooltip("Repeat every frame.")]
        public bool everyFrame;

       
        [Inject]
        public void PostInject(IEnvironmentService environmentService)
        {
            this.environmentService = environmentService;
        }

        public override void OnEnter()
        {
            GetDaytime();

            // Without everyFrame the action finishes here, so PlayMaker does not call OnUpdate for
            // it.
            if (!everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            GetDaytime();
        }

        private void GetDaytime()
        {
            // Until the service reports ready, the bool keeps whatever value it had before.
            if (ObjectUtil.IsNotNull(environmentService) && environmentService.IsServiceReady)
            {
                TDaytime actualDaytime = environmentService.EnvironmentConfig.CurrentDaytime;

                // Night, dawn and dusk give true; any other daytime value gives false.
                LightsNeeded.Value = actualDaytime == TDaytime.NIGHT ||
                                     actualDaytime == TDaytime.DAWN ||
                                     actualDaytime == TDaytime.DUSK;
            }
        }
    }
}
