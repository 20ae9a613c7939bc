// Stand-in for the Unity engine: materials and shaders (named property values and keywords kept, nothing drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_ByName = new Dictionary<string, Shader>();
		static readonly Dictionary<string, Vector4> s_GlobalVectors = new Dictionary<string, Vector4>();
		static readonly Dictionary<string, float> s_GlobalFloats = new Dictionary<string, float>();
		static readonly Dictionary<string, Texture> s_GlobalTextures = new Dictionary<string, Texture>();
		static readonly HashSet<string> s_GlobalKeywords = new HashSet<string>();
		static int s_GlobalMaximumLOD = int.MaxValue;

		// Properties the shader declares, with their default values (a colour/vector, a float or a texture).
		internal Dictionary<string, object> m_Properties = new Dictionary<string, object>();
		int m_MaximumLOD = -1;
		int m_RenderQueue = 2000;

		// A placeholder shader: the common main colour (white) and main texture.
		Shader()
		{
			m_Properties["_Color"] = new Vector4(1f, 1f, 1f, 1f);
			m_Properties["_MainTex"] = null;
		}

		internal Shader(string shaderName) : this()
		{
			name = shaderName;
			// Unity's built-in queue names are part of the shader path for the transparent and overlay families.
			string lower = (shaderName ?? "").ToLowerInvariant();
			// The queue is guessed from words in the name here; Unity takes it from the shader's
			// Queue tag.
			if (lower.Contains("transparent") || lower.Contains("particle") || lower.Contains("alpha"))
			{
				m_RenderQueue = 3000;
			}
			else if (lower.Contains("overlay") || lower.Contains("gui"))
			{
				m_RenderQueue = 4000;
			}
		}

		// Shaders are found by their name; every name gives the one placeholder shader of that name.
		public static Shader Find(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return null;
			}
			Shader s;
			// Any name without a cached shader makes a new placeholder here, so this never returns
			// null for a non-empty name; Unity returns null when it cannot find the shader.
			if (!s_ByName.TryGetValue(name, out s) || s == null)
			{
				s = new Shader(name);
				s_ByName[name] = s;
			}
			return s;
		}

		// The shader used where none was given.
		internal static Shader Default
		{
			get { return Find("Diffuse"); }
		}

		public int maximumLOD
		{
			get { return m_MaximumLOD; }
			set { m_MaximumLOD = value; }
		}

		public int renderQueue
		{
			get { return m_RenderQueue; }
		}

		internal bool DeclaresProperty(string propertyName)
		{
			return propertyName != null && m_Properties.ContainsKey(propertyName);
		}

		public static int globalMaximumLOD
		{
			get { return s_GlobalMaximumLOD; }
			set { s_GlobalMaximumLOD = value; }
		}

		public static void SetGlobalVector(string propertyName, Vector4 vec)
		{
			s_GlobalVectors[propertyName] = vec;
		}

		public static void SetGlobalColor(string propertyName, Color color)
		{
			s_GlobalVectors[propertyName] = new Vector4(color.r, color.g, color.b, color.a);
		}

		public static void SetGlobalFloat(string propertyName, float value)
		{
			s_GlobalFloats[propertyName] = value;
		}

		public static void SetGlobalTexture(string propertyName, Texture tex)
		{
			s_GlobalTextures[propertyName] = tex;
		}

		public static void EnableKeyword(string keyword)
		{
			s_GlobalKeywords.Add(keyword);
		}

		public static void DisableKeyword(string keyword)
		{
			s_GlobalKeywords.Remove(keyword);
		}

		// What the global calls stored (for the host and tests).
		internal static Vector4 GlobalVector(string propertyName)
		{
			Vector4 v;
			return s_GlobalVectors.TryGetValue(propertyName, out v) ? v : new Vector4(0f, 0f, 0f, 0f);
		}

		internal static float GlobalFloat(string propertyName)
		{
			float f;
			return s_GlobalFloats.TryGetValue(propertyName, out f) ? f : 0f;
		}

		internal static Texture GlobalTexture(string propertyName)
		{
			Texture t;
			return s_GlobalTextures.TryGetValue(propertyName, out t) ? t : null;
		}

		internal static bool IsGlobalKeywordEnabled(string keyword)
		{
			return s_GlobalKeywords.Contains(keyword);
		}
	}

	public class Material : Object
	{
		Shader m_Shader;
		Dictionary<string, Vector4> m_Vectors = new Dictionary<string, Vector4>();
		Dictionary<string, float> m_Floats = new Dictionary<string, float>();
		Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
		Dictionary<string, Matrix4x4> m_Matrices = new Dictionary<string, Matrix4x4>();
		int m_RenderQueue = -1;
		// The renderer that made this material its own copy (Renderer.material), if any.
		internal Renderer m_InstanceOwner;

		// A placeholder material with the default shader.
		Material()
		{
			m_Shader = Shader.Default;
		}

		public Material(Shader shader)
		{
			m_Shader = shader;
			if (!(shader is null))
			{
				name = shader.name;
			}
		}

		public Material(Material source)
		{
			if (source is null)
			{
				m_Shader = Shader.Default;
				return;
			}
			m_Shader = source.m_Shader;
			name = source.name;
			CopyFrom(source);
		}

		void CopyFrom(Material source)
		{
			m_Vectors = new Dictionary<string, Vector4>(source.m_Vectors);
			m_Floats = new Dictionary<string, float>(source.m_Floats);
			m_Textures = new Dictionary<string, Texture>(source.m_Textures);
			m_Matrices = new Dictionary<string, Matrix4x4>(source.m_Matrices);
			m_RenderQueue = source.m_RenderQueue;
		}

		internal override Object CloneAsset()
		{
			Material copy = (Material)base.CloneAsset();
			copy.m_InstanceOwner = null;
			return copy;
		}

		public Shader shader
		{
			get { return m_Shader; }
			set { m_Shader = value; }
		}

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		public int renderQueue
		{
			get
			{
				if (m_RenderQueue >= 0)
				{
					return m_RenderQueue;
				}
				return m_Shader is null ? 2000 : m_Shader.renderQueue;
			}
			set { m_RenderQueue = value; }
		}

		public bool HasProperty(string propertyName)
		{
			if (propertyName == null)
			{
				return false;
			}
			return m_Vectors.ContainsKey(propertyName) || m_Floats.ContainsKey(propertyName) || m_Textures.ContainsKey(propertyName)
				|| m_Matrices.ContainsKey(propertyName) || (!(m_Shader is null) && m_Shader.DeclaresProperty(propertyName));
		}

		object ShaderDefault(string propertyName)
		{
			object v;
			if (!(m_Shader is null) && propertyName != null && m_Shader.m_Properties.TryGetValue(propertyName, out v))
			{
				return v;
			}
			return null;
		}

		public void SetColor(string propertyName, Color color)
		{
			m_Vectors[propertyName] = new Vector4(color.r, color.g, color.b, color.a);
		}

		public Color GetColor(string propertyName)
		{
			Vector4 v = GetVector(propertyName);
			return new Color(v.x, v.y, v.z, v.w);
		}

		public void SetVector(string propertyName, Vector4 vector)
		{
			m_Vectors[propertyName] = vector;
		}

		public Vector4 GetVector(string propertyName)
		{
			Vector4 v;
			if (m_Vectors.TryGetValue(propertyName, out v))
			{
				return v;
			}
			float f;
			if (m_Floats.TryGetValue(propertyName, out f))
			{
				return new Vector4(f, f, f, f);
			}
			object d = ShaderDefault(propertyName);
			if (d is Vector4)
			{
				return (Vector4)d;
			}
			return new Vector4(0f, 0f, 0f, 0f);
		}

		public void SetFloat(string propertyName, float value)
		{
			m_Floats[propertyName] = value;
		}

		public float GetFloat(string propertyName)
		{
			float f;
			if (m_Floats.TryGetValue(propertyName, out f))
			{
				return f;
			}
			Vector4 v;
			if (m_Vectors.TryGetValue(propertyName, out v))
			{
				return v.x;
			}
			object d = ShaderDefault(propertyName);
			if (d is float)
			{
				return (float)d;
			}
			return 0f;
		}

		public void SetTexture(string propertyName, Texture texture)
		{
			m_Textures[propertyName] = texture;
		}

		public Texture GetTexture(string propertyName)
		{
			Texture t;
			if (m_Textures.TryGetValue(propertyName, out t))
			{
				return t;
			}
			return ShaderDefault(propertyName) as Texture;
		}

		public void SetMatrix(string propertyName, Matrix4x4 matrix)
		{
			m_Matrices[propertyName] = matrix;
		}

		internal Matrix4x4 GetMatrix(string propertyName)
		{
			Matrix4x4 m;
			return m_Matrices.TryGetValue(propertyName, out m) ? m : Matrix4x4.identity;
		}

		public bool SetPass(int pass)
		{
			// Nothing is prepared for drawing in this stub; Unity activates the pass for
			// rendering.
			return pass >= 0 && !(m_Shader is null);
		}
	}
}
