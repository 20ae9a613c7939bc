// The start: does Unity's part for the game's scripts (registers the scenes and prefabs, loads the
// boot scene, runs frames and feeds the input of a script).
using System;
using System.IO;
using UnityEngine;

namespace Host
{
	public static class Program
	{
		public const float FrameTime = 1f / 30f;

		public static int Main(string[] args)
		{
			string scene = Boot.BootScene;
			string script = null;
			string data = null;
			int frames = 300;
			int seed = 1;
			for (int i = 0; i < args.Length; i++)
			{
				string a = args[i];
				// A flag given last gets null as its value. --frames or --seed then throws in
				// int.Parse, while --scene or --script take null.
				string next = i + 1 < args.Length ? args[i + 1] : null;
				switch (a)
				{
				case "--scene": scene = next; i++; break;
				case "--script": script = next; i++; break;
				case "--data": data = next; i++; break;
				case "--frames": frames = int.Parse(next); i++; break;
				case "--seed": seed = int.Parse(next); i++; break;
				case "--cms": Boot.CmsServerAddress = next; i++; break;
				case "--device":
					if (!Devices.Use(next))
					{
						Console.Error.WriteLine("devices: " + string.Join(", ", Devices.Names));
						// Exit code 2 marks a bad argument; nothing has started yet.
						return 2;
					}
					i++;
					break;
				default:
					Console.Error.WriteLine("usage: Host [--scene NAME] [--script FILE] [--data PERSISTENT_DATA_DIR] [--frames N] [--seed N] [--cms SERVER_ADDRESS] [--device NAME]");
					return 2;
				}
			}
			Boot.Start(scene, data, seed);
			ScriptRunner runner = new ScriptRunner(Console.Out);
			if (script != null)
			{
				runner.Run(File.ReadAllLines(script));
			}
			else
			{
				// Without a script the game runs for frames * FrameTime of game time (300 frames
				// gives 10 seconds) and then prints once.
				runner.Wait(frames * FrameTime);
				runner.Execute("print");
			}
			Engine.SendApplicationQuit();
			return 0;
		}
	}
}
