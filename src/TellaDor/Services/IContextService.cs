/*
 * Keeps the session's state as a store of named values of any type, plus typed properties for the
 * people, the simulator and the results. Values go in through SetVariableValue, which can also
 * echo them to a Babel signal, and come out through GetVariableValue, which converts between
 * compatible types. The exercise configuration is one of these variables, so both parameter views
 * follow whatever is stored under its key. The session methods change Session and also record its
 * status and times as variables. Clear puts everything back to its starting state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MojoSharp.Machine;
using TellaDor.Services.Infraction;
using TellaDor.Services.PlayerDataService;
using UnityEngine;

namespace TellaDor.Services
{
    public enum SessionState { None, Starting, Loading, Closing }

    public interface IContextService
    {
        void SetVariableValue<T>(string name, T value);
        void SetVariableValue<T>(string name, T value, BabelSignal signal);
        T GetVariableValue<T>(string name);
        void ClearVariable(string name);
        void Clear();
        void StartingSession();
        void ClosingSession();
        void LoadingSession();
        SessionState Session { get; }
        PlayerData CurrentStudent { get; set; }
        PlayerData CurrentInstructor { get; set; }
        SimulatorInfo CurrentSimulatorInfo { get; set; }
        IExerciseConfiguration CurrentExerciseConfiguration { get; }
        ResultsRows CurrentExerciseStatistics { get; set; }
        List<InfractionEventData> ExerciseInfractions { get; set; }
        int? ExercisePoints { get; set; }
        IDictionary<string, string> OriginalExerciseParameteres { get; }
        IDictionary<string, string> ModifiedExerciseParameteres { get; }
    }

    // The session's shared state: named variables (some mirrored to the Babel board), the people logged in, the simulator,
    // the chosen exercise and its results. It lives in the project context, so it outlasts scenes.
    public class ContextService : IContextService, IGlobalService
    {
        /// <summary>
        /// Values are stored as object, so value types are boxed and GetVariableValue casts or
        /// converts them back.
        /// </summary>
        readonly Dictionary<string, object> variables = new Dictionary<string, object>();
        static readonly IDictionary<string, string> NoParams = new Dictionary<string, string>();
        /// <summary>
        /// Cache for ModifiedExerciseParameteres; modifiedFor is the configuration the copy was
        /// made from.
        /// </summary>
        IDictionary<string, string> modified;
        IExerciseConfiguration modifiedFor;

        public string ServiceName => "ContextService";
        public bool IsServiceReady { get; private set; }
        public event ServiceReady OnServiceReady;
        public event ServiceInitializationFailed OnServiceFailed;

        /// <summary>
        /// Changed only by SetSession and by Clear, which puts it back to None.
        /// </summary>
        public SessionState Session { get; private set; }
        /// <summary>
        /// Starts as an empty PlayerData rather than null, and Clear restores that.
        /// </summary>
        public PlayerData CurrentStudent { get; set; } = new PlayerData();
        public PlayerData CurrentInstructor { get; set; } = new PlayerData();
        public SimulatorInfo CurrentSimulatorInfo { get; set; }
        public ResultsRows CurrentExerciseStatistics { get; set; }
        public List<InfractionEventData> ExerciseInfractions { get; set; }
        public int? ExercisePoints { get; set; }

        /// <summary>
        /// Read from the variable store on every access, so a new configuration set under that key
        /// takes effect at once.
        /// </summary>
        public IExerciseConfiguration CurrentExerciseConfiguration => GetVariableValue<IExerciseConfiguration>(ContextParamKeys.PARAM_EXERCISE_CONFIGURATION);
        public IDictionary<string, string> OriginalExerciseParameteres => CurrentExerciseConfiguration?.Parameters ?? NoParams;

        // A working copy of the exercise's parameters that services may change (e.g. traffic intensity); renewed when the exercise changes.
        public IDictionary<string, string> ModifiedExerciseParameteres
        {
            get
            {
                var current = CurrentExerciseConfiguration;
                // The copy is matched by reference. Storing a different configuration object, or
                // Clear nulling the cache, makes the next read build a fresh copy, and earlier
                // edits are dropped.
                if (modified == null || !ReferenceEquals(modifiedFor, current))
                {
                    modifiedFor = current;
                    modified = new Dictionary<string, string>(OriginalExerciseParameteres);
                }
                return modified;
            }
        }

        /// <summary>
        /// Has no setup work, so it reports ready at once.
        /// </summary>
        public void GlobalInitialization()
        {
            IsServiceReady = true;
            OnServiceReady?.Invoke(this);
        }

        /// <summary>
        /// Overwrites any earlier value under the same name. A null name throws from the
        /// dictionary.
        /// </summary>
        public void SetVariableValue<T>(string name, T value) => variables[name] = value;

        public void SetVariableValue<T>(string name, T value, BabelSignal signal)
        {
            SetVariableValue(name, value);
            // With no signal the value is only stored.
            if (signal == null) return;
            // Bools go to the board as 1 or 0. Other non-string convertible values go as floats,
            // for example an int 3 as 3f. Strings and everything else go as text, and null is sent
            // as an empty string.
            if (value is bool b) BabelInput.SetButtonValue(signal, b ? 1f : 0f);
            else if (value is IConvertible c && !(value is string)) BabelInput.SetButtonValue(signal, c.ToSingle(CultureInfo.InvariantCulture));
            else BabelInput.SetValueChar(signal, value?.ToString() ?? string.Empty);
        }

        public T GetVariableValue<T>(string name)
        {
            // Returns default(T) for a null name, a missing name or a stored null: 0 for int, null
            // for reference types.
            if (name == null || !variables.TryGetValue(name, out var v) || v == null) return default;
            if (v is T t) return t;
            // Unwraps nullable targets, so asking for int? converts to int and the result is boxed
            // back.
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            // Text flags stored as "0" or "1" read as false and true.
            if (v is string s && type == typeof(bool) && (s == "0" || s == "1")) return (T)(object)(s == "1");
            // Otherwise converts through Convert.ChangeType: a stored int 5 read as float gives
            // 5f. Text that does not parse, such as "abc" read as int, throws from the conversion.
            if (v is IConvertible && typeof(IConvertible).IsAssignableFrom(type)) return (T)Convert.ChangeType(v, type, CultureInfo.InvariantCulture);
            throw new InvalidCastException($"Context variable '{name}' holds a {v.GetType().Name}, not a {typeof(T).Name}");
        }

        /// <summary>
        /// Removing a name that is not present does nothing.
        /// </summary>
        public void ClearVariable(string name) { if (name != null) variables.Remove(name); }

        public void Clear()
        {
            variables.Clear();
            CurrentStudent = new PlayerData();
            CurrentInstructor = new PlayerData();
            CurrentSimulatorInfo = null;
            CurrentExerciseStatistics = null;
            ExerciseInfractions = null;
            ExercisePoints = null;
            // modifiedFor is left as it is, but a null cache alone forces the next read to rebuild
            // the copy.
            modified = null;
            Session = SessionState.None;
        }

        public void StartingSession() => SetSession(SessionState.Starting, ContextParamKeys.PARAM_BEGIN_SESSION_TIME);
        public void LoadingSession() => SetSession(SessionState.Loading, null);
        public void ClosingSession() => SetSession(SessionState.Closing, ContextParamKeys.PARAM_END_SESSION_TIME);

        void SetSession(SessionState state, string timeKey)
        {
            Session = state;
            // The status is the state's name in upper case, for example "CLOSING".
            SetVariableValue(ContextParamKeys.PARAM_SESSION_STATUS, state.ToString().ToUpperInvariant());
            // Uses local time. LoadingSession passes no key, so it records no time.
            if (timeKey != null) SetVariableValue(timeKey, DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture));
            Debug.Log("[Context] session " + state);
        }
    }

    // The simulator cabin this program runs on.
    public class SimulatorInfo : ScriptableObject
    {
        public string HWID, SerialNumber, IP;
    }
}

namespace TellaDor.Services.PlayerDataService
{
    // A trainee or instructor: identity (CPF) and fingerprint login data.
    public class PlayerData
    {
        public string CPF, FingerprintTextFIR, FingerprintBase64WSQ, FingerprintBase64JPG;
    }
}
