/*
 * Converts traffic service notifications into timestamped history entries with localized bodies.
 * Init, run from the constructor, wires nine service events to handlers, with accidents and broken
 * cars sharing one handler. Each handler builds its entry only when OnEvent has a subscriber and
 * then raises it. Dispose removes the same nine subscriptions, so any event added to Init needs a
 * matching removal there.
 */
using System;
using TellaDor.Services;

namespace TellaDor.EventLog {
	public class TrafficEventFactory : IEventFactory {
		private ILocalizationService localization;
		private ITrafficService trafficService;
		private ExerciseTimeManager _jaltalorTimeManager;

		public event Action<EventHistoryLog> OnEvent;

		public TrafficEventFactory(ILocalizationService localization, ITrafficService trafficService, ExerciseTimeManager jaltalorTimeManager) {
			this.localization = localization;
			this.trafficService = trafficService;
			_jaltalorTimeManager = jaltalorTimeManager;
			Init();
		}

		#region IEventFactory implementation

		public void Init() {
			trafficService.OnTrafficCleared += OnTrafficCleared;
			trafficService.OnCrossingEntityCleared += OnCrossingEntityCleared;
			trafficService.OnVehicledSpawned += OnVehicleSpawned;
			trafficService.OnCrossingEntitySpawned += OnCrossingEntityCreated;
			// Accidents and broken cars are logged identically, both as the obstacle entry with id
			// 20.
			trafficService.OnSpawnAccident += OnObstacleCreated;
			trafficService.OnSpawnBrokenCar += OnObstacleCreated;
			trafficService.OnTrafficIntensityChanged += OnTrafficIntensityChanged;
			trafficService.OnVehicleOvertakingSpawned += OnOvertakingCreated;
			trafficService.OnTrafficJamCreated += OnTrafficJamCreated;
		}

		public void Dispose() {
			trafficService.OnTrafficCleared -= OnTrafficCleared;
			trafficService.OnCrossingEntityCleared -= OnCrossingEntityCleared;
			trafficService.OnVehicledSpawned -= OnVehicleSpawned;
			trafficService.OnCrossingEntitySpawned -= OnCrossingEntityCreated;
			trafficService.OnSpawnAccident -= OnObstacleCreated;
			trafficService.OnSpawnBrokenCar -= OnObstacleCreated;
			trafficService.OnTrafficIntensityChanged -= OnTrafficIntensityChanged;
			trafficService.OnVehicleOvertakingSpawned -= OnOvertakingCreated;
			trafficService.OnTrafficJamCreated -= OnTrafficJamCreated;
		}
		#endregion

		#region FUNCTIONS

		private void OnObstacleCreated() {
			// As in every handler here, nothing is built while OnEvent has no subscriber.
			if (ObjectUtil.IsNotNull(OnEvent)) {
				OnEvent(CreateObstacleEvent());
			}
		}

		private void OnTrainSpawned() {
			if (ObjectUtil.IsNotNull(OnEvent)) {
				OnEvent(CreateTrainEvent());
			}
		}

		private void OnCrossingEntityCreated(TCrossingEntityType type) {
			if (ObjectUtil.IsNotNull(OnEvent)) {
				OnEvent(CrossingEntityEvent(type));
			}
		}

		private void OnTrafficCleared() {
			if (ObjectUtil.IsNotNull(OnEvent)) {
				OnEvent(TrafficClearedEvent());
			}
		}

		private void OnCrossingEntityCleared() {
			if (ObjectUtil.IsNotNull(OnEvent)) {
				OnEvent(CrossingEntityClearedEvent());
			}
		}

		private void OnVehicleSpawned(TVehicleType type) {
			if (ObjectUtil.IsNotNull(OnEvent)) {
				OnEvent(VehicleEvent(type));
			}
		}

		private void OnOvertakingCreated() {
			if (ObjectUtil.IsNotNull(OnEvent)) {
				OnEvent(CreateOvertakingEvent());
			}
		}

		private void OnTrafficIntensityChanged(float intensity) {
			if (ObjectUtil.IsNotNull(OnEvent)) {
				OnEvent(TrafficIntensity(intensity));
			}
		}

		private void OnTrafficJamCreated() {
			if (ObjectUtil.IsNotNull(OnEvent)) {
				OnEvent(CreateTrafficJamEvent());
			}
		}
		#endregion
		private EventHistoryLog CreateObstacleEvent() {
			EventHistoryLog evt = CreateEventHistoryLog(20);
			evt.Body = localization.Get("Locution_2007");
			return evt;
		}

		private EventHistoryLog CreateOvertakingEvent() {
			EventHistoryLog evt = CreateEventHistoryLog(258);
			evt.Body = localization.Get("Locution_1553");
			return evt;
		}

		private EventHistoryLog CreateTrafficJamEvent() {
			EventHistoryLog evt = CreateEventHistoryLog(260);
			evt.Body = localization.Get("Locution_1767");
			return evt;
		}

		/// <summary>
		/// Every entry in this factory starts here, so all carry the exercise clock's time taken
		/// when the entry is built.
		/// </summary>
		private EventHistoryLog CreateEventHistoryLog(int eventId) { return new EventHistoryLog(eventId, _jaltalorTimeManager.GetCurrentTime()); }

		private EventHistoryLog CrossingEntityEvent(TCrossingEntityType type) {
			// Tornado entities get id 114 and every other type 21. The body appends the enum
			// member name, so the tornado case ends with ": tornado".
			int eventId = type == TCrossingEntityType.tornado ? 114 : 21;
			EventHistoryLog elog = CreateEventHistoryLog(eventId);
			elog.Body = localization.Get("Locution_2008") + ": " + type.ToString();
			return elog;
		}

		private EventHistoryLog CreateTrainEvent() {
			EventHistoryLog elog = CreateEventHistoryLog(245);
			elog.Body = localization.Get("Locution_1500");
			return elog;
		}

		private EventHistoryLog TrafficClearedEvent() {
			EventHistoryLog elog = CreateEventHistoryLog(24);
			elog.Body = localization.Get("Locution_0044");
			return elog;
		}

		private EventHistoryLog CrossingEntityClearedEvent() {
			EventHistoryLog elog = CreateEventHistoryLog(116);
			elog.Body = localization.Get("Locution_0861");
			return elog;
		}

		/// <summary>
		/// The vehicle type is not used; every spawned vehicle yields id 113 and the same text.
		/// </summary>
		private EventHistoryLog VehicleEvent(TVehicleType type) {
			EventHistoryLog elog = CreateEventHistoryLog(113);
			elog.Body = localization.Get("Locution_0058");
			return elog;
		}

		/// <summary>
		/// Chooses the intensity label by exact float equality: 0.33f gives few, 0.66f medium and 1
		/// many, while any other value, such as 0.5f or 0, keeps the none label. The body joins the
		/// traffic-intensity label and the chosen label with ": ".
		/// </summary>
		private EventHistoryLog TrafficIntensity(float intensity) {
			EventHistoryLog elog = CreateEventHistoryLog(8);
			string intensityKey = "menu_traffic_intensity_none";
			if (intensity == 0.33f) {
				intensityKey = "menu_traffic_intensity_few";
			}
			else if (intensity == 0.66f) {
				intensityKey = "menu_traffic_intensity_medium";
			}
			else if (intensity == 1) {
				intensityKey = "menu_traffic_intensity_many";
			}
			elog.Body = localization.Get("Locution_2009") + ": " 
				+ localization.Get(intensityKey);
			return elog;
		}
	}
}
