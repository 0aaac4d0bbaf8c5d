using UnityEngine;

namespace TellaDor.Services
{
    public interface IGUIService
    {
        void LoadingSession();
    }

    // The program's screens: a session load shows the loading screen until the scene's orchestrator completes the load.
    public class GUIService : IGUIService, IGlobalService
    {
        public string ServiceName => "GUIService";
        public bool IsServiceReady { get; private set; }
        public event ServiceReady OnServiceReady;
        public event ServiceInitializationFailed OnServiceFailed;
        public bool LoadingScreenShown { get; private set; }

        public void GlobalInitialization()
        {
            IsServiceReady = true;
            OnServiceReady?.Invoke(this);
        }

        public void LoadingSession()
        {
            LoadingScreenShown = true;
            Debug.Log("[GUI] loading screen shown");
        }

        public void LoadCompleted()
        {
            if (!LoadingScreenShown) return;
            LoadingScreenShown = false;
            Debug.Log("[GUI] loading screen hidden");
        }
    }
}
