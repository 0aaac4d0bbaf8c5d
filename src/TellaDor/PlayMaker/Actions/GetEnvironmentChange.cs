/*
 * Watches for environment configuration changes while its state is active. Entering subscribes to
 * the service's OnEnvConfiguration event, exiting unsubscribes, and any notification in between
 * sets the FSM bool Change to true.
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
    public class GetEnvironmentChange : FsmStateAction
    {
        IEnvironmentService environmentService;
        public FsmBool Change;
        
        [Inject]
        public void PostInject(IEnvironmentService environmentService )
        {
           
            this.environmentService = environmentService;
            
        }
       
        // Code that runs when entering the state.
        public override void OnEnter()
        {
            
            if (ObjectUtil.IsNotNull(environmentService))
            {
                environmentService.OnEnvConfiguration += GetChanges;
            }
        }

        public override void OnExit()
        {
            if (ObjectUtil.IsNotNull(environmentService))
            {
                // Unsubscribing on exit stops the handler from setting the flag after the state
                // has been left.
                environmentService.OnEnvConfiguration -= GetChanges;
            }
        }

        private void GetChanges(IEnvironmentConfiguration environmentConfiguration)
        {
            // The flag is only ever set here, never reset, so the FSM must set it back to false to
            // detect the next change.
            Change.Value = true;
        }
    }
}
