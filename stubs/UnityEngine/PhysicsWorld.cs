// Stand-in for the Unity engine: Physics queries (raycasts, sphere casts, overlaps) and the trigger/collision step.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; set; }

		// The hit body's transform when the collider belongs to a Rigidbody, else the collider's.
		public Transform transform
		{
			get
			{
				if (collider == null)
				{
					return null;
				}
				Rigidbody rb = collider.attachedRigidbody;
				return rb != null ? rb.transform : collider.transform;
			}
		}

		public Rigidbody rigidbody
		{
			get { return collider == null ? null : collider.attachedRigidbody; }
		}
	}

	public struct ContactPoint
	{
		internal Vector3 m_Point;
		internal Vector3 m_Normal;
		internal Collider m_ThisCollider;
		internal Collider m_OtherCollider;

		public Vector3 point { get { return m_Point; } }
		public Vector3 normal { get { return m_Normal; } }
		public Collider thisCollider { get { return m_ThisCollider; } }
		public Collider otherCollider { get { return m_OtherCollider; } }
	}

	// What one side of a collision is told about the other side.
	public class Collision
	{
		internal Collider m_Collider;
		internal Vector3 m_RelativeVelocity;
		internal ContactPoint[] m_Contacts = new ContactPoint[0];

		public Collider collider { get { return m_Collider; } }
		public Rigidbody rigidbody { get { return m_Collider == null ? null : m_Collider.attachedRigidbody; } }
		public Transform transform { get { return m_Collider == null ? null : m_Collider.transform; } }
		public GameObject gameObject { get { return m_Collider == null ? null : m_Collider.gameObject; } }
		public Vector3 relativeVelocity { get { return m_RelativeVelocity; } }
		public ContactPoint[] contacts { get { return m_Contacts; } }
	}

	public class Physics
	{
		public const int IgnoreRaycastLayer = 4;
		public const int DefaultRaycastLayers = -5;
		public const int AllLayers = -1;

		// Gap under which resting bodies still count as touching.
		const float ContactTolerance = 0.01f;

		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		// Whether raycasts, sphere casts and overlaps also find trigger colliders (the engine's default is yes).
		public static bool raycastsHitTriggers = true;

		// Host: when true, trigger messages need a Rigidbody on one side (the engine's own rule);
		// when false any trigger meeting any collider sends them.
		public static bool HostTriggersNeedRigidbody;

		public static float bounceThreshold { get; set; } = 2f;
		public static float sleepVelocity { get; set; } = 0.15f;
		public static float sleepAngularVelocity { get; set; } = 0.14f;
		public static int solverIterationCount { get; set; } = 6;
		public static float minPenetrationForPenalty { get; set; } = 0.01f;

		static readonly bool[,] s_IgnoredLayers = new bool[32, 32];
		static readonly HashSet<long> s_IgnoredPairs = new HashSet<long>();

		// ---- collider gathering ----

		static long PairKey(Object a, Object b)
		{
			long x = a.GetInstanceID();
			long y = b.GetInstanceID();
			if (x > y)
			{
				long t = x;
				x = y;
				y = t;
			}
			return (x << 32) ^ (y & 0xffffffffL);
		}

		internal static List<Collider> LiveColliders()
		{
			List<Collider> list = new List<Collider>();
			foreach (GameObject go in GameObject.AllLive.ToArray())
			{
				if (go is null || !go.IsRunning || !go.activeInHierarchy)
				{
					continue;
				}
				foreach (Component c in go.m_Components)
				{
					Collider col = c as Collider;
					if (!(col is null) && col.IsLive)
					{
						list.Add(col);
					}
				}
			}
			return list;
		}

		static bool InMask(Collider c, int layerMask)
		{
			int layer = c.gameObject.layer;
			return ((1 << (layer & 31)) & layerMask) != 0;
		}

		static bool Queryable(Collider c, int layerMask)
		{
			return InMask(c, layerMask) && (raycastsHitTriggers || !c.isTrigger);
		}

		// ---- raycasts ----

		static List<RaycastHit> CastAll(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, bool sphere)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			Vector3 d = direction.normalized;
			if (d.sqrMagnitude < 0.5f || maxDistance < 0f)
			{
				return hits;
			}
			foreach (Collider c in LiveColliders())
			{
				if (!Queryable(c, layerMask))
				{
					continue;
				}
				WorldShape s = c.GetWorldShape();
				RaycastHit hit = new RaycastHit();
				if (sphere)
				{
					float dist;
					Vector3 point, normal;
					if (!PhysicsGeometry.SphereCast(ref s, origin, radius, d, maxDistance, out dist, out point, out normal))
					{
						continue;
					}
					hit.distance = dist;
					hit.point = point;
					hit.normal = normal;
				}
				else
				{
					float dist;
					Vector3 normal;
					if (!PhysicsGeometry.Raycast(ref s, origin, d, maxDistance, out dist, out normal))
					{
						continue;
					}
					hit.distance = dist;
					hit.point = origin + d * dist;
					hit.normal = normal;
				}
				hit.collider = c;
				hits.Add(hit);
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits;
		}

		static bool CastFirst(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, bool sphere, out RaycastHit hitInfo)
		{
			List<RaycastHit> hits = CastAll(origin, direction, radius, maxDistance, layerMask, sphere);
			if (hits.Count == 0)
			{
				hitInfo = new RaycastHit();
				return false;
			}
			hitInfo = hits[0];
			return true;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction)
		{
			RaycastHit h;
			return CastFirst(origin, direction, 0f, Mathf.Infinity, DefaultRaycastLayers, false, out h);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, float distance)
		{
			RaycastHit h;
			return CastFirst(origin, direction, 0f, distance, DefaultRaycastLayers, false, out h);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, float distance, int layerMask)
		{
			RaycastHit h;
			return CastFirst(origin, direction, 0f, distance, layerMask, false, out h);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo)
		{
			return CastFirst(origin, direction, 0f, Mathf.Infinity, DefaultRaycastLayers, false, out hitInfo);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance)
		{
			return CastFirst(origin, direction, 0f, distance, DefaultRaycastLayers, false, out hitInfo);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
		{
			return CastFirst(origin, direction, 0f, distance, layerMask, false, out hitInfo);
		}

		public static bool Raycast(Ray ray)
		{
			RaycastHit h;
			return CastFirst(ray.origin, ray.direction, 0f, Mathf.Infinity, DefaultRaycastLayers, false, out h);
		}

		public static bool Raycast(Ray ray, float distance)
		{
			RaycastHit h;
			return CastFirst(ray.origin, ray.direction, 0f, distance, DefaultRaycastLayers, false, out h);
		}

		public static bool Raycast(Ray ray, float distance, int layerMask)
		{
			RaycastHit h;
			return CastFirst(ray.origin, ray.direction, 0f, distance, layerMask, false, out h);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			return CastFirst(ray.origin, ray.direction, 0f, Mathf.Infinity, DefaultRaycastLayers, false, out hitInfo);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
		{
			return CastFirst(ray.origin, ray.direction, 0f, distance, DefaultRaycastLayers, false, out hitInfo);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask)
		{
			return CastFirst(ray.origin, ray.direction, 0f, distance, layerMask, false, out hitInfo);
		}

		public static RaycastHit[] RaycastAll(Ray ray)
		{
			return CastAll(ray.origin, ray.direction, 0f, Mathf.Infinity, DefaultRaycastLayers, false).ToArray();
		}

		public static RaycastHit[] RaycastAll(Ray ray, float distance)
		{
			return CastAll(ray.origin, ray.direction, 0f, distance, DefaultRaycastLayers, false).ToArray();
		}

		public static RaycastHit[] RaycastAll(Ray ray, float distance, int layerMask)
		{
			return CastAll(ray.origin, ray.direction, 0f, distance, layerMask, false).ToArray();
		}

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction)
		{
			return CastAll(origin, direction, 0f, Mathf.Infinity, DefaultRaycastLayers, false).ToArray();
		}

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance)
		{
			return CastAll(origin, direction, 0f, distance, DefaultRaycastLayers, false).ToArray();
		}

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance, int layerMask)
		{
			return CastAll(origin, direction, 0f, distance, layerMask, false).ToArray();
		}

		public static bool Linecast(Vector3 start, Vector3 end)
		{
			RaycastHit h;
			return Linecast(start, end, out h, DefaultRaycastLayers);
		}

		public static bool Linecast(Vector3 start, Vector3 end, int layerMask)
		{
			RaycastHit h;
			return Linecast(start, end, out h, layerMask);
		}

		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo)
		{
			return Linecast(start, end, out hitInfo, DefaultRaycastLayers);
		}

		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask)
		{
			Vector3 d = end - start;
			return CastFirst(start, d, 0f, d.magnitude, layerMask, false, out hitInfo);
		}

		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo)
		{
			return CastFirst(origin, direction, radius, Mathf.Infinity, DefaultRaycastLayers, true, out hitInfo);
		}

		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float distance)
		{
			return CastFirst(origin, direction, radius, distance, DefaultRaycastLayers, true, out hitInfo);
		}

		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
		{
			return CastFirst(origin, direction, radius, distance, layerMask, true, out hitInfo);
		}

		public static bool SphereCast(Ray ray, float radius)
		{
			RaycastHit h;
			return CastFirst(ray.origin, ray.direction, radius, Mathf.Infinity, DefaultRaycastLayers, true, out h);
		}

		public static bool SphereCast(Ray ray, float radius, float distance)
		{
			RaycastHit h;
			return CastFirst(ray.origin, ray.direction, radius, distance, DefaultRaycastLayers, true, out h);
		}

		public static bool SphereCast(Ray ray, float radius, float distance, int layerMask)
		{
			RaycastHit h;
			return CastFirst(ray.origin, ray.direction, radius, distance, layerMask, true, out h);
		}

		public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo)
		{
			return CastFirst(ray.origin, ray.direction, radius, Mathf.Infinity, DefaultRaycastLayers, true, out hitInfo);
		}

		public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float distance)
		{
			return CastFirst(ray.origin, ray.direction, radius, distance, DefaultRaycastLayers, true, out hitInfo);
		}

		public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float distance, int layerMask)
		{
			return CastFirst(ray.origin, ray.direction, radius, distance, layerMask, true, out hitInfo);
		}

		public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction)
		{
			return CastAll(origin, direction, radius, Mathf.Infinity, DefaultRaycastLayers, true).ToArray();
		}

		public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float distance)
		{
			return CastAll(origin, direction, radius, distance, DefaultRaycastLayers, true).ToArray();
		}

		public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float distance, int layerMask)
		{
			return CastAll(origin, direction, radius, distance, layerMask, true).ToArray();
		}

		public static RaycastHit[] SphereCastAll(Ray ray, float radius)
		{
			return CastAll(ray.origin, ray.direction, radius, Mathf.Infinity, DefaultRaycastLayers, true).ToArray();
		}

		public static RaycastHit[] SphereCastAll(Ray ray, float radius, float distance)
		{
			return CastAll(ray.origin, ray.direction, radius, distance, DefaultRaycastLayers, true).ToArray();
		}

		public static RaycastHit[] SphereCastAll(Ray ray, float radius, float distance, int layerMask)
		{
			return CastAll(ray.origin, ray.direction, radius, distance, layerMask, true).ToArray();
		}

		// ---- overlaps ----

		public static Collider[] OverlapSphere(Vector3 position, float radius)
		{
			return OverlapSphere(position, radius, AllLayers);
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
		{
			List<Collider> result = new List<Collider>();
			foreach (Collider c in LiveColliders())
			{
				if (!Queryable(c, layerMask))
				{
					continue;
				}
				WorldShape s = c.GetWorldShape();
				if (s.Distance(position) <= radius)
				{
					result.Add(c);
				}
			}
			return result.ToArray();
		}

		public static bool CheckSphere(Vector3 position, float radius)
		{
			return CheckSphere(position, radius, DefaultRaycastLayers);
		}

		public static bool CheckSphere(Vector3 position, float radius, int layerMask)
		{
			foreach (Collider c in LiveColliders())
			{
				if (Queryable(c, layerMask) && c.GetWorldShape().Distance(position) <= radius)
				{
					return true;
				}
			}
			return false;
		}

		public static bool CheckCapsule(Vector3 start, Vector3 end, float radius)
		{
			return CheckCapsule(start, end, radius, DefaultRaycastLayers);
		}

		public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask)
		{
			WorldShape probe = WorldShape.Capsule(start, end, radius);
			foreach (Collider c in LiveColliders())
			{
				if (!Queryable(c, layerMask))
				{
					continue;
				}
				WorldShape s = c.GetWorldShape();
				Vector3 n, p;
				float depth;
				if (PhysicsGeometry.Overlap(ref probe, ref s, 0f, out n, out depth, out p))
				{
					return true;
				}
			}
			return false;
		}

		// ---- ignore rules ----

		public static void IgnoreCollision(Collider collider1, Collider collider2)
		{
			IgnoreCollision(collider1, collider2, true);
		}

		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore)
		{
			if (collider1 is null || collider2 is null)
			{
				return;
			}
			long key = PairKey(collider1, collider2);
			if (ignore)
			{
				s_IgnoredPairs.Add(key);
			}
			else
			{
				s_IgnoredPairs.Remove(key);
			}
		}

		public static void IgnoreLayerCollision(int layer1, int layer2)
		{
			IgnoreLayerCollision(layer1, layer2, true);
		}

		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
		{
			if (layer1 < 0 || layer1 > 31 || layer2 < 0 || layer2 > 31)
			{
				return;
			}
			s_IgnoredLayers[layer1, layer2] = ignore;
			s_IgnoredLayers[layer2, layer1] = ignore;
		}

		public static bool GetIgnoreLayerCollision(int layer1, int layer2)
		{
			if (layer1 < 0 || layer1 > 31 || layer2 < 0 || layer2 > 31)
			{
				return false;
			}
			return s_IgnoredLayers[layer1, layer2];
		}

		// ---- the per-frame step ----

		sealed class Contact
		{
			public Collider a;
			public Collider b;
			public bool trigger;
			public Vector3 normal;
			public Vector3 point;
			public Vector3 relativeVelocity;
		}

		static Dictionary<long, Contact> s_Contacts = new Dictionary<long, Contact>();

		static Vector3 VelocityOf(Rigidbody rb)
		{
			return rb is null ? Vector3.zero : rb.velocity;
		}

		static bool IsDynamic(Rigidbody rb)
		{
			return !(rb is null) && !rb.isKinematic && rb.detectCollisions;
		}

		// Called by the frame loop once per frame: moves bodies, then sends trigger and collision messages.
		internal static void InternalStep()
		{
			float dt = Time.deltaTime;

			foreach (GameObject go in GameObject.AllLive.ToArray())
			{
				if (go is null || !go.IsRunning || !go.activeInHierarchy)
				{
					continue;
				}
				foreach (Component c in go.m_Components)
				{
					Rigidbody rb = c as Rigidbody;
					if (!(rb is null) && rb.IsLive)
					{
						rb.Integrate(dt, gravity);
					}
				}
			}

			List<Collider> colliders = LiveColliders();
			int n = colliders.Count;
			WorldShape[] shapes = new WorldShape[n];
			Bounds[] bounds = new Bounds[n];
			Rigidbody[] bodies = new Rigidbody[n];
			for (int i = 0; i < n; i++)
			{
				shapes[i] = colliders[i].GetWorldShape();
				bounds[i] = shapes[i].GetBounds();
				bodies[i] = colliders[i].attachedRigidbody;
			}

			Dictionary<long, Contact> current = new Dictionary<long, Contact>();
			for (int i = 0; i < n; i++)
			{
				Collider a = colliders[i];
				for (int j = i + 1; j < n; j++)
				{
					Collider b = colliders[j];
					Rigidbody ra = bodies[i];
					Rigidbody rbb = bodies[j];
					if (!(ra is null) && ReferenceEquals(ra, rbb))
					{
						continue;
					}
					bool trigger = a.isTrigger || b.isTrigger;
					if (trigger)
					{
						if (HostTriggersNeedRigidbody && ra is null && rbb is null)
						{
							continue;
						}
					}
					else if (!IsDynamic(ra) && !IsDynamic(rbb))
					{
						continue;
					}
					if (s_IgnoredLayers[a.gameObject.layer & 31, b.gameObject.layer & 31])
					{
						continue;
					}
					Bounds ba = bounds[i];
					ba.Expand(ContactTolerance * 2f);
					if (!ba.Intersects(bounds[j]))
					{
						continue;
					}
					long key = PairKey(a, b);
					if (s_IgnoredPairs.Contains(key))
					{
						continue;
					}
					Vector3 normal, point;
					float depth;
					if (!PhysicsGeometry.Overlap(ref shapes[i], ref shapes[j], trigger ? 0f : ContactTolerance, out normal, out depth, out point))
					{
						continue;
					}
					if (!trigger && depth > 0f)
					{
						// Push the moving bodies apart (normal points from b to a).
						bool da = IsDynamic(ra);
						bool db = IsDynamic(rbb);
						float shareA = da && db ? 0.5f : (da ? 1f : 0f);
						float shareB = da && db ? 0.5f : (db ? 1f : 0f);
						if (da)
						{
							ra.ResolveContact(normal, depth, shareA);
							shapes[i] = a.GetWorldShape();
							bounds[i] = shapes[i].GetBounds();
						}
						if (db)
						{
							rbb.ResolveContact(-normal, depth, shareB);
							shapes[j] = b.GetWorldShape();
							bounds[j] = shapes[j].GetBounds();
						}
					}
					Contact contact;
					if (!s_Contacts.TryGetValue(key, out contact) || contact.trigger != trigger)
					{
						contact = new Contact();
					}
					contact.a = a;
					contact.b = b;
					contact.trigger = trigger;
					contact.normal = normal;
					contact.point = point;
					contact.relativeVelocity = VelocityOf(ra) - VelocityOf(rbb);
					current[key] = contact;
				}
			}

			List<KeyValuePair<string, Contact>> events = new List<KeyValuePair<string, Contact>>();
			foreach (KeyValuePair<long, Contact> kv in s_Contacts)
			{
				Contact old;
				if (!current.TryGetValue(kv.Key, out old) || old.trigger != kv.Value.trigger)
				{
					events.Add(new KeyValuePair<string, Contact>(kv.Value.trigger ? "OnTriggerExit" : "OnCollisionExit", kv.Value));
				}
			}
			foreach (KeyValuePair<long, Contact> kv in current)
			{
				Contact old;
				bool existed = s_Contacts.TryGetValue(kv.Key, out old) && old.trigger == kv.Value.trigger;
				string prefix = kv.Value.trigger ? "OnTrigger" : "OnCollision";
				events.Add(new KeyValuePair<string, Contact>(prefix + (existed ? "Stay" : "Enter"), kv.Value));
			}
			s_Contacts = current;

			foreach (KeyValuePair<string, Contact> ev in events)
			{
				Deliver(ev.Key, ev.Value);
			}
		}

		static void Deliver(string message, Contact c)
		{
			if (c.trigger)
			{
				SendTo(c.a, message, c.b);
				SendTo(c.b, message, c.a);
			}
			else
			{
				SendTo(c.a, message, MakeCollision(c, c.a, c.b, c.normal, c.relativeVelocity));
				SendTo(c.b, message, MakeCollision(c, c.b, c.a, -c.normal, -c.relativeVelocity));
			}
		}

		static Collision MakeCollision(Contact c, Collider self, Collider other, Vector3 normal, Vector3 relativeVelocity)
		{
			Collision col = new Collision();
			col.m_Collider = other;
			col.m_RelativeVelocity = relativeVelocity;
			ContactPoint p = new ContactPoint();
			p.m_Point = c.point;
			p.m_Normal = normal;
			p.m_ThisCollider = self;
			p.m_OtherCollider = other;
			col.m_Contacts = new ContactPoint[] { p };
			return col;
		}

		// The message goes to the collider's object and, when the body sits on a parent, to the body's object too.
		static void SendTo(Collider self, string message, object arg)
		{
			if (self is null || self.m_Destroyed)
			{
				return;
			}
			GameObject go = self.m_GameObject;
			if (go is null || go.m_Destroyed || !go.activeInHierarchy)
			{
				return;
			}
			go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
			Rigidbody rb = self.attachedRigidbody;
			if (!(rb is null) && !rb.m_Destroyed && !ReferenceEquals(rb.m_GameObject, go) && !(rb.m_GameObject is null) && !rb.m_GameObject.m_Destroyed && rb.m_GameObject.activeInHierarchy)
			{
				rb.m_GameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
