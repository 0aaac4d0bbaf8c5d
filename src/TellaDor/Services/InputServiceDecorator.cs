/*
 * Serves as a base for input services that wrap another IInputService injected by Zenject. Every
 * input query and subscription is forwarded to decoratedService, and all of them except
 * GetActionId are virtual, so a subclass overrides only what it changes. GlobalInitialization
 * hooks the inner service's ready and failed events before starting it and raises both again with
 * the decorator as sender, so listeners see the decorator rather than the inner service.
 * ServiceName and IsServiceReady report the inner service's values.
 */
namespace TellaDor.Services
{
    using System;
    using Zenject;

    public abstract class InputServiceDecorator : IInputService
    {
        /// <summary>
        /// Only GlobalInitialization checks this for null; every forwarding member uses it
        /// directly, so it must be injected before any of them run.
        /// </summary>
        [Inject]
        public IInputService decoratedService;

        #region IGlobalService methods implementation
        public void GlobalInitialization()
        {
            // With no inner service nothing is hooked or started, so this method never leads to
            // OnServiceReady being raised.
            if (this.decoratedService != null)
            {
                // Handlers are attached before the inner GlobalInitialization call so a ready or
                // failed event raised during that call isn't missed.
                this.decoratedService.OnServiceReady += this.HandleOnGlobalServiceInitialized;
                // The lambda swaps the sender for this decorator and passes error, severity and
                // message on unchanged.
                this.decoratedService.OnServiceFailed += (service, error, severity, message) => this.OnServiceFailed?.Invoke(this, error, severity, message);
                this.decoratedService.GlobalInitialization();
            }
        }
        #endregion
        
        #region ZENJECT
        /// <summary>
        /// These lifecycle methods are empty here, for subclasses to override.
        /// </summary>
        public virtual void Initialize()
        {
            
        }

        public virtual void Tick()
        {
            
        }

        public virtual void Dispose()
        {
           
        }
        #endregion

        /// <summary>
        /// Unsubscribes first, so one subscription forwards readiness at most once, then raises
        /// this decorator's own OnServiceReady.
        /// </summary>
        protected virtual void HandleOnGlobalServiceInitialized(IService service)
        {
            this.decoratedService.OnServiceReady -= this.HandleOnGlobalServiceInitialized;

            this.NotifyReadiness();
        }

        private void NotifyReadiness()
        {
            this.OnServiceReady?.Invoke(this);
        }
        
        #region ISERVICE METHODS IMPLEMENTATIONS

        /// <summary>
        /// Reads through to the inner service, so by name and readiness the decorator looks the
        /// same as the service it wraps.
        /// </summary>
        public string ServiceName
        {
            get
            {
                return decoratedService.ServiceName;
            }
        }

        public bool IsServiceReady
        {
            get
            {
                return decoratedService.IsServiceReady;
            }
        }

        /// <summary>
        /// Raised by NotifyReadiness with this decorator as the argument, not the inner service.
        /// </summary>
        public event ServiceReady OnServiceReady;

        /// <summary>
        /// Raised with this decorator when the inner service fails.
        /// </summary>
        public event ServiceInitializationFailed OnServiceFailed;

        #endregion
        #region IINPUTSERVICE METHODS IMPLEMENTATIONS
        
        public virtual bool GetButton(int actionId)
        {
            return decoratedService.GetButton(actionId);
        }

        public virtual bool GetButtonUp(int actionId)
        {
            return decoratedService.GetButtonUp(actionId);
        }

        public virtual bool GetButtonDown(int actionId)
        {
            return decoratedService.GetButtonDown(actionId);
        }

        public virtual double GetButtonTimePressed(int actionId)
        {
            return decoratedService.GetButtonTimePressed(actionId);
        }

        public virtual bool GetAnyButton()
        {
            return decoratedService.GetAnyButton();
        }

        public virtual float GetAxis(int actionId)
        {
            return decoratedService.GetAxis(actionId);
        }

        public virtual int[] GetActionAxis()
        {
            return decoratedService.GetActionAxis();
        }

        public virtual int[] GetActionButtons()
        {
            return decoratedService.GetActionButtons();
        }

        public virtual void SubscribeAxis(Action<InputEventData> callback, int actionId)
        {
            decoratedService.SubscribeAxis(callback, actionId);
        }

        public virtual void SubscribeButtonPressed(Action<InputEventData> callback, int actionId)
        {
            decoratedService.SubscribeButtonPressed(callback, actionId);
        }

        public virtual void SubscribeButtonReleased(Action<InputEventData> callback, int actionId)
        {
            decoratedService.SubscribeButtonReleased(callback, actionId);
        }

        public virtual void UnsubscribeAxis(Action<InputEventData> callback, int actionId)
        {
            decoratedService.UnsubscribeAxis(callback, actionId);
        }

        public virtual void UnsubscribeButtonPressed(Action<InputEventData> callback, int actionId)
        {
            decoratedService.UnsubscribeButtonPressed(callback, actionId);
        }

        public virtual void UnsubscribeButtonReleased(Action<InputEventData> callback, int actionId)
        {
            decoratedService.UnsubscribeButtonReleased(callback, actionId);
        }

        /// <summary>
        /// Not virtual, so subclasses can't change how action names map to ids.
        /// </summary>
        public int GetActionId(string actionName)
        {
            return decoratedService.GetActionId(actionName);
        }

        /// <summary>
        /// Thresholds pass through unchanged, so a call with 0 and 0.7 asks the inner service
        /// exactly the same question.
        /// </summary>
        public virtual bool GetButtonTimedPressUp(int actionId, float time, float maxTime)
        {
            return decoratedService.GetButtonTimedPressUp(actionId, time, maxTime);
        }

        public virtual bool GetButtonTimedPressDown(int actionId, float pressedTime)
        {
            return decoratedService.GetButtonTimedPressDown(actionId, pressedTime);
        }

        public virtual bool GetButtonTimedPress(int actionId, float pressedTime)
        {
            return decoratedService.GetButtonTimedPress(actionId, pressedTime);
        }

        #endregion
    }
}
