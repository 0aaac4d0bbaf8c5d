/*
 * On entering its state, calls LoadingSession on the injected context service and then on the GUI
 * service, in that order, and finishes immediately.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using TellaDor.Services;
using Zenject;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace TellaDor.PlayMaker.Actions
{
    [ActionCategory("JALTALOR Flow")]
    [Tooltip("Set variable to services")]
    public class SetLoadingSession : HutongGames.PlayMaker.FsmStateAction
    {
        [Inject]
        private IContextService _contextService;
        [Inject]
        private IGUIService _guiService;

        public override void OnEnter()
        {
            _contextService.LoadingSession();
            _guiService.LoadingSession();
            Finish();
        }
    }
}
