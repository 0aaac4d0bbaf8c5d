/*
 * On entering its state, compares the environment's current weather with the weather chosen in the
 * inspector, and fires TransitionEvent only when they match exactly.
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
    [Tooltip("CheckCurrentWeather")]
    public class CheckWeather : FsmStateAction
    {
        public TWeather WeathertoCheck;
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
                // A mismatch, or a missing environment service, fires nothing and leaves the state
                // in place, so other actions or transitions must handle that case.
                if (environmentService.EnvironmentConfig.CurrentWeather == WeathertoCheck)
                {
                    Fsm.Event(TransitionEvent);
                }
            }
               
        }


    }
}
