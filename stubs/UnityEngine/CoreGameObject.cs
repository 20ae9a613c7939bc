// Stand-in for the Unity engine: GameObject (components, activation, tags, layers, Find, messages).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed partial class GameObject : Object
	{
		// Every live game object in the scene (not destroyed, not a prefab asset), in creation order.
		internal static List<GameObject> AllLive = new List<GameObject>();
		// Game objects built as assets (prefabs from Resources): outside the scene, no messages.
		internal static List<GameObject> AllAssets = new List<GameObject>();

		internal List<Component> m_Components = new List<Component>();
		internal Transform m_Transform;
		internal bool m_ActiveSelf = true;
		internal bool m_InScene;
		internal bool m_Pending;
		internal bool m_DontDestroyOnLoad;
		int m_Layer;
		string m_Tag = "Untagged";

		public GameObject()
			: this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			m_InScene = !Engine.BuildingAsset;
			if (m_InScene)
			{
				AllLive.Add(this);
			}
			else
			{
				AllAssets.Add(this);
			}
			if (Engine.Deferring)
			{
				m_Pending = true;
				Engine.AddPending(this);
			}
			m_Transform = new Transform();
			AttachComponent(m_Transform);
		}

		public GameObject(string name, params Type[] components)
			: this(name)
		{
			if (components != null)
			{
				foreach (Type t in components)
				{
					AddComponent(t);
				}
			}
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public Transform transform
		{
			get { return m_Transform; }
		}

		public int layer
		{
			get { return m_Layer; }
			set
			{
				if (value < 0 || value > 31)
				{
					Debug.LogError("A game object can only be in one layer. The layer needs to be in the range [0...31]");
					return;
				}
				m_Layer = value;
			}
		}

		public string tag
		{
			get { return m_Tag; }
			// Any string is accepted here, and null or empty becomes "Untagged". Unity throws for
			// a tag that is not defined in the tag manager.
			set { m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
		}

		public bool CompareTag(string tag)
		{
			// A plain string comparison in this stub. Unity logs an error when the tag is not
			// defined.
			return m_Tag == tag;
		}

		public bool isStatic { get; set; }

		// ---- activation ----

		public bool activeSelf
		{
			get { return m_ActiveSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				if (!m_ActiveSelf)
				{
					return false;
				}
				Transform p = m_Transform == null ? null : m_Transform.m_Parent;
				return p is null || p.m_GameObject.activeInHierarchy;
			}
		}

		// Unity 3 style: reading says whether the object is active in the hierarchy, writing is SetActive.
		public bool active
		{
			get { return activeInHierarchy; }
			set { SetActive(value); }
		}

		public void SetActive(bool value)
		{
			if (m_Destroyed || m_ActiveSelf == value)
			{
				return;
			}
			m_ActiveSelf = value;
			RefreshHierarchyState();
		}

		public void SetActiveRecursively(bool state)
		{
			if (m_Destroyed)
			{
				return;
			}
			SetActiveFlagsRecursively(state);
			RefreshHierarchyState();
		}

		void SetActiveFlagsRecursively(bool state)
		{
			m_ActiveSelf = state;
			foreach (Transform child in m_Transform.m_Children.ToArray())
			{
				child.m_GameObject.SetActiveFlagsRecursively(state);
			}
		}

		// True when the object takes part in the running scene: in the scene, not waiting for its build to end.
		internal bool IsRunning
		{
			get { return m_InScene && !m_Pending && !m_Destroyed; }
		}

		// Brings Awake/OnEnable/OnDisable up to date for this object and everything under it.
		internal void RefreshHierarchyState()
		{
			if (m_Destroyed)
			{
				return;
			}
			bool activeNow = activeInHierarchy;
			if (!activeNow)
			{
				// Deactivating stops the coroutines of the scripts under it.
				foreach (Component c in m_Components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (!(mb is null))
					{
						mb.StopAllCoroutines();
					}
				}
			}
			foreach (Component c in m_Components.ToArray())
			{
				if (!c.m_Destroyed && c.m_GameObject == this)
				{
					c.RefreshState();
				}
			}
			foreach (Transform child in m_Transform.m_Children.ToArray())
			{
				if (!child.m_Destroyed)
				{
					child.m_GameObject.RefreshHierarchyState();
				}
			}
		}

		// ---- components ----

		internal void AttachComponent(Component c)
		{
			c.m_GameObject = this;
			m_Components.Add(c);
		}

		public Component AddComponent(Type componentType)
		{
			if (m_Destroyed)
			{
				return null;
			}
			if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
			{
				Debug.LogError("AddComponent asking for invalid type " + (componentType == null ? "null" : componentType.Name));
				return null;
			}
			if (componentType == typeof(Transform))
			{
				return m_Transform;
			}
			foreach (object attr in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				RequireComponent rc = (RequireComponent)attr;
				foreach (Type needed in new Type[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
				{
					if (needed != null && !needed.IsAbstract && GetComponent(needed) == null)
					{
						AddComponent(needed);
					}
				}
			}
			Component c = (Component)Activator.CreateInstance(componentType, true);
			AttachComponent(c);
			c.OnAttached();
			if (IsRunning)
			{
				c.RefreshState();
			}
			return c;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(string className)
		{
			Type t = Engine.FindType(className);
			if (t == null)
			{
				Debug.LogError("AddComponent asking for invalid type " + className);
				return null;
			}
			return AddComponent(t);
		}

		public Component GetComponent(Type type)
		{
			if (type == null)
			{
				return null;
			}
			foreach (Component c in m_Components)
			{
				if (!c.m_Destroyed && type.IsInstanceOfType(c))
				{
					return c;
				}
			}
			return null;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in m_Components)
			{
				if (!c.m_Destroyed && TypeNameMatches(c.GetType(), type))
				{
					return c;
				}
			}
			return null;
		}

		static bool TypeNameMatches(Type t, string name)
		{
			for (; t != null; t = t.BaseType)
			{
				if (t.Name == name || t.FullName == name)
				{
					return true;
				}
			}
			return false;
		}

		public Component[] GetComponents(Type type)
		{
			List<Component> list = new List<Component>();
			CollectComponents(type, list);
			return (Component[])ToTypedArray(type, list, true);
		}

		public T[] GetComponents<T>()
		{
			List<Component> list = new List<Component>();
			CollectComponents(typeof(T), list);
			return (T[])ToTypedArray(typeof(T), list, false);
		}

		void CollectComponents(Type type, List<Component> list)
		{
			foreach (Component c in m_Components)
			{
				if (!c.m_Destroyed && type.IsInstanceOfType(c))
				{
					list.Add(c);
				}
			}
		}

		// An array whose element type is the asked type (so callers may cast it), or Component for interfaces when the
		// result is typed Component[].
		internal static Array ToTypedArray(Type type, List<Component> list, bool componentArray)
		{
			Type elementType = type;
			if (componentArray && !typeof(Component).IsAssignableFrom(type))
			{
				elementType = typeof(Component);
			}
			Array result = Array.CreateInstance(elementType, list.Count);
			for (int i = 0; i < list.Count; i++)
			{
				result.SetValue(list[i], i);
			}
			return result;
		}

		public Component GetComponentInChildren(Type type)
		{
			return FindInChildren(type, false);
		}

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			return FindInChildren(type, includeInactive);
		}

		public T GetComponentInChildren<T>()
		{
			return (T)(object)FindInChildren(typeof(T), false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return (T)(object)FindInChildren(typeof(T), includeInactive);
		}

		Component FindInChildren(Type type, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy)
			{
				return null;
			}
			Component c = GetComponent(type);
			if (c != null)
			{
				return c;
			}
			foreach (Transform child in m_Transform.m_Children)
			{
				c = child.m_GameObject.FindInChildren(type, includeInactive);
				if (c != null)
				{
					return c;
				}
			}
			return null;
		}

		public Component GetComponentInParent(Type type)
		{
			for (Transform t = m_Transform; !(t is null); t = t.m_Parent)
			{
				if (t.m_GameObject.activeInHierarchy)
				{
					Component c = t.m_GameObject.GetComponent(type);
					if (c != null)
					{
						return c;
					}
				}
			}
			return null;
		}

		public T GetComponentInParent<T>()
		{
			return (T)(object)GetComponentInParent(typeof(T));
		}

		public Component[] GetComponentsInChildren(Type type)
		{
			return GetComponentsInChildren(type, false);
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> list = new List<Component>();
			CollectInChildren(type, includeInactive, list);
			return (Component[])ToTypedArray(type, list, true);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<Component> list = new List<Component>();
			CollectInChildren(typeof(T), includeInactive, list);
			return (T[])ToTypedArray(typeof(T), list, false);
		}

		internal void CollectInChildren(Type type, bool includeInactive, List<Component> list)
		{
			if (!includeInactive && !activeInHierarchy)
			{
				return;
			}
			CollectComponents(type, list);
			foreach (Transform child in m_Transform.m_Children)
			{
				child.m_GameObject.CollectInChildren(type, includeInactive, list);
			}
		}

		public Component[] GetComponentsInParent(Type type)
		{
			return GetComponentsInParent(type, false);
		}

		public Component[] GetComponentsInParent(Type type, bool includeInactive)
		{
			List<Component> list = new List<Component>();
			for (Transform t = m_Transform; !(t is null); t = t.m_Parent)
			{
				if (includeInactive || t.m_GameObject.activeInHierarchy)
				{
					t.m_GameObject.CollectComponents(type, list);
				}
			}
			return (Component[])ToTypedArray(type, list, true);
		}

		public T[] GetComponentsInParent<T>()
		{
			return GetComponentsInParent<T>(false);
		}

		public T[] GetComponentsInParent<T>(bool includeInactive)
		{
			List<Component> list = new List<Component>();
			for (Transform t = m_Transform; !(t is null); t = t.m_Parent)
			{
				if (includeInactive || t.m_GameObject.activeInHierarchy)
				{
					t.m_GameObject.CollectComponents(typeof(T), list);
				}
			}
			return (T[])ToTypedArray(typeof(T), list, false);
		}

		// ---- finding ----

		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return null;
			}
			bool rooted = name.StartsWith("/");
			string path = rooted ? name.Substring(1) : name;
			string[] parts = path.Split('/');
			foreach (GameObject go in AllLive.ToArray())
			{
				if (go.m_Destroyed || go.name != parts[parts.Length - 1] || !go.activeInHierarchy)
				{
					continue;
				}
				// Walk up the path to check the parents' names.
				Transform t = go.m_Transform;
				bool ok = true;
				for (int i = parts.Length - 2; i >= 0; i--)
				{
					t = t.m_Parent;
					if (t is null || t.m_GameObject.name != parts[i])
					{
						ok = false;
						break;
					}
				}
				if (ok && rooted && !(t.m_Parent is null))
				{
					ok = false;
				}
				if (ok)
				{
					return go;
				}
			}
			return null;
		}

		public static GameObject FindWithTag(string tag)
		{
			return FindGameObjectWithTag(tag);
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach (GameObject go in AllLive)
			{
				if (!go.m_Destroyed && go.m_Tag == tag && go.activeInHierarchy)
				{
					return go;
				}
			}
			return null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> found = new List<GameObject>();
			foreach (GameObject go in AllLive)
			{
				if (!go.m_Destroyed && go.m_Tag == tag && go.activeInHierarchy)
				{
					found.Add(go);
				}
			}
			return found.ToArray();
		}

		// ---- messages ----

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = Messages.SendToObject(this, methodName, value, true);
			ReportUnreceived(received, "SendMessage", methodName, options);
		}

		// A message nobody received is an error when the caller asked for a receiver.
		static void ReportUnreceived(bool received, string kind, string methodName, SendMessageOptions options)
		{
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError(kind + " " + methodName + " has no receiver!");
			}
		}

		public void SendMessageUpwards(string methodName)
		{
			SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessageUpwards(string methodName, object value)
		{
			SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessageUpwards(string methodName, SendMessageOptions options)
		{
			SendMessageUpwards(methodName, null, options);
		}

		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			for (Transform t = m_Transform; !(t is null); t = t.m_Parent)
			{
				received |= Messages.SendToObject(t.m_GameObject, methodName, value, true);
			}
			ReportUnreceived(received, "SendMessage", methodName, options);
		}

		public void BroadcastMessage(string methodName)
		{
			BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, object parameter)
		{
			BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options)
		{
			BroadcastMessage(methodName, null, options);
		}

		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			bool received = Broadcast(methodName, parameter);
			ReportUnreceived(received, "BroadcastMessage", methodName, options);
		}

		bool Broadcast(string methodName, object parameter)
		{
			if (m_Destroyed || !activeInHierarchy)
			{
				return false;
			}
			bool received = Messages.SendToObject(this, methodName, parameter, true);
			foreach (Transform child in m_Transform.m_Children.ToArray())
			{
				received |= child.m_GameObject.Broadcast(methodName, parameter);
			}
			return received;
		}

		// ---- destruction ----

		internal override void DestroyNow()
		{
			if (m_Destroyed)
			{
				return;
			}
			// OnDisable for everything that is enabled, then OnDestroy, children first for OnDestroy as Unity does
			// for the hierarchy as a whole.
			DisableForDestroy();
			DestroyHierarchy();
			Transform parent = m_Transform.m_Parent;
			if (!(parent is null))
			{
				parent.m_Children.Remove(m_Transform);
			}
		}

		void DisableForDestroy()
		{
			foreach (Component c in m_Components.ToArray())
			{
				c.DisableForDestroy();
			}
			foreach (Transform child in m_Transform.m_Children.ToArray())
			{
				child.m_GameObject.DisableForDestroy();
			}
		}

		void DestroyHierarchy()
		{
			foreach (Component c in m_Components.ToArray())
			{
				c.SendDestroyMessage();
			}
			foreach (Transform child in m_Transform.m_Children.ToArray())
			{
				child.m_GameObject.DestroyHierarchy();
			}
			foreach (Component c in m_Components)
			{
				c.MarkDestroyed();
			}
			m_Destroyed = true;
			if (m_InScene)
			{
				AllLive.Remove(this);
			}
			else
			{
				AllAssets.Remove(this);
			}
		}
	}
}
