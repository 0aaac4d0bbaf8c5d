namespace TellaDor.Services.Telemetry
{
    public interface ITelemetryService : ISceneService
    {
        float GetValue(TelemetryId id);
        bool TryGetValue(TelemetryId id, out float value);
        bool ContainsId(TelemetryId id);
        bool ExistsTelemetryInfo();
    }

    // The project-wide access point: the scene's telemetry service subscribes itself while the scene runs.
    public interface IGlobalTelemetryService
    {
        ITelemetryService Current { get; }
        void SubscribeTelemetryService(ITelemetryService service);
        void UnsubscribeTelemetryService();
    }

    public interface ISceneReplayService
    {
        int CurrentReplayIndex { get; }
        int LastReplayIndex { get; set; }
    }
}
