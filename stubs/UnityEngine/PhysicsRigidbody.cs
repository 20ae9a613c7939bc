// Stand-in for the Unity engine: Rigidbody, moved by its velocity each physics step.
using System;

namespace UnityEngine
{
	public enum ForceMode
	{
		Force = 0,
		Impulse = 1,
		VelocityChange = 2,
		Acceleration = 5
	}

	[Flags]
	public enum RigidbodyConstraints
	{
		None = 0,
		FreezePositionX = 2,
		FreezePositionY = 4,
		FreezePositionZ = 8,
		FreezeRotationX = 16,
		FreezeRotationY = 32,
		FreezeRotationZ = 64,
		FreezePosition = 14,
		FreezeRotation = 112,
		FreezeAll = 126
	}

	public class Rigidbody : Component
	{
		Vector3 m_Velocity;
		Vector3 m_AngularVelocity;
		// Velocity changes gathered since the last step: continuous ones (per second) and instant ones.
		Vector3 m_Acceleration;
		Vector3 m_DeltaVelocity;
		Vector3 m_AngularAcceleration;
		Vector3 m_DeltaAngularVelocity;
		bool m_Sleeping;
		bool m_HasMoveTarget;
		Vector3 m_MoveTarget;
		bool m_HasRotateTarget;
		Quaternion m_RotateTarget;

		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
		public float mass { get; set; } = 1f;
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;
		public bool detectCollisions { get; set; } = true;
		public float maxAngularVelocity { get; set; } = 7f;
		public RigidbodyConstraints constraints { get; set; }

		public bool freezeRotation
		{
			get { return (constraints & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation; }
			set
			{
				if (value)
				{
					constraints |= RigidbodyConstraints.FreezeRotation;
				}
				else
				{
					constraints &= ~RigidbodyConstraints.FreezeRotation;
				}
			}
		}

		public Vector3 velocity
		{
			get { return m_Velocity; }
			set
			{
				m_Velocity = value;
				m_Sleeping = false;
			}
		}

		public Vector3 angularVelocity
		{
			get { return m_AngularVelocity; }
			set
			{
				m_AngularVelocity = value;
				m_Sleeping = false;
			}
		}

		public Vector3 position
		{
			get { return transform.position; }
			set { transform.position = value; }
		}

		public Quaternion rotation
		{
			get { return transform.rotation; }
			set { transform.rotation = value; }
		}

		/// <summary>
		/// This is the transform's position in this stub, with no centre-of-mass offset, unlike
		/// Unity.
		/// </summary>
		public Vector3 worldCenterOfMass
		{
			get { return transform.position; }
		}

		public void MovePosition(Vector3 position)
		{
			m_HasMoveTarget = true;
			m_MoveTarget = position;
		}

		public void MoveRotation(Quaternion rot)
		{
			m_HasRotateTarget = true;
			m_RotateTarget = rot;
		}

		float SafeMass
		{
			get { return mass > 1e-7f ? mass : 1e-7f; }
		}

		public void AddForce(Vector3 force)
		{
			AddForce(force, ForceMode.Force);
		}

		public void AddForce(float x, float y, float z)
		{
			AddForce(new Vector3(x, y, z), ForceMode.Force);
		}

		public void AddForce(float x, float y, float z, ForceMode mode)
		{
			AddForce(new Vector3(x, y, z), mode);
		}

		public void AddForce(Vector3 force, ForceMode mode)
		{
			if (isKinematic)
			{
				return;
			}
			m_Sleeping = false;
			switch (mode)
			{
				case ForceMode.Force:
					m_Acceleration += force / SafeMass;
					break;
				case ForceMode.Acceleration:
					m_Acceleration += force;
					break;
				case ForceMode.Impulse:
					m_DeltaVelocity += force / SafeMass;
					break;
				default:
					m_DeltaVelocity += force;
					break;
			}
		}

		public void AddRelativeForce(Vector3 force)
		{
			AddForce(transform.rotation * force, ForceMode.Force);
		}

		public void AddRelativeForce(Vector3 force, ForceMode mode)
		{
			AddForce(transform.rotation * force, mode);
		}

		// Torques act as on a unit-inertia body.
		public void AddTorque(Vector3 torque)
		{
			AddTorque(torque, ForceMode.Force);
		}

		public void AddTorque(Vector3 torque, ForceMode mode)
		{
			if (isKinematic)
			{
				return;
			}
			m_Sleeping = false;
			switch (mode)
			{
				case ForceMode.Force:
					m_AngularAcceleration += torque / SafeMass;
					break;
				case ForceMode.Acceleration:
					m_AngularAcceleration += torque;
					break;
				case ForceMode.Impulse:
					m_DeltaAngularVelocity += torque / SafeMass;
					break;
				default:
					m_DeltaAngularVelocity += torque;
					break;
			}
		}

		public void AddRelativeTorque(Vector3 torque)
		{
			AddTorque(transform.rotation * torque, ForceMode.Force);
		}

		public void AddRelativeTorque(Vector3 torque, ForceMode mode)
		{
			AddTorque(transform.rotation * torque, mode);
		}

		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
		{
			AddExplosionForce(explosionForce, explosionPosition, explosionRadius, 0f, ForceMode.Force);
		}

		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier)
		{
			AddExplosionForce(explosionForce, explosionPosition, explosionRadius, upwardsModifier, ForceMode.Force);
		}

		// Falls off linearly with distance; nothing beyond the radius (radius 0 = no limit).
		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier, ForceMode mode)
		{
			Vector3 center = explosionPosition - Vector3.up * upwardsModifier;
			Vector3 d = transform.position - center;
			float dist = d.magnitude;
			if (explosionRadius > 0f && dist > explosionRadius)
			{
				return;
			}
			float scale = explosionRadius > 0f ? 1f - dist / explosionRadius : 1f;
			Vector3 dir = dist > 1e-6f ? d / dist : Vector3.up;
			AddForce(dir * explosionForce * scale, mode);
		}

		public void Sleep()
		{
			m_Sleeping = true;
			m_Velocity = Vector3.zero;
			m_AngularVelocity = Vector3.zero;
		}

		public void WakeUp()
		{
			m_Sleeping = false;
		}

		public bool IsSleeping()
		{
			return m_Sleeping;
		}

		internal bool IsLive
		{
			get { return !m_Destroyed && !(m_GameObject is null) && m_GameObject.IsRunning && m_GameObject.activeInHierarchy; }
		}

		// One physics step: gravity, gathered forces, drag, then the transform follows the velocities.
		internal void Integrate(float dt, Vector3 gravity)
		{
			Transform t = transform;
			if (isKinematic)
			{
				if (m_HasMoveTarget)
				{
					t.position = m_MoveTarget;
				}
				if (m_HasRotateTarget)
				{
					t.rotation = m_RotateTarget;
				}
				ClearGathered();
				return;
			}
			if (m_HasMoveTarget)
			{
				t.position = m_MoveTarget;
			}
			if (m_HasRotateTarget)
			{
				t.rotation = m_RotateTarget;
			}
			if (m_Sleeping && m_Acceleration == Vector3.zero && m_DeltaVelocity == Vector3.zero)
			{
				ClearGathered();
				return;
			}
			Vector3 v = m_Velocity + m_DeltaVelocity + m_Acceleration * dt;
			if (useGravity)
			{
				v += gravity * dt;
			}
			v *= Math.Max(0f, 1f - drag * dt);
			Vector3 w = m_AngularVelocity + m_DeltaAngularVelocity + m_AngularAcceleration * dt;
			w *= Math.Max(0f, 1f - angularDrag * dt);
			if (w.magnitude > maxAngularVelocity)
			{
				w = w.normalized * maxAngularVelocity;
			}
			RigidbodyConstraints c = constraints;
			if ((c & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
			if ((c & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
			if ((c & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;
			if ((c & RigidbodyConstraints.FreezeRotationX) != 0) w.x = 0f;
			if ((c & RigidbodyConstraints.FreezeRotationY) != 0) w.y = 0f;
			if ((c & RigidbodyConstraints.FreezeRotationZ) != 0) w.z = 0f;
			m_Velocity = v;
			m_AngularVelocity = w;
			ClearGathered();
			if (v != Vector3.zero)
			{
				t.position = t.position + v * dt;
			}
			float angle = w.magnitude * dt;
			if (angle > 1e-7f)
			{
				t.rotation = Quaternion.AngleAxis(angle * Mathf.Rad2Deg, w.normalized) * t.rotation;
			}
		}

		void ClearGathered()
		{
			m_Acceleration = Vector3.zero;
			m_DeltaVelocity = Vector3.zero;
			m_AngularAcceleration = Vector3.zero;
			m_DeltaAngularVelocity = Vector3.zero;
			m_HasMoveTarget = false;
			m_HasRotateTarget = false;
		}

		// Contact response: moves out of another volume and drops the velocity into it.
		internal void ResolveContact(Vector3 normal, float depth, float share)
		{
			if (depth > 0f)
			{
				transform.position = transform.position + normal * (depth * share);
			}
			float into = Vector3.Dot(m_Velocity, normal);
			if (into < 0f)
			{
				m_Velocity -= normal * into;
			}
		}
	}
}
