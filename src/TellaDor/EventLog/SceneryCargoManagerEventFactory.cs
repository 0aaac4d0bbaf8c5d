/*
 * Records cargo operations from the scenery cargo manager as SceneryCargoHistoryLog entries
 * stamped with the exercise clock's time. The constructor stores the manager and clock and
 * subscribes through Init. Shovel unloads and user-cleared dumper loads each raise OnEvent when it
 * has a subscriber, and Dispose removes both handlers.
 */
using System;
using UnityEngine;


namespace TellaDor.EventLog {
    public class SceneryCargoManagerEventFactory : IEventFactory {
        private ISceneryCargoManager cargoManager;
        private ExerciseTimeManager jaltalorTimeManager;
        public event Action<EventHistoryLog> OnEvent;

        public SceneryCargoManagerEventFactory(ISceneryCargoManager _cargoManager, ExerciseTimeManager _jaltalorTimeManager) {
            cargoManager = _cargoManager;
            jaltalorTimeManager = _jaltalorTimeManager;

            Init();
        }

        public void Init() {
            cargoManager.OnShovelUnloaded += OnShovelUnloaded;
            cargoManager.OnUserClearDumpersLoad += this.OnUserClearDumpersLoad;
        }

        public void Dispose() {
            cargoManager.OnShovelUnloaded -= OnShovelUnloaded;
            cargoManager.OnUserClearDumpersLoad -= this.OnUserClearDumpersLoad;
        }

        /// <summary>
        /// The unloaded amount reported by the manager is carried into the entry with id 263.
        /// </summary>
        private void OnShovelUnloaded(float _cargoInDumper) {
            if (ObjectUtil.IsNotNull(OnEvent)) {
                OnEvent.Invoke(CreateCargoOperationEvent(_cargoInDumper));
            }
        }

        /// <summary>
        /// The per-dumper cargo array is not used; the entry records id 272 with a cargo value of
        /// zero.
        /// </summary>
        private void OnUserClearDumpersLoad(float[] _cargo)
        {
            if (ObjectUtil.IsNotNull(OnEvent))
            {
                OnEvent.Invoke(CreateOnUserClearDumpersLoadEvent());
            }
        }

        private EventHistoryLog CreateCargoOperationEvent(float _cargoInDumper) {

            return new SceneryCargoHistoryLog(263, _cargoInDumper, jaltalorTimeManager.GetCurrentTime());
        }

        private EventHistoryLog CreateOnUserClearDumpersLoadEvent()
        {
            Debug.Log("CD: Llamada al evento de marcha de dumpers");

            return new SceneryCargoHistoryLog(272, 0.0f, jaltalorTimeManager.GetCurrentTime());
        }


    }
}
