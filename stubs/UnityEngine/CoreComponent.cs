// Stand-in for the Unity engine: Component, Behaviour and MonoBehaviour (lifecycle messages, coroutines, Invoke).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public partial class Component : Object
	{
		internal GameObject m_GameObject;

		public GameObject gameObject
		{
			get { return m_GameObject; }
		}

		public Transform transform
		{
			get { return m_GameObject is null ? null : m_GameObject.m_Transform; }
		}

		internal override string GetNameInternal()
		{
			return m_GameObject is null ? base.GetNameInternal() : m_GameObject.name;
		}

		internal override void SetNameInternal(string value)
		{
			if (m_GameObject is null)
			{
				base.SetNameInternal(value);
			}
			else
			{
				m_GameObject.name = value;
			}
		}

		public string tag
		{
			get { return m_GameObject.tag; }
			set { m_GameObject.tag = value; }
		}

		public bool CompareTag(string tag)
		{
			return m_GameObject.CompareTag(tag);
		}

		// ---- components ----

		public Component GetComponent(Type type)
		{
			return m_GameObject.GetComponent(type);
		}

		public T GetComponent<T>()
		{
			return m_GameObject.GetComponent<T>();
		}

		public Component GetComponent(string type)
		{
			return m_GameObject.GetComponent(type);
		}

		public Component[] GetComponents(Type type)
		{
			return m_GameObject.GetComponents(type);
		}

		public T[] GetComponents<T>()
		{
			return m_GameObject.GetComponents<T>();
		}

		public Component GetComponentInChildren(Type type)
		{
			return m_GameObject.GetComponentInChildren(type);
		}

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			return m_GameObject.GetComponentInChildren(type, includeInactive);
		}

		public T GetComponentInChildren<T>()
		{
			return m_GameObject.GetComponentInChildren<T>();
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return m_GameObject.GetComponentInChildren<T>(includeInactive);
		}

		public Component[] GetComponentsInChildren(Type type)
		{
			return m_GameObject.GetComponentsInChildren(type);
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			return m_GameObject.GetComponentsInChildren(type, includeInactive);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return m_GameObject.GetComponentsInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return m_GameObject.GetComponentsInChildren<T>(includeInactive);
		}

		public Component GetComponentInParent(Type type)
		{
			return m_GameObject.GetComponentInParent(type);
		}

		public T GetComponentInParent<T>()
		{
			return m_GameObject.GetComponentInParent<T>();
		}

		public Component[] GetComponentsInParent(Type type)
		{
			return m_GameObject.GetComponentsInParent(type);
		}

		public Component[] GetComponentsInParent(Type type, bool includeInactive)
		{
			return m_GameObject.GetComponentsInParent(type, includeInactive);
		}

		public T[] GetComponentsInParent<T>()
		{
			return m_GameObject.GetComponentsInParent<T>();
		}

		public T[] GetComponentsInParent<T>(bool includeInactive)
		{
			return m_GameObject.GetComponentsInParent<T>(includeInactive);
		}

		// ---- messages ----

		public void SendMessage(string methodName)
		{
			m_GameObject.SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			m_GameObject.SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			m_GameObject.SendMessage(methodName, null, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			m_GameObject.SendMessage(methodName, value, options);
		}

		public void SendMessageUpwards(string methodName)
		{
			m_GameObject.SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessageUpwards(string methodName, object value)
		{
			m_GameObject.SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessageUpwards(string methodName, SendMessageOptions options)
		{
			m_GameObject.SendMessageUpwards(methodName, null, options);
		}

		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
		{
			m_GameObject.SendMessageUpwards(methodName, value, options);
		}

		public void BroadcastMessage(string methodName)
		{
			m_GameObject.BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, object parameter)
		{
			m_GameObject.BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options)
		{
			m_GameObject.BroadcastMessage(methodName, null, options);
		}

		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			m_GameObject.BroadcastMessage(methodName, parameter, options);
		}

		// ---- lifecycle (driven by GameObject and Engine) ----

		// Called once right after the component is attached to its game object (before Awake).
		internal virtual void OnAttached()
		{
		}

		// Brings Awake/OnEnable/OnDisable up to date with the object's state. Plain components have none.
		internal virtual void RefreshState()
		{
		}

		internal virtual void DisableForDestroy()
		{
		}

		internal virtual void SendDestroyMessage()
		{
		}

		internal virtual void MarkDestroyed()
		{
			m_Destroyed = true;
		}

		internal override void DestroyNow()
		{
			if (m_Destroyed)
			{
				return;
			}
			DisableForDestroy();
			SendDestroyMessage();
			MarkDestroyed();
			if (!(m_GameObject is null))
			{
				m_GameObject.m_Components.Remove(this);
			}
		}
	}

	public class Behaviour : Component
	{
		internal bool m_Enabled = true;
		// OnEnable has been called and OnDisable not yet.
		internal bool m_EnabledState;
		internal bool m_Awoken;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value)
				{
					return;
				}
				m_Enabled = value;
				if (!m_Destroyed && !(m_GameObject is null) && m_GameObject.IsRunning)
				{
					RefreshState();
				}
			}
		}

		public bool isActiveAndEnabled
		{
			get { return m_EnabledState; }
		}

		internal override void RefreshState()
		{
			GameObject go = m_GameObject;
			if (m_Destroyed || go is null || !go.IsRunning)
			{
				return;
			}
			bool active = go.activeInHierarchy;
			if (active && !m_Awoken)
			{
				m_Awoken = true;
				OnAwakeInternal();
				if (m_Destroyed || go.m_Destroyed)
				{
					return;
				}
				active = go.activeInHierarchy;
			}
			bool should = active && m_Enabled;
			if (should != m_EnabledState)
			{
				m_EnabledState = should;
				if (should)
				{
					OnEnableInternal();
				}
				else
				{
					OnDisableInternal();
				}
			}
		}

		internal virtual void OnAwakeInternal()
		{
		}

		internal virtual void OnEnableInternal()
		{
		}

		internal virtual void OnDisableInternal()
		{
		}

		internal virtual void OnDestroyInternal()
		{
		}

		internal override void DisableForDestroy()
		{
			if (m_EnabledState)
			{
				m_EnabledState = false;
				OnDisableInternal();
			}
		}

		internal override void SendDestroyMessage()
		{
			if (m_Awoken)
			{
				OnDestroyInternal();
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool m_Started;
		internal bool m_Registered;

		public bool useGUILayout { get; set; } = true;

		public static void print(object message)
		{
			Debug.Log(message);
		}

		internal override void OnAwakeInternal()
		{
			Engine.RegisterBehaviour(this);
			Messages.CallLifecycle(this, Messages.Lifecycle(GetType()).Awake);
		}

		internal override void OnEnableInternal()
		{
			Messages.CallLifecycle(this, Messages.Lifecycle(GetType()).OnEnable);
		}

		internal override void OnDisableInternal()
		{
			Messages.CallLifecycle(this, Messages.Lifecycle(GetType()).OnDisable);
		}

		internal override void OnDestroyInternal()
		{
			Messages.CallLifecycle(this, Messages.Lifecycle(GetType()).OnDestroy);
		}

		internal override void MarkDestroyed()
		{
			StopAllCoroutines();
			CancelInvoke();
			base.MarkDestroyed();
		}

		// ---- coroutines ----

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return StartCoroutineInternal(routine, null);
		}

		public Coroutine StartCoroutine_Auto(IEnumerator routine)
		{
			return StartCoroutineInternal(routine, null);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine(methodName, null);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = Messages.FindMethod(GetType(), methodName, value, value != null);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			object[] args = m.GetParameters().Length == 0 ? null : new object[] { Messages.ArgFor(m.GetParameters()[0].ParameterType, value) };
			IEnumerator routine;
			try
			{
				routine = (IEnumerator)m.Invoke(this, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e, this);
				return null;
			}
			return StartCoroutineInternal(routine, methodName);
		}

		Coroutine StartCoroutineInternal(IEnumerator routine, string methodName)
		{
			if (routine == null)
			{
				Debug.LogError("Coroutine couldn't be started because the routine is null!");
				return null;
			}
			if (m_Destroyed || m_GameObject is null || !m_GameObject.activeInHierarchy || !m_GameObject.m_InScene)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(this, routine, methodName);
			Engine.AddCoroutine(c);
			c.Step();
			return c;
		}

		public void StopCoroutine(string methodName)
		{
			foreach (Coroutine c in Engine.s_Coroutines)
			{
				if (c.m_Owner == this && c.m_MethodName == methodName)
				{
					c.Stop();
				}
			}
		}

		public void StopCoroutine(IEnumerator routine)
		{
			foreach (Coroutine c in Engine.s_Coroutines)
			{
				if (c.m_Owner == this && c.m_Routine == routine)
				{
					c.Stop();
				}
			}
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null && routine.m_Owner == this)
			{
				routine.Stop();
			}
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine c in Engine.s_Coroutines)
			{
				if (ReferenceEquals(c.m_Owner, this))
				{
					c.Stop();
				}
			}
		}

		// ---- Invoke ----

		public void Invoke(string methodName, float time)
		{
			Engine.AddInvoke(this, methodName, time, -1f);
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			Engine.AddInvoke(this, methodName, time, repeatRate);
		}

		public void CancelInvoke()
		{
			Engine.CancelInvokes(this, null);
		}

		public void CancelInvoke(string methodName)
		{
			Engine.CancelInvokes(this, methodName);
		}

		public bool IsInvoking()
		{
			return Engine.IsInvoking(this, null);
		}

		public bool IsInvoking(string methodName)
		{
			return Engine.IsInvoking(this, methodName);
		}
	}

	// Finding and calling the scripts' message methods by name (public or not, inherited).
	internal static class Messages
	{
		internal sealed class LifecycleSet
		{
			public MethodInfo Awake, Start, Update, LateUpdate, FixedUpdate, OnEnable, OnDisable, OnDestroy;
		}

		static readonly Dictionary<Type, LifecycleSet> s_Lifecycle = new Dictionary<Type, LifecycleSet>();
		static readonly Dictionary<Type, Dictionary<string, MethodInfo[]>> s_Methods = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();

		internal static LifecycleSet Lifecycle(Type t)
		{
			LifecycleSet set;
			if (!s_Lifecycle.TryGetValue(t, out set))
			{
				set = new LifecycleSet();
				set.Awake = FindNoArg(t, "Awake");
				set.Start = FindNoArg(t, "Start");
				set.Update = FindNoArg(t, "Update");
				set.LateUpdate = FindNoArg(t, "LateUpdate");
				set.FixedUpdate = FindNoArg(t, "FixedUpdate");
				set.OnEnable = FindNoArg(t, "OnEnable");
				set.OnDisable = FindNoArg(t, "OnDisable");
				set.OnDestroy = FindNoArg(t, "OnDestroy");
				s_Lifecycle[t] = set;
			}
			return set;
		}

		static MethodInfo FindNoArg(Type t, string name)
		{
			foreach (MethodInfo m in Methods(t, name))
			{
				if (m.GetParameters().Length == 0)
				{
					return m;
				}
			}
			return null;
		}

		// Methods with that name, most derived first; stops at MonoBehaviour.
		internal static MethodInfo[] Methods(Type t, string name)
		{
			Dictionary<string, MethodInfo[]> byName;
			if (!s_Methods.TryGetValue(t, out byName))
			{
				byName = new Dictionary<string, MethodInfo[]>();
				s_Methods[t] = byName;
			}
			MethodInfo[] found;
			if (!byName.TryGetValue(name, out found))
			{
				List<MethodInfo> list = new List<MethodInfo>();
				HashSet<MethodInfo> seenBase = new HashSet<MethodInfo>();
				for (Type k = t; k != null && k != typeof(MonoBehaviour) && k != typeof(Behaviour) && k != typeof(Component) && k != typeof(Object) && k != typeof(object); k = k.BaseType)
				{
					foreach (MethodInfo m in k.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (m.Name != name || m.IsGenericMethodDefinition || m.IsAbstract)
						{
							continue;
						}
						// Skip a base method that a derived one overrides.
						MethodInfo baseDef = m.GetBaseDefinition();
						if (seenBase.Contains(baseDef))
						{
							continue;
						}
						seenBase.Add(baseDef);
						list.Add(m);
					}
				}
				found = list.ToArray();
				byName[name] = found;
			}
			return found;
		}

		// The method to call for a message with an optional argument.
		internal static MethodInfo FindMethod(Type t, string name, object value, bool hasValue)
		{
			MethodInfo noArg = null;
			MethodInfo oneArg = null;
			foreach (MethodInfo m in Methods(t, name))
			{
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 0)
				{
					if (noArg == null)
					{
						noArg = m;
					}
				}
				else if (ps.Length == 1 && oneArg == null)
				{
					Type pt = ps[0].ParameterType;
					if (value == null ? (!pt.IsValueType || Nullable.GetUnderlyingType(pt) != null || !hasValue) : pt.IsInstanceOfType(value))
					{
						oneArg = m;
					}
				}
			}
			if (hasValue)
			{
				return oneArg ?? noArg;
			}
			return noArg ?? oneArg;
		}

		internal static object ArgFor(Type parameterType, object value)
		{
			if (value == null && parameterType.IsValueType)
			{
				return Activator.CreateInstance(parameterType);
			}
			return value;
		}

		// Sends a message to the scripts of one object. Returns whether any received it.
		internal static bool SendToObject(GameObject go, string methodName, object value, bool hasValue)
		{
			if (go is null || go.m_Destroyed || !go.activeInHierarchy)
			{
				return false;
			}
			bool received = false;
			foreach (Component c in go.m_Components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb is null || mb.m_Destroyed)
				{
					continue;
				}
				MethodInfo m = FindMethod(mb.GetType(), methodName, value, value != null);
				if (m == null)
				{
					continue;
				}
				received = true;
				ParameterInfo[] ps = m.GetParameters();
				object[] args = ps.Length == 0 ? null : new object[] { ArgFor(ps[0].ParameterType, value) };
				object result = Call(mb, m, args);
				IEnumerator routine = result as IEnumerator;
				if (routine != null && !mb.m_Destroyed && go.activeInHierarchy)
				{
					mb.StartCoroutine(routine);
				}
			}
			return received;
		}

		internal static void CallLifecycle(MonoBehaviour mb, MethodInfo m)
		{
			if (m == null)
			{
				return;
			}
			object result = Call(mb, m, null);
			IEnumerator routine = result as IEnumerator;
			if (routine != null && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy)
			{
				mb.StartCoroutine(routine);
			}
		}

		// Calls a script method; an exception is logged (as Unity does) and the frame goes on.
		internal static object Call(object target, MethodInfo m, object[] args)
		{
			try
			{
				return m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e, target as Object);
				return null;
			}
		}

		// Calls a method by name with no argument (Invoke/InvokeRepeating).
		internal static bool CallByName(MonoBehaviour mb, string methodName)
		{
			MethodInfo m = FindMethod(mb.GetType(), methodName, null, false);
			if (m == null)
			{
				return false;
			}
			ParameterInfo[] ps = m.GetParameters();
			object[] args = ps.Length == 0 ? null : new object[] { ArgFor(ps[0].ParameterType, null) };
			object result = Call(mb, m, args);
			IEnumerator routine = result as IEnumerator;
			if (routine != null && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy)
			{
				mb.StartCoroutine(routine);
			}
			return true;
		}
	}
}
