// Stand-in for the Unity engine: legacy Animation, AnimationState and AnimationClip (state times run with the game clock, nothing posed).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode
	{
		Default = 0,
		Once = 1,
		Clamp = 1,
		Loop = 2,
		PingPong = 4,
		ClampForever = 8
	}

	public enum PlayMode
	{
		StopSameLayer = 0,
		StopAll = 4
	}

	public enum AnimationPlayMode
	{
		Stop = 0
	}

	public enum AnimationBlendMode
	{
		Blend = 0,
		Additive = 1
	}

	public sealed class AnimationClip : Object
	{
		float m_Length = 1f;
		WrapMode m_WrapMode = WrapMode.Default;

		// A clip of one second unless the host gives it another length.
		public AnimationClip()
		{
		}

		public float length
		{
			get { return m_Length; }
			internal set { m_Length = Mathf.Max(0f, value); }
		}

		internal WrapMode wrapMode
		{
			get { return m_WrapMode; }
			set { m_WrapMode = value; }
		}
	}

	// One clip's playback on an Animation. Its time is worked out from the owner's clock when read, so it
	// advances each frame by Time.deltaTime * speed while enabled; a Once/Clamp state stops (and rewinds)
	// when it reaches its end, Loop/PingPong/ClampForever states go on.
	public sealed class AnimationState
	{
		internal Animation.StateSet m_Set;
		string m_Name;
		AnimationClip m_Clip;
		bool m_Enabled;
		float m_Time;
		float m_Stamp;
		float m_Speed = 1f;
		float m_Weight;
		int m_Layer;
		WrapMode m_WrapMode;
		AnimationBlendMode m_BlendMode = AnimationBlendMode.Blend;
		// Weight fade (CrossFade): from m_FadeFrom to m_FadeTo over m_FadeLength seconds of the owner's clock.
		bool m_Fading;
		float m_FadeFrom;
		float m_FadeTo;
		float m_FadeStart;
		float m_FadeLength;
		bool m_StopAfterFade;

		internal AnimationState(Animation.StateSet set, AnimationClip clip, string name, WrapMode wrapMode)
		{
			m_Set = set;
			m_Clip = clip;
			m_Name = name;
			m_WrapMode = wrapMode;
			m_Stamp = set.Clock();
		}

		// Brings time, the natural end and any weight fade up to the owner's clock.
		internal void Advance()
		{
			float now = m_Set.Clock();
			if (m_Enabled)
			{
				float t = m_Time + (now - m_Stamp) * m_Speed;
				WrapMode w = EffectiveWrapMode;
				float len = length;
				bool ended = w == WrapMode.Once && ((m_Speed > 0f && t >= len) || (m_Speed < 0f && t <= 0f));
				if (ended)
				{
					m_Enabled = false;
					m_Fading = false;
					t = 0f;
				}
				m_Time = t;
			}
			m_Stamp = now;
			if (m_Fading)
			{
				float f = m_FadeLength <= 0f ? 1f : (now - m_FadeStart) / m_FadeLength;
				if (f >= 1f)
				{
					m_Fading = false;
					m_Weight = m_FadeTo;
					if (m_StopAfterFade)
					{
						m_Enabled = false;
						m_Time = 0f;
					}
				}
				else
				{
					m_Weight = Mathf.Lerp(m_FadeFrom, m_FadeTo, f);
				}
			}
		}

		WrapMode EffectiveWrapMode
		{
			get
			{
				WrapMode w = m_WrapMode;
				if (w == WrapMode.Default && !(m_Clip is null))
				{
					w = m_Clip.wrapMode;
				}
				return w == WrapMode.Default ? WrapMode.Once : w;
			}
		}

		internal void FadeTo(float target, float fadeLength, bool stopAfter)
		{
			Advance();
			m_FadeFrom = m_Weight;
			m_FadeTo = target;
			m_FadeStart = m_Set.Clock();
			m_FadeLength = fadeLength;
			m_StopAfterFade = stopAfter;
			m_Fading = true;
			Advance();
		}

		internal void StopAndRewind()
		{
			Advance();
			m_Enabled = false;
			m_Fading = false;
			m_Time = 0f;
			m_Weight = 0f;
		}

		internal void StartPlaying()
		{
			Advance();
			m_Enabled = true;
			m_Fading = false;
			m_Weight = 1f;
		}

		internal AnimationState CopyFor(Animation.StateSet set)
		{
			return new AnimationState(set, m_Clip, m_Name, m_WrapMode);
		}

		internal bool IsPlayingNow
		{
			get
			{
				Advance();
				return m_Enabled;
			}
		}

		public string name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}

		public AnimationClip clip
		{
			get { return m_Clip; }
		}

		internal void ReplaceClip(AnimationClip clip)
		{
			Advance();
			m_Clip = clip;
		}

		public bool enabled
		{
			get
			{
				Advance();
				return m_Enabled;
			}
			set
			{
				Advance();
				m_Enabled = value;
			}
		}

		public float time
		{
			get
			{
				Advance();
				return m_Time;
			}
			set
			{
				Advance();
				m_Time = value;
			}
		}

		public float normalizedTime
		{
			get
			{
				float len = length;
				return len > 0f ? time / len : 0f;
			}
			set { time = value * length; }
		}

		public float speed
		{
			get { return m_Speed; }
			set
			{
				Advance();
				m_Speed = value;
			}
		}

		public float weight
		{
			get
			{
				Advance();
				return m_Weight;
			}
			set
			{
				Advance();
				m_Fading = false;
				m_Weight = value;
			}
		}

		public float length
		{
			get { return m_Clip is null ? 0f : m_Clip.length; }
		}

		public int layer
		{
			get { return m_Layer; }
			set { m_Layer = value; }
		}

		public WrapMode wrapMode
		{
			get { return m_WrapMode; }
			set
			{
				Advance();
				m_WrapMode = value;
			}
		}

		public AnimationBlendMode blendMode
		{
			get { return m_BlendMode; }
			set { m_BlendMode = value; }
		}
	}

	public sealed class Animation : Behaviour, IEnumerable
	{
		// The running part of an Animation: its states and its clock (seconds of Time.time while the component is
		// enabled on an active object). Kept apart so that a copied component (Instantiate) sees the set is not its
		// own and starts a fresh one with the same clips, as a new instance in Unity does.
		internal sealed class StateSet
		{
			internal Animation m_Owner;
			internal List<AnimationState> m_States = new List<AnimationState>();
			float m_ClockBase;
			float m_ClockStamp;
			bool m_Running;

			internal float Clock()
			{
				return m_Running ? m_ClockBase + (Time.time - m_ClockStamp) : m_ClockBase;
			}

			internal void SetRunning(bool running)
			{
				if (running == m_Running)
				{
					return;
				}
				m_ClockBase = Clock();
				m_ClockStamp = Time.time;
				m_Running = running;
			}
		}

		// Held in a struct so Instantiate's copy of the component shares the original's set (rather than copying it
		// field by field) and then replaces it with a fresh one on first use.
		struct SetHolder
		{
			internal StateSet m_Value;
		}

		SetHolder m_Set;
		AnimationClip m_Clip;
		WrapMode m_WrapMode = WrapMode.Default;
		bool m_PlayAutomatically = true;

		Animation()
		{
			m_Set.m_Value = new StateSet();
			m_Set.m_Value.m_Owner = this;
		}

		StateSet Set
		{
			get
			{
				if (!ReferenceEquals(m_Set.m_Value.m_Owner, this))
				{
					StateSet fresh = new StateSet();
					fresh.m_Owner = this;
					foreach (AnimationState s in m_Set.m_Value.m_States)
					{
						fresh.m_States.Add(s.CopyFor(fresh));
					}
					fresh.SetRunning(isActiveAndEnabled);
					m_Set.m_Value = fresh;
				}
				return m_Set.m_Value;
			}
		}

		internal override void OnEnableInternal()
		{
			Set.SetRunning(true);
			if (m_PlayAutomatically && !(m_Clip is null))
			{
				Play();
			}
		}

		internal override void OnDisableInternal()
		{
			Set.SetRunning(false);
		}

		public AnimationClip clip
		{
			get { return m_Clip; }
			set { m_Clip = value; }
		}

		public bool playAutomatically
		{
			get { return m_PlayAutomatically; }
			set { m_PlayAutomatically = value; }
		}

		// Setting the wrap mode sets it on every state (and on states added later).
		public WrapMode wrapMode
		{
			get { return m_WrapMode; }
			set
			{
				m_WrapMode = value;
				foreach (AnimationState s in Set.m_States)
				{
					s.wrapMode = value;
				}
			}
		}

		public AnimationState this[string name]
		{
			get
			{
				foreach (AnimationState s in Set.m_States)
				{
					if (s.name == name)
					{
						return s;
					}
				}
				return null;
			}
		}

		public IEnumerator GetEnumerator()
		{
			return new List<AnimationState>(Set.m_States).GetEnumerator();
		}

		public bool isPlaying
		{
			get
			{
				foreach (AnimationState s in Set.m_States)
				{
					if (s.IsPlayingNow)
					{
						return true;
					}
				}
				return false;
			}
		}

		public bool IsPlaying(string name)
		{
			AnimationState s = this[name];
			return s != null && s.IsPlayingNow;
		}

		public int GetClipCount()
		{
			return Set.m_States.Count;
		}

		public AnimationClip GetClip(string name)
		{
			AnimationState s = this[name];
			return s == null ? null : s.clip;
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			if (clip is null)
			{
				Debug.LogError("Animation.AddClip: the clip is null.");
				return;
			}
			AnimationState existing = this[newName];
			if (existing != null)
			{
				existing.ReplaceClip(clip);
				return;
			}
			Set.m_States.Add(new AnimationState(Set, clip, newName, m_WrapMode));
		}

		public void RemoveClip(AnimationClip clip)
		{
			Set.m_States.RemoveAll(s => ReferenceEquals(s.clip, clip));
		}

		public void RemoveClip(string clipName)
		{
			Set.m_States.RemoveAll(s => s.name == clipName);
		}

		// The state of the default clip, added when it is not there yet.
		AnimationState DefaultState()
		{
			if (m_Clip is null)
			{
				return null;
			}
			AnimationState s = this[m_Clip.name];
			if (s == null)
			{
				foreach (AnimationState other in Set.m_States)
				{
					if (ReferenceEquals(other.clip, m_Clip))
					{
						return other;
					}
				}
				AddClip(m_Clip, m_Clip.name);
				s = this[m_Clip.name];
			}
			return s;
		}

		public bool Play()
		{
			return Play(PlayMode.StopSameLayer);
		}

		public bool Play(PlayMode mode)
		{
			AnimationState s = DefaultState();
			return s != null && PlayState(s, mode);
		}

		public bool Play(string animation)
		{
			return Play(animation, PlayMode.StopSameLayer);
		}

		public bool Play(string animation, PlayMode mode)
		{
			AnimationState s = this[animation];
			if (s == null)
			{
				Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
				return false;
			}
			return PlayState(s, mode);
		}

		public bool Play(string animation, AnimationPlayMode mode)
		{
			return Play(animation, PlayMode.StopSameLayer);
		}

		bool PlayState(AnimationState target, PlayMode mode)
		{
			foreach (AnimationState s in Set.m_States)
			{
				if (s != target && (mode == PlayMode.StopAll || s.layer == target.layer))
				{
					s.StopAndRewind();
				}
			}
			target.StartPlaying();
			return true;
		}

		public void CrossFade(string animation)
		{
			CrossFade(animation, 0.3f, PlayMode.StopSameLayer);
		}

		public void CrossFade(string animation, float fadeLength)
		{
			CrossFade(animation, fadeLength, PlayMode.StopSameLayer);
		}

		// The target fades in to full weight while the others (same layer, or all) fade out and then stop.
		public void CrossFade(string animation, float fadeLength, PlayMode mode)
		{
			AnimationState target = this[animation];
			if (target == null)
			{
				Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
				return;
			}
			foreach (AnimationState s in Set.m_States)
			{
				if (s != target && (mode == PlayMode.StopAll || s.layer == target.layer) && s.IsPlayingNow)
				{
					s.FadeTo(0f, fadeLength, true);
				}
			}
			if (!target.IsPlayingNow)
			{
				target.weight = 0f;
				target.enabled = true;
			}
			target.FadeTo(1f, fadeLength, false);
		}

		public void Stop()
		{
			foreach (AnimationState s in Set.m_States)
			{
				s.StopAndRewind();
			}
		}

		public void Stop(string name)
		{
			AnimationState s = this[name];
			if (s != null)
			{
				s.StopAndRewind();
			}
		}

		public void Rewind()
		{
			foreach (AnimationState s in Set.m_States)
			{
				s.time = 0f;
			}
		}

		public void Rewind(string name)
		{
			AnimationState s = this[name];
			if (s != null)
			{
				s.time = 0f;
			}
		}

		// Brings every state up to the current time (nothing is posed here).
		public void Sample()
		{
			foreach (AnimationState s in Set.m_States)
			{
				s.Advance();
			}
		}
	}
}
