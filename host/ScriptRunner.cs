// The start's input script: one command a line, fed to the game through the engine stand-in's input.
//   wait SECONDS | frames N | tap X Y | hold X Y SECONDS | swipe X1 Y1 X2 Y2 [SECONDS]
//   swipe2 X1 Y1 X2 Y2 [SECONDS] | trace X1 Y1 X2 Y2 ... [SECONDS]
//   pinch X Y FROM_DISTANCE TO_DISTANCE [SECONDS] | press CONTROL_NAME | key KEYCODE [SECONDS]
//   print | scene | # comment
// Screen points are pixels from the bottom left, as Unity's touches are.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Host
{
	public class ScriptRunner
	{
		private readonly TextWriter output;

		public ScriptRunner(TextWriter output)
		{
			this.output = output;
		}

		public void Run(IEnumerable<string> lines)
		{
			foreach (string line in lines)
			{
				if (Engine.QuitRequested)
				{
					output.WriteLine("> quit requested");
					return;
				}
				Execute(line);
			}
		}

		public void Execute(string line)
		{
			string trimmed = line.Trim();
			if (trimmed.Length == 0 || trimmed.StartsWith("#"))
			{
				return;
			}
			string[] p = trimmed.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			switch (p[0].ToLowerInvariant())
			{
			case "wait": Wait(F(p, 1)); break;
			case "frames": Engine.RunFrames(int.Parse(p[1]), Program.FrameTime); break;
			case "tap": Stroke(new Vector2(F(p, 1), F(p, 2)), new Vector2(F(p, 1), F(p, 2)), 0.1f); break;
			case "hold": Stroke(new Vector2(F(p, 1), F(p, 2)), new Vector2(F(p, 1), F(p, 2)), F(p, 3)); break;
			case "swipe": Stroke(new Vector2(F(p, 1), F(p, 2)), new Vector2(F(p, 3), F(p, 4)), p.Length > 5 ? F(p, 5) : 0.2f); break;
			case "swipe2": Swipe2(new Vector2(F(p, 1), F(p, 2)), new Vector2(F(p, 3), F(p, 4)), p.Length > 5 ? F(p, 5) : 0.2f); break;
			case "trace": TraceCommand(p); break;
			case "pinch": Pinch(new Vector2(F(p, 1), F(p, 2)), F(p, 3), F(p, 4), p.Length > 5 ? F(p, 5) : 0.5f); break;
			case "press": Press(trimmed.Substring(p[0].Length).Trim()); break;
			case "key": Key((KeyCode)Enum.Parse(typeof(KeyCode), p[1], true), p.Length > 2 ? F(p, 2) : Program.FrameTime); break;
			case "print": Print(); break;
			case "scene": output.WriteLine("> scene " + Application.loadedLevelName); break;
			default: output.WriteLine("> unknown command: " + trimmed); break;
			}
		}

		// trace X1 Y1 X2 Y2 ... [SECONDS]: a lone number at the end is the time.
		private static void TraceCommand(string[] p)
		{
			Vector2[] points = new Vector2[(p.Length - 1) / 2];
			for (int i = 0; i < points.Length; i++)
			{
				points[i] = new Vector2(F(p, 1 + 2 * i), F(p, 2 + 2 * i));
			}
			Trace(points, p.Length % 2 == 0 ? F(p, p.Length - 1) : -1f);
		}

		private static float F(string[] p, int i)
		{
			return float.Parse(p[i], CultureInfo.InvariantCulture);
		}

		public void Wait(float seconds)
		{
			Engine.RunSeconds(seconds, Program.FrameTime);
		}

		// One finger from a to b over the given time: Began, Moved/Stationary each frame, Ended.
		public void Stroke(Vector2 a, Vector2 b, float seconds)
		{
			Fingers(new Vector2[] { a, b }, seconds, Vector2.zero);
		}

		// Two fingers side by side, a small distance apart, moving together from a to b.
		public static void Swipe2(Vector2 a, Vector2 b, float seconds)
		{
			Fingers(new Vector2[] { a, b }, seconds, Vector2.zero, TwoFingerOffset);
		}

		// One finger along the points, the same time on each segment (by default 4 frames).
		public static void Trace(Vector2[] points, float seconds = -1f)
		{
			Fingers(points, seconds < 0f ? (points.Length - 1) * 4 * Program.FrameTime : seconds, Vector2.zero);
		}

		public static readonly Vector2 TwoFingerOffset = new Vector2(0f, 40f);

		// Fingers at the given offsets from a point moving along the polyline over the given time:
		// Began, Moved/Stationary each frame, Ended. The mouse follows the first finger.
		public static void Fingers(Vector2[] points, float seconds, params Vector2[] offsets)
		{
			int segments = points.Length - 1;
			int steps = Math.Max(segments, (int)Math.Round(seconds / Program.FrameTime));
			Vector2 last = points[0];
			SetFingers(offsets, last, Vector2.zero, TouchPhase.Began, true);
			for (int i = 1; i <= steps; i++)
			{
				float along = (float)i * segments / steps;
				int segment = Math.Min((int)along, segments - 1);
				Vector2 pos = Vector2.Lerp(points[segment], points[segment + 1], along - segment);
				SetFingers(offsets, pos, pos - last, (pos - last).sqrMagnitude > 0f ? TouchPhase.Moved : TouchPhase.Stationary, true);
				last = pos;
			}
			SetFingers(offsets, last, Vector2.zero, TouchPhase.Ended, false);
			Input.HostSetTouches();
			Engine.Frame(Program.FrameTime);
		}

		// One frame with the fingers at their offsets from a point.
		private static void SetFingers(Vector2[] offsets, Vector2 at, Vector2 delta, TouchPhase phase, bool mouseDown)
		{
			Touch[] touches = new Touch[offsets.Length];
			for (int f = 0; f < offsets.Length; f++)
			{
				touches[f] = new Touch(f, at + offsets[f], phase) { deltaPosition = delta, deltaTime = Program.FrameTime };
			}
			Input.HostSetTouches(touches);
			Input.HostSetMouse(new Vector3(at.x, at.y, 0f), mouseDown);
			Engine.Frame(Program.FrameTime);
		}

		// Two fingers about a centre, their distance going from one value to another.
		public void Pinch(Vector2 centre, float from, float to, float seconds)
		{
			int steps = Math.Max(1, (int)Math.Round(seconds / Program.FrameTime));
			float last = from;
			Input.HostSetTouches(new Touch(0, centre - new Vector2(from / 2f, 0f), TouchPhase.Began), new Touch(1, centre + new Vector2(from / 2f, 0f), TouchPhase.Began));
			Engine.Frame(Program.FrameTime);
			for (int i = 1; i <= steps; i++)
			{
				float d = Mathf.Lerp(from, to, (float)i / steps);
				Vector2 delta = new Vector2((d - last) / 2f, 0f);
				Input.HostSetTouches(
					new Touch(0, centre - new Vector2(d / 2f, 0f), TouchPhase.Moved) { deltaPosition = -delta, deltaTime = Program.FrameTime },
					new Touch(1, centre + new Vector2(d / 2f, 0f), TouchPhase.Moved) { deltaPosition = delta, deltaTime = Program.FrameTime });
				Engine.Frame(Program.FrameTime);
				last = d;
			}
			Input.HostSetTouches(new Touch(0, centre - new Vector2(to / 2f, 0f), TouchPhase.Ended), new Touch(1, centre + new Vector2(to / 2f, 0f), TouchPhase.Ended));
			Engine.Frame(Program.FrameTime);
			Input.HostSetTouches();
			Engine.Frame(Program.FrameTime);
		}

		public void Key(KeyCode key, float seconds)
		{
			Input.HostSetKey(key, true);
			Engine.RunSeconds(seconds, Program.FrameTime);
			Input.HostSetKey(key, false);
			Engine.Frame(Program.FrameTime);
		}

		// Sends the named control the touch that EZGUI would send it for a tap.
		public bool Press(string name)
		{
			IUIObject control = Controls.Find(name);
			if (control == null)
			{
				output.WriteLine("> no visible control named " + name);
				return false;
			}
			bool sent = UIManager.HostTap(control);
			if (!sent)
			{
				output.WriteLine("> " + name + " takes no input now");
			}
			Engine.Frame(Program.FrameTime);
			return sent;
		}

		public void Print()
		{
			output.WriteLine("> screen (" + Application.loadedLevelName + "):");
			foreach (string text in SpriteText.AllVisibleTexts())
			{
				output.WriteLine(">   " + text.Replace("\n", " "));
			}
		}
	}
}
