// Stand-in for the Unity engine: immediate-mode GUI, GUI styles and texts, fonts and gizmos (values kept, nothing drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TextAnchor
	{
		UpperLeft = 0,
		UpperCenter = 1,
		UpperRight = 2,
		MiddleLeft = 3,
		MiddleCenter = 4,
		MiddleRight = 5,
		LowerLeft = 6,
		LowerCenter = 7,
		LowerRight = 8
	}

	public sealed class Font : Object
	{
		Font()
		{
		}
	}

	public class GUIContent
	{
		string m_Text = "";

		public GUIContent()
		{
		}

		public GUIContent(string text)
		{
			m_Text = text ?? "";
		}

		public string text
		{
			get { return m_Text; }
			set { m_Text = value ?? ""; }
		}
	}

	public class GUIStyleState
	{
		Color m_TextColor = Color.black;
		Texture2D m_Background;

		public Color textColor
		{
			get { return m_TextColor; }
			set { m_TextColor = value; }
		}

		public Texture2D background
		{
			get { return m_Background; }
			set { m_Background = value; }
		}
	}

	public class GUIStyle
	{
		static GUIStyle s_None;

		GUIStyleState m_Normal = new GUIStyleState();
		int m_FontSize;
		TextAnchor m_Alignment = TextAnchor.UpperLeft;

		public GUIStyle()
		{
		}

		public GUIStyle(GUIStyle other)
		{
			if (other == null)
			{
				return;
			}
			m_Normal.textColor = other.m_Normal.textColor;
			m_Normal.background = other.m_Normal.background;
			m_FontSize = other.m_FontSize;
			m_Alignment = other.m_Alignment;
		}

		// The empty style (no background, default text).
		public static GUIStyle none
		{
			get
			{
				if (s_None == null)
				{
					s_None = new GUIStyle();
				}
				return s_None;
			}
		}

		public GUIStyleState normal
		{
			get { return m_Normal; }
			set { m_Normal = value ?? new GUIStyleState(); }
		}

		public int fontSize
		{
			get { return m_FontSize; }
			set { m_FontSize = value; }
		}

		public TextAnchor alignment
		{
			get { return m_Alignment; }
			set { m_Alignment = value; }
		}
	}

	// Immediate-mode GUI: draws nothing. A button reports a click only when the host has queued a press
	// for its text in HostButtonPresses (each queued press is used once). Labels drawn are kept in HostLabels.
	// OnGUI runs once a frame (RenderLoop).
	public class GUI
	{
		static Color s_Color = Color.white;

		// Texts of buttons the host wants pressed, one press each.
		public static readonly List<string> HostButtonPresses = new List<string>();

		// Texts shown by Label calls in the last frame's GUI pass, in order (the render step clears it).
		public static readonly List<string> HostLabels = new List<string>();

		public static Color color
		{
			get { return s_Color; }
			set { s_Color = value; }
		}

		internal static bool TakePress(string text)
		{
			int i = HostButtonPresses.IndexOf(text ?? "");
			if (i < 0)
			{
				return false;
			}
			HostButtonPresses.RemoveAt(i);
			return true;
		}

		public static bool Button(Rect position, string text)
		{
			return TakePress(text);
		}

		public static void Label(Rect position, GUIContent content)
		{
			HostLabels.Add(content == null ? "" : content.text);
		}

		public static void DrawTexture(Rect position, Texture image)
		{
			if (image is null)
			{
				Debug.LogError("GUI.DrawTexture: the texture is null.");
			}
		}
	}

	public class GUILayout
	{
		public static bool Button(string text)
		{
			return GUI.TakePress(text);
		}

		public static void Label(string text)
		{
			GUI.HostLabels.Add(text ?? "");
		}
	}

	public class GUIElement : Behaviour
	{
	}

	public sealed class GUIText : GUIElement
	{
		string m_Text = "";

		GUIText()
		{
		}

		public string text
		{
			get { return m_Text; }
			set { m_Text = value ?? ""; }
		}
	}

	// Scene-view drawing aids: the colour is kept; the shapes go nowhere.
	public sealed class Gizmos
	{
		static Color s_Color = Color.white;
		static int s_Drawn;

		Gizmos()
		{
		}

		public static Color color
		{
			get { return s_Color; }
			set { s_Color = value; }
		}

		internal static int Drawn
		{
			get { return s_Drawn; }
		}

		public static void DrawLine(Vector3 from, Vector3 to)
		{
			s_Drawn++;
		}

		public static void DrawRay(Ray r)
		{
			s_Drawn++;
		}

		public static void DrawSphere(Vector3 center, float radius)
		{
			s_Drawn++;
		}

		public static void DrawWireSphere(Vector3 center, float radius)
		{
			s_Drawn++;
		}

		public static void DrawCube(Vector3 center, Vector3 size)
		{
			s_Drawn++;
		}
	}
}
