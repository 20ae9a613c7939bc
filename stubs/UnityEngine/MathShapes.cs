// Stand-in for the Unity engine: Rect, Bounds, Ray and Plane.
using System;
using System.Globalization;

namespace UnityEngine
{
	public struct Rect : IEquatable<Rect>
	{
		float m_XMin;
		float m_YMin;
		float m_Width;
		float m_Height;

		public Rect(float left, float top, float width, float height)
		{
			m_XMin = left;
			m_YMin = top;
			m_Width = width;
			m_Height = height;
		}

		public Rect(Vector2 position, Vector2 size)
		{
			m_XMin = position.x;
			m_YMin = position.y;
			m_Width = size.x;
			m_Height = size.y;
		}

		public Rect(Rect source)
		{
			m_XMin = source.m_XMin;
			m_YMin = source.m_YMin;
			m_Width = source.m_Width;
			m_Height = source.m_Height;
		}

		public static Rect MinMaxRect(float left, float top, float right, float bottom)
		{
			return new Rect(left, top, right - left, bottom - top);
		}

		public void Set(float left, float top, float width, float height)
		{
			m_XMin = left;
			m_YMin = top;
			m_Width = width;
			m_Height = height;
		}

		public float x { get { return m_XMin; } set { m_XMin = value; } }
		public float y { get { return m_YMin; } set { m_YMin = value; } }
		public float width { get { return m_Width; } set { m_Width = value; } }
		public float height { get { return m_Height; } set { m_Height = value; } }
		public float left { get { return m_XMin; } }
		public float right { get { return m_XMin + m_Width; } }
		public float top { get { return m_YMin; } }
		public float bottom { get { return m_YMin + m_Height; } }

		public Vector2 position
		{
			get { return new Vector2(m_XMin, m_YMin); }
			set { m_XMin = value.x; m_YMin = value.y; }
		}

		public Vector2 size
		{
			get { return new Vector2(m_Width, m_Height); }
			set { m_Width = value.x; m_Height = value.y; }
		}

		public Vector2 center
		{
			get { return new Vector2(m_XMin + m_Width / 2f, m_YMin + m_Height / 2f); }
			set { m_XMin = value.x - m_Width / 2f; m_YMin = value.y - m_Height / 2f; }
		}

		public Vector2 min
		{
			get { return new Vector2(xMin, yMin); }
			set { xMin = value.x; yMin = value.y; }
		}

		public Vector2 max
		{
			get { return new Vector2(xMax, yMax); }
			set { xMax = value.x; yMax = value.y; }
		}

		public float xMin
		{
			get { return m_XMin; }
			set
			{
				float oldMax = xMax;
				m_XMin = value;
				m_Width = oldMax - m_XMin;
			}
		}

		public float yMin
		{
			get { return m_YMin; }
			set
			{
				float oldMax = yMax;
				m_YMin = value;
				m_Height = oldMax - m_YMin;
			}
		}

		public float xMax
		{
			get { return m_Width + m_XMin; }
			set { m_Width = value - m_XMin; }
		}

		public float yMax
		{
			get { return m_Height + m_YMin; }
			set { m_Height = value - m_YMin; }
		}

		public bool Contains(Vector2 point)
		{
			return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
		}

		public bool Contains(Vector3 point)
		{
			return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
		}

		public bool Overlaps(Rect other)
		{
			return other.xMax > xMin && other.xMin < xMax && other.yMax > yMin && other.yMin < yMax;
		}

		public static bool operator ==(Rect lhs, Rect rhs)
		{
			return lhs.m_XMin == rhs.m_XMin && lhs.m_YMin == rhs.m_YMin && lhs.m_Width == rhs.m_Width && lhs.m_Height == rhs.m_Height;
		}

		public static bool operator !=(Rect lhs, Rect rhs)
		{
			return !(lhs == rhs);
		}

		public bool Equals(Rect other)
		{
			return this == other;
		}

		public override bool Equals(object other)
		{
			return other is Rect && this == (Rect)other;
		}

		public override int GetHashCode()
		{
			return m_XMin.GetHashCode() ^ (m_Width.GetHashCode() << 2) ^ (m_YMin.GetHashCode() >> 2) ^ (m_Height.GetHashCode() >> 1);
		}

		public override string ToString()
		{
			CultureInfo c = CultureInfo.InvariantCulture;
			return string.Format(c, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
		}
	}

	public struct Bounds : IEquatable<Bounds>
	{
		Vector3 m_Center;
		Vector3 m_Extents;

		public Bounds(Vector3 center, Vector3 size)
		{
			m_Center = center;
			m_Extents = size * 0.5f;
		}

		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		public Vector3 size { get { return m_Extents * 2f; } set { m_Extents = value * 0.5f; } }
		public Vector3 extents { get { return m_Extents; } set { m_Extents = value; } }
		public Vector3 min { get { return m_Center - m_Extents; } set { SetMinMax(value, max); } }
		public Vector3 max { get { return m_Center + m_Extents; } set { SetMinMax(min, value); } }

		public void SetMinMax(Vector3 min, Vector3 max)
		{
			m_Extents = (max - min) * 0.5f;
			m_Center = min + m_Extents;
		}

		public void Encapsulate(Vector3 point)
		{
			SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));
		}

		public void Encapsulate(Bounds bounds)
		{
			Encapsulate(bounds.center - bounds.extents);
			Encapsulate(bounds.center + bounds.extents);
		}

		public void Expand(float amount)
		{
			amount *= 0.5f;
			m_Extents += new Vector3(amount, amount, amount);
		}

		public void Expand(Vector3 amount)
		{
			m_Extents += amount * 0.5f;
		}

		public bool Intersects(Bounds bounds)
		{
			Vector3 a0 = min, a1 = max, b0 = bounds.min, b1 = bounds.max;
			return a0.x <= b1.x && a1.x >= b0.x && a0.y <= b1.y && a1.y >= b0.y && a0.z <= b1.z && a1.z >= b0.z;
		}

		public bool Contains(Vector3 point)
		{
			Vector3 a0 = min, a1 = max;
			return point.x >= a0.x && point.x <= a1.x && point.y >= a0.y && point.y <= a1.y && point.z >= a0.z && point.z <= a1.z;
		}

		public Vector3 ClosestPoint(Vector3 point)
		{
			Vector3 a0 = min, a1 = max;
			return new Vector3(Mathf.Clamp(point.x, a0.x, a1.x), Mathf.Clamp(point.y, a0.y, a1.y), Mathf.Clamp(point.z, a0.z, a1.z));
		}

		public float SqrDistance(Vector3 point)
		{
			return (ClosestPoint(point) - point).sqrMagnitude;
		}

		public bool IntersectRay(Ray ray)
		{
			float d;
			return IntersectRay(ray, out d);
		}

		// Slab test; distance is where the ray enters the box (0 when it starts inside).
		public bool IntersectRay(Ray ray, out float distance)
		{
			float tmin = float.NegativeInfinity;
			float tmax = float.PositiveInfinity;
			Vector3 a0 = min, a1 = max;
			for (int i = 0; i < 3; i++)
			{
				float o = ray.origin[i];
				float d = ray.direction[i];
				if (Math.Abs(d) < 1e-12f)
				{
					if (o < a0[i] || o > a1[i])
					{
						distance = 0f;
						return false;
					}
				}
				else
				{
					float t1 = (a0[i] - o) / d;
					float t2 = (a1[i] - o) / d;
					if (t1 > t2)
					{
						float t = t1;
						t1 = t2;
						t2 = t;
					}
					tmin = Math.Max(tmin, t1);
					tmax = Math.Min(tmax, t2);
					if (tmin > tmax)
					{
						distance = 0f;
						return false;
					}
				}
			}
			if (tmax < 0f)
			{
				distance = 0f;
				return false;
			}
			distance = Math.Max(tmin, 0f);
			return true;
		}

		public static bool operator ==(Bounds lhs, Bounds rhs)
		{
			return lhs.center == rhs.center && lhs.extents == rhs.extents;
		}

		public static bool operator !=(Bounds lhs, Bounds rhs)
		{
			return !(lhs == rhs);
		}

		public bool Equals(Bounds other)
		{
			return m_Center.Equals(other.m_Center) && m_Extents.Equals(other.m_Extents);
		}

		public override bool Equals(object other)
		{
			return other is Bounds && Equals((Bounds)other);
		}

		public override int GetHashCode()
		{
			return m_Center.GetHashCode() ^ (m_Extents.GetHashCode() << 2);
		}

		public override string ToString()
		{
			return "Center: " + m_Center.ToString() + ", Extents: " + m_Extents.ToString();
		}
	}

	public struct Ray
	{
		Vector3 m_Origin;
		Vector3 m_Direction;

		public Ray(Vector3 origin, Vector3 direction)
		{
			m_Origin = origin;
			m_Direction = direction.normalized;
		}

		public Vector3 origin { get { return m_Origin; } set { m_Origin = value; } }
		public Vector3 direction { get { return m_Direction; } set { m_Direction = value.normalized; } }

		public Vector3 GetPoint(float distance)
		{
			return m_Origin + m_Direction * distance;
		}

		public override string ToString()
		{
			return "Origin: " + m_Origin.ToString() + ", Dir: " + m_Direction.ToString();
		}

		public string ToString(string format)
		{
			return "Origin: " + m_Origin.ToString(format) + ", Dir: " + m_Direction.ToString(format);
		}
	}

	public struct Plane
	{
		Vector3 m_Normal;
		float m_Distance;

		public Plane(Vector3 inNormal, Vector3 inPoint)
		{
			m_Normal = inNormal.normalized;
			m_Distance = -Vector3.Dot(m_Normal, inPoint);
		}

		public Plane(Vector3 inNormal, float d)
		{
			m_Normal = inNormal.normalized;
			m_Distance = d;
		}

		public Plane(Vector3 a, Vector3 b, Vector3 c)
		{
			m_Normal = Vector3.Normalize(Vector3.Cross(b - a, c - a));
			m_Distance = -Vector3.Dot(m_Normal, a);
		}

		public Vector3 normal { get { return m_Normal; } set { m_Normal = value; } }
		public float distance { get { return m_Distance; } set { m_Distance = value; } }

		public void SetNormalAndPosition(Vector3 inNormal, Vector3 inPoint)
		{
			m_Normal = inNormal.normalized;
			m_Distance = -Vector3.Dot(m_Normal, inPoint);
		}

		public void Set3Points(Vector3 a, Vector3 b, Vector3 c)
		{
			m_Normal = Vector3.Normalize(Vector3.Cross(b - a, c - a));
			m_Distance = -Vector3.Dot(m_Normal, a);
		}

		public float GetDistanceToPoint(Vector3 inPt)
		{
			return Vector3.Dot(m_Normal, inPt) + m_Distance;
		}

		public bool GetSide(Vector3 inPt)
		{
			return Vector3.Dot(m_Normal, inPt) + m_Distance > 0f;
		}

		public bool SameSide(Vector3 inPt0, Vector3 inPt1)
		{
			float d0 = GetDistanceToPoint(inPt0);
			float d1 = GetDistanceToPoint(inPt1);
			return (d0 > 0f && d1 > 0f) || (d0 <= 0f && d1 <= 0f);
		}

		public Vector3 ClosestPointOnPlane(Vector3 point)
		{
			return point - m_Normal * GetDistanceToPoint(point);
		}

		// enter is the distance along the ray to the plane (negative when the plane is behind the ray).
		public bool Raycast(Ray ray, out float enter)
		{
			float vdot = Vector3.Dot(ray.direction, m_Normal);
			float ndot = -Vector3.Dot(ray.origin, m_Normal) - m_Distance;
			if (Mathf.Approximately(vdot, 0f))
			{
				enter = 0f;
				return false;
			}
			enter = ndot / vdot;
			return enter > 0f;
		}
	}
}
