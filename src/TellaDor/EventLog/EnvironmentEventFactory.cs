/*
 * Turns environment changes into timestamped history log entries. The constructor stores the
 * environment service, scene components, exercise clock and localization service, then subscribes
 * to daytime, weather, modifier and intensity events and, when present, the dust cloud component's
 * event. Each handler maps the new value to a localization key through one of the lookup tables.
 * It passes that key and an event id to SendEvent, which builds an EnvironmentHistoryLog stamped
 * with the clock's current time and raises OnEvent. Dispose removes the same subscriptions, so it
 * must run against the same service and components that Init used.
 */
using System;
using System.Collections.Generic;
using TellaDor.Services;
using TellaDor.Services.EnvironmentService;
using EnvironmentParams = TellaDor.Services.EnvironmentService.EnvironmentParams;

namespace TellaDor.EventLog {
	public class EnvironmentEventFactory : IEventFactory {
		#region ENUM

		/// <summary>
		/// Numeric ids stamped on each log entry. Only DAYTIME has an explicit value, so the rest
		/// follow as WEATHER 226, ENVIRONMENT_MODIFIER 227 and INTENSITY 228. Inserting or
		/// reordering members shifts every id after the change.
		/// </summary>
		public enum ENVIRONMENT_EVENT_ID {
			DAYTIME = 225,
			WEATHER,
			ENVIRONMENT_MODIFIER,
			INTENSITY
		}

		#endregion

		#region CLASS CONSTANTS

		/// <summary>
		/// Localization keys handed to the history log unresolved. The lookup tables below and the
		/// dust cloud handler draw from these constants, and each modifier has one key for
		/// switching on and another for switching off.
		/// </summary>
		public static class EnvironmentLocalizationKeys {
			public const string LOC_DAWN = "Locution_0134";
			public const string LOC_DAY = "Locution_0136";
			public const string LOC_DUSK = "Locution_0138";
			public const string LOC_NIGHT = "Locution_0140";
			public const string LOC_SUNNY = "Locution_0357";
			public const string LOC_CLOUDY = "Locution_0125";
			public const string LOC_RAIN = "Locution_0314";
			public const string LOC_ICY = "Locution_0167";
			public const string LOC_HAIL = "Locution_0170";
			public const string LOC_SNOW = "Locution_0560";
			public const string LOC_AQUAPLANNING = "Locution_0228";
			public const string LOC_DEGRADED_ASPHALT = "Locution_0230";
			public const string LOC_DUST_CLOUD = "Locution_0745";
			public const string LOC_FOGGY = "Locution_0162";
			public const string LOC_OIL = "Locution_0281";
			public const string LOC_ICY_ADHERENCE = "Locution_1207";
			public const string LOC_AQUAPLANNING_DEACTIVATE = "Locution_1337";
			public const string LOC_DEGRADED_ASPHALT_DEACTIVATE = "Locution_1340";
			public const string LOC_DUST_CLOUD_DEACTIVATE = "Locution_1341";
			public const string LOC_FOGGY_DEACTIVATE = "Locution_1336";
			public const string LOC_OIL_DEACTIVATE = "Locution_1338";
			public const string LOC_ICY_ADHERENCE_DEACTIVATE = "Locution_1342";
			public const string LOC_LOW = "Locution_0549";
			public const string LOC_MODERATE = "Locution_0550";
			public const string LOC_HIGH = "Locution_0551";
		}

		#endregion

		#region EVENTS

		public event Action<EventHistoryLog> OnEvent;

		#endregion

		private IEnvironmentService environmentService;
		private IEnvironmentComponents environmentComponents;
		private ExerciseTimeManager _jaltalorTimeManager;
		private ILocalizationService _localizationService;

		/// <summary>
		/// Daytime value to key; a value outside these four entries makes the indexer in OnDaytime
		/// throw KeyNotFoundException instead of logging.
		/// </summary>
		private Dictionary<EnvironmentParams.TDaytime, string> daytimeDictionary =
			new Dictionary<EnvironmentParams.TDaytime, string> {
				{ EnvironmentParams.TDaytime.DAY, EnvironmentLocalizationKeys.LOC_DAY },
				{ EnvironmentParams.TDaytime.DUSK, EnvironmentLocalizationKeys.LOC_DUSK },
				{ EnvironmentParams.TDaytime.NIGHT, EnvironmentLocalizationKeys.LOC_NIGHT },
				{ EnvironmentParams.TDaytime.DAWN, EnvironmentLocalizationKeys.LOC_DAWN }
			};

		/// <summary>
		/// Weather value to key; as with daytime, a value without an entry throws on lookup.
		/// </summary>
		private Dictionary<EnvironmentParams.TWeather, string> weatherDictionary =
			new Dictionary<EnvironmentParams.TWeather, string> {
				{ EnvironmentParams.TWeather.SUNNY, EnvironmentLocalizationKeys.LOC_SUNNY },
				{ EnvironmentParams.TWeather.CLOUDY, EnvironmentLocalizationKeys.LOC_CLOUDY },
				{ EnvironmentParams.TWeather.RAINY, EnvironmentLocalizationKeys.LOC_RAIN },
				{ EnvironmentParams.TWeather.ICY, EnvironmentLocalizationKeys.LOC_ICY },
				{ EnvironmentParams.TWeather.HAIL, EnvironmentLocalizationKeys.LOC_HAIL },
				{ EnvironmentParams.TWeather.SNOW, EnvironmentLocalizationKeys.LOC_SNOW }
			};

		/// <summary>
		/// Keyed by modifier plus enabled flag so that switching a modifier on and off yields
		/// different keys, e.g. (FOG, true) gives LOC_FOGGY and (FOG, false) gives
		/// LOC_FOGGY_DEACTIVATE. Tuple compares by value, so the fresh tuple built in OnEnvModifier
		/// finds these entries. Dust cloud has no entry here because it arrives through its own
		/// component event.
		/// </summary>
		private Dictionary<Tuple<EnvironmentParams.TModifier, bool>, string> envModifierDictionary =
			new Dictionary<Tuple<EnvironmentParams.TModifier, bool>, string> {
				{
					new Tuple<EnvironmentParams.TModifier, bool>(EnvironmentParams.TModifier.AQUAPLANING, true),
					EnvironmentLocalizationKeys.LOC_AQUAPLANNING
				},
				{
					new Tuple<EnvironmentParams.TModifier, bool>(EnvironmentParams.TModifier.DEGRADEDASPHALT, true),
					EnvironmentLocalizationKeys.LOC_DEGRADED_ASPHALT
				},
				{ new Tuple<EnvironmentParams.TModifier, bool>(EnvironmentParams.TModifier.FOG, true),
					EnvironmentLocalizationKeys.LOC_FOGGY },
				{ new Tuple<EnvironmentParams.TModifier, bool>(EnvironmentParams.TModifier.OIL, true), EnvironmentLocalizationKeys.LOC_OIL },
				{
					new Tuple<EnvironmentParams.TModifier, bool>(EnvironmentParams.TModifier.ICYADHERENCE, true),
					EnvironmentLocalizationKeys.LOC_ICY_ADHERENCE
				},
				{
					new Tuple<EnvironmentParams.TModifier, bool>(EnvironmentParams.TModifier.AQUAPLANING, false),
					EnvironmentLocalizationKeys.LOC_AQUAPLANNING_DEACTIVATE
				},
				{
					new Tuple<EnvironmentParams.TModifier, bool>(EnvironmentParams.TModifier.DEGRADEDASPHALT, false),
					EnvironmentLocalizationKeys.LOC_DEGRADED_ASPHALT_DEACTIVATE
				},
				{ new Tuple<EnvironmentParams.TModifier, bool>(EnvironmentParams.TModifier.FOG, false),
					EnvironmentLocalizationKeys.LOC_FOGGY_DEACTIVATE },
				{
					new Tuple<EnvironmentParams.TModifier, bool>(EnvironmentParams.TModifier.OIL, false),
					EnvironmentLocalizationKeys.LOC_OIL_DEACTIVATE
				},
				{
					new Tuple<EnvironmentParams.TModifier, bool>(EnvironmentParams.TModifier.ICYADHERENCE, false),
					EnvironmentLocalizationKeys.LOC_ICY_ADHERENCE_DEACTIVATE
				}
			};

		/// <summary>
		/// Has no NONE entry, which is why OnIntensity filters NONE out before the lookup.
		/// </summary>
		private Dictionary<EnvironmentParams.TIntensity, string> intensityDictionary =
			new Dictionary<EnvironmentParams.TIntensity, string> {
				{ EnvironmentParams.TIntensity.LOW, EnvironmentLocalizationKeys.LOC_LOW },
				{ EnvironmentParams.TIntensity.MODERATE, EnvironmentLocalizationKeys.LOC_MODERATE },
				{ EnvironmentParams.TIntensity.HIGH, EnvironmentLocalizationKeys.LOC_HIGH }
			};

		/// <summary>
		/// Init runs from the constructor, so the factory reacts to environment changes as soon as
		/// it exists; OnEvent should be attached right after construction.
		/// </summary>
		public EnvironmentEventFactory(IEnvironmentService environmentService, IEnvironmentComponents environmentComponents, ExerciseTimeManager jaltalorTimeManager, ILocalizationService localizationService) {
			this.environmentService = environmentService;
			this.environmentComponents = environmentComponents;
			_jaltalorTimeManager = jaltalorTimeManager;
			_localizationService = localizationService;
			Init();
		}

		#region IEventFactory implementation

		public void Init() {
			environmentService.OnDaytime += OnDaytime;
			environmentService.OnWeather += OnWeather;
			environmentService.OnEnvModifier += OnEnvModifier;
			environmentService.OnIntensity += OnIntensity;

			// The dust cloud component is reached only through EnvEvents, so when that object is
			// absent dust cloud changes are not logged.
			if (environmentComponents.EnvEvents != null) {
				environmentComponents.EnvEvents.GetComponentInChildren<DustCloudEnvironment>().OnEnvEvent +=
					OnDustCloudEvent;
			}
		}

		private void OnDaytime(EnvironmentParams.TDaytime value) { SendEvent(ENVIRONMENT_EVENT_ID.DAYTIME, daytimeDictionary[value]); }

		private void OnWeather(EnvironmentParams.TWeather value) { SendEvent(ENVIRONMENT_EVENT_ID.WEATHER, weatherDictionary[value]); }

		private void OnEnvModifier(EnvironmentParams.TModifier value, bool isEnabled) {
			SendEvent(ENVIRONMENT_EVENT_ID.ENVIRONMENT_MODIFIER,
				envModifierDictionary[new Tuple<EnvironmentParams.TModifier, bool>(value, isEnabled)]);
		}

		private void OnIntensity(EnvironmentParams.TIntensity value) {
			// NONE produces no log entry; without this return the lookup would throw because the
			// table has no NONE key.
			if (value.Equals(EnvironmentParams.TIntensity.NONE)) {
				return;
			}

			SendEvent(ENVIRONMENT_EVENT_ID.INTENSITY, intensityDictionary[value]);
		}

		/// <summary>
		/// Shares the ENVIRONMENT_MODIFIER id with the table-driven modifiers but picks its key
		/// directly from the flag; the event argument is not used.
		/// </summary>
		private void OnDustCloudEvent(IEnvironmentEvent environmentEvent, bool isEnabled) {
			SendEvent(ENVIRONMENT_EVENT_ID.ENVIRONMENT_MODIFIER,
				isEnabled ? EnvironmentLocalizationKeys.LOC_DUST_CLOUD : EnvironmentLocalizationKeys.LOC_DUST_CLOUD_DEACTIVATE);
		}

		public void Dispose() {
			environmentService.OnDaytime -= OnDaytime;
			environmentService.OnWeather -= OnWeather;
			environmentService.OnEnvModifier -= OnEnvModifier;
			environmentService.OnIntensity -= OnIntensity;

			// Mirrors the check in Init so the handler is removed from the same child component it
			// was added to.
			if (environmentComponents.EnvEvents != null) {
				environmentComponents.EnvEvents.GetComponentInChildren<DustCloudEnvironment>().OnEnvEvent -=
					OnDustCloudEvent;
			}
		}

		#endregion

		/// <summary>
		/// Passes the raw localization key together with the localization service to
		/// EnvironmentHistoryLog rather than a resolved body text. The enum id is cast to int, e.g.
		/// WEATHER becomes 226, and the time is read from the exercise clock at the moment of the
		/// change.
		/// </summary>
		private void SendEvent(ENVIRONMENT_EVENT_ID eventId, string localizationKey) {
			OnEvent(new EnvironmentHistoryLog((int)eventId, localizationKey, _jaltalorTimeManager.GetCurrentTime(), _localizationService));
		}
	}
}
