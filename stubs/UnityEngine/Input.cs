// Stand-in for the Unity engine: Input (touches, mouse, keys, axes and buttons that the host sets each frame).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Input
	{
		const int MouseButtons = 7;

		// What the host has set, taken over at the start of each frame.
		static readonly List<Touch> s_HostTouches = new List<Touch>();
		static bool s_HostTouchesSet;
		static Vector3 s_HostMousePosition;
		static readonly bool[] s_HostMouse = new bool[MouseButtons];
		static bool s_HostMouseSet;
		static readonly HashSet<KeyCode> s_HostKeys = new HashSet<KeyCode>();
		static readonly Dictionary<string, float> s_HostAxes = new Dictionary<string, float>();
		static readonly HashSet<string> s_HostButtons = new HashSet<string>();
		static string s_HostInputString = "";
		static Vector3 s_HostAcceleration = new Vector3(0f, 0f, -1f);

		// This frame's state and the previous frame's, for the Down / Up queries.
		static Touch[] s_Touches = new Touch[0];
		static Vector3 s_MousePosition;
		static Vector3 s_PrevMousePosition;
		static bool[] s_Mouse = new bool[MouseButtons];
		static bool[] s_PrevMouse = new bool[MouseButtons];
		static HashSet<KeyCode> s_Keys = new HashSet<KeyCode>();
		static HashSet<KeyCode> s_PrevKeys = new HashSet<KeyCode>();
		static HashSet<string> s_Buttons = new HashSet<string>();
		static HashSet<string> s_PrevButtons = new HashSet<string>();
		static string s_InputString = "";

		public static bool multiTouchEnabled { get; set; } = true;

		// As on a handheld: the first touch also drives mouse button 0 and the mouse position.
		public static bool simulateMouseWithTouches { get; set; } = true;

		public static bool compensateSensors { get; set; } = true;

		// ---- host side ----

		// Sets the fingers on the screen for the next frame. A finger that was down and is missing
		// here gets an Ended touch; missing deltas are worked out from the finger's last position.
		public static void HostSetTouches(params Touch[] touches)
		{
			s_HostTouches.Clear();
			if (touches != null)
			{
				s_HostTouches.AddRange(touches);
			}
			s_HostTouchesSet = true;
		}

		public static void HostSetMouse(Vector3 position, bool left, bool right = false)
		{
			s_HostMousePosition = position;
			s_HostMouse[0] = left;
			s_HostMouse[1] = right;
			s_HostMouseSet = true;
		}

		public static void HostSetMouseButton(int button, bool down)
		{
			if (button >= 0 && button < MouseButtons)
			{
				s_HostMouse[button] = down;
				s_HostMouseSet = true;
			}
		}

		public static void HostSetKey(KeyCode key, bool down)
		{
			if (down)
			{
				s_HostKeys.Add(key);
			}
			else
			{
				s_HostKeys.Remove(key);
			}
		}

		public static void HostSetAxis(string name, float value)
		{
			if (name != null)
			{
				s_HostAxes[name] = value;
			}
		}

		public static void HostClearAxis(string name)
		{
			if (name != null)
			{
				s_HostAxes.Remove(name);
			}
		}

		// A named virtual button (as set up in the project's input settings), e.g. "Light" or "Dodge".
		public static void HostSetButton(string name, bool down)
		{
			if (name == null)
			{
				return;
			}
			if (down)
			{
				s_HostButtons.Add(name);
			}
			else
			{
				s_HostButtons.Remove(name);
			}
		}

		// Text typed during the next frame.
		public static void HostSetInputString(string text)
		{
			s_HostInputString = text ?? "";
		}

		public static void HostSetAcceleration(Vector3 acceleration)
		{
			s_HostAcceleration = acceleration;
		}

		// Releases everything the host holds (keys, buttons, axes, mouse buttons, touches).
		public static void HostReset()
		{
			s_HostKeys.Clear();
			s_HostButtons.Clear();
			s_HostAxes.Clear();
			for (int i = 0; i < MouseButtons; i++)
			{
				s_HostMouse[i] = false;
			}
			s_HostTouches.Clear();
			s_HostTouchesSet = true;
			s_HostInputString = "";
		}

		// ---- frame hooks (called by Engine.Frame) ----

		internal static void InternalBeginFrame()
		{
			float dt = Time.deltaTime;
			if (s_HostTouchesSet)
			{
				List<Touch> list = new List<Touch>();
				HashSet<int> seen = new HashSet<int>();
				foreach (Touch src in s_HostTouches)
				{
					Touch t = src;
					Touch prev;
					bool hadPrev = FindTouch(s_Touches, t.fingerId, out prev);
					if (t.deltaPosition == Vector2.zero && hadPrev && (t.phase == TouchPhase.Moved || t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled))
					{
						t.deltaPosition = t.position - prev.position;
					}
					if (t.deltaTime <= 0f)
					{
						t.deltaTime = dt;
					}
					if (t.tapCount <= 0)
					{
						t.tapCount = 1;
					}
					seen.Add(t.fingerId);
					list.Add(t);
				}
				foreach (Touch old in s_Touches)
				{
					if (!seen.Contains(old.fingerId) && old.phase != TouchPhase.Ended && old.phase != TouchPhase.Canceled)
					{
						Touch ended = old;
						ended.phase = TouchPhase.Ended;
						ended.deltaPosition = Vector2.zero;
						ended.deltaTime = dt;
						list.Add(ended);
					}
				}
				if (!multiTouchEnabled && list.Count > 1)
				{
					list.RemoveRange(1, list.Count - 1);
				}
				s_Touches = list.ToArray();
				s_HostTouches.Clear();
				s_HostTouchesSet = false;
			}
			else
			{
				// Fingers left as they were: they stay down, without moving.
				for (int i = 0; i < s_Touches.Length; i++)
				{
					Touch t = s_Touches[i];
					t.phase = TouchPhase.Stationary;
					t.deltaPosition = Vector2.zero;
					t.deltaTime = dt;
					s_Touches[i] = t;
				}
			}

			bool[] mouse = (bool[])s_HostMouse.Clone();
			Vector3 mousePos = s_HostMousePosition;
			if (simulateMouseWithTouches && s_Touches.Length > 0 && !s_HostMouseSet)
			{
				Touch first = s_Touches[0];
				mousePos = new Vector3(first.position.x, first.position.y, 0f);
				s_HostMousePosition = mousePos;
				mouse[0] = first.phase != TouchPhase.Ended && first.phase != TouchPhase.Canceled;
			}
			s_MousePosition = mousePos;
			s_Mouse = mouse;
			s_HostMouseSet = false;

			s_Keys = new HashSet<KeyCode>(s_HostKeys);
			for (int i = 0; i < MouseButtons; i++)
			{
				if (s_Mouse[i])
				{
					s_Keys.Add(KeyCode.Mouse0 + i);
				}
			}
			s_Buttons = new HashSet<string>(s_HostButtons);
			s_InputString = s_HostInputString;
			s_HostInputString = "";
		}

		internal static void InternalEndFrame()
		{
			s_PrevMouse = (bool[])s_Mouse.Clone();
			s_PrevMousePosition = s_MousePosition;
			s_PrevKeys = new HashSet<KeyCode>(s_Keys);
			s_PrevButtons = new HashSet<string>(s_Buttons);
			List<Touch> kept = new List<Touch>();
			foreach (Touch t in s_Touches)
			{
				if (t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled)
				{
					kept.Add(t);
				}
			}
			s_Touches = kept.ToArray();
		}

		static bool FindTouch(Touch[] touches, int fingerId, out Touch found)
		{
			foreach (Touch t in touches)
			{
				if (t.fingerId == fingerId)
				{
					found = t;
					return true;
				}
			}
			found = new Touch();
			return false;
		}

		// ---- touches ----

		public static int touchCount
		{
			get { return s_Touches.Length; }
		}

		public static Touch[] touches
		{
			get { return (Touch[])s_Touches.Clone(); }
		}

		public static Touch GetTouch(int index)
		{
			if (index < 0 || index >= s_Touches.Length)
			{
				throw new ArgumentException("Index out of bounds.");
			}
			return s_Touches[index];
		}

		// ---- mouse ----

		public static Vector3 mousePosition
		{
			get { return s_MousePosition; }
		}

		public static bool mousePresent
		{
			// Always true here; Unity reports whether a mouse is present.
			get { return true; }
		}

		public static bool GetMouseButton(int button)
		{
			return button >= 0 && button < MouseButtons && s_Mouse[button];
		}

		public static bool GetMouseButtonDown(int button)
		{
			return button >= 0 && button < MouseButtons && s_Mouse[button] && !s_PrevMouse[button];
		}

		public static bool GetMouseButtonUp(int button)
		{
			return button >= 0 && button < MouseButtons && !s_Mouse[button] && s_PrevMouse[button];
		}

		// ---- keys ----

		public static bool GetKey(KeyCode key)
		{
			return s_Keys.Contains(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return s_Keys.Contains(key) && !s_PrevKeys.Contains(key);
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return !s_Keys.Contains(key) && s_PrevKeys.Contains(key);
		}

		public static bool GetKey(string name)
		{
			KeyCode k;
			// An unknown key name gives false here, whereas Unity throws an ArgumentException.
			return KeyFromName(name, out k) && GetKey(k);
		}

		public static bool GetKeyDown(string name)
		{
			KeyCode k;
			return KeyFromName(name, out k) && GetKeyDown(k);
		}

		public static bool GetKeyUp(string name)
		{
			KeyCode k;
			return KeyFromName(name, out k) && GetKeyUp(k);
		}

		public static bool anyKey
		{
			get { return s_Keys.Count > 0 || s_Buttons.Count > 0; }
		}

		public static bool anyKeyDown
		{
			get
			{
				foreach (KeyCode k in s_Keys)
				{
					if (!s_PrevKeys.Contains(k))
					{
						return true;
					}
				}
				foreach (string b in s_Buttons)
				{
					if (!s_PrevButtons.Contains(b))
					{
						return true;
					}
				}
				return false;
			}
		}

		public static string inputString
		{
			get { return s_InputString; }
		}

		// The engine's key names: "a", "1", "[1]", "up", "space", "left shift", "f1", "mouse 0", ...
		static bool KeyFromName(string name, out KeyCode key)
		{
			key = KeyCode.None;
			if (string.IsNullOrEmpty(name))
			{
				return false;
			}
			string n = name.Trim().ToLowerInvariant();
			if (n.Length == 1)
			{
				char c = n[0];
				if (c >= 'a' && c <= 'z')
				{
					key = KeyCode.A + (c - 'a');
					return true;
				}
				if (c >= '0' && c <= '9')
				{
					key = KeyCode.Alpha0 + (c - '0');
					return true;
				}
				switch (c)
				{
					case ' ': key = KeyCode.Space; return true;
					case '-': key = KeyCode.Minus; return true;
					case '=': key = KeyCode.Equals; return true;
					case '[': key = KeyCode.LeftBracket; return true;
					case ']': key = KeyCode.RightBracket; return true;
					case '\\': key = KeyCode.Backslash; return true;
					case ';': key = KeyCode.Semicolon; return true;
					case '\'': key = KeyCode.Quote; return true;
					case ',': key = KeyCode.Comma; return true;
					case '.': key = KeyCode.Period; return true;
					case '/': key = KeyCode.Slash; return true;
					case '`': key = KeyCode.BackQuote; return true;
				}
				return false;
			}
			if (n.Length == 3 && n[0] == '[' && n[2] == ']' && n[1] >= '0' && n[1] <= '9')
			{
				key = KeyCode.Keypad0 + (n[1] - '0');
				return true;
			}
			if (n.Length >= 2 && n[0] == 'f')
			{
				int fn;
				if (int.TryParse(n.Substring(1), out fn) && fn >= 1 && fn <= 15)
				{
					key = KeyCode.F1 + (fn - 1);
					return true;
				}
			}
			if (n.StartsWith("mouse "))
			{
				int mb;
				if (int.TryParse(n.Substring(6), out mb) && mb >= 0 && mb < MouseButtons)
				{
					key = KeyCode.Mouse0 + mb;
					return true;
				}
			}
			switch (n)
			{
				case "up": key = KeyCode.UpArrow; return true;
				case "down": key = KeyCode.DownArrow; return true;
				case "left": key = KeyCode.LeftArrow; return true;
				case "right": key = KeyCode.RightArrow; return true;
				case "space": key = KeyCode.Space; return true;
				case "return": key = KeyCode.Return; return true;
				case "enter": key = KeyCode.KeypadEnter; return true;
				case "escape": key = KeyCode.Escape; return true;
				case "backspace": key = KeyCode.Backspace; return true;
				case "tab": key = KeyCode.Tab; return true;
				case "delete": key = KeyCode.Delete; return true;
				case "insert": key = KeyCode.Insert; return true;
				case "home": key = KeyCode.Home; return true;
				case "end": key = KeyCode.End; return true;
				case "page up": key = KeyCode.PageUp; return true;
				case "page down": key = KeyCode.PageDown; return true;
				case "left shift": key = KeyCode.LeftShift; return true;
				case "right shift": key = KeyCode.RightShift; return true;
				case "left ctrl": key = KeyCode.LeftControl; return true;
				case "right ctrl": key = KeyCode.RightControl; return true;
				case "left alt": key = KeyCode.LeftAlt; return true;
				case "right alt": key = KeyCode.RightAlt; return true;
				case "left cmd": key = KeyCode.LeftCommand; return true;
				case "right cmd": key = KeyCode.RightCommand; return true;
				case "caps lock": key = KeyCode.CapsLock; return true;
				case "numlock": key = KeyCode.Numlock; return true;
				case "pause": key = KeyCode.Pause; return true;
				case "[.]": key = KeyCode.KeypadPeriod; return true;
				case "[/]": key = KeyCode.KeypadDivide; return true;
				case "[*]": key = KeyCode.KeypadMultiply; return true;
				case "[-]": key = KeyCode.KeypadMinus; return true;
				case "[+]": key = KeyCode.KeypadPlus; return true;
				case "equals": key = KeyCode.KeypadEquals; return true;
			}
			return false;
		}

		// ---- virtual axes and buttons ----

		static float KeyAxis(HashSet<KeyCode> keys, KeyCode pos1, KeyCode pos2, KeyCode neg1, KeyCode neg2)
		{
			float v = 0f;
			if (keys.Contains(pos1) || keys.Contains(pos2))
			{
				v += 1f;
			}
			if (keys.Contains(neg1) || keys.Contains(neg2))
			{
				v -= 1f;
			}
			return v;
		}

		// A value the host set wins; the engine's standard axes otherwise come from keys and the mouse.
		public static float GetAxis(string axisName)
		{
			float v;
			if (axisName != null && s_HostAxes.TryGetValue(axisName, out v))
			{
				return v;
			}
			switch (axisName)
			{
				case "Horizontal":
					return KeyAxis(s_Keys, KeyCode.RightArrow, KeyCode.D, KeyCode.LeftArrow, KeyCode.A);
				case "Vertical":
					return KeyAxis(s_Keys, KeyCode.UpArrow, KeyCode.W, KeyCode.DownArrow, KeyCode.S);
				case "Mouse X":
					return (s_MousePosition.x - s_PrevMousePosition.x) * 0.1f;
				case "Mouse Y":
					return (s_MousePosition.y - s_PrevMousePosition.y) * 0.1f;
			}
			// An unknown axis name gives 0 here; Unity throws an ArgumentException for an axis
			// that is not set up.
			return 0f;
		}

		public static float GetAxisRaw(string axisName)
		{
			// This returns the same value as GetAxis. In Unity only GetAxisRaw jumps straight to
			// -1, 0 or 1, while GetAxis eases key axes in and out; this stub does no easing.
			return GetAxis(axisName);
		}

		static bool ButtonState(string name, HashSet<string> buttons, HashSet<KeyCode> keys)
		{
			if (name == null)
			{
				return false;
			}
			if (buttons.Contains(name))
			{
				return true;
			}
			switch (name)
			{
				case "Fire1": return keys.Contains(KeyCode.LeftControl) || keys.Contains(KeyCode.Mouse0);
				case "Fire2": return keys.Contains(KeyCode.LeftAlt) || keys.Contains(KeyCode.Mouse1);
				case "Fire3": return keys.Contains(KeyCode.LeftCommand) || keys.Contains(KeyCode.Mouse2);
				case "Jump": return keys.Contains(KeyCode.Space);
				case "Submit": return keys.Contains(KeyCode.Return) || keys.Contains(KeyCode.KeypadEnter) || keys.Contains(KeyCode.Space);
				case "Cancel": return keys.Contains(KeyCode.Escape);
			}
			// An unknown button name gives false here; Unity throws an ArgumentException for a
			// button that is not set up.
			return false;
		}

		public static bool GetButton(string buttonName)
		{
			return ButtonState(buttonName, s_Buttons, s_Keys);
		}

		public static bool GetButtonDown(string buttonName)
		{
			return ButtonState(buttonName, s_Buttons, s_Keys) && !ButtonState(buttonName, s_PrevButtons, s_PrevKeys);
		}

		public static bool GetButtonUp(string buttonName)
		{
			return !ButtonState(buttonName, s_Buttons, s_Keys) && ButtonState(buttonName, s_PrevButtons, s_PrevKeys);
		}

		public static void ResetInputAxes()
		{
			// Only host axes and the mouse delta are cleared. Unity sets all axes and buttons to 0
			// for one frame, while keys and buttons here keep their state.
			s_HostAxes.Clear();
			s_PrevMousePosition = s_MousePosition;
		}

		// ---- device ----

		public static Vector3 acceleration
		{
			get { return s_HostAcceleration; }
		}

		public static string[] GetJoystickNames()
		{
			return new string[0];
		}
	}
}
