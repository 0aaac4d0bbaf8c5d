// Stand-in for the Unity engine (UnityEngine): Time, driven by EngineLoop.Step.
namespace UnityEngine
{
    public static class Time
    {
        static double s_Time, s_Unscaled, s_Fixed, s_LevelLoad;
        static float s_Delta, s_UnscaledDelta, s_FixedDelta = 0.02f, s_Scale = 1f, s_Smooth;
        static int s_Frame;
        internal static bool s_InFixedTimeStep;

        public static float time => (float)s_Time;
        public static double timeAsDouble => s_Time;
        public static float deltaTime => s_InFixedTimeStep ? s_FixedDelta * s_Scale : s_Delta;
        public static float smoothDeltaTime => s_Smooth;
        public static float unscaledDeltaTime => s_UnscaledDelta;
        public static float unscaledTime => (float)s_Unscaled;
        public static double unscaledTimeAsDouble => s_Unscaled;
        public static float fixedDeltaTime { get => s_FixedDelta; set => s_FixedDelta = value > 0.0001f ? value : 0.0001f; }
        public static float fixedUnscaledDeltaTime => s_FixedDelta;
        public static float fixedTime => (float)s_Fixed;
        public static double fixedTimeAsDouble => s_Fixed;
        public static float timeScale
        {
            get => s_Scale;
            set { if (value < 0f || value > 100f) { Debug.LogError("Time.timeScale is out of range. Needs to be between 0 and 100."); return; } s_Scale = value; }
        }
        public static int frameCount => s_Frame;
        public static float realtimeSinceStartup => (float)s_Unscaled;
        public static double realtimeSinceStartupAsDouble => s_Unscaled;
        public static float timeSinceLevelLoad => (float)(s_Time - s_LevelLoad);
        public static bool inFixedTimeStep => s_InFixedTimeStep;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static int captureFramerate { get; set; }

        internal static void Advance(float dt)
        {
            s_Frame++;
            s_UnscaledDelta = dt;
            s_Delta = dt * s_Scale;
            s_Smooth = s_Frame == 1 ? s_Delta : s_Smooth + (s_Delta - s_Smooth) * 0.2f;
            s_Unscaled += dt;
            s_Time += s_Delta;
            s_FixedDelta = dt;
            s_Fixed += s_Delta;
        }
        internal static void MarkLevelLoad() { s_LevelLoad = s_Time; }
        internal static void ResetClock()
        {
            s_Time = s_Unscaled = s_Fixed = s_LevelLoad = 0;
            s_Delta = s_UnscaledDelta = s_Smooth = 0f;
            s_FixedDelta = 0.02f; s_Scale = 1f; s_Frame = 0; s_InFixedTimeStep = false;
        }
    }
}
