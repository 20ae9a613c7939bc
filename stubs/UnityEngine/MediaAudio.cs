// Stand-in for the Unity engine: audio sources, clips, listeners and filters (playback position kept, no sound made).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		float m_Length = 1f;
		int m_Frequency = 44100;

		// A placeholder sound: one second long.
		AudioClip()
		{
		}

		public float length
		{
			get { return m_Length; }
			internal set { m_Length = Mathf.Max(0f, value); }
		}

		internal int frequency
		{
			get { return m_Frequency; }
			set { m_Frequency = Math.Max(1, value); }
		}
	}

	// Plays its clip in real time (Time.realtimeSinceStartup, which timeScale does not touch) at its pitch:
	// isPlaying stays true until the clip's length has gone by, or for ever when looping.
	public sealed class AudioSource : Behaviour
	{
		AudioClip m_Clip;
		float m_Volume = 1f;
		float m_Pitch = 1f;
		bool m_Loop;
		bool m_PlayOnAwake = true;
		bool m_Playing;
		bool m_Paused;
		// Position in the clip (seconds) at the moment m_Stamp of the real-time clock.
		float m_Position;
		float m_Stamp;
		int m_OneShots;
		AudioClip m_LastOneShot;

		AudioSource()
		{
		}

		internal override void OnEnableInternal()
		{
			if (m_PlayOnAwake && !(m_Clip is null))
			{
				Play();
			}
		}

		internal override void OnDisableInternal()
		{
			Stop();
		}

		static float Now
		{
			get { return Time.realtimeSinceStartup; }
		}

		void Advance()
		{
			float now = Now;
			if (m_Playing && !m_Paused)
			{
				float len = m_Clip is null ? 0f : m_Clip.length;
				float pos = m_Position + (now - m_Stamp) * Mathf.Abs(m_Pitch);
				if (m_Loop)
				{
					m_Position = len > 0f ? pos % len : 0f;
				}
				else if (pos >= len)
				{
					m_Playing = false;
					m_Position = 0f;
				}
				else
				{
					m_Position = pos;
				}
			}
			m_Stamp = now;
		}

		public AudioClip clip
		{
			get { return m_Clip; }
			set
			{
				Advance();
				if (!ReferenceEquals(m_Clip, value))
				{
					m_Playing = false;
					m_Paused = false;
					m_Position = 0f;
				}
				m_Clip = value;
			}
		}

		public float volume
		{
			get { return m_Volume; }
			set { m_Volume = Mathf.Clamp01(value); }
		}

		public float pitch
		{
			get { return m_Pitch; }
			set
			{
				Advance();
				m_Pitch = value;
			}
		}

		public bool loop
		{
			get { return m_Loop; }
			set
			{
				Advance();
				m_Loop = value;
			}
		}

		public bool playOnAwake
		{
			get { return m_PlayOnAwake; }
			set { m_PlayOnAwake = value; }
		}

		public bool isPlaying
		{
			get
			{
				Advance();
				return m_Playing && !m_Paused;
			}
		}

		public float time
		{
			get
			{
				Advance();
				return m_Position;
			}
			set
			{
				Advance();
				float len = m_Clip is null ? 0f : m_Clip.length;
				m_Position = Mathf.Clamp(value, 0f, len);
			}
		}

		public int timeSamples
		{
			get { return m_Clip is null ? 0 : (int)(time * m_Clip.frequency); }
			set
			{
				if (!(m_Clip is null))
				{
					time = (float)value / m_Clip.frequency;
				}
			}
		}

		// Starts the clip (from the paused position after Pause, from the start otherwise).
		public void Play()
		{
			Advance();
			if (m_Clip is null)
			{
				return;
			}
			if (!m_Paused)
			{
				m_Position = 0f;
			}
			m_Paused = false;
			m_Playing = true;
		}

		public void Stop()
		{
			Advance();
			m_Playing = false;
			m_Paused = false;
			m_Position = 0f;
		}

		public void Pause()
		{
			Advance();
			if (m_Playing)
			{
				m_Paused = true;
			}
		}

		// A fire-and-forget sound mixed over the source's own playback (it does not change isPlaying).
		public void PlayOneShot(AudioClip clip)
		{
			PlayOneShot(clip, 1f);
		}

		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (clip is null)
			{
				return;
			}
			m_OneShots++;
			m_LastOneShot = clip;
		}

		// How many one-shot sounds were started, and the last (for the host and tests).
		internal int OneShotCount
		{
			get { return m_OneShots; }
		}

		internal AudioClip LastOneShot
		{
			get { return m_LastOneShot; }
		}
	}

	public sealed class AudioListener : Behaviour
	{
	}

	public sealed class AudioLowPassFilter : Behaviour
	{
		float m_CutoffFrequency = 5000f;

		public float cutoffFrequency
		{
			get { return m_CutoffFrequency; }
			set { m_CutoffFrequency = Mathf.Clamp(value, 10f, 22000f); }
		}
	}
}
