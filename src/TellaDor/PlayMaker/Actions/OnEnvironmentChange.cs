/*
 * Turns environment configuration changes into an FSM event. While its state is active, it listens
 * to the service's OnEnvConfiguration event, fires Change on each notification, and unsubscribes
 * on exit.
 */
using UnityEngine;
using TellaDor.Services.EnvironmentService;
using Zenject;
using HutongGames.PlayMaker;
using TellaDor.Util;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace TellaDor.PlayMaker.Actions
{
    [ActionCategory("Environment")]
    [Tooltip("Get an environment change")]
    public class OnEnvironmentChange : FsmStateAction
    {
        IEnvironmentService environmentService;
      
        public FsmEvent Change;
        
     

        [Inject]
        public void PostInject(IEnvironmentService environmentService)
        {
            this.environmentService =environmentService;
        }

        // Code that runs when entering the state.
        public override void OnEnter()
        {
           
            if (ObjectUtil.IsNotNull(environmentService))
            {
                // The action never finishes on its own, so it stays subscribed until the state
                // exits.
                environmentService.OnEnvConfiguration += GetChanges;
            }
        }

        public override void OnExit()
        {
            if (ObjectUtil.IsNotNull(environmentService))
            {
                environmentService.OnEnvConfiguration -= GetChanges;
            }
        }

        private void GetChanges(IEnvironmentConfiguration environmentConfiguration)
        {
           // The configuration argument is ignored; the event signals only that a change happened.
           Fsm.Event(Change);
        }
    }
}
