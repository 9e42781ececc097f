// Stand-in for UnityEngine.Time (Unity is not here): frame clock advanced by StandIn.Engine.Step.
namespace UnityEngine
{
    public static class Time
    {
        internal static float s_time, s_deltaTime, s_unscaledTime, s_unscaledDeltaTime, s_fixedTime;
        internal static float s_fixedDeltaTime = 0.02f;
        internal static int s_frameCount;
        internal static bool s_inFixedStep;

        public static float time => s_inFixedStep ? s_fixedTime : s_time;
        public static float deltaTime => s_inFixedStep ? s_fixedDeltaTime : s_deltaTime;
        public static float fixedDeltaTime { get => s_fixedDeltaTime; set => s_fixedDeltaTime = value; }
        /// <summary>
        /// Unity reads the real clock, which advances even within a frame; here it returns the
        /// stored unscaled time, which changes only when that field is written.
        /// </summary>
        public static float realtimeSinceStartup => s_unscaledTime;
        public static int frameCount => s_frameCount;

        internal static void Reset()
        {
            s_time = s_deltaTime = s_unscaledTime = s_unscaledDeltaTime = s_fixedTime = 0f;
            s_fixedDeltaTime = 0.02f; s_frameCount = 0; s_inFixedStep = false;
        }
    }
}
