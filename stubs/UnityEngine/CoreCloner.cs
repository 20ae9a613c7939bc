// Stand-in for the Unity engine: Instantiate's copy of a hierarchy, copying fields the way Unity's serializer does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		sealed class RefComparer : IEqualityComparer<object>
		{
			public static readonly RefComparer Instance = new RefComparer();

			public new bool Equals(object a, object b)
			{
				return ReferenceEquals(a, b);
			}

			public int GetHashCode(object o)
			{
				return RuntimeHelpers.GetHashCode(o);
			}
		}

		// Returned by CopyValue for values Unity does not serialize (the field keeps its constructed value).
		static readonly object NotSerialized = new object();
		const int MaxDepth = 10;

		static readonly Assembly s_EngineAssembly = typeof(Object).Assembly;
		static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

		// Copies the hierarchy under go: objects, components (through their constructors), then fields, with references
		// to anything inside the copied hierarchy pointing at the copies. Awake/OnEnable run once everything is set.
		internal static GameObject CloneHierarchy(GameObject source, Vector3? position, Quaternion? rotation)
		{
			Dictionary<object, object> map = new Dictionary<object, object>(RefComparer.Instance);
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject clone = null;
			Engine.Construct(() =>
			{
				GameObject root = CreateObjects(source, null, map, pairs);
				root.name = source.name + "(Clone)";
				if (!position.HasValue && !(source.m_Transform.m_Parent is null))
				{
					// A copy of a child object keeps its place in the world.
					root.m_Transform.localPosition = source.m_Transform.position;
					root.m_Transform.localRotation = source.m_Transform.rotation;
					root.m_Transform.localScale = source.m_Transform.lossyScale;
				}
				if (position.HasValue)
				{
					root.m_Transform.localPosition = position.Value;
				}
				if (rotation.HasValue)
				{
					root.m_Transform.localRotation = rotation.Value;
				}
				foreach (KeyValuePair<Component, Component> pair in pairs)
				{
					CopyComponent(pair.Key, pair.Value, map);
				}
				clone = root;
			});
			return clone;
		}

		static GameObject CreateObjects(GameObject source, Transform parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject go = new GameObject(source.name);
			go.m_ActiveSelf = source.m_ActiveSelf;
			go.tag = source.tag;
			go.layer = source.layer;
			go.isStatic = source.isStatic;
			go.hideFlags = source.hideFlags;
			Transform t = go.m_Transform;
			Transform st = source.m_Transform;
			t.localPosition = st.localPosition;
			t.localRotation = st.localRotation;
			t.localScale = st.localScale;
			if (!(parent is null))
			{
				t.m_Parent = parent;
				parent.m_Children.Add(t);
			}
			map[source] = go;
			map[st] = t;
			foreach (Component c in source.m_Components)
			{
				if (c is Transform || c.m_Destroyed)
				{
					continue;
				}
				Component copy = (Component)CreateInstance(c.GetType());
				go.AttachComponent(copy);
				copy.OnAttached();
				Behaviour b = c as Behaviour;
				if (!(b is null))
				{
					((Behaviour)copy).m_Enabled = b.m_Enabled;
				}
				map[c] = copy;
				pairs.Add(new KeyValuePair<Component, Component>(c, copy));
			}
			foreach (Transform child in st.m_Children)
			{
				if (!child.m_Destroyed)
				{
					CreateObjects(child.m_GameObject, t, map, pairs);
				}
			}
			return go;
		}

		static object CreateInstance(Type t)
		{
			try
			{
				return Activator.CreateInstance(t, true);
			}
			catch (MissingMethodException)
			{
				return RuntimeHelpers.GetUninitializedObject(t);
			}
		}

		static bool IsEngineBase(Type t)
		{
			return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform) || t == typeof(object);
		}

		// Instance fields declared below the engine's base classes, most derived last.
		static FieldInfo[] Fields(Type type)
		{
			FieldInfo[] result;
			if (s_Fields.TryGetValue(type, out result))
			{
				return result;
			}
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsLiteral)
					{
						continue;
					}
					list.Add(f);
				}
			}
			result = list.ToArray();
			s_Fields[type] = result;
			return result;
		}

		// Whether Unity's serializer keeps this field (engine types keep their whole state).
		static bool IsSerialized(FieldInfo f)
		{
			if (f.DeclaringType.Assembly == s_EngineAssembly)
			{
				return true;
			}
			if (f.IsInitOnly || f.IsNotSerialized)
			{
				return false;
			}
			if (f.IsPublic)
			{
				return true;
			}
			return f.IsDefined(typeof(SerializeField), true);
		}

		static void CopyComponent(Component source, Component target, Dictionary<object, object> map)
		{
			CopyFields(source, target, source.GetType(), map, 0);
		}

		static void CopyFields(object source, object target, Type type, Dictionary<object, object> map, int depth)
		{
			foreach (FieldInfo f in Fields(type))
			{
				if (!IsSerialized(f))
				{
					continue;
				}
				bool engineField = f.DeclaringType.Assembly == s_EngineAssembly;
				object v = f.GetValue(source);
				object copy;
				if (v == null)
				{
					copy = engineField ? null : NullValue(f.FieldType, depth);
					if (copy == NotSerialized)
					{
						continue;
					}
				}
				else
				{
					copy = CopyValue(v, map, depth, engineField);
				}
				if (copy == NotSerialized)
				{
					if (engineField)
					{
						f.SetValue(target, v);
					}
					continue;
				}
				f.SetValue(target, copy);
			}
		}

		// What Unity's serializer gives a field that is null: empty arrays and lists, new serializable objects.
		static object NullValue(Type type, int depth)
		{
			if (type.IsArray && type.GetArrayRank() == 1 && IsSerializableType(type.GetElementType()))
			{
				return Array.CreateInstance(type.GetElementType(), 0);
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && IsSerializableType(type.GetGenericArguments()[0]))
			{
				return Activator.CreateInstance(type);
			}
			if (depth < 7 && IsSerializableClass(type))
			{
				object o = CreateInstance(type);
				Normalize(o, type, depth + 1);
				return o;
			}
			if (type == typeof(string))
			{
				return "";
			}
			return NotSerialized;
		}

		static bool IsSerializableClass(Type t)
		{
			return t.IsClass && !t.IsAbstract && !t.IsGenericType && t.IsSerializable && t.Assembly != s_EngineAssembly
				&& !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t) && t != typeof(string)
				&& !t.IsArray && !(t.Namespace ?? "").StartsWith("System") && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
		}

		static bool IsSerializableType(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
			{
				return true;
			}
			if (t.Assembly == s_EngineAssembly)
			{
				return true;
			}
			if (t.IsValueType)
			{
				return t.IsSerializable;
			}
			return IsSerializableClass(t);
		}

		static object CopyValue(object v, Dictionary<object, object> map, int depth, bool engineField)
		{
			Object uo = v as Object;
			if (!(uo is null))
			{
				object mapped;
				return map.TryGetValue(uo, out mapped) ? mapped : uo;
			}
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string || v is decimal)
			{
				return v;
			}
			if (depth > MaxDepth)
			{
				return engineField ? v : NotSerialized;
			}
			Array arr = v as Array;
			if (arr != null)
			{
				if (arr.Rank != 1 || (!engineField && !IsSerializableType(t.GetElementType())))
				{
					return NotSerialized;
				}
				Array copy = Array.CreateInstance(t.GetElementType(), arr.Length);
				for (int i = 0; i < arr.Length; i++)
				{
					object e = arr.GetValue(i);
					object ec = e == null ? null : CopyValue(e, map, depth + 1, engineField);
					copy.SetValue(ec == NotSerialized ? e : ec, i);
				}
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				if (!engineField && !IsSerializableType(t.GetGenericArguments()[0]))
				{
					return NotSerialized;
				}
				IList src = (IList)v;
				IList copy = (IList)Activator.CreateInstance(t);
				foreach (object e in src)
				{
					object ec = e == null ? null : CopyValue(e, map, depth + 1, engineField);
					copy.Add(ec == NotSerialized ? e : ec);
				}
				return copy;
			}
			if (t.Assembly == s_EngineAssembly)
			{
				if (t.IsValueType)
				{
					return v;
				}
				// Engine value classes (curves, styles, states, ...) are copied with their whole state, once each.
				object done;
				if (map.TryGetValue(v, out done))
				{
					return done;
				}
				object copy = CreateInstance(t);
				map[v] = copy;
				for (Type k = t; k != null && k != typeof(object); k = k.BaseType)
				{
					foreach (FieldInfo f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						object fv = f.GetValue(v);
						object fc = fv == null ? null : CopyValue(fv, map, depth + 1, true);
						f.SetValue(copy, fc == NotSerialized ? fv : fc);
					}
				}
				return copy;
			}
			if (engineField)
			{
				// Engine-internal helpers (dictionaries and such) are shared; the engine type handles its copies.
				return NotSerialized;
			}
			if (t.IsValueType)
			{
				if (t.IsSerializable && !(t.Namespace ?? "").StartsWith("System"))
				{
					object copy = CreateInstance(t);
					CopyFields(v, copy, t, map, depth + 1);
					return copy;
				}
				return v;
			}
			// The copy keeps the value's runtime type; Unity's serializer builds the field's
			// declared type, so fields only a derived class adds are lost there.
			if (IsSerializableClass(t))
			{
				object copy = CreateInstance(t);
				CopyFields(v, copy, t, map, depth + 1);
				return copy;
			}
			return NotSerialized;
		}

		// Gives a built object's null serialized fields the values Unity's loader would (empty arrays and lists,
		// new serializable objects), so scene and prefab builders need not set every field.
		internal static void Normalize(Component c)
		{
			if (c is null || c.m_Destroyed || c.GetType().Assembly == s_EngineAssembly)
			{
				return;
			}
			Normalize(c, c.GetType(), 0);
		}

		static void Normalize(object o, Type type, int depth)
		{
			foreach (FieldInfo f in Fields(type))
			{
				if (f.DeclaringType.Assembly == s_EngineAssembly || !IsSerialized(f))
				{
					continue;
				}
				object v = f.GetValue(o);
				if (v == null)
				{
					object nv = NullValue(f.FieldType, depth);
					if (nv != NotSerialized)
					{
						f.SetValue(o, nv);
					}
				}
				else if (depth < 7 && IsSerializableClass(v.GetType()))
				{
					// A serializable object set by a field initialiser still has its own unset fields filled.
					Normalize(v, v.GetType(), depth + 1);
				}
			}
		}
	}
}
