// Stand-in for the Unity engine: particle systems and the legacy emitter/animator (particles counted and moved, nothing drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	// The particles of one emitter, simulated when read: each lives its lifetime, moving at its velocity.
	// Time runs with Time.time while the emitter's object is active.
	internal sealed class ParticleSim
	{
		internal sealed class Item
		{
			internal Vector3 position;
			internal Vector3 velocity;
			internal float remaining;
			internal float lifetime;
			internal float size;
			internal Color color;
		}

		internal Component m_Owner;
		internal readonly List<Item> m_Items = new List<Item>();
		float m_Clock;
		float m_Stamp;
		bool m_Running;
		// Fraction of a particle carried between emission steps.
		float m_EmitCarry;

		internal ParticleSim(Component owner)
		{
			m_Owner = owner;
			m_Stamp = Time.time;
		}

		// The emitter's own clock: seconds of game time while its object was active.
		internal float Clock()
		{
			float now = Time.time;
			if (m_Running)
			{
				m_Clock += now - m_Stamp;
			}
			m_Stamp = now;
			GameObject go = m_Owner.gameObject;
			m_Running = !(go is null) && go.activeInHierarchy;
			return m_Clock;
		}

		// Ages and moves the particles by dt seconds and adds those emitted at `rate` per second meanwhile
		// (born evenly over the step, so each has already aged a little).
		internal void Step(float dt, float rate, float lifetime, float size, Color color, Vector3 origin, Vector3 velocity, int max)
		{
			if (dt <= 0f)
			{
				return;
			}
			for (int i = m_Items.Count - 1; i >= 0; i--)
			{
				Item p = m_Items[i];
				p.remaining -= dt;
				if (p.remaining <= 0f)
				{
					m_Items.RemoveAt(i);
					continue;
				}
				p.position += p.velocity * dt;
			}
			if (rate <= 0f)
			{
				m_EmitCarry = 0f;
				return;
			}
			// Births fall where the running emission count passes a whole number.
			float carried = m_EmitCarry;
			float exact = carried + rate * dt;
			int count = (int)exact;
			m_EmitCarry = exact - count;
			for (int k = 0; k < count && m_Items.Count < max; k++)
			{
				float born = (k + 1 - carried) / rate;
				float age = Mathf.Max(0f, dt - born);
				if (age >= lifetime)
				{
					continue;
				}
				Add(origin + velocity * age, velocity, lifetime - age, lifetime, size, color);
			}
		}

		internal void Add(Vector3 position, Vector3 velocity, float remaining, float lifetime, float size, Color color)
		{
			Item p = new Item();
			p.position = position;
			p.velocity = velocity;
			p.remaining = remaining;
			p.lifetime = lifetime;
			p.size = size;
			p.color = color;
			m_Items.Add(p);
		}

		internal void ResetCarry()
		{
			m_EmitCarry = 0f;
		}
	}

	public sealed class ParticleSystem : Component
	{
		public struct Particle
		{
			Vector3 m_Position;
			Vector3 m_Velocity;
			float m_Lifetime;
			float m_StartLifetime;
			float m_Size;
			Color32 m_Color;

			public Vector3 position
			{
				get { return m_Position; }
				set { m_Position = value; }
			}

			public Vector3 velocity
			{
				get { return m_Velocity; }
				set { m_Velocity = value; }
			}

			// Remaining lifetime in seconds.
			public float lifetime
			{
				get { return m_Lifetime; }
				set { m_Lifetime = value; }
			}

			public float startLifetime
			{
				get { return m_StartLifetime; }
				set { m_StartLifetime = value; }
			}

			public float size
			{
				get { return m_Size; }
				set { m_Size = value; }
			}

			public Color32 color
			{
				get { return m_Color; }
				set { m_Color = value; }
			}
		}

		// Runtime state: the particles, whether it plays and since when. Held in a struct so Instantiate's copy
		// shares the original's state until its first use, when it starts its own (a new instance is not playing).
		sealed class Runtime
		{
			internal ParticleSim m_Sim;
			internal bool m_Awoken;
			internal bool m_Playing;
			// Clock value when Play started, and the clock value up to which emission has been simulated.
			internal float m_PlayStart;
			internal float m_SimulatedTo;
		}

		struct RuntimeHolder
		{
			internal Runtime m_Value;
		}

		RuntimeHolder m_Runtime;
		float m_Duration = 5f;
		bool m_Loop = true;
		bool m_PlayOnAwake = true;
		bool m_EnableEmission = true;
		float m_EmissionRate = 10f;
		float m_StartLifetime = 5f;
		float m_StartSpeed = 5f;
		float m_StartSize = 1f;
		Color m_StartColor = Color.white;
		int m_MaxParticles = 1000;

		ParticleSystem()
		{
		}

		Runtime State
		{
			get
			{
				Runtime r = m_Runtime.m_Value;
				if (r == null || !ReferenceEquals(r.m_Sim.m_Owner, this))
				{
					r = new Runtime();
					r.m_Sim = new ParticleSim(this);
					m_Runtime.m_Value = r;
				}
				return r;
			}
		}

		// Plays on its first activation when playOnAwake is set.
		internal override void RefreshState()
		{
			Runtime r = State;
			if (!r.m_Awoken && !m_Destroyed && !(m_GameObject is null) && m_GameObject.IsRunning && m_GameObject.activeInHierarchy)
			{
				r.m_Awoken = true;
				if (m_PlayOnAwake)
				{
					Play(false);
				}
			}
			Simulate();
		}

		// Brings the particles up to the current time.
		void Simulate()
		{
			Runtime r = State;
			float now = r.m_Sim.Clock();
			float from = r.m_SimulatedTo;
			if (now <= from)
			{
				r.m_SimulatedTo = now;
				return;
			}
			float emitEnd = now;
			bool emitting = r.m_Playing && m_EnableEmission;
			if (r.m_Playing && !m_Loop)
			{
				float end = r.m_PlayStart + m_Duration;
				if (end < emitEnd)
				{
					emitEnd = end;
				}
			}
			Transform t = transform;
			Vector3 origin = t is null ? Vector3.zero : t.position;
			Vector3 velocity = (t is null ? Vector3.forward : t.forward) * m_StartSpeed;
			if (emitting && emitEnd > from)
			{
				// Only births within one lifetime of the end can still be alive.
				float start = Mathf.Max(from, emitEnd - m_StartLifetime);
				if (start > from)
				{
					r.m_Sim.Step(start - from, 0f, m_StartLifetime, m_StartSize, m_StartColor, origin, velocity, m_MaxParticles);
				}
				r.m_Sim.Step(emitEnd - start, m_EmissionRate, m_StartLifetime, m_StartSize, m_StartColor, origin, velocity, m_MaxParticles);
				if (now > emitEnd)
				{
					r.m_Sim.Step(now - emitEnd, 0f, m_StartLifetime, m_StartSize, m_StartColor, origin, velocity, m_MaxParticles);
				}
			}
			else
			{
				r.m_Sim.Step(now - from, 0f, m_StartLifetime, m_StartSize, m_StartColor, origin, velocity, m_MaxParticles);
			}
			r.m_SimulatedTo = now;
			// A system that does not loop stops when its duration is over and its last particle has died.
			if (r.m_Playing && !m_Loop && now >= r.m_PlayStart + m_Duration && r.m_Sim.m_Items.Count == 0)
			{
				r.m_Playing = false;
			}
		}

		public float duration
		{
			get { return m_Duration; }
			internal set { m_Duration = Mathf.Max(0.05f, value); }
		}

		public bool loop
		{
			get { return m_Loop; }
			set
			{
				Simulate();
				m_Loop = value;
			}
		}

		public bool playOnAwake
		{
			get { return m_PlayOnAwake; }
			set { m_PlayOnAwake = value; }
		}

		public bool enableEmission
		{
			get { return m_EnableEmission; }
			set
			{
				Simulate();
				m_EnableEmission = value;
			}
		}

		public float emissionRate
		{
			get { return m_EmissionRate; }
			set
			{
				Simulate();
				m_EmissionRate = Mathf.Max(0f, value);
			}
		}

		public float startLifetime
		{
			get { return m_StartLifetime; }
			set
			{
				Simulate();
				m_StartLifetime = value;
			}
		}

		public float startSpeed
		{
			get { return m_StartSpeed; }
			set
			{
				Simulate();
				m_StartSpeed = value;
			}
		}

		public float startSize
		{
			get { return m_StartSize; }
			set
			{
				Simulate();
				m_StartSize = value;
			}
		}

		public Color startColor
		{
			get { return m_StartColor; }
			set
			{
				Simulate();
				m_StartColor = value;
			}
		}

		public int maxParticles
		{
			get { return m_MaxParticles; }
			set { m_MaxParticles = Math.Max(0, value); }
		}

		public bool isPlaying
		{
			get
			{
				Simulate();
				return State.m_Playing;
			}
		}

		public int particleCount
		{
			get
			{
				Simulate();
				return State.m_Sim.m_Items.Count;
			}
		}

		// The particle systems this call reaches: this one, and with children those of active objects below it.
		List<ParticleSystem> Targets(bool withChildren)
		{
			List<ParticleSystem> list = new List<ParticleSystem>();
			list.Add(this);
			if (withChildren && !(m_GameObject is null))
			{
				foreach (ParticleSystem ps in m_GameObject.GetComponentsInChildren<ParticleSystem>())
				{
					if (!ReferenceEquals(ps, this))
					{
						list.Add(ps);
					}
				}
			}
			return list;
		}

		public void Play()
		{
			Play(true);
		}

		public void Play(bool withChildren)
		{
			foreach (ParticleSystem ps in Targets(withChildren))
			{
				ps.PlayOne();
			}
		}

		void PlayOne()
		{
			Simulate();
			Runtime r = State;
			r.m_Awoken = true;
			if (r.m_Playing)
			{
				return;
			}
			r.m_Playing = true;
			r.m_PlayStart = r.m_Sim.Clock();
			r.m_SimulatedTo = r.m_PlayStart;
			r.m_Sim.ResetCarry();
		}

		public void Stop()
		{
			Stop(true);
		}

		// Emission stops; the particles already out live on.
		public void Stop(bool withChildren)
		{
			foreach (ParticleSystem ps in Targets(withChildren))
			{
				ps.Simulate();
				ps.State.m_Playing = false;
				ps.State.m_Awoken = true;
			}
		}

		public void Clear()
		{
			Clear(true);
		}

		public void Clear(bool withChildren)
		{
			foreach (ParticleSystem ps in Targets(withChildren))
			{
				ps.Simulate();
				ps.State.m_Sim.m_Items.Clear();
			}
		}

		// Emits count particles now, playing or not.
		public void Emit(int count)
		{
			Simulate();
			Runtime r = State;
			Transform t = transform;
			Vector3 origin = t is null ? Vector3.zero : t.position;
			Vector3 velocity = (t is null ? Vector3.forward : t.forward) * m_StartSpeed;
			for (int i = 0; i < count && r.m_Sim.m_Items.Count < m_MaxParticles; i++)
			{
				r.m_Sim.Add(origin, velocity, m_StartLifetime, m_StartLifetime, m_StartSize, m_StartColor);
			}
		}

		public int GetParticles(Particle[] particles)
		{
			Simulate();
			List<ParticleSim.Item> items = State.m_Sim.m_Items;
			int n = particles == null ? 0 : Math.Min(particles.Length, items.Count);
			for (int i = 0; i < n; i++)
			{
				ParticleSim.Item p = items[i];
				Particle q = new Particle();
				q.position = p.position;
				q.velocity = p.velocity;
				q.lifetime = p.remaining;
				q.startLifetime = p.lifetime;
				q.size = p.size;
				q.color = p.color;
				particles[i] = q;
			}
			return n;
		}

		// Replaces the live particles with the first `size` given (those without lifetime left are dropped).
		public void SetParticles(Particle[] particles, int size)
		{
			Simulate();
			ParticleSim sim = State.m_Sim;
			sim.m_Items.Clear();
			int n = particles == null ? 0 : Math.Min(size, particles.Length);
			for (int i = 0; i < n && sim.m_Items.Count < m_MaxParticles; i++)
			{
				Particle q = particles[i];
				if (q.lifetime <= 0f)
				{
					continue;
				}
				sim.Add(q.position, q.velocity, q.lifetime, q.startLifetime, q.size, q.color);
			}
		}
	}

	// The legacy emitter: while `emit` is on it emits (minEmission+maxEmission)/2 particles a second, each living
	// (minEnergy+maxEnergy)/2 seconds; Emit() sends out a burst.
	public class ParticleEmitter : Component
	{
		sealed class SimHolderBox
		{
			internal ParticleSim m_Sim;
			internal float m_SimulatedTo;
		}

		struct SimHolder
		{
			internal SimHolderBox m_Value;
		}

		SimHolder m_Runtime;
		bool m_Enabled = true;
		bool m_Emit = true;
		float m_MinEmission = 50f;
		float m_MaxEmission = 50f;
		float m_MinEnergy = 3f;
		float m_MaxEnergy = 3f;
		float m_MinSize = 0.1f;
		float m_MaxSize = 0.1f;
		Vector3 m_WorldVelocity = Vector3.zero;
		Vector3 m_LocalVelocity = Vector3.zero;
		int m_MaxParticles = 16000;

		internal ParticleEmitter()
		{
		}

		SimHolderBox State
		{
			get
			{
				SimHolderBox b = m_Runtime.m_Value;
				if (b == null || !ReferenceEquals(b.m_Sim.m_Owner, this))
				{
					b = new SimHolderBox();
					b.m_Sim = new ParticleSim(this);
					b.m_SimulatedTo = b.m_Sim.Clock();
					m_Runtime.m_Value = b;
				}
				return b;
			}
		}

		internal override void RefreshState()
		{
			Advance();
		}

		float Energy
		{
			get { return (m_MinEnergy + m_MaxEnergy) * 0.5f; }
		}

		float Size
		{
			get { return (m_MinSize + m_MaxSize) * 0.5f; }
		}

		Vector3 Velocity
		{
			get
			{
				Transform t = transform;
				return m_WorldVelocity + (t is null ? m_LocalVelocity : t.TransformDirection(m_LocalVelocity));
			}
		}

		Vector3 Origin
		{
			get
			{
				Transform t = transform;
				return t is null ? Vector3.zero : t.position;
			}
		}

		void Advance()
		{
			SimHolderBox b = State;
			float now = b.m_Sim.Clock();
			Run(b, now - b.m_SimulatedTo);
			b.m_SimulatedTo = now;
		}

		void Run(SimHolderBox b, float dt)
		{
			if (dt <= 0f)
			{
				return;
			}
			float rate = m_Enabled && m_Emit ? (m_MinEmission + m_MaxEmission) * 0.5f : 0f;
			float life = Energy;
			if (rate > 0f && dt > life)
			{
				b.m_Sim.Step(dt - life, 0f, life, Size, Color.white, Origin, Velocity, m_MaxParticles);
				dt = life;
			}
			b.m_Sim.Step(dt, rate, life, Size, Color.white, Origin, Velocity, m_MaxParticles);
		}

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				Advance();
				m_Enabled = value;
			}
		}

		public bool emit
		{
			get { return m_Emit; }
			set
			{
				Advance();
				m_Emit = value;
			}
		}

		public float minEmission
		{
			get { return m_MinEmission; }
			set
			{
				Advance();
				m_MinEmission = value;
			}
		}

		public float maxEmission
		{
			get { return m_MaxEmission; }
			set
			{
				Advance();
				m_MaxEmission = value;
			}
		}

		public float minEnergy
		{
			get { return m_MinEnergy; }
			set { m_MinEnergy = value; }
		}

		public float maxEnergy
		{
			get { return m_MaxEnergy; }
			set { m_MaxEnergy = value; }
		}

		public int particleCount
		{
			get
			{
				Advance();
				return State.m_Sim.m_Items.Count;
			}
		}

		// A burst of between minEmission and maxEmission particles (their middle).
		public void Emit()
		{
			Emit(Mathf.RoundToInt((m_MinEmission + m_MaxEmission) * 0.5f));
		}

		public void Emit(int count)
		{
			Advance();
			ParticleSim sim = State.m_Sim;
			float life = Energy;
			for (int i = 0; i < count && sim.m_Items.Count < m_MaxParticles; i++)
			{
				sim.Add(Origin, Velocity, life, life, Size, Color.white);
			}
		}

		public void ClearParticles()
		{
			Advance();
			State.m_Sim.m_Items.Clear();
		}

		// Runs the emitter forward by t seconds at once.
		public void Simulate(float deltaTime)
		{
			Advance();
			Run(State, deltaTime);
		}
	}

	public class ParticleAnimator : Component
	{
		bool m_DoesAnimateColor = true;
		Color[] m_ColorAnimation = new Color[]
		{
			new Color(1f, 1f, 1f, 0f), new Color(1f, 1f, 1f, 1f), new Color(1f, 1f, 1f, 1f), new Color(1f, 1f, 1f, 1f), new Color(1f, 1f, 1f, 0f)
		};

		public bool doesAnimateColor
		{
			get { return m_DoesAnimateColor; }
			set { m_DoesAnimateColor = value; }
		}

		public Color[] colorAnimation
		{
			get { return (Color[])m_ColorAnimation.Clone(); }
			set
			{
				if (value == null || value.Length != 5)
				{
					Debug.LogError("ParticleAnimator.colorAnimation needs exactly 5 colors.");
					return;
				}
				m_ColorAnimation = (Color[])value.Clone();
			}
		}
	}
}
