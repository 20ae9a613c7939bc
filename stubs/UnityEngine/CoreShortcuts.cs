// Stand-in for the Unity engine: the old shortcut properties (renderer, collider, camera, ...) = GetComponent of that type.
using System;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Host")]
[assembly: InternalsVisibleTo("host")]
[assembly: InternalsVisibleTo("Game.Tests")]

namespace UnityEngine
{
	public partial class Component
	{
		public Renderer renderer
		{
			get { return m_GameObject.renderer; }
		}

		public Collider collider
		{
			get { return m_GameObject.collider; }
		}

		public Camera camera
		{
			get { return m_GameObject.camera; }
		}

		public Light light
		{
			get { return m_GameObject.light; }
		}

		public Animation animation
		{
			get { return m_GameObject.animation; }
		}

		public AudioSource audio
		{
			get { return m_GameObject.audio; }
		}

		public Rigidbody rigidbody
		{
			get { return m_GameObject.rigidbody; }
		}

		public ParticleEmitter particleEmitter
		{
			get { return m_GameObject.particleEmitter; }
		}

		public ParticleSystem particleSystem
		{
			get { return m_GameObject.particleSystem; }
		}
	}

	public sealed partial class GameObject
	{
		public Renderer renderer
		{
			get { return GetComponent<Renderer>(); }
		}

		public Collider collider
		{
			get { return GetComponent<Collider>(); }
		}

		public Camera camera
		{
			get { return GetComponent<Camera>(); }
		}

		public Light light
		{
			get { return GetComponent<Light>(); }
		}

		public Animation animation
		{
			get { return GetComponent<Animation>(); }
		}

		public AudioSource audio
		{
			get { return GetComponent<AudioSource>(); }
		}

		public Rigidbody rigidbody
		{
			get { return GetComponent<Rigidbody>(); }
		}

		public ParticleEmitter particleEmitter
		{
			get { return GetComponent<ParticleEmitter>(); }
		}

		public ParticleSystem particleSystem
		{
			get { return GetComponent<ParticleSystem>(); }
		}
	}
}
