// Stand-in for the Unity engine: Random, a seedable deterministic generator.
using System;

namespace UnityEngine
{
	public sealed class Random
	{
		static int s_Seed = Environment.TickCount;
		/// <summary>
		/// Draws come from System.Random, so a given seed yields other numbers than Unity's
		/// generator does.
		/// </summary>
		static System.Random s_Rng = new System.Random(s_Seed);

		public static int seed
		{
			get { return s_Seed; }
			set
			{
				s_Seed = value;
				s_Rng = new System.Random(value);
			}
		}

		public static void InitState(int seed)
		{
			Random.seed = seed;
		}

		// 0..1, both ends included.
		public static float value
		{
			get { return (float)(s_Rng.Next(0, 16777217) / 16777216.0); }
		}

		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}

		// max is exclusive; when max < min the result lies in (max, min].
		public static int Range(int min, int max)
		{
			if (max > min)
			{
				return min + (int)(s_Rng.NextDouble() * ((long)max - min));
			}
			if (max < min)
			{
				return min - (int)(s_Rng.NextDouble() * ((long)min - max));
			}
			return min;
		}

		public static Vector3 insideUnitSphere
		{
			get
			{
				while (true)
				{
					Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
					if (v.sqrMagnitude <= 1f)
					{
						return v;
					}
				}
			}
		}

		public static Vector3 onUnitSphere
		{
			get
			{
				while (true)
				{
					Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
					float sq = v.sqrMagnitude;
					if (sq <= 1f && sq > 1e-6f)
					{
						return v / (float)Math.Sqrt(sq);
					}
				}
			}
		}

		public static Vector2 insideUnitCircle
		{
			get
			{
				while (true)
				{
					Vector2 v = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
					if (v.sqrMagnitude <= 1f)
					{
						return v;
					}
				}
			}
		}

		public static Quaternion rotation
		{
			get
			{
				while (true)
				{
					Quaternion q = new Quaternion(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
					float sq = Quaternion.Dot(q, q);
					if (sq <= 1f && sq > 1e-6f)
					{
						return Quaternion.NormalizeSafe(q);
					}
				}
			}
		}

		public static Quaternion rotationUniform
		{
			get { return rotation; }
		}
	}
}
