// Stand-in for the Unity engine: the base Object (names, instance ids, Unity's null rule, Destroy, Instantiate, Find).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags
	{
		None = 0,
		HideInHierarchy = 1,
		HideInInspector = 2,
		DontSaveInEditor = 4,
		NotEditable = 8,
		DontSaveInBuild = 16,
		DontUnloadUnusedAsset = 32,
		DontSave = 52,
		HideAndDontSave = 61
	}

	public class Object
	{
		static int s_NextInstanceID = 0;

		internal int m_InstanceID;
		internal bool m_Destroyed;
		string m_Name = "";

		public Object()
		{
			m_InstanceID = NextInstanceID();
		}

		internal static int NextInstanceID()
		{
			s_NextInstanceID += 2;
			return s_NextInstanceID;
		}

		public string name
		{
			get { return GetNameInternal(); }
			set { SetNameInternal(value); }
		}

		internal virtual string GetNameInternal()
		{
			return m_Name;
		}

		internal virtual void SetNameInternal(string value)
		{
			m_Name = value ?? "";
		}

		public HideFlags hideFlags { get; set; }

		public int GetInstanceID()
		{
			return m_InstanceID;
		}

		public override int GetHashCode()
		{
			return m_InstanceID;
		}

		public override bool Equals(object other)
		{
			Object o = other as Object;
			if (o is null && other != null)
			{
				return false;
			}
			return CompareBaseObjects(this, o);
		}

		public override string ToString()
		{
			if (m_Destroyed)
			{
				return "null";
			}
			return name + " (" + GetType().FullName + ")";
		}

		static bool CompareBaseObjects(Object a, Object b)
		{
			bool aNull = a is null || a.m_Destroyed;
			bool bNull = b is null || b.m_Destroyed;
			if (aNull || bNull)
			{
				return aNull && bNull;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator ==(Object x, Object y)
		{
			return CompareBaseObjects(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !CompareBaseObjects(x, y);
		}

		public static implicit operator bool(Object exists)
		{
			return !CompareBaseObjects(exists, null);
		}

		// ---- Destroy ----

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if (obj is null || obj.m_Destroyed)
			{
				return;
			}
			if (obj is Transform)
			{
				Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
				return;
			}
			Engine.QueueDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			DestroyImmediate(obj, false);
		}

		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (obj is null || obj.m_Destroyed)
			{
				return;
			}
			if (obj is Transform)
			{
				Debug.LogError("Can't destroy Transform component of '" + obj.name + "'.");
				return;
			}
			obj.DestroyNow();
		}

		public static void DestroyObject(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void DestroyObject(Object obj, float t)
		{
			Destroy(obj, t);
		}

		internal virtual void DestroyNow()
		{
			m_Destroyed = true;
		}

		public static void DontDestroyOnLoad(Object target)
		{
			if (target is null || target.m_Destroyed)
			{
				return;
			}
			GameObject go = target as GameObject;
			if (go is null)
			{
				Component c = target as Component;
				if (!(c is null))
				{
					go = c.gameObject;
				}
			}
			if (!(go is null))
			{
				go.transform.root.gameObject.m_DontDestroyOnLoad = true;
			}
			else
			{
				target.m_DontDestroyOnLoadAsset = true;
			}
		}

		internal bool m_DontDestroyOnLoadAsset;

		// ---- Find ----

		public static Object FindObjectOfType(Type type)
		{
			Object[] all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			return CollectObjects(type, false);
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return (T[])FindObjectsOfType(typeof(T));
		}

		public static Object[] FindSceneObjectsOfType(Type type)
		{
			return CollectObjects(type, false);
		}

		// Objects of the given type: components (or game objects) in the scene; with includeInactive also inactive ones,
		// the assets built so far (prefabs) and the other loaded assets.
		internal static Object[] CollectObjects(Type type, bool includeInactiveAndAssets)
		{
			List<Object> found = new List<Object>();
			List<GameObject> gos = new List<GameObject>(GameObject.AllLive);
			if (includeInactiveAndAssets)
			{
				gos.AddRange(GameObject.AllAssets);
			}
			foreach (GameObject go in gos)
			{
				if (go.m_Destroyed || (!includeInactiveAndAssets && !go.activeInHierarchy))
				{
					continue;
				}
				if (type.IsInstanceOfType(go))
				{
					found.Add(go);
					continue;
				}
				foreach (Component c in go.m_Components)
				{
					if (!c.m_Destroyed && type.IsInstanceOfType(c))
					{
						found.Add(c);
					}
				}
			}
			if (includeInactiveAndAssets)
			{
				foreach (Object asset in Resources.LoadedAssets())
				{
					if (!asset.m_Destroyed && type.IsInstanceOfType(asset) && !found.Contains(asset))
					{
						found.Add(asset);
					}
				}
			}
			Type elementType = typeof(Object).IsAssignableFrom(type) ? type : typeof(Object);
			Array result = Array.CreateInstance(elementType, found.Count);
			for (int i = 0; i < found.Count; i++)
			{
				result.SetValue(found[i], i);
			}
			return (Object[])result;
		}

		// ---- Instantiate ----

		public static Object Instantiate(Object original)
		{
			return CloneObject(original, null, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return CloneObject(original, position, rotation);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)CloneObject(original, null, null);
		}

		static Object CloneObject(Object original, Vector3? position, Quaternion? rotation)
		{
			if (original is null || original.m_Destroyed)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject go = original as GameObject;
			Component comp = original as Component;
			if (!(comp is null))
			{
				go = comp.gameObject;
			}
			if (go is null)
			{
				Object copy = original.CloneAsset();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			GameObject clone = Cloner.CloneHierarchy(go, position, rotation);
			if (!(comp is null))
			{
				int index = go.m_Components.IndexOf(comp);
				return clone.m_Components[index];
			}
			return clone;
		}

		// Copy of a non-scene object (material, mesh, shader, text asset, ...): a shallow copy whose collections are
		// copied so the copy can change without touching the original. Types needing more may override.
		internal virtual Object CloneAsset()
		{
			Object copy = (Object)MemberwiseClone();
			copy.m_InstanceID = NextInstanceID();
			copy.m_Destroyed = false;
			copy.m_DontDestroyOnLoadAsset = false;
			for (Type t = copy.GetType(); t != null && t != typeof(Object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					object v = f.GetValue(copy);
					if (v == null)
					{
						continue;
					}
					if (v is Array arr)
					{
						f.SetValue(copy, arr.Clone());
					}
					else if (v is ICollection && v.GetType().IsGenericType)
					{
						Type gt = v.GetType().GetGenericTypeDefinition();
						if (gt == typeof(List<>) || gt == typeof(Dictionary<,>) || gt == typeof(HashSet<>))
						{
							f.SetValue(copy, Activator.CreateInstance(v.GetType(), v));
						}
					}
				}
			}
			return copy;
		}
	}

	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}

	// ---- Attributes the scripts put on their classes and fields ----

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public sealed class HideInInspector : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public sealed class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName)
		{
			componentMenu = menuName;
		}

		public AddComponentMenu(string menuName, int order)
		{
			componentMenu = menuName;
			componentOrder = order;
		}

		public string componentMenu { get; private set; }

		public int componentOrder { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;
		public Type m_Type1;
		public Type m_Type2;

		public RequireComponent(Type requiredComponent)
		{
			m_Type0 = requiredComponent;
		}

		public RequireComponent(Type requiredComponent, Type requiredComponent2)
		{
			m_Type0 = requiredComponent;
			m_Type1 = requiredComponent2;
		}

		public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3)
		{
			m_Type0 = requiredComponent;
			m_Type1 = requiredComponent2;
			m_Type2 = requiredComponent3;
		}
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public sealed class ExecuteInEditMode : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public sealed class DisallowMultipleComponent : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
	public sealed class ContextMenu : Attribute
	{
		public ContextMenu(string name)
		{
			menuItem = name;
		}

		public string menuItem { get; private set; }
	}
}
