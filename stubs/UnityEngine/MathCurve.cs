// Stand-in for the Unity engine: AnimationCurve and Keyframe (cubic Hermite curves).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Keyframe
	{
		public float time;
		public float value;
		public float inTangent;
		public float outTangent;
		public int tangentMode;

		public Keyframe(float time, float value)
		{
			this.time = time;
			this.value = value;
			this.inTangent = 0f;
			this.outTangent = 0f;
			this.tangentMode = 0;
		}

		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			this.time = time;
			this.value = value;
			this.inTangent = inTangent;
			this.outTangent = outTangent;
			this.tangentMode = 0;
		}
	}

	public class AnimationCurve
	{
		readonly List<Keyframe> m_Keys = new List<Keyframe>();

		public AnimationCurve()
		{
		}

		public AnimationCurve(params Keyframe[] keys)
		{
			this.keys = keys;
		}

		public Keyframe[] keys
		{
			get { return m_Keys.ToArray(); }
			set
			{
				m_Keys.Clear();
				if (value != null)
				{
					m_Keys.AddRange(value);
				}
				m_Keys.Sort((a, b) => a.time.CompareTo(b.time));
			}
		}

		public int length { get { return m_Keys.Count; } }

		public Keyframe this[int index] { get { return m_Keys[index]; } }

		public int AddKey(float time, float value)
		{
			return AddKey(new Keyframe(time, value));
		}

		// Returns the index of the new key, or -1 when a key already sits at that time.
		public int AddKey(Keyframe key)
		{
			int i = 0;
			while (i < m_Keys.Count && m_Keys[i].time < key.time)
			{
				i++;
			}
			if (i < m_Keys.Count && m_Keys[i].time == key.time)
			{
				return -1;
			}
			m_Keys.Insert(i, key);
			return i;
		}

		public int MoveKey(int index, Keyframe key)
		{
			// If another key already sits at key.time, the old key is removed and -1 returned
			// here; Unity keeps the key at its old time instead.
			m_Keys.RemoveAt(index);
			int i = AddKey(key);
			return i;
		}

		public void RemoveKey(int index)
		{
			m_Keys.RemoveAt(index);
		}

		// Outside the keys the curve holds the first / last value.
		public float Evaluate(float time)
		{
			int n = m_Keys.Count;
			if (n == 0)
			{
				return 0f;
			}
			if (n == 1 || time <= m_Keys[0].time)
			{
				return m_Keys[0].value;
			}
			if (time >= m_Keys[n - 1].time)
			{
				return m_Keys[n - 1].value;
			}
			int i = 0;
			while (i < n - 2 && time >= m_Keys[i + 1].time)
			{
				i++;
			}
			Keyframe k0 = m_Keys[i];
			Keyframe k1 = m_Keys[i + 1];
			float dt = k1.time - k0.time;
			if (dt <= 0f)
			{
				return k1.value;
			}
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
			{
				return k0.value;
			}
			float t = (time - k0.time) / dt;
			float t2 = t * t;
			float t3 = t2 * t;
			float h00 = 2f * t3 - 3f * t2 + 1f;
			float h10 = t3 - 2f * t2 + t;
			float h01 = -2f * t3 + 3f * t2;
			float h11 = t3 - t2;
			return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
		}

		public void SmoothTangents(int index, float weight)
		{
			if (index < 0 || index >= m_Keys.Count)
			{
				return;
			}
			Keyframe k = m_Keys[index];
			float slope = 0f;
			if (index > 0 && index < m_Keys.Count - 1)
			{
				Keyframe p = m_Keys[index - 1];
				Keyframe q = m_Keys[index + 1];
				float dtp = k.time - p.time;
				float dtq = q.time - k.time;
				float sp = dtp > 0f ? (k.value - p.value) / dtp : 0f;
				float sq = dtq > 0f ? (q.value - k.value) / dtq : 0f;
				slope = (sp + sq) * 0.5f * (1f - weight);
			}
			k.inTangent = slope;
			k.outTangent = slope;
			m_Keys[index] = k;
		}

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			// Equal start and end times give two keys at one time here, where Unity makes a single
			// key.
			float slope = timeEnd != timeStart ? (valueEnd - valueStart) / (timeEnd - timeStart) : 0f;
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
		}

		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
		}
	}
}
