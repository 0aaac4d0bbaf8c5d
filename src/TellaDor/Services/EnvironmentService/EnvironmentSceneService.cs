/*
 * Holds the scene's environment state and pushes it into the terrain shading. Listeners see
 * EnvironmentConfiguration through the read-only IEnvironmentConfiguration.
 * EnvironmentSceneService fills it from the exercise parameters. Each setter then changes one
 * part, raises that part's event and calls Changed, which recomputes the MicroSplat water, snow
 * and particulate values and publishes the whole configuration. InitializeInScene creates the dust
 * cloud that UpdateSurfaces reads, and FinalizeInScene unhooks and destroys it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TellaDor.Services.EnvironmentService.EnvironmentParams;
using UnityEngine;

namespace TellaDor.Services.EnvironmentService
{
    public interface IEnvironmentConfiguration
    {
        TDaytime CurrentDaytime { get; }
        TWeather CurrentWeather { get; }
        TIntensity CurrentIntensity { get; }
        IEnumerable<EnvironmentModifier> ModifiersApplied { get; }
    }

    /// <summary>
    /// The service's single mutable state; these defaults match the fallbacks InitializeInScene
    /// uses when a parameter is missing or invalid.
    /// </summary>
    public class EnvironmentConfiguration : IEnvironmentConfiguration
    {
        public TDaytime CurrentDaytime { get; set; } = TDaytime.DAY;
        public TWeather CurrentWeather { get; set; } = TWeather.SUNNY;
        public TIntensity CurrentIntensity { get; set; } = TIntensity.NONE;
        public List<EnvironmentModifier> Modifiers { get; } = new List<EnvironmentModifier>();
        /// <summary>
        /// Returns the live Modifiers list itself, so a reference kept by a listener reflects later
        /// additions and removals.
        /// </summary>
        public IEnumerable<EnvironmentModifier> ModifiersApplied => Modifiers;
    }

    // A road/air modifier applied over the weather; one class per TModifier.
    public abstract class EnvironmentModifier
    {
        public abstract TModifier Type { get; }

        /// <summary>
        /// Maps each listed TModifier to its class; any value without its own case, ICYADHERENCE
        /// included, falls to the default and yields an IcyAdherenceModifier.
        /// </summary>
        public static EnvironmentModifier Create(TModifier type)
        {
            switch (type)
            {
                case TModifier.AQUAPLANING: return new AquaplaningModifier();
                case TModifier.FOG: return new FogModifier();
                case TModifier.DEGRADEDASPHALT: return new DegradedAsphaltModifier();
                case TModifier.OIL: return new OilModifier();
                default: return new IcyAdherenceModifier();
            }
        }
    }

    public class AquaplaningModifier : EnvironmentModifier { public override TModifier Type => TModifier.AQUAPLANING; }
    public class FogModifier : EnvironmentModifier { public override TModifier Type => TModifier.FOG; }
    public class DegradedAsphaltModifier : EnvironmentModifier { public override TModifier Type => TModifier.DEGRADEDASPHALT; }
    public class OilModifier : EnvironmentModifier { public override TModifier Type => TModifier.OIL; }
    public class IcyAdherenceModifier : EnvironmentModifier { public override TModifier Type => TModifier.ICYADHERENCE; }

    // The daytime and weather that DeformableSurfaceLight compares with: full day, and weather without precipitation.
    public static class DayTimeType { public const TDaytime Day = TDaytime.DAY; }
    public static class WeatherType { public const TWeather Dry = TWeather.SUNNY; }

    // The scene's environment: daytime, weather, its intensity and the modifiers, first from the exercise (DAYTIME, WEATHER,
    // WEATHER_INTENSITY, ENVIRONMENT_MODIFIERS comma list, DUST_CLOUD; an unknown value is ignored with a warning), then changed
    // by the instructor through the setters. The exercise's environment and each change raise OnEnvConfiguration (a change also
    // its own event) and set MicroSplat's rain, snow and particulate values.
    public class EnvironmentSceneService : IEnvironmentService, IEnvironmentComponents, ISceneService
    {
        readonly EnvironmentConfiguration config = new EnvironmentConfiguration();

        public string ServiceName => "EnvironmentService";
        public bool IsServiceReady { get; private set; }
        public event ServiceReady OnServiceReady;
        public event ServiceInitializationFailed OnServiceFailed;
        public event Action<TDaytime> OnDaytime;
        public event Action<TWeather> OnWeather;
        public event Action<TModifier, bool> OnEnvModifier;
        public event Action<TIntensity> OnIntensity;
        public event Action<IEnvironmentConfiguration> OnEnvConfiguration;

        public IEnvironmentConfiguration EnvironmentConfig => config;
        public GameObject EnvEvents { get; private set; }
        public DustCloudEnvironment DustCloud { get; private set; }
        public readonly MicrosplatWaterModifier Water = new MicrosplatWaterModifier { DefaultPuddleParams = 1f, DefaultStreamMax = 1f, DefaultRainIntensity = 1f };
        public readonly MicrosplatSnowModifier Snow = new MicrosplatSnowModifier { DefaultMinMaxHeight = new Vector2(0f, 3000f) };
        public readonly MicrosplatParticulateModifier Particulate = new MicrosplatParticulateModifier { DefaultWindParticulateStrength = 1f, DefaultSnowParticulateStrength = 1f };

        public void InitializeInScene(IExerciseConfiguration exercise)
        {
            // A null exercise or missing parameters leave every setting at its fallback, so the
            // scene still starts with DAY, SUNNY and NONE.
            var p = exercise?.Parameters ?? new Dictionary<string, string>();
            config.CurrentDaytime = Param(p, "DAYTIME", TDaytime.DAY);
            config.CurrentWeather = Param(p, "WEATHER", TWeather.SUNNY);
            config.CurrentIntensity = Param(p, "WEATHER_INTENSITY", TIntensity.NONE);
            // Cleared first so a repeated initialization keeps no modifiers from an earlier
            // exercise.
            config.Modifiers.Clear();
            // Blank entries, such as the one after a trailing comma, are skipped. The quiet setter
            // raises no OnEnvModifier event per entry, and a modifier listed twice is added once.
            if (p.TryGetValue("ENVIRONMENT_MODIFIERS", out var list))
                foreach (var m in list.Split(',').Where(s => s.Trim().Length > 0)) if (TryParse(m, out TModifier modifier)) SetModifierQuietly(modifier, true);
            EnvEvents = new GameObject("EnvEvents");
            // Parented under EnvEvents so that destroying EnvEvents in FinalizeInScene removes the
            // dust cloud too.
            DustCloud = new GameObject("DustCloud").AddComponent<DustCloudEnvironment>();
            DustCloud.transform.SetParent(EnvEvents.transform, false);
            // Active only for the value 1 or for true in any letter case; a missing key, 0 or any
            // other text leaves it inactive.
            DustCloud.SetActive(p.TryGetValue("DUST_CLOUD", out var dust) && (dust == "1" || dust.Equals("true", StringComparison.OrdinalIgnoreCase)));
            DustCloud.OnEnvEvent += OnDustCloud;
            // A single Changed call publishes the exercise's whole environment once every field
            // and the dust cloud are set, instead of one event per parameter.
            Changed();
            Debug.Log($"[Environment] {config.CurrentDaytime}, {config.CurrentWeather} ({config.CurrentIntensity}), modifiers: {string.Join(",", config.Modifiers.Select(m => m.Type))}");
            IsServiceReady = true;
            OnServiceReady?.Invoke(this);
        }

        public void SetDaytime(TDaytime daytime)
        {
            // Setting the current value returns early, so listeners and surfaces are untouched;
            // the other setters do the same.
            if (config.CurrentDaytime == daytime) return;
            config.CurrentDaytime = daytime;
            // The specific event fires before Changed, so its listeners already see the new
            // daytime in the configuration while the surfaces still hold the old values.
            OnDaytime?.Invoke(daytime);
            Changed();
        }

        public void SetWeather(TWeather weather)
        {
            if (config.CurrentWeather == weather) return;
            config.CurrentWeather = weather;
            OnWeather?.Invoke(weather);
            Changed();
        }

        public void SetIntensity(TIntensity intensity)
        {
            if (config.CurrentIntensity == intensity) return;
            config.CurrentIntensity = intensity;
            OnIntensity?.Invoke(intensity);
            Changed();
        }

        public void SetModifier(TModifier modifier, bool applied)
        {
            // False means the modifier was already in the requested state, so nothing is raised.
            if (!SetModifierQuietly(modifier, applied)) return;
            OnEnvModifier?.Invoke(modifier, applied);
            Changed();
        }

        bool SetModifierQuietly(TModifier modifier, bool applied)
        {
            // Applying FOG when FOG is present gives present == applied == true and returns false.
            // Removing it then deletes every FOG entry and returns true.
            bool present = config.Modifiers.Any(m => m.Type == modifier);
            if (present == applied) return false;
            if (applied) config.Modifiers.Add(EnvironmentModifier.Create(modifier));
            else config.Modifiers.RemoveAll(m => m.Type == modifier);
            return true;
        }

        /// <summary>
        /// Toggling the dust cloud only recomputes the surfaces; OnEnvConfiguration is not raised
        /// for it.
        /// </summary>
        void OnDustCloud(IEnvironmentEvent e, bool active) => UpdateSurfaces();

        void Changed()
        {
            UpdateSurfaces();
            OnEnvConfiguration?.Invoke(config);
        }

        // Rain wets the terrain and snow covers it in proportion to the intensity; the dust cloud raises wind dust.
        void UpdateSurfaces()
        {
            // k is the intensity's underlying integer divided by 3. A value of 3 gives the full
            // defaults and 0 gives none, so rain at value 1 gets a third of each default water
            // value.
            float k = (int)config.CurrentIntensity / 3f;
            bool rain = config.CurrentWeather == TWeather.RAINY, snow = config.CurrentWeather == TWeather.SNOW;
            Water.Update(rain ? Water.DefaultPuddleParams * k : 0f, rain ? Water.DefaultStreamMax * k : 0f, rain ? Water.DefaultRainIntensity * k : 0f);
            // Snow is all or nothing: any nonzero intensity sets the full default height range,
            // while no snow or zero intensity sets a zero range.
            Snow.Update(snow && k > 0f ? Snow.DefaultMinMaxHeight : Vector2.zero);
            // Wind dust depends only on the dust cloud, not on weather or intensity. The null
            // check covers a setter called before InitializeInScene creates the cloud.
            Particulate.Update(Particulate.DefaultWindParticulateRotation, DustCloud != null && DustCloud.Active ? Particulate.DefaultWindParticulateStrength : 0f,
                snow ? Particulate.DefaultSnowParticulateStrength * k : 0f);
        }

        /// <summary>
        /// A missing key returns the fallback silently; a present but unparsable value also returns
        /// it, after TryParse logs a warning.
        /// </summary>
        static T Param<T>(IDictionary<string, string> p, string key, T fallback) where T : struct =>
            p.TryGetValue(key, out var v) && TryParse(v, out T r) ? r : fallback;

        static bool TryParse<T>(string value, out T r) where T : struct
        {
            // Parsing trims the text and ignores case. IsDefined rejects numeric text that
            // Enum.TryParse accepts but that matches no member.
            if (Enum.TryParse(value.Trim(), true, out r) && Enum.IsDefined(typeof(T), r)) return true;
            Debug.LogWarning($"[Environment] unknown {typeof(T).Name} '{value}' ignored");
            return false;
        }

        public void OnExerciseEndInScene() { }

        public void FinalizeInScene()
        {
            IsServiceReady = false;
            // The null checks let finalization run even when InitializeInScene never created the
            // objects.
            if (DustCloud != null) DustCloud.OnEnvEvent -= OnDustCloud;
            if (EnvEvents != null) UnityEngine.Object.Destroy(EnvEvents);
        }
    }
}
