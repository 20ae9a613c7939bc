// Stand-in for the Unity engine: NavMesh (walkable areas the host gives as boxes; sampling and paths over them).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct NavMeshHit
	{
		public Vector3 position { get; set; }

		public Vector3 normal { get; set; }

		public float distance { get; set; }

		public int mask { get; set; }

		public bool hit { get; set; }
	}

	public enum NavMeshPathStatus
	{
		PathComplete = 0,
		PathPartial = 1,
		PathInvalid = 2
	}

	public sealed class NavMeshPath
	{
		internal Vector3[] m_Corners = new Vector3[0];

		public NavMeshPath()
		{
			status = NavMeshPathStatus.PathInvalid;
		}

		public Vector3[] corners
		{
			get { return (Vector3[])m_Corners.Clone(); }
		}

		public NavMeshPathStatus status { get; internal set; }

		public void ClearCorners()
		{
			m_Corners = new Vector3[0];
			status = NavMeshPathStatus.PathInvalid;
		}
	}

	// The walkable surface is a set of boxes (floor regions with some height) that scene builders add.
	// Without any, nothing is on the navmesh: sampling fails and no path is found.
	public sealed class NavMesh
	{
		static readonly List<Bounds> s_Areas = new List<Bounds>();

		NavMesh()
		{
		}

		// Adds a walkable region (used by the host's scene builders).
		public static void AddWalkableArea(Bounds area)
		{
			s_Areas.Add(area);
		}

		public static void ClearWalkableAreas()
		{
			s_Areas.Clear();
		}

		// The nearest point of the walkable surface within maxDistance of sourcePosition.
		public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int allowedMask)
		{
			hit = new NavMeshHit();
			float best = float.MaxValue;
			bool found = false;
			foreach (Bounds b in s_Areas)
			{
				Vector3 p = b.ClosestPoint(sourcePosition);
				float d = (p - sourcePosition).magnitude;
				if (d <= maxDistance && d < best)
				{
					best = d;
					found = true;
					hit.position = p;
					hit.distance = d;
					hit.normal = Vector3.up;
					hit.mask = 1;
					hit.hit = true;
				}
			}
			return found;
		}

		// Finds a path of corners from source to target across the walkable areas. Both ends must lie on them.
		public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int passableMask, NavMeshPath path)
		{
			path.ClearCorners();
			int from = AreaOf(sourcePosition);
			int to = AreaOf(targetPosition);
			if (from < 0 || to < 0)
			{
				return false;
			}
			if (from == to || SegmentWalkable(sourcePosition, targetPosition))
			{
				path.m_Corners = new Vector3[] { sourcePosition, targetPosition };
				path.status = NavMeshPathStatus.PathComplete;
				return true;
			}
			// Breadth-first search over overlapping areas; corners at the middle of each overlap.
			int n = s_Areas.Count;
			int[] prev = new int[n];
			for (int i = 0; i < n; i++)
			{
				prev[i] = -2;
			}
			Queue<int> queue = new Queue<int>();
			queue.Enqueue(from);
			prev[from] = -1;
			while (queue.Count > 0)
			{
				int a = queue.Dequeue();
				if (a == to)
				{
					break;
				}
				for (int b = 0; b < n; b++)
				{
					if (prev[b] == -2 && s_Areas[a].Intersects(s_Areas[b]))
					{
						prev[b] = a;
						queue.Enqueue(b);
					}
				}
			}
			if (prev[to] == -2)
			{
				return false;
			}
			List<Vector3> corners = new List<Vector3>();
			corners.Add(targetPosition);
			for (int a = to; prev[a] >= 0; a = prev[a])
			{
				corners.Add(OverlapCenter(s_Areas[a], s_Areas[prev[a]]));
			}
			corners.Add(sourcePosition);
			corners.Reverse();
			path.m_Corners = corners.ToArray();
			path.status = NavMeshPathStatus.PathComplete;
			return true;
		}

		static int AreaOf(Vector3 p)
		{
			for (int i = 0; i < s_Areas.Count; i++)
			{
				Bounds b = s_Areas[i];
				if ((b.ClosestPoint(p) - p).sqrMagnitude < 1e-4f)
				{
					return i;
				}
			}
			return -1;
		}

		static bool SegmentWalkable(Vector3 a, Vector3 b)
		{
			int steps = Math.Max(1, (int)((b - a).magnitude / 0.25f));
			for (int i = 0; i <= steps; i++)
			{
				if (AreaOf(Vector3.Lerp(a, b, (float)i / steps)) < 0)
				{
					return false;
				}
			}
			return true;
		}

		static Vector3 OverlapCenter(Bounds a, Bounds b)
		{
			Vector3 min = Vector3.Max(a.min, b.min);
			Vector3 max = Vector3.Min(a.max, b.max);
			return (min + max) * 0.5f;
		}
	}
}
