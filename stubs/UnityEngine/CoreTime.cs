// Stand-in for the Unity engine: Time (game time advanced by the frames the host runs, so runs repeat exactly).
using System;

namespace UnityEngine
{
	public sealed class Time
	{
		static float s_Time;
		static float s_DeltaTime;
		static float s_UnscaledTime;
		static float s_UnscaledDeltaTime;
		static float s_Realtime;
		static float s_TimeScale = 1f;
		static int s_FrameCount;
		static float s_SmoothDeltaTime;
		static float s_LevelLoadTime;
		static float s_FixedDeltaTime = 0.02f;
		static float s_MaximumDeltaTime = 1f / 3f;

		Time()
		{
		}

		// Game time in seconds at the start of this frame (scaled by timeScale).
		public static float time
		{
			get { return s_Time; }
		}

		// Seconds the last frame took (scaled). FixedUpdate runs once per frame here, with the same value.
		public static float deltaTime
		{
			get { return s_DeltaTime; }
		}

		public static float unscaledTime
		{
			get { return s_UnscaledTime; }
		}

		public static float unscaledDeltaTime
		{
			get { return s_UnscaledDeltaTime; }
		}

		public static float smoothDeltaTime
		{
			get { return s_SmoothDeltaTime; }
		}

		public static float fixedTime
		{
			get { return s_Time; }
		}

		public static float fixedDeltaTime
		{
			get { return s_FixedDeltaTime; }
			set { s_FixedDeltaTime = Math.Max(0.0001f, value); }
		}

		public static float maximumDeltaTime
		{
			get { return s_MaximumDeltaTime; }
			set { s_MaximumDeltaTime = Math.Max(s_FixedDeltaTime, value); }
		}

		// Seconds since start, from the frames run (not the wall clock); timeScale does not touch it.
		public static float realtimeSinceStartup
		{
			get { return s_Realtime; }
		}

		public static float timeScale
		{
			get { return s_TimeScale; }
			set
			{
				if (value < 0f || float.IsNaN(value))
				{
					Debug.LogError("Time.timeScale is out of range. Needs to be between 0 and 100.");
					return;
				}
				s_TimeScale = Math.Min(value, 100f);
			}
		}

		public static int frameCount
		{
			get { return s_FrameCount; }
		}

		public static float timeSinceLevelLoad
		{
			get { return s_Time - s_LevelLoadTime; }
		}

		public static int captureFramerate { get; set; }

		internal static void Advance(float dt)
		{
			if (dt < 0f || float.IsNaN(dt))
			{
				dt = 0f;
			}
			s_Realtime += dt;
			float clamped = Math.Min(dt, s_MaximumDeltaTime);
			s_UnscaledDeltaTime = clamped;
			s_UnscaledTime += clamped;
			s_DeltaTime = clamped * s_TimeScale;
			s_Time += s_DeltaTime;
			s_SmoothDeltaTime = s_FrameCount == 0 ? s_DeltaTime : s_SmoothDeltaTime + (s_DeltaTime - s_SmoothDeltaTime) * 0.2f;
			s_FrameCount++;
		}

		internal static void OnLevelLoaded()
		{
			s_LevelLoadTime = s_Time;
		}

		internal static void ResetTime()
		{
			s_Time = 0f;
			s_DeltaTime = 0f;
			s_UnscaledTime = 0f;
			s_UnscaledDeltaTime = 0f;
			s_Realtime = 0f;
			s_TimeScale = 1f;
			s_FrameCount = 0;
			s_SmoothDeltaTime = 0f;
			s_LevelLoadTime = 0f;
			s_FixedDeltaTime = 0.02f;
			s_MaximumDeltaTime = 1f / 3f;
		}
	}
}
