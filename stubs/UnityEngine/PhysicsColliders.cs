// Stand-in for the Unity engine: colliders (box, sphere, capsule) and their world-space geometry.
using System;

namespace UnityEngine
{
	// A collider's volume in world space: a capsule (a sphere when both ends meet) or an oriented box.
	internal struct WorldShape
	{
		public bool isBox;
		public Vector3 p0;
		public Vector3 p1;
		public float radius;
		public Vector3 center;
		public Vector3 ax;
		public Vector3 ay;
		public Vector3 az;
		public Vector3 half;

		public static WorldShape Capsule(Vector3 p0, Vector3 p1, float radius)
		{
			WorldShape s = new WorldShape();
			s.p0 = p0;
			s.p1 = p1;
			s.radius = radius;
			s.center = (p0 + p1) * 0.5f;
			return s;
		}

		public static WorldShape Box(Vector3 center, Quaternion rotation, Vector3 half)
		{
			WorldShape s = new WorldShape();
			s.isBox = true;
			s.center = center;
			s.ax = rotation * Vector3.right;
			s.ay = rotation * Vector3.up;
			s.az = rotation * Vector3.forward;
			s.half = half;
			return s;
		}

		public Vector3 Axis(int i)
		{
			return i == 0 ? ax : (i == 1 ? ay : az);
		}

		public Vector3 ToLocal(Vector3 p)
		{
			Vector3 d = p - center;
			return new Vector3(Vector3.Dot(d, ax), Vector3.Dot(d, ay), Vector3.Dot(d, az));
		}

		public Vector3 ToWorld(Vector3 l)
		{
			return center + ax * l.x + ay * l.y + az * l.z;
		}

		public float BoundingRadius
		{
			get { return isBox ? half.magnitude : (p1 - p0).magnitude * 0.5f + radius; }
		}

		public Bounds GetBounds()
		{
			if (isBox)
			{
				Vector3 e = new Vector3(
					Math.Abs(ax.x) * half.x + Math.Abs(ay.x) * half.y + Math.Abs(az.x) * half.z,
					Math.Abs(ax.y) * half.x + Math.Abs(ay.y) * half.y + Math.Abs(az.y) * half.z,
					Math.Abs(ax.z) * half.x + Math.Abs(ay.z) * half.y + Math.Abs(az.z) * half.z);
				return new Bounds(center, e * 2f);
			}
			Bounds b = new Bounds();
			Vector3 r = new Vector3(radius, radius, radius);
			b.SetMinMax(Vector3.Min(p0, p1) - r, Vector3.Max(p0, p1) + r);
			return b;
		}

		// The point of the volume nearest to p (p itself when inside).
		public Vector3 ClosestPoint(Vector3 p)
		{
			if (isBox)
			{
				Vector3 l = ToLocal(p);
				l = new Vector3(Mathf.Clamp(l.x, -half.x, half.x), Mathf.Clamp(l.y, -half.y, half.y), Mathf.Clamp(l.z, -half.z, half.z));
				return ToWorld(l);
			}
			Vector3 q = PhysicsGeometry.ClosestOnSegment(p0, p1, p);
			Vector3 d = p - q;
			float m = d.magnitude;
			if (m <= radius)
			{
				return p;
			}
			return q + d * (radius / m);
		}

		public float Distance(Vector3 p)
		{
			return (p - ClosestPoint(p)).magnitude;
		}

		public bool Contains(Vector3 p)
		{
			if (isBox)
			{
				Vector3 l = ToLocal(p);
				return Math.Abs(l.x) <= half.x && Math.Abs(l.y) <= half.y && Math.Abs(l.z) <= half.z;
			}
			return (p - PhysicsGeometry.ClosestOnSegment(p0, p1, p)).sqrMagnitude <= radius * radius;
		}

		// The point on the surface nearest to p and the outward normal there (also for points inside).
		public Vector3 SurfacePoint(Vector3 p, out Vector3 normal)
		{
			if (isBox)
			{
				Vector3 l = ToLocal(p);
				if (Math.Abs(l.x) <= half.x && Math.Abs(l.y) <= half.y && Math.Abs(l.z) <= half.z)
				{
					int best = 0;
					float bestGap = float.PositiveInfinity;
					for (int i = 0; i < 3; i++)
					{
						float gap = half[i] - Math.Abs(l[i]);
						if (gap < bestGap)
						{
							bestGap = gap;
							best = i;
						}
					}
					float sign = l[best] >= 0f ? 1f : -1f;
					l[best] = sign * half[best];
					normal = Axis(best) * sign;
					return ToWorld(l);
				}
				Vector3 c = ClosestPoint(p);
				normal = (p - c).normalized;
				return c;
			}
			Vector3 q = PhysicsGeometry.ClosestOnSegment(p0, p1, p);
			Vector3 d = p - q;
			float m = d.magnitude;
			if (m < 1e-6f)
			{
				Vector3 axis = p1 - p0;
				Vector3 perp = Vector3.Cross(axis.sqrMagnitude > 1e-10f ? axis : Vector3.forward, Vector3.right);
				if (perp.sqrMagnitude < 1e-10f)
				{
					perp = Vector3.Cross(axis, Vector3.up);
				}
				normal = perp.sqrMagnitude > 1e-10f ? perp.normalized : Vector3.up;
			}
			else
			{
				normal = d / m;
			}
			return q + normal * radius;
		}
	}

	internal static class PhysicsGeometry
	{
		public static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
		{
			Vector3 ab = b - a;
			float len2 = Vector3.Dot(ab, ab);
			if (len2 < 1e-12f)
			{
				return a;
			}
			float t = Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2);
			return a + ab * t;
		}

		// Closest points between segments p1-q1 and p2-q2.
		public static void ClosestSegmentSegment(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
		{
			Vector3 d1 = q1 - p1;
			Vector3 d2 = q2 - p2;
			Vector3 r = p1 - p2;
			float a = Vector3.Dot(d1, d1);
			float e = Vector3.Dot(d2, d2);
			float f = Vector3.Dot(d2, r);
			float s, t;
			const float eps = 1e-10f;
			if (a <= eps && e <= eps)
			{
				c1 = p1;
				c2 = p2;
				return;
			}
			if (a <= eps)
			{
				s = 0f;
				t = Mathf.Clamp01(f / e);
			}
			else
			{
				float c = Vector3.Dot(d1, r);
				if (e <= eps)
				{
					t = 0f;
					s = Mathf.Clamp01(-c / a);
				}
				else
				{
					float b = Vector3.Dot(d1, d2);
					float denom = a * e - b * b;
					s = denom > eps ? Mathf.Clamp01((b * f - c * e) / denom) : 0f;
					t = (b * s + f) / e;
					if (t < 0f)
					{
						t = 0f;
						s = Mathf.Clamp01(-c / a);
					}
					else if (t > 1f)
					{
						t = 1f;
						s = Mathf.Clamp01((b - c) / a);
					}
				}
			}
			c1 = p1 + d1 * s;
			c2 = p2 + d2 * t;
		}

		static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t)
		{
			Vector3 oc = o - c;
			float b = Vector3.Dot(oc, d);
			float cc = Vector3.Dot(oc, oc) - r * r;
			float h = b * b - cc;
			if (h < 0f)
			{
				t = 0f;
				return false;
			}
			t = -b - (float)Math.Sqrt(h);
			return true;
		}

		// Ray against a volume; d must be unit length. A ray starting inside does not hit (as in the engine).
		public static bool Raycast(ref WorldShape s, Vector3 o, Vector3 d, float maxDistance, out float distance, out Vector3 normal)
		{
			distance = 0f;
			normal = Vector3.zero;
			if (s.Contains(o))
			{
				return false;
			}
			if (s.isBox)
			{
				Vector3 lo = s.ToLocal(o);
				Vector3 ld = new Vector3(Vector3.Dot(d, s.ax), Vector3.Dot(d, s.ay), Vector3.Dot(d, s.az));
				float tmin = float.NegativeInfinity;
				float tmax = float.PositiveInfinity;
				int axis = -1;
				float axisSign = 0f;
				for (int i = 0; i < 3; i++)
				{
					float h = s.half[i];
					if (Math.Abs(ld[i]) < 1e-12f)
					{
						if (lo[i] < -h || lo[i] > h)
						{
							return false;
						}
						continue;
					}
					float t1 = (-h - lo[i]) / ld[i];
					float t2 = (h - lo[i]) / ld[i];
					float sign = -1f;
					if (t1 > t2)
					{
						float tmp = t1;
						t1 = t2;
						t2 = tmp;
						sign = 1f;
					}
					if (t1 > tmin)
					{
						tmin = t1;
						axis = i;
						axisSign = sign;
					}
					if (t2 < tmax)
					{
						tmax = t2;
					}
					if (tmin > tmax)
					{
						return false;
					}
				}
				if (axis < 0 || tmin < 0f || tmin > maxDistance)
				{
					return false;
				}
				distance = tmin;
				normal = s.Axis(axis) * axisSign;
				return true;
			}
			float best = float.PositiveInfinity;
			float t;
			if (RaySphere(o, d, s.p0, s.radius, out t) && t >= 0f && t < best)
			{
				best = t;
			}
			if (RaySphere(o, d, s.p1, s.radius, out t) && t >= 0f && t < best)
			{
				best = t;
			}
			Vector3 ba = s.p1 - s.p0;
			float baba = Vector3.Dot(ba, ba);
			if (baba > 1e-12f)
			{
				Vector3 oa = o - s.p0;
				float bard = Vector3.Dot(ba, d);
				float baoa = Vector3.Dot(ba, oa);
				float rdoa = Vector3.Dot(d, oa);
				float oaoa = Vector3.Dot(oa, oa);
				float a = baba - bard * bard;
				if (a > 1e-10f * baba)
				{
					float b = baba * rdoa - baoa * bard;
					float c = baba * oaoa - baoa * baoa - s.radius * s.radius * baba;
					float h = b * b - a * c;
					if (h >= 0f)
					{
						t = (-b - (float)Math.Sqrt(h)) / a;
						float y = baoa + t * bard;
						if (t >= 0f && y > 0f && y < baba && t < best)
						{
							best = t;
						}
					}
				}
			}
			if (float.IsPositiveInfinity(best) || best > maxDistance)
			{
				return false;
			}
			distance = best;
			Vector3 p = o + d * best;
			Vector3 n = p - ClosestOnSegment(s.p0, s.p1, p);
			normal = n.sqrMagnitude > 1e-12f ? n.normalized : -d;
			return true;
		}

		// A sphere of the given radius swept along a unit direction; the first touch of the volume.
		// A sweep that starts touching reports distance 0 with the nearest surface point.
		public static bool SphereCast(ref WorldShape s, Vector3 o, float radius, Vector3 d, float maxDistance, out float distance, out Vector3 point, out Vector3 normal)
		{
			distance = 0f;
			point = Vector3.zero;
			normal = Vector3.zero;
			Vector3 bc = s.center;
			float br = s.BoundingRadius + radius;
			float along = Vector3.Dot(bc - o, d);
			Vector3 perp = bc - o - d * along;
			if (perp.sqrMagnitude > br * br)
			{
				return false;
			}
			float lo = Math.Max(0f, along - br);
			float hi = Math.Min(maxDistance, along + br);
			if (float.IsInfinity(maxDistance) || maxDistance > 1e7f)
			{
				hi = along + br;
			}
			if (hi < lo)
			{
				return false;
			}
			WorldShape shape = s;
			Func<float, float> f = delegate(float tt) { return shape.Distance(o + d * tt) - radius; };
			if (f(0f) <= 0f)
			{
				distance = 0f;
				Vector3 n;
				point = shape.SurfacePoint(o, out n);
				Vector3 away = o - shape.ClosestPoint(o);
				normal = away.sqrMagnitude > 1e-12f ? away.normalized : (n.sqrMagnitude > 0.5f ? n : -d);
				return true;
			}
			// Distance to a convex volume is convex along a line: find its minimum, then the first crossing.
			float tMin = ConvexMin(f, lo, hi, 80);
			if (f(tMin) > 1e-5f)
			{
				return false;
			}
			float left = lo;
			float right = tMin;
			if (f(left) <= 0f)
			{
				right = left;
			}
			for (int i = 0; i < 60 && right - left > 1e-6f; i++)
			{
				float mid = (left + right) * 0.5f;
				if (f(mid) <= 0f)
				{
					right = mid;
				}
				else
				{
					left = mid;
				}
			}
			distance = right;
			Vector3 c = o + d * right;
			point = shape.ClosestPoint(c);
			Vector3 nn = c - point;
			normal = nn.sqrMagnitude > 1e-12f ? nn.normalized : -d;
			return true;
		}

		// Whether two volumes overlap; normal points from b towards a, depth > 0 is the penetration.
		public static bool Overlap(ref WorldShape a, ref WorldShape b, float tolerance, out Vector3 normal, out float depth, out Vector3 contact)
		{
			if (!a.isBox && !b.isBox)
			{
				Vector3 ca, cb;
				ClosestSegmentSegment(a.p0, a.p1, b.p0, b.p1, out ca, out cb);
				Vector3 dd = ca - cb;
				float dist = dd.magnitude;
				depth = a.radius + b.radius - dist;
				normal = dist > 1e-6f ? dd / dist : Vector3.up;
				contact = cb + normal * (b.radius - depth * 0.5f);
				return depth >= -tolerance;
			}
			if (a.isBox && b.isBox)
			{
				return BoxBox(ref a, ref b, tolerance, out normal, out depth, out contact);
			}
			bool flip = a.isBox;
			WorldShape cap = flip ? b : a;
			WorldShape box = flip ? a : b;
			Vector3 n;
			bool hit = CapsuleBox(ref cap, ref box, tolerance, out n, out depth, out contact);
			normal = flip ? -n : n;
			return hit;
		}

		// Where a function that is convex on [lo, hi] is least: a ternary search of at most maxSteps
		// steps (until the interval is within 1e-6), giving the middle of what is left.
		static float ConvexMin(Func<float, float> f, float lo, float hi, int maxSteps)
		{
			for (int i = 0; i < maxSteps && hi - lo > 1e-6f; i++)
			{
				float m1 = lo + (hi - lo) / 3f;
				float m2 = hi - (hi - lo) / 3f;
				if (f(m1) <= f(m2))
				{
					hi = m2;
				}
				else
				{
					lo = m1;
				}
			}
			return (lo + hi) * 0.5f;
		}

		static bool CapsuleBox(ref WorldShape cap, ref WorldShape box, float tolerance, out Vector3 normal, out float depth, out Vector3 contact)
		{
			WorldShape bx = box;
			Vector3 p0 = cap.p0;
			Vector3 p1 = cap.p1;
			Func<float, float> g = delegate(float s) { return bx.Distance(p0 + (p1 - p0) * s); };
			float sBest = (p1 - p0).sqrMagnitude > 1e-12f ? ConvexMin(g, 0f, 1f, 50) : 0.5f;
			Vector3 p = p0 + (p1 - p0) * sBest;
			Vector3 q = box.ClosestPoint(p);
			float dist = (p - q).magnitude;
			if (dist > 1e-6f)
			{
				normal = (p - q) / dist;
				depth = cap.radius - dist;
				contact = q;
			}
			else
			{
				float inside;
				Vector3 l = box.ToLocal(p);
				inside = float.PositiveInfinity;
				for (int i = 0; i < 3; i++)
				{
					inside = Math.Min(inside, box.half[i] - Math.Abs(l[i]));
				}
				Vector3 n;
				contact = box.SurfacePoint(p, out n);
				normal = n;
				depth = cap.radius + Math.Max(0f, inside);
			}
			return depth >= -tolerance;
		}

		static bool BoxBox(ref WorldShape a, ref WorldShape b, float tolerance, out Vector3 normal, out float depth, out Vector3 contact)
		{
			Vector3 t = a.center - b.center;
			depth = float.PositiveInfinity;
			normal = Vector3.up;
			contact = (a.center + b.center) * 0.5f;
			Vector3[] axes = new Vector3[15];
			int n = 0;
			for (int i = 0; i < 3; i++)
			{
				axes[n++] = a.Axis(i);
			}
			for (int i = 0; i < 3; i++)
			{
				axes[n++] = b.Axis(i);
			}
			for (int i = 0; i < 3; i++)
			{
				for (int j = 0; j < 3; j++)
				{
					axes[n++] = Vector3.Cross(a.Axis(i), b.Axis(j));
				}
			}
			for (int k = 0; k < n; k++)
			{
				Vector3 L = axes[k];
				float len = L.magnitude;
				if (len < 1e-5f)
				{
					continue;
				}
				L /= len;
				float ra = a.half.x * Math.Abs(Vector3.Dot(a.ax, L)) + a.half.y * Math.Abs(Vector3.Dot(a.ay, L)) + a.half.z * Math.Abs(Vector3.Dot(a.az, L));
				float rb = b.half.x * Math.Abs(Vector3.Dot(b.ax, L)) + b.half.y * Math.Abs(Vector3.Dot(b.ay, L)) + b.half.z * Math.Abs(Vector3.Dot(b.az, L));
				float dist = Vector3.Dot(t, L);
				float overlap = ra + rb - Math.Abs(dist);
				if (overlap < -tolerance)
				{
					depth = overlap;
					return false;
				}
				if (overlap < depth)
				{
					depth = overlap;
					normal = dist >= 0f ? L : -L;
				}
			}
			contact = b.ClosestPoint(a.center);
			return true;
		}
	}

	// Base of every collider. Added as is (e.g. by a RequireComponent on Collider) it acts as a unit box.
	public class Collider : Component
	{
		internal bool m_Enabled = true;
		internal bool m_IsTrigger;

		public bool enabled
		{
			get { return m_Enabled; }
			set { m_Enabled = value; }
		}

		public bool isTrigger
		{
			get { return m_IsTrigger; }
			set { m_IsTrigger = value; }
		}

		public Rigidbody attachedRigidbody
		{
			get
			{
				if (m_Destroyed || m_GameObject is null)
				{
					return null;
				}
				Transform t = transform;
				while (!(t is null))
				{
					Rigidbody rb = t.gameObject.GetComponent<Rigidbody>();
					if (!(rb is null) && !rb.m_Destroyed)
					{
						return rb;
					}
					t = t.parent;
				}
				return null;
			}
		}

		public PhysicMaterial material { get; set; }

		/// <summary>
		/// This is the same object as material here, whereas in Unity reading material gives this
		/// collider its own copy of a shared material, and sharedMaterial is the one shared with
		/// other colliders.
		/// </summary>
		public PhysicMaterial sharedMaterial
		{
			get { return material; }
			set { material = value; }
		}

		// Takes part in physics: enabled, not destroyed, on an active object of the running scene.
		internal bool IsLive
		{
			get
			{
				return !m_Destroyed && m_Enabled && !(m_GameObject is null) && m_GameObject.IsRunning && m_GameObject.activeInHierarchy;
			}
		}

		internal static Vector3 AbsScale(Transform t)
		{
			Vector3 s = t.lossyScale;
			return new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
		}

		internal virtual WorldShape GetWorldShape()
		{
			Transform t = transform;
			return WorldShape.Box(t.position, t.rotation, AbsScale(t) * 0.5f);
		}

		/// <summary>
		/// This is always the shape's box here, whereas Unity gives an empty bounding box when the
		/// collider is disabled or its object is inactive.
		/// </summary>
		public Bounds bounds
		{
			get { return GetWorldShape().GetBounds(); }
		}

		public Vector3 ClosestPointOnBounds(Vector3 position)
		{
			return bounds.ClosestPoint(position);
		}

		public Vector3 ClosestPoint(Vector3 position)
		{
			return GetWorldShape().ClosestPoint(position);
		}

		// Casts against this collider only, whatever its layer (a disabled or inactive one is never hit).
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			if (!IsLive)
			{
				return false;
			}
			WorldShape s = GetWorldShape();
			float dist;
			Vector3 n;
			if (!PhysicsGeometry.Raycast(ref s, ray.origin, ray.direction, maxDistance, out dist, out n))
			{
				return false;
			}
			hitInfo.point = ray.GetPoint(dist);
			hitInfo.normal = n;
			hitInfo.distance = dist;
			hitInfo.collider = this;
			return true;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		public Vector3 extents
		{
			get { return size * 0.5f; }
			set { size = value * 2f; }
		}

		internal override WorldShape GetWorldShape()
		{
			Transform t = transform;
			return WorldShape.Box(t.TransformPoint(center), t.rotation, Vector3.Scale(size * 0.5f, AbsScale(t)));
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;

		internal override WorldShape GetWorldShape()
		{
			Transform t = transform;
			Vector3 s = AbsScale(t);
			Vector3 c = t.TransformPoint(center);
			return WorldShape.Capsule(c, c, radius * Math.Max(s.x, Math.Max(s.y, s.z)));
		}
	}

	// direction: 0 = X, 1 = Y, 2 = Z axis of the object.
	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		public int direction { get; set; } = 1;

		internal override WorldShape GetWorldShape()
		{
			Transform t = transform;
			Vector3 s = AbsScale(t);
			int dir = Mathf.Clamp(direction, 0, 2);
			Vector3 localAxis = dir == 0 ? Vector3.right : (dir == 1 ? Vector3.up : Vector3.forward);
			float axisScale = s[dir];
			float radiusScale = dir == 0 ? Math.Max(s.y, s.z) : (dir == 1 ? Math.Max(s.x, s.z) : Math.Max(s.x, s.y));
			float r = radius * radiusScale;
			float halfSegment = Math.Max(0f, height * axisScale * 0.5f - r);
			Vector3 c = t.TransformPoint(center);
			Vector3 axis = t.rotation * localAxis;
			return WorldShape.Capsule(c - axis * halfSegment, c + axis * halfSegment, r);
		}
	}

	public enum PhysicMaterialCombine
	{
		Average = 0,
		Multiply = 1,
		Minimum = 2,
		Maximum = 3
	}

	public class PhysicMaterial : Object
	{
		public PhysicMaterial()
		{
		}

		public PhysicMaterial(string name)
		{
			this.name = name;
		}

		public float dynamicFriction { get; set; } = 0.6f;
		public float staticFriction { get; set; } = 0.6f;
		public float bounciness { get; set; }
		public PhysicMaterialCombine frictionCombine { get; set; }
		public PhysicMaterialCombine bounceCombine { get; set; }
	}
}
