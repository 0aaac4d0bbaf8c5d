// Stand-in for the Unity engine (UnityEngine): Application paths, flags, quit request and log event.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
    public enum SystemLanguage { English = 10, Spanish = 34, Unknown = 42 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;
        public static event Func<bool> wantsToQuit;
        public static event Action<bool> focusChanged;

        static string s_Data, s_Persistent, s_Streaming, s_Temp;
        static Application() { SetDataRoot(Directory.GetCurrentDirectory()); }

        static string Norm(string p) => p.Replace('\\', '/').TrimEnd('/');
        public static void SetDataRoot(string folder)
        {
            string root = Norm(Path.GetFullPath(folder));
            s_Data = root + "/Data";
            s_Streaming = s_Data + "/StreamingAssets";
            s_Persistent = root + "/Persistent";
            s_Temp = root + "/Temp";
        }
        public static string dataPath { get => s_Data; set => s_Data = Norm(value); }
        public static string streamingAssetsPath { get => s_Streaming; set => s_Streaming = Norm(value); }
        public static string persistentDataPath { get { Directory.CreateDirectory(s_Persistent); return s_Persistent; } set => s_Persistent = Norm(value); }
        public static string temporaryCachePath { get { Directory.CreateDirectory(s_Temp); return s_Temp; } set => s_Temp = Norm(value); }
        public static string consoleLogPath => "";

        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isBatchMode => true;
        public static bool isFocused { get; set; } = true;
        public static bool isMobilePlatform => false;
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsPlayer;
        public static string version { get; set; } = "1.0";
        public static string unityVersion => "2019.4.0f1";
        public static string productName { get; set; } = "Simulator";
        public static string companyName { get; set; } = "Company";
        public static string identifier { get; set; } = "com.company.simulator";
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static string absoluteURL => "";

        public static bool quitRequested { get; private set; }
        public static int quitExitCode { get; private set; }
        public static string lastOpenedURL { get; private set; }
        public static void Quit() => Quit(0);
        public static void Quit(int exitCode)
        {
            if (wantsToQuit != null) foreach (Func<bool> f in wantsToQuit.GetInvocationList()) if (!f()) return;
            quitRequested = true; quitExitCode = exitCode;
        }
        public static void OpenURL(string url) { lastOpenedURL = url; }

        internal static void RaiseQuitting() => quitting?.Invoke();
        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
        }
        internal static void ResetState() { quitRequested = false; quitExitCode = 0; lastOpenedURL = null; }
    }
}
