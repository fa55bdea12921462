// Stands in for Unity's UnityEngine.Time: the frame loop's simulated clock (Engine.Step advances it).
namespace UnityEngine
{
    public static partial class Time
    {
        static float s_Time, s_UnscaledTime, s_DeltaTime, s_UnscaledDeltaTime, s_FixedTime, s_TimeScale = 1f;
        static bool s_InFixedStep;

        public static float time => s_InFixedStep ? s_FixedTime : s_Time;
        public static float deltaTime => s_InFixedStep ? fixedDeltaTime : s_DeltaTime;
        public static float unscaledTime => s_UnscaledTime;
        public static float unscaledDeltaTime => s_UnscaledDeltaTime;
        public static float fixedTime => s_FixedTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedUnscaledDeltaTime => fixedDeltaTime;
        /// <summary>
        /// Stored but never applied, since BeginFrame takes any delta as given, whereas Unity caps
        /// deltaTime at this value.
        /// </summary>
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        /// <summary>
        /// Returns the current deltaTime, unlike Unity, which smooths it over recent frames.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;
        public static float timeScale
        {
            get => s_TimeScale;
            set => s_TimeScale = value < 0f ? 0f : value;
        }
        public static int frameCount { get; private set; }
        public static bool inFixedTimeStep => s_InFixedStep;
        /// <summary>Unscaled time since start on the frame loop's clock (not the wall clock), so tests stay deterministic.</summary>
        public static float realtimeSinceStartup => s_UnscaledTime;
        public static double realtimeSinceStartupAsDouble => s_UnscaledTime;
        public static float timeSinceLevelLoad => s_Time;
        public static double timeAsDouble => time;

        internal static void BeginFrame(float unscaledDelta)
        {
            frameCount++;
            s_UnscaledDeltaTime = unscaledDelta;
            s_UnscaledTime += unscaledDelta;
            s_DeltaTime = unscaledDelta * s_TimeScale;
            s_Time += s_DeltaTime;
        }

        internal static void BeginFixedStep()
        {
            s_FixedTime += fixedDeltaTime;
            s_InFixedStep = true;
        }

        internal static void EndFixedStep() => s_InFixedStep = false;

        internal static void ResetClock()
        {
            s_Time = s_UnscaledTime = s_DeltaTime = s_UnscaledDeltaTime = s_FixedTime = 0f;
            s_TimeScale = 1f;
            s_InFixedStep = false;
            fixedDeltaTime = 0.02f;
            frameCount = 0;
        }
    }
}
