/*
 * On entering its state, fires TransitionEvent when the environment's current weather intensity
 * equals the intensity set in the inspector.
 */
using UnityEngine;
using HutongGames.PlayMaker;

using Zenject;

using TellaDor.Services.EnvironmentService;
using TellaDor.Services.EnvironmentService.EnvironmentParams;

using TellaDor.Util;
using TellaDor.Services.Interop;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace TellaDor.PlayMaker.Actions
{
    [ActionCategory("Environment")]
    [Tooltip("CheckCurrentWeatherIntensity")]
    public class CheckWeatherIntensity : FsmStateAction
    {

        public TIntensity IntensitytoCheck;
        public FsmEvent TransitionEvent;

        IEnvironmentService environmentService;

        [Inject]
        public void Inject(IEnvironmentService environmentService)
        {
            this.environmentService = environmentService;
        }

        // Code that runs when entering the state.
        public override void OnEnter()
        {
            if(ObjectUtil.IsNotNull(environmentService))
            {
                // Only exact equality counts; a different intensity, or an environment service
                // that was not injected, fires no event, so the state does not move on from here.
                if (environmentService.EnvironmentConfig.CurrentIntensity == IntensitytoCheck)
                {
                    Fsm.Event(TransitionEvent);
                }
            }
               
        }


    }
}
