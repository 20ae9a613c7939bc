// Test helper: one run of the game from the start (host/), in its own persistent-data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	public sealed class GameRun : IDisposable
	{
		public readonly string DataDir;
		public readonly StringWriter Log = new StringWriter();
		public readonly ScriptRunner Script;
		private readonly bool ownsData;

		public GameRun(string scene = Boot.BootScene, string dataDir = null)
		{
			ownsData = dataDir == null;
			DataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
			Reset();
			Engine.LogWriter = Log;
			Script = new ScriptRunner(Log);
			Boot.Start(scene, DataDir);
		}

		// Nothing of an earlier run stays: its objects, input, and the prefab cache of the game's
		// persistent prefab factory (a static that a real run fills once).
		private static void Reset()
		{
			Engine.Reset();
			Input.HostReset();
			FieldInfo cache = typeof(SyberioPersistentPrefabFactory).GetField("createdPrefabs", BindingFlags.NonPublic | BindingFlags.Static);
			((Dictionary<string, GameObject>)cache.GetValue(null)).Clear();
		}

		public void Wait(float seconds)
		{
			Script.Wait(seconds);
		}

		// Runs frames until the condition holds, for at most the given seconds; whether it holds.
		public bool WaitUntil(Func<bool> condition, float seconds)
		{
			return Engine.RunUntil(condition, seconds, Program.FrameTime);
		}

		public void Run(params string[] lines)
		{
			Script.Run(lines);
		}

		// Two fingers side by side moving the same way across a screen rect: a double swipe.
		public static void DoubleSwipe(Rect rect)
		{
			ScriptRunner.Swipe2(new Vector2(rect.xMin - 20f, rect.center.y - 20f), new Vector2(rect.xMax + 20f, rect.center.y - 20f), 5 * Program.FrameTime);
		}

		// The screen path of a gesture from the game's gesture file: 40 pixels along each stored
		// direction, kept in the lower left corner (clear of the HUD's buttons).
		public static Vector2[] ShapePath(GestureShape shape, int directions = -1)
		{
			FMLGestureLibary library = new FMLGestureLibary();
			library.DeserializeFromString(((TextAsset)Resources.Load("Gestures/gestures", typeof(TextAsset))).text);
			Vector2[] dirs = library.GetTestGesture((int)shape);
			int count = directions < 0 ? dirs.Length : directions;
			Vector2[] points = new Vector2[count + 1];
			Vector2 min = Vector2.zero;
			for (int i = 0; i < count; i++)
			{
				points[i + 1] = points[i] + dirs[i].normalized * 40f;
				min = Vector2.Min(min, points[i + 1]);
			}
			for (int i = 0; i < points.Length; i++)
			{
				points[i] += new Vector2(20f, 20f) - min;
			}
			return points;
		}

		public string Output
		{
			get { return Log.ToString(); }
		}

		public void Dispose()
		{
			Engine.SendApplicationQuit();
			Reset();
			Engine.LogWriter = Console.Out;
			if (ownsData && Directory.Exists(DataDir))
			{
				Directory.Delete(DataDir, true);
			}
		}
	}
}
