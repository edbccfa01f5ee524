// Stand-in for the engine's object cloning behind Object.Instantiate: hierarchy copies with serialized fields, and asset copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	/// <summary>
	/// Copies objects the way Instantiate does. A GameObject (or a component's GameObject) is copied with its
	/// whole hierarchy: scripts get their serialized fields (public, or [SerializeField]) copied by value, engine
	/// components all their fields; references to objects inside the copied hierarchy point to the copies. The copy
	/// is placed at the root with the original's world position and rotation, then woken (Awake, OnEnable) if active.
	/// Any other object (Material, Mesh, Texture...) is copied memberwise, with its arrays and collections copied.
	/// </summary>
	internal static class ObjectCloner
	{
		const int MaxDepth = 7;
		static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		internal static Object Clone(Object original)
		{
			if (original == null)
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject go = original as GameObject;
			Component component = original as Component;
			if (go == null && component != null)
				go = component.gameObject;
			if (go != null)
			{
				Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
				GameObject copy = CloneHierarchy(go, map);
				return component != null ? map[component] : copy;
			}
			return CloneAsset(original);
		}

		static GameObject CloneHierarchy(GameObject original, Dictionary<Object, Object> map)
		{
			List<(Component, Component)> pairs = new List<(Component, Component)>();
			GameObject root = CreateCopy(original, null, map, pairs);
			// Keep the copy asleep while fields are copied.
			root.isAssetRoot = true;
			root.name = original.name + "(Clone)";
			root.transform.localPosition = original.transform.position;
			root.transform.localRotation = original.transform.rotation;
			root.transform.localScale = original.transform.localScale;

			foreach ((Component from, Component to) in pairs)
				CopyComponent(from, to, map);

			root.isAssetRoot = false;
			root.RefreshHierarchy();
			return root;
		}

		static GameObject CreateCopy(GameObject original, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
		{
			GameObject copy = new GameObject(original.name);
			if (parent == null)
				copy.isAssetRoot = true;
			copy.tag = original.tag;
			copy.layer = original.layer;
			copy.isStatic = original.isStatic;
			copy.hideFlags = original.hideFlags;
			if (!original.activeSelf)
				copy.SetActive(false);
			map[original] = copy;
			map[original.transform] = copy.transform;
			if (parent != null)
				copy.transform.SetParentKeepLocal(parent);
			copy.transform.CopyLocalFrom(original.transform);

			foreach (Component c in original.components.ToArray())
			{
				if (c is Transform || c.isDestroyed)
					continue;
				Component cc = copy.AddComponent(c.GetType());
				map[c] = cc;
				pairs.Add((c, cc));
			}
			foreach (Transform child in original.transform.children.ToArray())
				CreateCopy(child.gameObject, copy.transform, map, pairs);
			return copy;
		}

		static void CopyComponent(Component from, Component to, Dictionary<Object, Object> map)
		{
			if (from is Behaviour fb)
				((Behaviour)to).SetEnabledSilently(fb.enabled);
			to.hideFlags = from.hideFlags;
			if (from is MonoBehaviour)
			{
				for (Type t = from.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (!IsSerializedField(f) || !IsSerializableType(f.FieldType, 0))
							continue;
						f.SetValue(to, CopySerialized(f.GetValue(from), f.FieldType, map, 0));
					}
				}
			}
			else
			{
				for (Type t = from.GetType(); t != null && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				{
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (f.IsDefined(typeof(NonSerializedAttribute), false))
							continue;
						f.SetValue(to, CopyPlain(f.GetValue(from), map));
					}
				}
			}
		}

		static bool IsSerializedField(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false))
				return false;
			return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
		}

		static bool IsSerializableType(Type t, int depth)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string))
				return true;
			if (typeof(Object).IsAssignableFrom(t))
				return true;
			if (t.IsArray)
				return t.GetArrayRank() == 1 && depth == 0 && IsSerializableElement(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return depth == 0 && IsSerializableElement(t.GetGenericArguments()[0]);
			if (t.IsValueType)
				return t.Assembly == typeof(Object).Assembly || (t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericType && t.Assembly != typeof(object).Assembly);
			return IsSerializableClass(t);
		}

		static bool IsSerializableElement(Type t)
		{
			if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
				return false;
			return IsSerializableType(t, 1);
		}

		static bool IsSerializableClass(Type t)
		{
			return t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t)
				&& t.Assembly != typeof(object).Assembly && (t.Namespace == null || !t.Namespace.StartsWith("System", StringComparison.Ordinal));
		}

		/// <summary>A value copied as the engine's serializer would: by value, with in-hierarchy references remapped.</summary>
		static object CopySerialized(object value, Type fieldType, Dictionary<Object, Object> map, int depth)
		{
			if (value == null)
			{
				// The serializer never leaves these null.
				if (fieldType.IsArray)
					return Array.CreateInstance(fieldType.GetElementType(), 0);
				if (fieldType.IsGenericType && fieldType.GetGenericTypeDefinition() == typeof(List<>))
					return Activator.CreateInstance(fieldType);
				if (IsSerializableClass(fieldType) && depth < MaxDepth)
					return CopySerialized(NewInstance(fieldType), fieldType, map, depth);
				return null;
			}
			if (value is Object o)
				return Remap(o, map);
			Type t = value.GetType();
			if (t.IsPrimitive || t.IsEnum || t.IsValueType || value is string)
				return value;
			if (value is Array array)
			{
				Type elementType = t.GetElementType();
				Array result = Array.CreateInstance(elementType, array.Length);
				for (int i = 0; i < array.Length; i++)
					result.SetValue(CopySerialized(array.GetValue(i), elementType, map, depth + 1), i);
				return result;
			}
			if (value is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type elementType = t.GetGenericArguments()[0];
				IList result = (IList)Activator.CreateInstance(t);
				foreach (object item in list)
					result.Add(CopySerialized(item, elementType, map, depth + 1));
				return result;
			}
			if (IsSerializableClass(t))
			{
				if (depth >= MaxDepth)
					return null;
				object result = NewInstance(t);
				for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
				{
					foreach (FieldInfo f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (!IsSerializedField(f) || !IsSerializableType(f.FieldType, 0))
							continue;
						f.SetValue(result, CopySerialized(f.GetValue(value), f.FieldType, map, depth + 1));
					}
				}
				return result;
			}
			return value;
		}

		static object NewInstance(Type t)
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

		/// <summary>A field of an engine component: references remapped, arrays and collections copied.</summary>
		static object CopyPlain(object value, Dictionary<Object, Object> map)
		{
			if (value == null)
				return null;
			if (value is Object o)
				return Remap(o, map);
			if (value is Array array && array.Rank == 1)
			{
				Array result = (Array)array.Clone();
				if (!array.GetType().GetElementType().IsValueType)
					for (int i = 0; i < result.Length; i++)
						if (result.GetValue(i) is Object element)
							result.SetValue(Remap(element, map), i);
				return result;
			}
			return CopyCollection(value);
		}

		static Object Remap(Object o, Dictionary<Object, Object> map)
		{
			Object mapped;
			return map.TryGetValue(o, out mapped) ? mapped : o;
		}

		/// <summary>A new List/Dictionary/HashSet... with the same items, or the value itself.</summary>
		static object CopyCollection(object value)
		{
			Type t = value.GetType();
			if (value is Array array)
				return array.Clone();
			if (!t.IsGenericType || t.Assembly != typeof(List<>).Assembly || !(value is IEnumerable))
				return value;
			foreach (ConstructorInfo ctor in t.GetConstructors())
			{
				ParameterInfo[] ps = ctor.GetParameters();
				if (ps.Length == 1 && ps[0].ParameterType.IsInstanceOfType(value) && ps[0].ParameterType != typeof(int)
					&& (ps[0].ParameterType.IsInterface))
				{
					try
					{
						return ctor.Invoke(new object[] { value });
					}
					catch (Exception)
					{
					}
				}
			}
			return value;
		}

		static Object CloneAsset(Object original)
		{
			// Every field is carried over here, serialized or not, and only arrays and collections
			// are copied, so objects in other fields stay shared with the original. Unity instead
			// copies a ScriptableObject through its serializer, which copies only serialized
			// fields, by value.
			Object copy = (Object)memberwiseClone.Invoke(original, null);
			copy.instanceId = Object.NewInstanceId();
			copy.isDestroyed = false;
			copy.destroyPending = false;
			for (Type t = original.GetType(); t != null && t != typeof(Object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					object v = f.GetValue(copy);
					if (v == null || v is Object || v is string || f.FieldType.IsValueType)
						continue;
					object c = CopyCollection(v);
					if (!ReferenceEquals(c, v))
						f.SetValue(copy, c);
				}
			}
			copy.name = original.name + "(Clone)";
			copy.OnCloned();
			return copy;
		}
	}
}
