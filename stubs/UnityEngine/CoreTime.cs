// Stand-in for Time (UnityEngine): the host loop's clock, advanced by EngineHost.Step.
namespace UnityEngine
{
	public static class Time
	{
		internal static double s_Time;
		internal static double s_UnscaledTime;
		internal static float s_DeltaTime;
		internal static float s_UnscaledDeltaTime;
		internal static double s_FixedTime;
		internal static double s_LevelLoadTime;
		internal static bool s_InFixedStep;
		internal static int s_FrameCount;
		private static float s_TimeScale = 1f;
		private static float s_FixedDeltaTime = 0.02f;

		public static float time => s_InFixedStep ? (float)s_FixedTime : (float)s_Time;

		public static float deltaTime => s_InFixedStep ? s_FixedDeltaTime : s_DeltaTime;

		public static float unscaledTime => (float)s_UnscaledTime;

		public static float unscaledDeltaTime => s_InFixedStep ? s_FixedDeltaTime : s_UnscaledDeltaTime;

		public static float fixedTime => (float)s_FixedTime;

		public static float fixedDeltaTime
		{
			get => s_FixedDeltaTime;
			set => s_FixedDeltaTime = value > 0.0001f ? value : 0.0001f;
		}

		/// <summary>
		/// This value is only stored. Frame sets the delta to the stepped seconds times timeScale
		/// with no cap, while in Unity deltaTime never exceeds maximumDeltaTime.
		/// </summary>
		public static float maximumDeltaTime { get; set; } = 1f / 3f;

		public static float timeScale
		{
			get => s_TimeScale;
			set => s_TimeScale = value < 0f ? 0f : value;
		}

		public static int frameCount => s_FrameCount;

		/// <summary>The host loop's unscaled clock (deterministic: the sum of the stepped seconds).</summary>
		public static float realtimeSinceStartup => (float)s_UnscaledTime;

		public static float timeSinceLevelLoad => (float)(s_Time - s_LevelLoadTime);

		public static double timeSinceLevelLoadAsDouble => s_Time - s_LevelLoadTime;

		public static bool inFixedTimeStep => s_InFixedStep;
	}
}
