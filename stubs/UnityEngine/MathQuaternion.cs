// Stand-in for the Unity engine: Quaternion rotations (Euler order Z, then X, then Y, as the engine defines it).
using System;
using System.Globalization;

namespace UnityEngine
{
	public struct Quaternion : IEquatable<Quaternion>
	{
		public const float kEpsilon = 1E-06f;
		public float x;
		public float y;
		public float z;
		public float w;

		public Quaternion(float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public float this[int index]
		{
			get
			{
				switch (index)
				{
					case 0: return x;
					case 1: return y;
					case 2: return z;
					case 3: return w;
					default: throw new IndexOutOfRangeException("Invalid Quaternion index!");
				}
			}
			set
			{
				switch (index)
				{
					case 0: x = value; break;
					case 1: y = value; break;
					case 2: z = value; break;
					case 3: w = value; break;
					default: throw new IndexOutOfRangeException("Invalid Quaternion index!");
				}
			}
		}

		public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

		public void Set(float newX, float newY, float newZ, float newW)
		{
			x = newX;
			y = newY;
			z = newZ;
			w = newW;
		}

		public Vector3 eulerAngles
		{
			get { return ToEuler(this); }
			set { this = Euler(value); }
		}

		public static float Dot(Quaternion a, Quaternion b)
		{
			return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
		}

		public static float Angle(Quaternion a, Quaternion b)
		{
			float dot = Dot(a, b);
			// Unlike Unity, which returns 0 once this dot exceeds 1 - kEpsilon, nearly equal
			// rotations give a small nonzero angle here.
			return (float)Math.Acos(Math.Min(Math.Abs(dot), 1f)) * 2f * Mathf.Rad2Deg;
		}

		public static Quaternion Inverse(Quaternion rotation)
		{
			float n = Dot(rotation, rotation);
			if (n < 1e-12f)
			{
				return identity;
			}
			return new Quaternion(-rotation.x / n, -rotation.y / n, -rotation.z / n, rotation.w / n);
		}

		internal static Quaternion NormalizeSafe(Quaternion q)
		{
			float m = (float)Math.Sqrt(Dot(q, q));
			if (m < 1e-12f)
			{
				return identity;
			}
			return new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
		}

		public static Quaternion AngleAxis(float angle, Vector3 axis)
		{
			Vector3 n = axis.normalized;
			if (n.sqrMagnitude < 0.5f)
			{
				return identity;
			}
			double half = angle * Mathf.Deg2Rad * 0.5;
			float s = (float)Math.Sin(half);
			return new Quaternion(n.x * s, n.y * s, n.z * s, (float)Math.Cos(half));
		}

		public void ToAngleAxis(out float angle, out Vector3 axis)
		{
			Quaternion q = NormalizeSafe(this);
			float cw = Mathf.Clamp(q.w, -1f, 1f);
			angle = 2f * (float)Math.Acos(cw) * Mathf.Rad2Deg;
			float s = (float)Math.Sqrt(Math.Max(0f, 1f - cw * cw));
			if (s < 1e-6f)
			{
				axis = new Vector3(1f, 0f, 0f);
			}
			else
			{
				axis = new Vector3(q.x / s, q.y / s, q.z / s);
			}
		}

		public static Quaternion Euler(float x, float y, float z)
		{
			return Euler(new Vector3(x, y, z));
		}

		public static Quaternion Euler(Vector3 euler)
		{
			double hx = euler.x * Mathf.Deg2Rad * 0.5;
			double hy = euler.y * Mathf.Deg2Rad * 0.5;
			double hz = euler.z * Mathf.Deg2Rad * 0.5;
			Quaternion qx = new Quaternion((float)Math.Sin(hx), 0f, 0f, (float)Math.Cos(hx));
			Quaternion qy = new Quaternion(0f, (float)Math.Sin(hy), 0f, (float)Math.Cos(hy));
			Quaternion qz = new Quaternion(0f, 0f, (float)Math.Sin(hz), (float)Math.Cos(hz));
			return qy * qx * qz;
		}

		static float Wrap360(float a)
		{
			a %= 360f;
			if (a < 0f)
			{
				a += 360f;
			}
			if (a >= 360f)
			{
				a -= 360f;
			}
			// Adding zero turns -0 into 0.
			return a + 0f;
		}

		static Vector3 ToEuler(Quaternion q)
		{
			q = NormalizeSafe(q);
			float xx = q.x * q.x, yy = q.y * q.y, zz = q.z * q.z;
			float xy = q.x * q.y, xz = q.x * q.z, yz = q.y * q.z;
			float wx = q.w * q.x, wy = q.w * q.y, wz = q.w * q.z;
			float m00 = 1f - 2f * (yy + zz);
			float m02 = 2f * (xz + wy);
			float m10 = 2f * (xy + wz);
			float m11 = 1f - 2f * (xx + zz);
			float m12 = 2f * (yz - wx);
			float m20 = 2f * (xz - wy);
			float m22 = 1f - 2f * (xx + yy);
			float ex, ey, ez;
			float sx = Mathf.Clamp(-m12, -1f, 1f);
			if (Math.Abs(sx) < 0.99999f)
			{
				ex = (float)Math.Asin(sx);
				ey = (float)Math.Atan2(m02, m22);
				ez = (float)Math.Atan2(m10, m11);
			}
			else
			{
				ex = sx > 0f ? (float)(Math.PI * 0.5) : (float)(-Math.PI * 0.5);
				ey = (float)Math.Atan2(-m20, m00);
				ez = 0f;
			}
			return new Vector3(Wrap360(ex * Mathf.Rad2Deg), Wrap360(ey * Mathf.Rad2Deg), Wrap360(ez * Mathf.Rad2Deg));
		}

		// Rotation from an orthonormal basis (columns right, up, forward).
		internal static Quaternion FromBasis(Vector3 right, Vector3 up, Vector3 forward)
		{
			float m00 = right.x, m01 = up.x, m02 = forward.x;
			float m10 = right.y, m11 = up.y, m12 = forward.y;
			float m20 = right.z, m21 = up.z, m22 = forward.z;
			float trace = m00 + m11 + m22;
			Quaternion q;
			if (trace > 0f)
			{
				float s = (float)Math.Sqrt(trace + 1f) * 2f;
				q = new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
			}
			else if (m00 > m11 && m00 > m22)
			{
				float s = (float)Math.Sqrt(1f + m00 - m11 - m22) * 2f;
				q = new Quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
			}
			else if (m11 > m22)
			{
				float s = (float)Math.Sqrt(1f + m11 - m00 - m22) * 2f;
				q = new Quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
			}
			else
			{
				float s = (float)Math.Sqrt(1f + m22 - m00 - m11) * 2f;
				q = new Quaternion((m02 + m20) / s, (m12 + m21) / s, 0.25f * s, (m10 - m01) / s);
			}
			return NormalizeSafe(q);
		}

		public static Quaternion LookRotation(Vector3 forward)
		{
			return LookRotation(forward, Vector3.up);
		}

		public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
		{
			Vector3 f = forward.normalized;
			// A zero forward gives identity here with no message, whereas Unity also logs that the
			// look rotation viewing vector is zero.
			if (f.sqrMagnitude < 0.5f)
			{
				return identity;
			}
			Vector3 r = Vector3.Cross(upwards, f);
			if (r.sqrMagnitude < 1e-10f)
			{
				// Up is parallel to the view direction: turn forward onto the direction instead.
				return FromToRotation(Vector3.forward, f);
			}
			r.Normalize();
			Vector3 u = Vector3.Cross(f, r);
			return FromBasis(r, u, f);
		}

		public void SetLookRotation(Vector3 view)
		{
			this = LookRotation(view);
		}

		public void SetLookRotation(Vector3 view, Vector3 up)
		{
			this = LookRotation(view, up);
		}

		public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
		{
			Vector3 f = fromDirection.normalized;
			Vector3 t = toDirection.normalized;
			if (f.sqrMagnitude < 0.5f || t.sqrMagnitude < 0.5f)
			{
				return identity;
			}
			float dot = Mathf.Clamp(Vector3.Dot(f, t), -1f, 1f);
			if (dot > 0.999999f)
			{
				return identity;
			}
			if (dot < -0.999999f)
			{
				Vector3 axis = Vector3.Cross(f, Vector3.right);
				if (axis.sqrMagnitude < 1e-6f)
				{
					axis = Vector3.Cross(f, Vector3.up);
				}
				return AngleAxis(180f, axis);
			}
			Vector3 c = Vector3.Cross(f, t);
			return NormalizeSafe(new Quaternion(c.x, c.y, c.z, 1f + dot));
		}

		public void SetFromToRotation(Vector3 fromDirection, Vector3 toDirection)
		{
			this = FromToRotation(fromDirection, toDirection);
		}

		public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
		{
			return SlerpUnclamped(a, b, Mathf.Clamp01(t));
		}

		public static Quaternion SlerpUnclamped(Quaternion a, Quaternion b, float t)
		{
			a = NormalizeSafe(a);
			b = NormalizeSafe(b);
			float dot = Dot(a, b);
			if (dot < 0f)
			{
				dot = -dot;
				b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
			}
			float wa, wb;
			if (dot > 0.9995f)
			{
				wa = 1f - t;
				wb = t;
			}
			else
			{
				double theta = Math.Acos(dot);
				double st = Math.Sin(theta);
				wa = (float)(Math.Sin((1.0 - t) * theta) / st);
				wb = (float)(Math.Sin(t * theta) / st);
			}
			return NormalizeSafe(new Quaternion(a.x * wa + b.x * wb, a.y * wa + b.y * wb, a.z * wa + b.z * wb, a.w * wa + b.w * wb));
		}

		public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
		{
			return LerpUnclamped(a, b, Mathf.Clamp01(t));
		}

		public static Quaternion LerpUnclamped(Quaternion a, Quaternion b, float t)
		{
			if (Dot(a, b) < 0f)
			{
				b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
			}
			return NormalizeSafe(new Quaternion(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t, a.w + (b.w - a.w) * t));
		}

		public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegreesDelta)
		{
			float angle = Angle(from, to);
			if (angle < 1e-4f)
			{
				return to;
			}
			float t = Math.Min(1f, maxDegreesDelta / angle);
			return SlerpUnclamped(from, to, t);
		}

		public static Quaternion operator *(Quaternion l, Quaternion r)
		{
			return new Quaternion(
				l.w * r.x + l.x * r.w + l.y * r.z - l.z * r.y,
				l.w * r.y + l.y * r.w + l.z * r.x - l.x * r.z,
				l.w * r.z + l.z * r.w + l.x * r.y - l.y * r.x,
				l.w * r.w - l.x * r.x - l.y * r.y - l.z * r.z);
		}

		public static Vector3 operator *(Quaternion q, Vector3 v)
		{
			float x2 = q.x * 2f, y2 = q.y * 2f, z2 = q.z * 2f;
			float xx = q.x * x2, yy = q.y * y2, zz = q.z * z2;
			float xy = q.x * y2, xz = q.x * z2, yz = q.y * z2;
			float wx = q.w * x2, wy = q.w * y2, wz = q.w * z2;
			return new Vector3(
				(1f - (yy + zz)) * v.x + (xy - wz) * v.y + (xz + wy) * v.z,
				(xy + wz) * v.x + (1f - (xx + zz)) * v.y + (yz - wx) * v.z,
				(xz - wy) * v.x + (yz + wx) * v.y + (1f - (xx + yy)) * v.z);
		}

		public static bool operator ==(Quaternion lhs, Quaternion rhs)
		{
			return Dot(lhs, rhs) > 0.999999f;
		}

		public static bool operator !=(Quaternion lhs, Quaternion rhs)
		{
			return !(lhs == rhs);
		}

		public bool Equals(Quaternion other)
		{
			return x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z) && w.Equals(other.w);
		}

		public override bool Equals(object other)
		{
			return other is Quaternion && Equals((Quaternion)other);
		}

		public override int GetHashCode()
		{
			return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1);
		}

		public override string ToString()
		{
			return ToString("F1");
		}

		public string ToString(string format)
		{
			return "(" + x.ToString(format, CultureInfo.InvariantCulture) + ", " + y.ToString(format, CultureInfo.InvariantCulture) + ", " + z.ToString(format, CultureInfo.InvariantCulture) + ", " + w.ToString(format, CultureInfo.InvariantCulture) + ")";
		}
	}
}
