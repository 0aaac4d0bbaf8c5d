// Stand-in for the Unity engine (UnityEngine): QualitySettings, the current quality level.
namespace UnityEngine
{
    public static class QualitySettings
    {
        static QualitySettings() { EngineLoop.ResetHook += () => level = 0; }
        static int level;
        public static string[] names { get; set; } = { "VR", "Desktop" };
        public static int GetQualityLevel() => level;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { if (index >= 0 && index < names.Length) level = index; }
    }
}
