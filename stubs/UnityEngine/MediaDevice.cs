// Stand-in for the Unity engine: handheld device calls (full-screen movies, display buffer), recorded for the host.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum FullScreenMovieControlMode
	{
		Full = 0,
		Minimal = 1,
		CancelOnInput = 2,
		Hidden = 3
	}

	public enum FullScreenMovieScalingMode
	{
		None = 0,
		AspectFit = 1,
		AspectFill = 2,
		Fill = 3
	}

	// One full-screen movie request.
	public sealed class MovieRequest
	{
		public string Path;
		public Color BackgroundColor;
		public FullScreenMovieControlMode ControlMode;
		public FullScreenMovieScalingMode ScalingMode;
		// Game time at the request.
		public float Time;
	}

	public sealed class Handheld
	{
		// Called by the frame loop: plays a requested movie (pauses and resumes the application).
		internal static void InternalPlayPendingMovie()
		{
			if (s_MoviePending)
			{
				s_MoviePending = false;
				Engine.SendApplicationPause(true);
				Engine.SendApplicationPause(false);
			}
		}

		static bool s_Use32BitDisplayBuffer;

		// Every movie the game asked for, oldest first, and the last one (for the host and tests).
		public static readonly List<MovieRequest> MovieRequests = new List<MovieRequest>();

		public static MovieRequest LastMovieRequest
		{
			get { return MovieRequests.Count == 0 ? null : MovieRequests[MovieRequests.Count - 1]; }
		}

		Handheld()
		{
		}

		public static bool use32BitDisplayBuffer
		{
			get { return s_Use32BitDisplayBuffer; }
			set { s_Use32BitDisplayBuffer = value; }
		}

		// A movie asked for and not yet played (the application pauses for it at the next frame).
		static bool s_MoviePending;

		// The movie is not shown here; the request is recorded and the call returns at once. As on a
		// device, the application is paused while the movie plays: at the start of the next frame it
		// gets OnApplicationPause(true), then OnApplicationPause(false) as after a movie that ended
		// straight away.
		public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
		{
			s_MoviePending = !string.IsNullOrEmpty(path);
			MovieRequest r = new MovieRequest();
			r.Path = path;
			r.BackgroundColor = bgColor;
			r.ControlMode = controlMode;
			r.ScalingMode = scalingMode;
			r.Time = UnityEngine.Time.time;
			MovieRequests.Add(r);
			return !string.IsNullOrEmpty(path);
		}
	}
}
