/*
 * Emits one marker entry when the orchestrator reports that loading has finished. The constructor
 * subscribes through Init, OnLoadComplete builds an entry with id 999 stamped with the exercise
 * clock's time and raises OnEvent, and Dispose removes the subscription.
 */
namespace TellaDor.EventLog
{
    using TellaDor.Services;
    using System;

    public class OrchestratorEventFactory : IEventFactory
    {
        private ILocalizationService localization;

        private IOrchestrator orchestrator;
        
        /// <summary>
        /// Plain text assigned directly to Body, without the localization lookup the other
        /// factories use for their bodies.
        /// </summary>
        private string INITIAL_EVENT_BODY = "Initial Event";

        private ExerciseTimeManager _jaltalorTimeManager;

        public event Action<EventHistoryLog> OnEvent;

        public OrchestratorEventFactory(ILocalizationService localization, IOrchestrator orchestrator, ExerciseTimeManager jaltalorTimeManager)
        {
            this.localization = localization;
            this.orchestrator = orchestrator;
            _jaltalorTimeManager = jaltalorTimeManager;

            Init();
        }
        #region IEventFactory implementation

        public void Init()
        {
            orchestrator.OnLoadComplete += OnLoadComplete;
        }

        public void Dispose()
        {
            orchestrator.OnLoadComplete -= OnLoadComplete;
        }

        private void OnLoadComplete()
        {
            // With no subscriber attached nothing is built, so an entry appears only if OnEvent
            // was wired before loading finished.
            if (ObjectUtil.IsNotNull(OnEvent))
            {
                OnEvent(CreateInitialEvent());
            }
        }

        private EventHistoryLog CreateInitialEvent()
        {
            return new EventHistoryLog(999, _jaltalorTimeManager.GetCurrentTime())
            {
                Body = INITIAL_EVENT_BODY
            };
        }
        #endregion
    }
}
