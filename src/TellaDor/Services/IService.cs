namespace TellaDor.Services
{
    public delegate void ServiceReady(IService service);
    public delegate void ServiceInitializationFailed(IService service, int error, int severity, string message);

    /// <summary>
    /// Error codes that a failing service reports to the orchestrator.
    /// </summary>
    public static class FatalErrors
    {
        public const int InstallationError = 1;
    }

    public static class ErrorSeverity
    {
        public const int Critical = 2;
    }

    public interface IService
    {
        string ServiceName { get; }
        bool IsServiceReady { get; }
        event ServiceReady OnServiceReady;
        event ServiceInitializationFailed OnServiceFailed;
    }

    /// <summary>
    /// A service of the project context, initialized once when the program starts.
    /// </summary>
    public interface IGlobalService : IService
    {
        void GlobalInitialization();
    }

    /// <summary>
    /// A service of the scene context, initialized with the exercise when the scene loads.
    /// </summary>
    public interface ISceneService : IService
    {
        void InitializeInScene(IExerciseConfiguration exerciseConfiguration);
        void FinalizeInScene();
        void OnExerciseEndInScene();
    }
}
