// Stand-in for the EZGUI asset: SpriteText (text drawn from a bitmap font), SpriteFont and FontStore.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

/// <summary>
/// A bitmap font read from its BMFont text description (common lineHeight, char xadvance, kerning).
/// A font without a description measures every character as half a line wide.
/// </summary>
public class SpriteFont
{
	readonly Dictionary<int, float> m_advance = new Dictionary<int, float>();
	readonly Dictionary<long, float> m_kerning = new Dictionary<long, float>();

	public TextAsset fontDef;
	public string name = "";

	public float LineHeight { get; private set; }

	public SpriteFont(TextAsset def)
	{
		fontDef = def;
		LineHeight = 32f;
		if (def != null)
		{
			name = def.name;
			Parse(def.text);
		}
	}

	void Parse(string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return;
		}
		foreach (string raw in text.Split('\n'))
		{
			string line = raw.Trim();
			if (line.StartsWith("common ", StringComparison.Ordinal))
			{
				Dictionary<string, string> f = Fields(line);
				LineHeight = Num(f, "lineHeight", LineHeight);
			}
			else if (line.StartsWith("char ", StringComparison.Ordinal))
			{
				Dictionary<string, string> f = Fields(line);
				int id = (int)Num(f, "id", -1f);
				if (id >= 0)
				{
					m_advance[id] = Num(f, "xadvance", Num(f, "width", LineHeight * 0.5f));
				}
			}
			else if (line.StartsWith("kerning ", StringComparison.Ordinal))
			{
				Dictionary<string, string> f = Fields(line);
				int a = (int)Num(f, "first", -1f);
				int b = (int)Num(f, "second", -1f);
				if (a >= 0 && b >= 0)
				{
					m_kerning[((long)a << 32) | (uint)b] = Num(f, "amount", 0f);
				}
			}
		}
		if (LineHeight <= 0f)
		{
			LineHeight = 32f;
		}
	}

	static Dictionary<string, string> Fields(string line)
	{
		Dictionary<string, string> result = new Dictionary<string, string>();
		foreach (string part in line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
		{
			int eq = part.IndexOf('=');
			if (eq > 0)
			{
				result[part.Substring(0, eq)] = part.Substring(eq + 1).Trim('"');
			}
		}
		return result;
	}

	static float Num(Dictionary<string, string> f, string key, float fallback)
	{
		string s;
		float v;
		if (f.TryGetValue(key, out s) && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v))
		{
			return v;
		}
		return fallback;
	}

	/// <summary>
	/// Whether the font has a glyph for the character (a font without a description has all).
	/// </summary>
	public bool ContainsCharacter(char c)
	{
		return m_advance.Count == 0 || m_advance.ContainsKey(c);
	}

	/// <summary>
	/// How far the pen moves after the character, in texels.
	/// </summary>
	public float GetAdvance(char c)
	{
		float a;
		if (m_advance.TryGetValue(c, out a))
		{
			return a;
		}
		if (c == '\t')
		{
			return GetAdvance(' ') * 4f;
		}
		return LineHeight * 0.5f;
	}

	public float GetKerning(char prev, char c)
	{
		float k;
		return m_kerning.TryGetValue(((long)prev << 32) | (uint)c, out k) ? k : 0f;
	}

	/// <summary>
	/// Width of one line of text in texels, with the given spacing factor.
	/// </summary>
	public float GetWidth(string line, float spacing)
	{
		float w = 0f;
		char prev = '\0';
		for (int i = 0; i < line.Length; i++)
		{
			char c = line[i];
			if (i > 0)
			{
				w += GetKerning(prev, c);
			}
			w += GetAdvance(c) * spacing;
			prev = c;
		}
		return w;
	}
}

/// <summary>
/// The loaded fonts, one SpriteFont per font description.
/// </summary>
public static class FontStore
{
	static readonly Dictionary<TextAsset, SpriteFont> s_fonts = new Dictionary<TextAsset, SpriteFont>();
	static SpriteFont s_default;

	public static SpriteFont GetFont(TextAsset fontDef)
	{
		if (fontDef == null)
		{
			if (s_default == null)
			{
				s_default = new SpriteFont(null);
			}
			return s_default;
		}
		SpriteFont f;
		if (!s_fonts.TryGetValue(fontDef, out f))
		{
			f = new SpriteFont(fontDef);
			s_fonts[fontDef] = f;
		}
		return f;
	}
}

/// <summary>
/// A line or block of text. Nothing is drawn; the text keeps its string, colour, size, font and
/// hidden state, lays itself out in lines (for widths and line counts), and can be listed by the host.
/// </summary>
[RequireComponent(typeof(MeshRenderer))]
public class SpriteText : MonoBehaviour
{
	public enum Anchor_Pos
	{
		Upper_Left,
		Upper_Center,
		Upper_Right,
		Middle_Left,
		Middle_Center,
		Middle_Right,
		Lower_Left,
		Lower_Center,
		Lower_Right
	}

	public enum Alignment_Type
	{
		Left,
		Center,
		Right
	}

	public string text = "";
	public TextAsset font;
	public float characterSize = 1f;
	public float characterSpacing = 1f;
	public float lineSpacing = 1.1f;
	public Anchor_Pos anchor = Anchor_Pos.Upper_Left;
	public Alignment_Type alignment = Alignment_Type.Left;
	public float maxWidth;
	public bool multiline = true;
	public bool removeUnsupportedCharacters = true;
	public bool parseColorTags = true;
	public Color color = Color.white;
	public bool pixelPerfect;
	public Camera renderCamera;
	public bool hideAtStart;

	protected SpriteFont spriteFont;
	protected Texture texture;
	protected Material m_savedMaterial;
	protected float worldUnitsPerTexel = 1f / 32f;
	protected float worldUnitsPerScreenPixel;
	protected float lineSpaceSize;
	protected Vector2 pixelsToUV;
	protected bool stringContentChanged;
	protected bool m_started;
	protected bool m_awake;
	protected bool m_hidden;
	protected bool deleted;
	protected string displayString = "";
	protected List<string> m_lines = new List<string>();

	protected virtual void Awake()
	{
		m_awake = true;
		spriteFont = FontStore.GetFont(font);
		Renderer r = GetComponent<Renderer>();
		if (r != null)
		{
			m_savedMaterial = r.sharedMaterial;
			if (r.sharedMaterial != null)
			{
				texture = r.sharedMaterial.mainTexture;
				SetPixelToUV(texture);
			}
		}
		CalcSize();
	}

	public virtual void Start()
	{
		if (m_started)
		{
			return;
		}
		m_started = true;
		if (!m_awake)
		{
			Awake();
		}
		if (renderCamera == null)
		{
			renderCamera = Camera.main;
		}
		SetCamera(renderCamera);
		CalcSize();
		ProcessString(text);
		if (hideAtStart)
		{
			Hide(true);
		}
	}

	public virtual void OnDestroy()
	{
		deleted = true;
	}

	/// <summary>
	/// The text (after any processing the text does to what it is given).
	/// </summary>
	public virtual string Text
	{
		get { return text; }
		set { ProcessString(value ?? ""); }
	}

	/// <summary>
	/// The text as it reads on screen: escapes turned into line breaks, colour tags and characters
	/// the font lacks left out.
	/// </summary>
	public string PlainText
	{
		get { return displayString; }
	}

	/// <summary>
	/// Takes a new string: keeps it, works out what shows and lays it out again.
	/// </summary>
	protected virtual void ProcessString(string str)
	{
		text = str ?? "";
		if (spriteFont == null)
		{
			spriteFont = FontStore.GetFont(font);
		}
		displayString = Decode(text);
		stringContentChanged = true;
		LayoutText();
	}

	string Decode(string s)
	{
		StringBuilder sb = new StringBuilder(s.Length);
		for (int i = 0; i < s.Length; i++)
		{
			char c = s[i];
			if (c == '\\' && i + 1 < s.Length && s[i + 1] == 'n')
			{
				sb.Append('\n');
				i++;
				continue;
			}
			if (parseColorTags && c == '[' && i + 1 < s.Length && s[i + 1] == '#')
			{
				int close = s.IndexOf(']', i);
				if (close > i && (close - i - 2 == 6 || close - i - 2 == 8) && IsHex(s, i + 2, close))
				{
					i = close;
					continue;
				}
			}
			if (parseColorTags && string.CompareOrdinal(s, i, "RGBA(", 0, 5) == 0)
			{
				// A Color written as text (its own ToString form) is a colour tag too.
				int close = s.IndexOf(')', i);
				if (close > i && IsColorValues(s.Substring(i + 5, close - i - 5)))
				{
					i = close;
					continue;
				}
			}
			if (c != '\n' && removeUnsupportedCharacters && spriteFont != null && !spriteFont.ContainsCharacter(c))
			{
				continue;
			}
			sb.Append(c);
		}
		return sb.ToString();
	}

	static bool IsColorValues(string values)
	{
		string[] parts = values.Split(',');
		return parts.Length == 4 && Array.TrueForAll(parts, p => float.TryParse(p, NumberStyles.Float, CultureInfo.InvariantCulture, out _));
	}

	static bool IsHex(string s, int start, int end)
	{
		for (int i = start; i < end; i++)
		{
			if (!Uri.IsHexDigit(s[i]))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Breaks the shown text into lines: at line breaks, and at word gaps where a line would pass
	/// maxWidth (when multiline).
	/// </summary>
	protected void LayoutText()
	{
		m_lines.Clear();
		string[] hard = displayString.Split('\n');
		foreach (string line in hard)
		{
			if (!multiline || maxWidth <= 0f || LineWidth(line) <= maxWidth)
			{
				m_lines.Add(line);
				continue;
			}
			string[] words = line.Split(' ');
			string current = "";
			foreach (string word in words)
			{
				string attempt = current.Length == 0 ? word : current + " " + word;
				if (current.Length > 0 && LineWidth(attempt) > maxWidth)
				{
					m_lines.Add(current);
					current = word;
				}
				else
				{
					current = attempt;
				}
			}
			m_lines.Add(current);
		}
		stringContentChanged = false;
	}

	float LineWidth(string line)
	{
		if (spriteFont == null)
		{
			spriteFont = FontStore.GetFont(font);
		}
		return spriteFont.GetWidth(line, characterSpacing) * characterSize / spriteFont.LineHeight;
	}

	/// <summary>
	/// Lays the text out again (there is no mesh to rebuild).
	/// </summary>
	public void UpdateMesh()
	{
		if (stringContentChanged || m_lines.Count == 0)
		{
			displayString = Decode(text);
		}
		LayoutText();
	}

	/// <summary>
	/// World width of the string on one line at this text's size.
	/// </summary>
	public float GetWidth(string str)
	{
		if (str == null)
		{
			return 0f;
		}
		float widest = 0f;
		foreach (string line in Decode(str).Split('\n'))
		{
			widest = Mathf.Max(widest, LineWidth(line));
		}
		return widest;
	}

	/// <summary>
	/// World width of the widest laid-out line.
	/// </summary>
	public float TotalWidth
	{
		get
		{
			float widest = 0f;
			foreach (string line in m_lines)
			{
				widest = Mathf.Max(widest, LineWidth(line));
			}
			return widest;
		}
	}

	public float TotalHeight
	{
		get { return m_lines.Count == 0 ? 0f : characterSize + (m_lines.Count - 1) * lineSpaceSize; }
	}

	public int NumLines
	{
		get { return m_lines.Count; }
	}

	public int GetDisplayLineCount()
	{
		return m_lines.Count;
	}

	public void SetCharacterSize(float size)
	{
		characterSize = size;
		CalcSize();
		LayoutText();
	}

	/// <summary>
	/// Works out the texel size from the character size (or, pixel perfect, the character size from
	/// the camera).
	/// </summary>
	protected void CalcSize()
	{
		if (spriteFont == null)
		{
			spriteFont = FontStore.GetFont(font);
		}
		if (pixelPerfect && worldUnitsPerScreenPixel > 0f)
		{
			characterSize = spriteFont.LineHeight * worldUnitsPerScreenPixel;
		}
		worldUnitsPerTexel = characterSize / spriteFont.LineHeight;
		lineSpaceSize = lineSpacing * spriteFont.LineHeight * worldUnitsPerTexel;
	}

	protected void SetPixelToUV(Texture tex)
	{
		if (tex == null || tex.width <= 0 || tex.height <= 0)
		{
			return;
		}
		pixelsToUV = new Vector2(1f / tex.width, 1f / tex.height);
	}

	public void SetCamera(Camera c)
	{
		if (c == null)
		{
			return;
		}
		renderCamera = c;
		worldUnitsPerScreenPixel = SpriteRoot.WorldUnitsPerPixel(c, transform.position);
		if (pixelPerfect)
		{
			CalcSize();
			LayoutText();
		}
	}

	public Color Color
	{
		get { return color; }
		set { SetColor(value); }
	}

	public void SetColor(Color c)
	{
		color = c;
	}

	/// <summary>
	/// Puts back the font material the text had (after a fade changed it).
	/// </summary>
	public void RestoreMaterial()
	{
		Renderer r = GetComponent<Renderer>();
		if (r != null && m_savedMaterial != null && r.sharedMaterial != m_savedMaterial)
		{
			r.sharedMaterial = m_savedMaterial;
		}
	}

	public void Hide(bool tf)
	{
		m_hidden = tf;
		Renderer r = GetComponent<Renderer>();
		if (r != null)
		{
			r.enabled = !tf;
		}
	}

	public bool IsHidden()
	{
		return m_hidden;
	}

	/// <summary>
	/// Whether this text is on screen: its object active, not hidden, its renderer (if any) on, and
	/// not inside a dismissed panel.
	/// </summary>
	public bool IsShowing
	{
		get
		{
			if (this == null || deleted || !gameObject.activeInHierarchy || m_hidden)
			{
				return false;
			}
			Renderer r = GetComponent<Renderer>();
			if (r != null && !r.enabled)
			{
				return false;
			}
			return !UIPanelBase.IsHiddenByPanel(transform) && !UIScrollList.IsClippedOut(transform);
		}
	}

	/// <summary>
	/// For the host's "print the screen": the texts of every showing SpriteText with something to
	/// read and some of it in a camera's view, top of the screen first, then left to right.
	/// </summary>
	public static List<string> AllVisibleTexts()
	{
		List<SpriteText> shown = new List<SpriteText>();
		Camera[] cameras = Camera.allCameras;
		foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(typeof(SpriteText)))
		{
			SpriteText t = o as SpriteText;
			if (t != null && t.IsShowing && !string.IsNullOrEmpty(t.displayString) && t.displayString.Trim().Length > 0 && t.InView(cameras))
			{
				shown.Add(t);
			}
		}
		shown.Sort((a, b) =>
		{
			Vector3 pa = a.ScreenOrder();
			Vector3 pb = b.ScreenOrder();
			int c = pb.y.CompareTo(pa.y);
			return c != 0 ? c : pa.x.CompareTo(pb.x);
		});
		List<string> result = new List<string>(shown.Count);
		foreach (SpriteText t in shown)
		{
			result.Add(t.displayString);
		}
		return result;
	}

	// Whether some of the text lies in the view of a camera that draws its layer: a text slid or
	// scrolled off the screen is not seen.
	bool InView(Camera[] cameras)
	{
		Vector2 tl;
		Vector2 br;
		EZGUIUtil.TextEdges(this, out tl, out br);
		Vector3 topLeft = transform.TransformPoint(new Vector3(tl.x, tl.y, 0f));
		Vector3 bottomRight = transform.TransformPoint(new Vector3(br.x, br.y, 0f));
		foreach (Camera c in cameras)
		{
			if ((c.cullingMask & (1 << gameObject.layer)) == 0)
			{
				continue;
			}
			Vector3 a = c.WorldToViewportPoint(topLeft);
			Vector3 b = c.WorldToViewportPoint(bottomRight);
			if (Mathf.Max(a.x, b.x) >= 0f && Mathf.Min(a.x, b.x) <= 1f && Mathf.Max(a.y, b.y) >= 0f && Mathf.Min(a.y, b.y) <= 1f && a.z >= c.nearClipPlane && a.z <= c.farClipPlane)
			{
				return true;
			}
		}
		return false;
	}

	Vector3 ScreenOrder()
	{
		if (renderCamera != null && renderCamera.gameObject != null)
		{
			return renderCamera.WorldToScreenPoint(transform.position);
		}
		return transform.position;
	}
}
