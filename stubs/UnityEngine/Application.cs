// Stand-in for the Unity engine (UnityEngine): Application paths, flags and log event.
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        static string s_Data, s_Persistent, s_Streaming;
        static Application() { SetDataRoot(Directory.GetCurrentDirectory()); }

        static string Norm(string p) => p.Replace('\\', '/').TrimEnd('/');
        public static void SetDataRoot(string folder)
        {
            string root = Norm(Path.GetFullPath(folder));
            s_Data = root + "/Data";
            s_Streaming = s_Data + "/StreamingAssets";
            s_Persistent = root + "/Persistent";
        }
        public static string dataPath { get => s_Data; set => s_Data = Norm(value); }
        public static string streamingAssetsPath { get => s_Streaming; set => s_Streaming = Norm(value); }
        public static string persistentDataPath { get { Directory.CreateDirectory(s_Persistent); return s_Persistent; } set => s_Persistent = Norm(value); }

        /// <summary>
        /// These are fixed values; Unity reports whether play mode is running and whether this is
        /// the Editor.
        /// </summary>
        public static bool isPlaying => true;
        public static bool isEditor => false;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
            => logMessageReceived?.Invoke(condition, stackTrace, type);
    }
}
