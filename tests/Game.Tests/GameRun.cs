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

		public void Run(params string[] lines)
		{
			Script.Run(lines);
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
