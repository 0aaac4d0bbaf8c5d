/*
 * Calls ClosingSession on the injected context service when its state is entered, then finishes.
 * It derives straight from FsmStateAction and receives the service through field injection.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using TellaDor.Services;
using Zenject;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace TellaDor.PlayMaker.Actions
{
    [ActionCategory("JALTALOR ContextService")]
    [Tooltip("Set variable to context")]
    public class SetContextClosingBabelSession : HutongGames.PlayMaker.FsmStateAction
    {
        [Inject]
        private IContextService _contextService;

        public override void OnEnter()
        {
            _contextService.ClosingSession();
            Finish();
        }
    }
}
