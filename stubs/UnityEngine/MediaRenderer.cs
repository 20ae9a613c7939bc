// Stand-in for the Unity engine: renderers, meshes, mesh filters, lights, lens flares and LOD groups (values kept, nothing drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		bool m_Enabled = true;
		// Never changed in place: a copied component may still share the array with its original.
		Material[] m_Materials = new Material[0];
		Transform m_LightProbeAnchor;

		public bool enabled
		{
			get { return m_Enabled; }
			set { m_Enabled = value; }
		}

		// Drawn by some camera: here, enabled on an active object.
		public bool isVisible
		{
			// Only the enabled flag and the active state are checked here; Unity reports a
			// renderer as visible only when some camera actually renders it.
			get { return m_Enabled && !(m_GameObject is null) && m_GameObject.activeInHierarchy; }
		}

		public bool isPartOfStaticBatch
		{
			// Any static object counts here; Unity returns true only for renderers that were
			// actually combined by static batching.
			get { return !(m_GameObject is null) && m_GameObject.isStatic; }
		}

		public Transform lightProbeAnchor
		{
			get { return m_LightProbeAnchor; }
			set { m_LightProbeAnchor = value; }
		}

		public Matrix4x4 localToWorldMatrix
		{
			get { return transform.localToWorldMatrix; }
		}

		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set
			{
				Material[] mats = m_Materials.Length > 0 ? (Material[])m_Materials.Clone() : new Material[1];
				mats[0] = value;
				m_Materials = mats;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_Materials.Clone(); }
			set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
		}

		// The renderer's own copy of its first material, made on first use (Unity's material instance).
		public Material material
		{
			get
			{
				if (m_Materials.Length == 0)
				{
					Material made = new Material(Shader.Default);
					made.m_InstanceOwner = this;
					m_Materials = new Material[] { made };
					return made;
				}
				return InstanceAt(0);
			}
			set { sharedMaterial = value; }
		}

		public Material[] materials
		{
			get
			{
				Material[] result = new Material[m_Materials.Length];
				for (int i = 0; i < result.Length; i++)
				{
					result[i] = InstanceAt(i);
				}
				return result;
			}
			set { sharedMaterials = value; }
		}

		Material InstanceAt(int index)
		{
			Material m = m_Materials[index];
			if (m is null || m.m_Destroyed || ReferenceEquals(m.m_InstanceOwner, this))
			{
				return m;
			}
			Material copy = (Material)m.CloneAsset();
			copy.name = m.name + " (Instance)";
			copy.m_InstanceOwner = this;
			Material[] mats = (Material[])m_Materials.Clone();
			mats[index] = copy;
			m_Materials = mats;
			return copy;
		}

		// The mesh whose bounds the renderer covers.
		internal virtual Mesh BoundsMesh()
		{
			MeshFilter filter = m_GameObject is null ? null : m_GameObject.GetComponent<MeshFilter>();
			return filter is null ? null : filter.sharedMesh;
		}

		// World-space box around the mesh (or a unit cube without one), through the object's transform.
		public Bounds bounds
		{
			get
			{
				Mesh mesh = BoundsMesh();
				Bounds local = !(mesh is null) && mesh.vertexCount > 0 ? mesh.bounds : new Bounds(Vector3.zero, Vector3.one);
				Transform t = transform;
				if (t is null)
				{
					return local;
				}
				Vector3 min = local.min;
				Vector3 max = local.max;
				Bounds world = new Bounds(t.TransformPoint(min), Vector3.zero);
				for (int i = 1; i < 8; i++)
				{
					Vector3 corner = new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z);
					world.Encapsulate(t.TransformPoint(corner));
				}
				return world;
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
		bool m_UpdateWhenOffscreen;
		Mesh m_SharedMesh;

		public bool updateWhenOffscreen
		{
			get { return m_UpdateWhenOffscreen; }
			set { m_UpdateWhenOffscreen = value; }
		}

		public Mesh sharedMesh
		{
			get { return m_SharedMesh; }
			set { m_SharedMesh = value; }
		}

		internal override Mesh BoundsMesh()
		{
			return m_SharedMesh;
		}
	}

	public class MeshFilter : Component
	{
		Mesh m_Mesh;

		public Mesh sharedMesh
		{
			get { return m_Mesh; }
			set { m_Mesh = value; }
		}

		// The filter's own mesh: made when there is none, copied from a shared one on first use.
		public Mesh mesh
		{
			get
			{
				if (m_Mesh is null || m_Mesh.m_Destroyed)
				{
					m_Mesh = new Mesh();
					m_Mesh.m_InstanceOwner = this;
				}
				else if (!ReferenceEquals(m_Mesh.m_InstanceOwner, this))
				{
					Mesh copy = (Mesh)m_Mesh.CloneAsset();
					copy.name = m_Mesh.name + " Instance";
					copy.m_InstanceOwner = this;
					m_Mesh = copy;
				}
				return m_Mesh;
			}
			set
			{
				m_Mesh = value;
				if (!(value is null) && value.m_InstanceOwner is null)
				{
					value.m_InstanceOwner = this;
				}
			}
		}
	}

	public sealed class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];
		Vector3[] m_Normals = new Vector3[0];
		Vector4[] m_Tangents = new Vector4[0];
		Vector2[] m_UV = new Vector2[0];
		Color[] m_Colors = new Color[0];
		int[] m_Triangles = new int[0];
		Bounds m_Bounds;
		internal MeshFilter m_InstanceOwner;

		public Mesh()
		{
		}

		internal override Object CloneAsset()
		{
			Mesh copy = (Mesh)base.CloneAsset();
			copy.m_InstanceOwner = null;
			return copy;
		}

		public Vector3[] vertices
		{
			get { return (Vector3[])m_Vertices.Clone(); }
			set
			{
				m_Vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone();
				RecalculateBounds();
			}
		}

		public Vector3[] normals
		{
			get { return (Vector3[])m_Normals.Clone(); }
			set { m_Normals = PerVertex(value); }
		}

		public Vector4[] tangents
		{
			get { return (Vector4[])m_Tangents.Clone(); }
			set { m_Tangents = PerVertex(value); }
		}

		public Vector2[] uv
		{
			get { return (Vector2[])m_UV.Clone(); }
			set { m_UV = PerVertex(value); }
		}

		public Color[] colors
		{
			get { return (Color[])m_Colors.Clone(); }
			set { m_Colors = PerVertex(value); }
		}

		// Per-vertex data must have one entry per vertex (Unity refuses other sizes).
		T[] PerVertex<T>(T[] value)
		{
			if (value == null || value.Length == 0)
			{
				return new T[0];
			}
			if (value.Length != m_Vertices.Length)
			{
				Debug.LogError("Mesh.set: the array must have the same number of elements as the vertex array (" + value.Length + " given, " + m_Vertices.Length + " vertices).");
				return new T[0];
			}
			return (T[])value.Clone();
		}

		public int[] triangles
		{
			get { return (int[])m_Triangles.Clone(); }
			set
			{
				int[] tris = value == null ? new int[0] : value;
				if (tris.Length % 3 != 0)
				{
					Debug.LogError("Mesh.triangles: the index count must be a multiple of 3.");
					return;
				}
				foreach (int i in tris)
				{
					if (i < 0 || i >= m_Vertices.Length)
					{
						Debug.LogError("Mesh.triangles: some indices are referencing out of bounds vertices.");
						return;
					}
				}
				m_Triangles = (int[])tris.Clone();
				RecalculateBounds();
			}
		}

		public int vertexCount
		{
			get { return m_Vertices.Length; }
		}

		public Bounds bounds
		{
			get { return m_Bounds; }
			set { m_Bounds = value; }
		}

		public void Clear()
		{
			m_Vertices = new Vector3[0];
			m_Normals = new Vector3[0];
			m_Tangents = new Vector4[0];
			m_UV = new Vector2[0];
			m_Colors = new Color[0];
			m_Triangles = new int[0];
			m_Bounds = new Bounds(Vector3.zero, Vector3.zero);
		}

		public void RecalculateBounds()
		{
			if (m_Vertices.Length == 0)
			{
				m_Bounds = new Bounds(Vector3.zero, Vector3.zero);
				return;
			}
			Bounds b = new Bounds(m_Vertices[0], Vector3.zero);
			for (int i = 1; i < m_Vertices.Length; i++)
			{
				b.Encapsulate(m_Vertices[i]);
			}
			m_Bounds = b;
		}

		// Each vertex's normal is the sum of the faces around it (weighted by their area), normalised.
		public void RecalculateNormals()
		{
			Vector3[] sums = new Vector3[m_Vertices.Length];
			for (int t = 0; t + 2 < m_Triangles.Length; t += 3)
			{
				int a = m_Triangles[t];
				int b = m_Triangles[t + 1];
				int c = m_Triangles[t + 2];
				Vector3 face = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
				sums[a] += face;
				sums[b] += face;
				sums[c] += face;
			}
			for (int i = 0; i < sums.Length; i++)
			{
				sums[i] = sums[i].normalized;
			}
			m_Normals = sums;
		}
	}

	public sealed class Light : Behaviour
	{
		float m_Intensity = 1f;
		Color m_Color = Color.white;

		public float intensity
		{
			get { return m_Intensity; }
			set { m_Intensity = value; }
		}

		public Color color
		{
			get { return m_Color; }
			set { m_Color = value; }
		}
	}

	public sealed class LensFlare : Behaviour
	{
		float m_Brightness = 1f;

		public float brightness
		{
			get { return m_Brightness; }
			set { m_Brightness = value; }
		}
	}

	public class LODGroup : Component
	{
		Vector3 m_LocalReferencePoint;

		public Vector3 localReferencePoint
		{
			get { return m_LocalReferencePoint; }
			set { m_LocalReferencePoint = value; }
		}
	}
}
