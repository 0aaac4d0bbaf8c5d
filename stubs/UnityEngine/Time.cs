// Stand-in for the Unity engine (UnityEngine): Time, driven by EngineLoop.Step.
namespace UnityEngine
{
    public static class Time
    {
        static double s_Time, s_Unscaled;
        static float s_Delta, s_UnscaledDelta, s_FixedDelta = 0.02f, s_Scale = 1f;
        static int s_Frame;
        internal static bool s_InFixedTimeStep;

        public static float time => (float)s_Time;
        public static double timeAsDouble => s_Time;
        public static float deltaTime => s_InFixedTimeStep ? s_FixedDelta * s_Scale : s_Delta;
        public static float unscaledDeltaTime => s_UnscaledDelta;
        public static float unscaledTime => (float)s_Unscaled;
        public static float timeScale
        {
            get => s_Scale;
            set { if (value < 0f || value > 100f) { Debug.LogError("Time.timeScale is out of range. Needs to be between 0 and 100."); return; } s_Scale = value; }
        }
        public static int frameCount => s_Frame;
        /// <summary>
        /// Counts stepped time, not wall-clock time as in Unity.
        /// </summary>
        public static float realtimeSinceStartup => (float)s_Unscaled;

        internal static void Advance(float dt)
        {
            s_Frame++;
            s_UnscaledDelta = dt;
            s_Delta = dt * s_Scale;
            s_Unscaled += dt;
            s_Time += s_Delta;
            // The frame's step becomes the fixed step, where Unity keeps fixedDeltaTime at its
            // setting.
            s_FixedDelta = dt;
        }
        internal static void ResetClock()
        {
            s_Time = s_Unscaled = 0;
            s_Delta = s_UnscaledDelta = 0f;
            s_FixedDelta = 0.02f; s_Scale = 1f; s_Frame = 0; s_InFixedTimeStep = false;
        }
    }
}
