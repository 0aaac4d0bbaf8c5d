/*
 * Reads the program's XML configuration once, in the ConfigurationService constructor. It fills a
 * key-value map, a default exercise, and a catalogue of exercise parameters with their allowed
 * values. Callers read keys as raw strings through GetValue, or typed through TryGetValue, which
 * converts with the invariant culture and returns false instead of throwing. Setting objects are
 * registered with AddSetting and fetched by type with GetSetting. The constructor also sets the
 * static SimMode.Current from the SimMode key, so it must run before code that checks the mode.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using TellaDor.SimulatorModes;
using UnityEngine;

namespace TellaDor.Configuration
{
    public interface IConfiguration
    {
        bool TryGetValue<T>(string key, out T value);
        string GetValue(string key);
        T GetSetting<T>() where T : ConfigurableSetting;
        void AddSetting(ConfigurableSetting setting);
        ExerciseParamsDB OriginalSimParametersDB { get; }
        IExerciseConfiguration DefaultExercise { get; }
    }

    // The program's configuration: keys, default exercise and exercise-parameter catalogue from Data/Configuration.xml, plus the settings assets by type.
    public class ConfigurationService : IConfiguration
    {
        public static string DefaultFile => Path.Combine(AppContext.BaseDirectory, "Data", "Configuration.xml");

        readonly Dictionary<string, string> values = new Dictionary<string, string>();
        Dictionary<Type, ConfigurableSetting> settings = new Dictionary<Type, ConfigurableSetting>();
        public ExerciseParamsDB OriginalSimParametersDB { get; } = new ExerciseParamsDB();
        public IExerciseConfiguration DefaultExercise { get; private set; }

        public ConfigurationService(string file = null)
        {
            file = file ?? DefaultFile;
            var exercise = ScriptableObject.CreateInstance<ExerciseConfiguration>();
            DefaultExercise = exercise;
            // A missing file leaves an empty default exercise and no keys, and returns before
            // SimMode is touched, so the mode keeps whatever value it already had.
            if (!File.Exists(file)) { Debug.LogWarning("[Configuration] file not found: " + file); return; }
            var root = XDocument.Load(file).Root;
            // A repeated key overwrites the earlier one; an element without a key attribute gives
            // a null key, which the dictionary indexer rejects with an exception.
            foreach (var e in root.Elements("Value")) values[(string)e.Attribute("key")] = e.Value.Trim();
            foreach (var e in root.Elements("Exercise").Elements("Param")) exercise.Parameters[(string)e.Attribute("key")] = e.Value.Trim();
            // Only the first Exercise element names the exercise, but the Params of every Exercise
            // element are merged into it.
            exercise.name = (string)root.Element("Exercise")?.Attribute("name") ?? "Default";
            // Missing traffic, lanes and crossing attributes default to "0"; id and value stay
            // null when absent.
            foreach (var p in root.Elements("SimParameters").Elements("Param"))
                OriginalSimParametersDB.Params.Add(new ExerciseParam
                {
                    ID = (string)p.Attribute("id"),
                    Values = p.Elements("Value").Select(v => new ExerciseParamValue
                    {
                        Value = (string)v.Attribute("value"),
                        HasTraffic = (string)v.Attribute("traffic") ?? "0",
                        HasTrafficLanes = (string)v.Attribute("lanes") ?? "0",
                        HasCrossingEntities = (string)v.Attribute("crossing") ?? "0"
                    }).ToList()
                });
            SimMode.Current = SimulatorMode.Simulation;
            // Mode names match case-insensitively; an unknown name makes Enum.Parse throw out of
            // the constructor.
            if (values.TryGetValue("SimMode", out var mode)) SimMode.Current = (SimulatorMode)Enum.Parse(typeof(SimulatorMode), mode, true);
            Debug.Log($"[Configuration] {values.Count} keys from {file}, mode {SimMode.Current}");
        }

        public string GetValue(string key) => key != null && values.TryGetValue(key, out var v) ? v : null;

        public bool TryGetValue<T>(string key, out T value)
        {
            value = default;
            var text = GetValue(key);
            if (text == null) return false;
            try
            {
                var t = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                // Booleans accept "0" and "1" as well as the true/false text that Convert
                // understands. Nullable targets use their underlying type, e.g. "1" read as bool?
                // gives true.
                if (t == typeof(bool) && (text == "0" || text == "1")) value = (T)(object)(text == "1");
                else if (t.IsEnum) value = (T)Enum.Parse(t, text, true);
                else value = (T)Convert.ChangeType(text, t, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is ArgumentException || e is OverflowException)
            {
                Debug.LogWarning($"[Configuration] '{key}'='{text}' is not a {typeof(T).Name}");
                return false;
            }
        }

        /// <summary>
        /// The dictionary is passed by ref, so the setting's Write can store into it or replace it
        /// outright.
        /// </summary>
        public void AddSetting(ConfigurableSetting setting) { if (setting != null) setting.Write(ref settings); }

        public T GetSetting<T>() where T : ConfigurableSetting =>
            settings.TryGetValue(typeof(T), out var s) ? (T)s : (T)settings.Values.FirstOrDefault(v => v is T);
    }

    public class ExerciseParamValue
    {
        public string Value, HasTraffic, HasTrafficLanes, HasCrossingEntities;
    }

    public class ExerciseParam
    {
        public string ID;
        public List<ExerciseParamValue> Values = new List<ExerciseParamValue>();
    }

    // The catalogue of exercise parameters and the values each may take (e.g. SCENARIO and what each scenery holds).
    public class ExerciseParamsDB
    {
        public List<ExerciseParam> Params = new List<ExerciseParam>();
        /// <summary>
        /// Returns the first param with that id, or null.
        /// </summary>
        public ExerciseParam GetParamByID(string id) => Params.FirstOrDefault(p => p.ID == id);
    }

    // An exercise: its parameters by key (VEHICLE_TYPE, SCENARIO, ...). A ScriptableObject so FSMs can carry it.
    public partial class ExerciseConfiguration : ScriptableObject, IExerciseConfiguration
    {
        public IDictionary<string, string> Parameters { get; } = new Dictionary<string, string>();
    }

    // The simulator's mode, set from the configuration key SimMode.
    public static class SimMode
    {
        public static SimulatorMode Current = SimulatorMode.Simulation;
        public static bool IsSimulationMode() => Current == SimulatorMode.Simulation;
        public static bool IsInstructorMode() => Current == SimulatorMode.Instructor;
        public static bool IsReplayMode() => Current == SimulatorMode.Replay;
        public static bool IsTestSceneMode() => Current == SimulatorMode.TestScene;
        public static bool IsTrainingManagerMode() => Current == SimulatorMode.TrainingManager;
    }
}
