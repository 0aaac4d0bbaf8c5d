/*
 * On entering its state, checks whether any applied environment modifier is an AquaplaningModifier
 * and fires the matching event. If the environment service was not injected, no event fires and
 * the state stays where it is.
 */
using UnityEngine;
using HutongGames.PlayMaker;

using Zenject;
using System.Linq;

using TellaDor.Services.EnvironmentService;

using TellaDor.Util;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace TellaDor.PlayMaker.Actions
{
    [ActionCategory("Environment")]
    [Tooltip("Check if aquaplaning is active")]
    public class CheckAquaplaningModifier : FsmStateAction
    {
        public FsmEvent AquaplaningActiveEvent;
        public FsmEvent AquaplaningDisabledEvent;

        IEnvironmentService environmentService;

        [Inject]
        public void Inject(IEnvironmentService environmentService)
        {
            this.environmentService = environmentService;
        }

        // Code that runs when entering the state.
        public override void OnEnter()
        {
            if (ObjectUtil.IsNotNull(environmentService))
            {
                // Any stops at the first match, so one aquaplaning modifier among several is
                // enough.
                if(environmentService.EnvironmentConfig.ModifiersApplied.Any(p=>p is AquaplaningModifier))
                {
                    Fsm.Event(AquaplaningActiveEvent);
                }
                else
                {
                    // The disabled event is optional; if it is left empty, a state without
                    // aquaplaning fires nothing.
                    if(AquaplaningDisabledEvent!=null)
                    Fsm.Event(AquaplaningDisabledEvent);
                }
            }
               
        }


    }
}
