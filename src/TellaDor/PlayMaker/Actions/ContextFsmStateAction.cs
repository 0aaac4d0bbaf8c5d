/*
 * Base for the context actions. Zenject injects the context service and the configuration, and
 * entering the state calls ExecuteContextOperation, which each subclass implements; the subclasses
 * shown here end it with Finish.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Zenject;

using TellaDor.Configuration;
using TellaDor.Services;
using TellaDor.Services.Interop;
using TellaDor.Util;

namespace TellaDor.PlayMaker.Actions
{
    public abstract class ContextFsmStateAction : FsmStateAction
    {
      
        [Inject]
        protected IContextService ContextService;
        [Inject]
        protected IConfiguration Configuration;
        protected IInterOpResult result;

        #region FsmStateAction methods override     
        /// <summary>
        /// OnEnter does nothing but delegate, so subclasses get no extra setup before their
        /// operation runs.
        /// </summary>
        public override void OnEnter()
        {
            ExecuteContextOperation();
        }
        #endregion

        #region Abstract methods
        /// <summary>
        /// Logic to be implemented on derived class.
        /// </summary>
        public abstract void ExecuteContextOperation();
       #endregion
    }
}
