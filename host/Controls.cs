// The start's scene-building helpers: objects with components, filling a component's unset object
// fields as a scene file would, and finding controls by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Host
{
	public static class Controls
	{
		// A control the player can touch now (shown, in a panel that is in), by its object's name
		// or the text on it; "Parent/Name" takes one under an object of that name.
		public static IUIObject Find(string name)
		{
			int slash = name.LastIndexOf('/');
			if (slash < 0)
			{
				return UIManager.HostFindControl(name);
			}
			string parent = name.Substring(0, slash);
			string leaf = name.Substring(slash + 1);
			foreach (IUIObject control in UIManager.HostListControls())
			{
				if (control.gameObject.name == leaf)
				{
					for (Transform t = control.gameObject.transform.parent; t != null; t = t.parent)
					{
						if (t.name == parent)
						{
							return control;
						}
					}
				}
			}
			return null;
		}
	}

	public static class Build
	{
		public static GameObject Object(string name, Transform parent = null)
		{
			GameObject go = new GameObject(name);
			if (parent != null)
			{
				go.transform.parent = parent;
				go.transform.localPosition = Vector3.zero;
			}
			return go;
		}

		public static T Child<T>(string name, Transform parent) where T : Component
		{
			return Object(name, parent).AddComponent<T>();
		}

		// Unity hands a scene's components non-null arrays, lists, strings and serializable classes;
		// object fields left unset are filled here with child objects of their types, to the given
		// depth. Singletons are pointed at the one that exists, never made twice.
		public static void Fill(Component c, int depth = 1)
		{
			for (Type t = c.GetType(); t != null && t.Assembly != typeof(MonoBehaviour).Assembly && t.Assembly != typeof(UIButton).Assembly; t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsLiteral || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.IsDefined(typeof(NonSerializedAttribute), false))
					{
						continue;
					}
					object value = f.GetValue(c);
					Type ft = f.FieldType;
					if (value != null && !(value is UnityEngine.Object && (UnityEngine.Object)value == null))
					{
						continue;
					}
					object made = Make(ft, f.Name, c.transform, depth);
					if (made != null)
					{
						f.SetValue(c, made);
					}
				}
			}
		}

		private static object Make(Type ft, string name, Transform parent, int depth)
		{
			if (ft == typeof(string))
			{
				return "";
			}
			// Unity serializes an array or list only of elements it can serialize; others stay null.
			if (ft.IsArray)
			{
				return SerializableElement(ft.GetElementType()) ? Array.CreateInstance(ft.GetElementType(), 0) : null;
			}
			if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
			{
				return SerializableElement(ft.GetGenericArguments()[0]) ? Activator.CreateInstance(ft) : null;
			}
			if (ft == typeof(GameObject))
			{
				return depth > 0 ? Object(name, parent) : null;
			}
			if (typeof(Component).IsAssignableFrom(ft))
			{
				if (ft.IsAbstract || depth <= 0)
				{
					return null;
				}
				Component existing = Singleton(ft);
				if (existing != null || IsSingleton(ft) || typeof(BsGUI).IsAssignableFrom(ft))
				{
					return existing;
				}
				GameObject child = ft == typeof(Transform) ? Object(name, parent) : Object(name, parent);
				// A prefab's labels are the localised kind, which shows a #KEY# text in the locale.
				Component made = ft == typeof(Transform) ? child.transform : child.AddComponent(ft == typeof(SpriteText) ? typeof(SyberioLocalizedSpriteText) : ft);
				if (made is MonoBehaviour)
				{
					Fill(made, depth - 1);
				}
				return made;
			}
			if (!ft.IsValueType && !ft.IsAbstract && !ft.IsInterface && ft.IsDefined(typeof(SerializableAttribute), false)
				&& !typeof(UnityEngine.Object).IsAssignableFrom(ft) && !typeof(Delegate).IsAssignableFrom(ft) && ft.GetConstructor(Type.EmptyTypes) != null)
			{
				return Activator.CreateInstance(ft);
			}
			return null;
		}

		private static bool SerializableElement(Type t)
		{
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(UnityEngine.Object).IsAssignableFrom(t)
				|| t.Assembly == typeof(UnityEngine.Object).Assembly || t.IsDefined(typeof(SerializableAttribute), false);
		}

		private static bool IsSingleton(Type t)
		{
			for (; t != null; t = t.BaseType)
			{
				if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(SyberioExplicitSingletonComponent<>))
				{
					return true;
				}
			}
			return false;
		}

		private static Component Singleton(Type t)
		{
			return IsSingleton(t) ? (Component)UnityEngine.Object.FindObjectOfType(t) : null;
		}
	}
}
