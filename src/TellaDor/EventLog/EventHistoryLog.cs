using System;
using TellaDor.Services;
using VehicleDynamics.Breakdown;

namespace TellaDor.EventLog
{
    // A history entry raised by an event factory: its event id and the exercise time (mm:ss) it happened at.
    [Serializable]
    public class EventHistoryLog : EventHistory
    {
        public EventHistoryLog() { }

        public EventHistoryLog(int id, float time) : this(id, time, null) { }

        protected EventHistoryLog(int id, float time, object data) : base(data)
        {
            Id = id.ToString();
            Time = FormatTime(time);
        }

        public static string FormatTime(float seconds)
        {
            TimeSpan ts = TimeSpan.FromSeconds(Math.Max(0f, seconds));
            return $"{(int)ts.TotalMinutes:D2}:{ts.Seconds:D2}";
        }
    }

    // A cargo operation of the scenery (shovel unload into a dumper, dumpers cleared) with the cargo amount.
    [Serializable]
    public class SceneryCargoHistoryLog : EventHistoryLog
    {
        public float Cargo { get; set; }

        public SceneryCargoHistoryLog() { }

        public SceneryCargoHistoryLog(int id, float cargo, float time) : base(id, time, cargo)
        {
            Cargo = cargo;
            Body = cargo.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    // A breakdown of the user's vehicle: the breakdown's id and its localized text.
    [Serializable]
    public class BreakdownHistoryLog : EventHistory
    {
        public BreakdownHistoryLog() { }

        public BreakdownHistoryLog(Breakdown breakdown, float time, ILocalizationService localization) : base(breakdown)
        {
            Id = breakdown.Id.ToString();
            Time = EventHistoryLog.FormatTime(time);
            Body = localization != null ? localization.Get(breakdown.LocutionKey) : breakdown.LocutionKey;
        }
    }

    // A source of history entries: subscribes to its service in Init, unsubscribes in Dispose.
    public interface IEventFactory : IDisposable
    {
        event Action<EventHistoryLog> OnEvent;
        void Init();
    }
}

namespace TellaDor.EventLog
{
    // An environment change (daytime, weather, modifier, intensity): its event id and the localized text of its key.
    [Serializable]
    public class EnvironmentHistoryLog : EventHistoryLog
    {
        public EnvironmentHistoryLog() { }

        public EnvironmentHistoryLog(int id, string localizationKey, float time, ILocalizationService localization) : base(id, time, localizationKey)
        {
            Body = localization != null ? localization.Get(localizationKey) : localizationKey;
        }
    }
}
