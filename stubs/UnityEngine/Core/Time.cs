// Part of the engine stand-in (stubs/UnityEngine): stands in for the Unity engine's UnityEngine.Time, advanced by
// the player loop once a frame from the real time elapsed, scaled by timeScale.
using System.Diagnostics;

namespace UnityEngine
{
	/// <summary>
	/// Advances the clocks once a frame from the stopwatch's real elapsed time, capped by
	/// maximumDeltaTime and scaled by timeScale.
	/// </summary>
	public static class Time
	{
		private static readonly Stopwatch clock = Stopwatch.StartNew();
		private static float lastFrameRealtime;
		private static float timeScaleValue = 1f;

		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float smoothDeltaTime { get; private set; }
		/// <summary>
		/// Unlike Unity, where this restarts at each scene load, it is always equal to time.
		/// </summary>
		public static float timeSinceLevelLoad { get { return time; } }
		public static int frameCount { get; private set; }
		public static int renderedFrameCount { get; private set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float fixedTime { get; private set; }
		public static float maximumDeltaTime { get; set; } = 1f / 3f;
		public static bool inFixedTimeStep { get; internal set; }

		public static float realtimeSinceStartup
		{
			get { return (float)clock.Elapsed.TotalSeconds; }
		}

		public static float timeScale
		{
			get { return timeScaleValue; }
			set { timeScaleValue = value < 0f ? 0f : value; }
		}

		internal static void Reset()
		{
			lastFrameRealtime = realtimeSinceStartup;
		}

		internal static void BeginFrame()
		{
			float now = realtimeSinceStartup;
			float elapsed = now - lastFrameRealtime;
			lastFrameRealtime = now;
			if (elapsed > maximumDeltaTime)
			{
				elapsed = maximumDeltaTime;
			}

			frameCount++;
			unscaledDeltaTime = elapsed;
			unscaledTime += elapsed;
			deltaTime = elapsed * timeScaleValue;
			time += deltaTime;
			smoothDeltaTime = frameCount == 1 ? deltaTime : smoothDeltaTime + (deltaTime - smoothDeltaTime) * 0.2f;
		}

		internal static void AdvanceFixedTime()
		{
			fixedTime += fixedDeltaTime;
		}

		internal static void EndFrame()
		{
			renderedFrameCount++;
		}
	}
}
