// Stand-in for the Unity engine: Transform hierarchy (local/world position, rotation, scale and their math).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space
	{
		World = 0,
		Self = 1
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform m_Parent;
		internal List<Transform> m_Children = new List<Transform>();
		Vector3 m_LocalPosition = Vector3.zero;
		Quaternion m_LocalRotation = Quaternion.identity;
		Vector3 m_LocalScale = Vector3.one;

		internal Transform()
		{
		}

		// ---- local values ----

		public Vector3 localPosition
		{
			get { return m_LocalPosition; }
			set { m_LocalPosition = value; hasChanged = true; }
		}

		public Quaternion localRotation
		{
			get { return m_LocalRotation; }
			set { m_LocalRotation = Normalized(value); hasChanged = true; }
		}

		public Vector3 localScale
		{
			get { return m_LocalScale; }
			set { m_LocalScale = value; hasChanged = true; }
		}

		public Vector3 localEulerAngles
		{
			get { return m_LocalRotation.eulerAngles; }
			set { localRotation = Quaternion.Euler(value); }
		}

		public bool hasChanged { get; set; }

		static Quaternion Normalized(Quaternion q)
		{
			float mag = Mathf.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
			if (mag < 1e-12f)
			{
				return Quaternion.identity;
			}
			if (Mathf.Abs(mag - 1f) < 1e-6f)
			{
				return q;
			}
			return new Quaternion(q.x / mag, q.y / mag, q.z / mag, q.w / mag);
		}

		// ---- world values ----

		public Vector3 position
		{
			get { return m_Parent is null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
			set { localPosition = m_Parent is null ? value : m_Parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return m_Parent is null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
			set { localRotation = m_Parent is null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 lossyScale
		{
			get
			{
				if (m_Parent is null)
				{
					return m_LocalScale;
				}
				// This multiplies the scales axis by axis and ignores rotation. Unity reads
				// lossyScale off the world matrix, so the two differ when a rotated child sits
				// under an unevenly scaled parent.
				return Vector3.Scale(m_Parent.lossyScale, m_LocalScale);
			}
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
			set { rotation = Quaternion.LookRotation(value); }
		}

		public Vector3 right
		{
			get { return rotation * Vector3.right; }
			set { rotation = Quaternion.FromToRotation(Vector3.right, value); }
		}

		public Vector3 up
		{
			get { return rotation * Vector3.up; }
			set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
				return m_Parent is null ? local : m_Parent.localToWorldMatrix * local;
			}
		}

		public Matrix4x4 worldToLocalMatrix
		{
			get { return Matrix4x4.Inverse(localToWorldMatrix); }
		}

		// ---- conversions ----

		public Vector3 TransformPoint(Vector3 position)
		{
			Vector3 v = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, position);
			return m_Parent is null ? v : m_Parent.TransformPoint(v);
		}

		public Vector3 TransformPoint(float x, float y, float z)
		{
			return TransformPoint(new Vector3(x, y, z));
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			Vector3 local = m_Parent is null ? position : m_Parent.InverseTransformPoint(position);
			Vector3 v = Quaternion.Inverse(m_LocalRotation) * (local - m_LocalPosition);
			return DivideScale(v, m_LocalScale);
		}

		public Vector3 InverseTransformPoint(float x, float y, float z)
		{
			return InverseTransformPoint(new Vector3(x, y, z));
		}

		public Vector3 TransformDirection(Vector3 direction)
		{
			return rotation * direction;
		}

		public Vector3 TransformDirection(float x, float y, float z)
		{
			return TransformDirection(new Vector3(x, y, z));
		}

		public Vector3 InverseTransformDirection(Vector3 direction)
		{
			return Quaternion.Inverse(rotation) * direction;
		}

		public Vector3 InverseTransformDirection(float x, float y, float z)
		{
			return InverseTransformDirection(new Vector3(x, y, z));
		}

		public Vector3 TransformVector(Vector3 vector)
		{
			Vector3 v = m_LocalRotation * Vector3.Scale(m_LocalScale, vector);
			return m_Parent is null ? v : m_Parent.TransformVector(v);
		}

		public Vector3 InverseTransformVector(Vector3 vector)
		{
			Vector3 local = m_Parent is null ? vector : m_Parent.InverseTransformVector(vector);
			return DivideScale(Quaternion.Inverse(m_LocalRotation) * local, m_LocalScale);
		}

		static Vector3 DivideScale(Vector3 v, Vector3 s)
		{
			return new Vector3(s.x != 0f ? v.x / s.x : 0f, s.y != 0f ? v.y / s.y : 0f, s.z != 0f ? v.z / s.z : 0f);
		}

		// ---- moving and turning ----

		public void Translate(Vector3 translation)
		{
			Translate(translation, Space.Self);
		}

		public void Translate(Vector3 translation, Space relativeTo)
		{
			if (relativeTo == Space.World)
			{
				position = position + translation;
			}
			else
			{
				position = position + TransformDirection(translation);
			}
		}

		public void Translate(float x, float y, float z)
		{
			Translate(new Vector3(x, y, z), Space.Self);
		}

		public void Translate(float x, float y, float z, Space relativeTo)
		{
			Translate(new Vector3(x, y, z), relativeTo);
		}

		public void Translate(Vector3 translation, Transform relativeTo)
		{
			if (relativeTo is null)
			{
				position = position + translation;
			}
			else
			{
				position = position + relativeTo.TransformDirection(translation);
			}
		}

		public void Translate(float x, float y, float z, Transform relativeTo)
		{
			Translate(new Vector3(x, y, z), relativeTo);
		}

		public void Rotate(Vector3 eulerAngles)
		{
			Rotate(eulerAngles, Space.Self);
		}

		public void Rotate(Vector3 eulerAngles, Space relativeTo)
		{
			Quaternion q = Quaternion.Euler(eulerAngles);
			if (relativeTo == Space.Self)
			{
				localRotation = m_LocalRotation * q;
			}
			else
			{
				rotation = q * rotation;
			}
		}

		public void Rotate(float xAngle, float yAngle, float zAngle)
		{
			Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self);
		}

		public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo)
		{
			Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);
		}

		public void Rotate(Vector3 axis, float angle)
		{
			Rotate(axis, angle, Space.Self);
		}

		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			if (relativeTo == Space.Self)
			{
				localRotation = m_LocalRotation * Quaternion.AngleAxis(angle, axis);
			}
			else
			{
				rotation = Quaternion.AngleAxis(angle, axis) * rotation;
			}
		}

		// Turns about a world point and world axis by degrees (both position and orientation).
		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		// Old form: turns about a world axis through the object's own position, angle in radians.
		public void RotateAround(Vector3 axis, float angle)
		{
			rotation = Quaternion.AngleAxis(angle * Mathf.Rad2Deg, axis) * rotation;
		}

		// Old form: turns about a local axis, angle in radians.
		public void RotateAroundLocal(Vector3 axis, float angle)
		{
			localRotation = m_LocalRotation * Quaternion.AngleAxis(angle * Mathf.Rad2Deg, axis);
		}

		public void LookAt(Transform target)
		{
			if (!(target is null))
			{
				LookAt(target.position, Vector3.up);
			}
		}

		public void LookAt(Transform target, Vector3 worldUp)
		{
			if (!(target is null))
			{
				LookAt(target.position, worldUp);
			}
		}

		public void LookAt(Vector3 worldPosition)
		{
			LookAt(worldPosition, Vector3.up);
		}

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 dir = worldPosition - position;
			if (dir.sqrMagnitude < 1e-12f)
			{
				return;
			}
			rotation = Quaternion.LookRotation(dir, worldUp);
		}

		// ---- hierarchy ----

		public Transform parent
		{
			get { return m_Parent; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform parent)
		{
			SetParent(parent, true);
		}

		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			if (ReferenceEquals(newParent, m_Parent))
			{
				return;
			}
			if (!(newParent is null) && newParent.IsChildOf(this))
			{
				Debug.LogError("Can't set the parent of '" + name + "' to one of its own children.");
				return;
			}
			if (!(newParent is null) && newParent.m_GameObject.m_InScene != m_GameObject.m_InScene)
			{
				// A prefab asset and a scene object stay apart.
				Debug.LogError("Setting the parent of a transform which resides in a prefab is disabled to prevent data corruption.");
				return;
			}
			Vector3 worldPos = position;
			Quaternion worldRot = rotation;
			Vector3 worldScale = lossyScale;
			bool wasActive = m_GameObject.activeInHierarchy;
			if (!(m_Parent is null))
			{
				m_Parent.m_Children.Remove(this);
			}
			m_Parent = newParent;
			if (!(newParent is null))
			{
				newParent.m_Children.Add(this);
			}
			if (worldPositionStays)
			{
				position = worldPos;
				rotation = worldRot;
				Vector3 parentScale = newParent is null ? Vector3.one : newParent.lossyScale;
				localScale = DivideScale(worldScale, parentScale);
			}
			if (wasActive != m_GameObject.activeInHierarchy && m_GameObject.IsRunning)
			{
				m_GameObject.RefreshHierarchyState();
			}
			hasChanged = true;
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while (!(t.m_Parent is null))
				{
					t = t.m_Parent;
				}
				return t;
			}
		}

		public int childCount
		{
			get { return m_Children.Count; }
		}

		public int GetChildCount()
		{
			return m_Children.Count;
		}

		public Transform GetChild(int index)
		{
			if (index < 0 || index >= m_Children.Count)
			{
				throw new UnityException("Transform child out of bounds");
			}
			return m_Children[index];
		}

		public int GetSiblingIndex()
		{
			// A root always gives 0 here, whereas Unity gives its position among the scene's root
			// objects.
			return m_Parent is null ? 0 : m_Parent.m_Children.IndexOf(this);
		}

		public void SetSiblingIndex(int index)
		{
			if (m_Parent is null)
			{
				// A root is left as it is here, whereas Unity reorders it among the scene's root
				// objects.
				return;
			}
			List<Transform> list = m_Parent.m_Children;
			list.Remove(this);
			list.Insert(Mathf.Clamp(index, 0, list.Count), this);
		}

		public void SetAsFirstSibling()
		{
			SetSiblingIndex(0);
		}

		public void SetAsLastSibling()
		{
			SetSiblingIndex(int.MaxValue);
		}

		public Transform Find(string name)
		{
			if (name == null)
			{
				return null;
			}
			Transform t = this;
			foreach (string part in name.Split('/'))
			{
				if (part.Length == 0)
				{
					continue;
				}
				Transform next = null;
				foreach (Transform child in t.m_Children)
				{
					if (child.m_GameObject.name == part)
					{
						next = child;
						break;
					}
				}
				if (next is null)
				{
					return null;
				}
				t = next;
			}
			return t;
		}

		public Transform FindChild(string name)
		{
			return Find(name);
		}

		public void DetachChildren()
		{
			foreach (Transform child in m_Children.ToArray())
			{
				child.SetParent(null, true);
			}
		}

		public bool IsChildOf(Transform parent)
		{
			if (parent is null)
			{
				return false;
			}
			for (Transform t = this; !(t is null); t = t.m_Parent)
			{
				if (ReferenceEquals(t, parent))
				{
					return true;
				}
			}
			return false;
		}

		public IEnumerator GetEnumerator()
		{
			return m_Children.ToArray().GetEnumerator();
		}
	}

	public class UnityException : Exception
	{
		public UnityException()
		{
		}

		public UnityException(string message)
			: base(message)
		{
		}

		public UnityException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
