// Stand-in for the engine's scene and asset loading: fills a scene component's serialized references with blank
// objects, as the editor's inspector links would, and makes the blank prefab placeholders that Resources answers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Player
{
	/// <summary>
	/// Blank scene objects. A serialized field that references an engine object gets a blank one: a child object carrying
	/// the component the field names, or a blank asset (material, texture, clip). A field whose type is a component the
	/// scene holds once (a manager or a world control) is linked to that one instead.
	/// </summary>
	public static class Blanks
	{
		const int MaxDepth = 4;
		const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		/// <summary>Components the scene holds once, by type: fields of these types link to them.</summary>
		public static readonly Dictionary<Type, Component> SceneComponents = new Dictionary<Type, Component>();

		/// <summary>Fields the filler leaves alone, as "Type.field".</summary>
		public static readonly HashSet<string> Skipped = new HashSet<string>();

		/// <summary>Array lengths for particular fields, as "Type.field"; others get one element.</summary>
		public static readonly Dictionary<string, int> ArrayLengths = new Dictionary<string, int>();

		/// <summary>What a component expects beside it on its object, by type (base types included), added before it.</summary>
		public static readonly Dictionary<Type, Action<GameObject>> Companions = new Dictionary<Type, Action<GameObject>>();

		/// <summary>Links a component needs beyond blank objects, set after it is filled, by type.</summary>
		public static readonly Dictionary<Type, Action<Component>> Links = new Dictionary<Type, Action<Component>>();

		public static void Link(Component component)
		{
			Action<Component> link;
			if (Links.TryGetValue(component.GetType(), out link))
				link(component);
		}

		/// <summary>Adds the companions of the type and of its base types, then the component.</summary>
		public static Component AddWithCompanions(GameObject gameObject, Type type)
		{
			for (Type t = type; t != null && t != typeof(Component); t = t.BaseType)
			{
				Action<GameObject> companion;
				if (Companions.TryGetValue(t.IsGenericType ? t.GetGenericTypeDefinition() : t, out companion))
					companion(gameObject);
			}
			return gameObject.AddComponent(type);
		}

		public static T Add<T>(GameObject gameObject) where T : Component
		{
			return (T)Add(gameObject, typeof(T));
		}

		/// <summary>Adds the component and fills its references.</summary>
		public static Component Add(GameObject gameObject, Type type)
		{
			Component component = gameObject.GetComponent(type);
			if (component == null || component.GetType() != type)
				component = AddWithCompanions(gameObject, type);
			Fill(component, 0);
			Link(component);
			return component;
		}

		public static GameObject Child(GameObject parent, string name)
		{
			var child = new GameObject(name);
			child.transform.parent = parent.transform;
			return child;
		}

		/// <summary>Fills every null serialized reference of the object's fields.</summary>
		public static void Fill(object target, int depth)
		{
			if (depth > MaxDepth)
				return;
			for (Type type = target.GetType(); type != null && type.Assembly != typeof(Object).Assembly; type = type.BaseType)
			{
				foreach (FieldInfo field in type.GetFields(InstanceFields | BindingFlags.DeclaredOnly))
				{
					if (!IsSerialized(field) || Skipped.Contains(type.Name + "." + field.Name))
						continue;
					object value = field.GetValue(target);
					object filled = FillValue(target, field, value, depth);
					if (!ReferenceEquals(filled, value))
						field.SetValue(target, filled);
				}
			}
		}

		static bool IsSerialized(FieldInfo field)
		{
			if (field.IsStatic || field.IsInitOnly || field.IsNotSerialized)
				return false;
			return field.IsPublic || field.IsDefined(typeof(SerializeField), true);
		}

		static object FillValue(object owner, FieldInfo field, object value, int depth)
		{
			Type fieldType = field.FieldType;
			string key = field.DeclaringType.Name + "." + field.Name;
			if (fieldType.IsArray)
			{
				Type element = fieldType.GetElementType();
				var array = value as Array;
				if (!Fillable(element))
					return value;
				if (array == null || array.Length == 0)
				{
					int length;
					if (!ArrayLengths.TryGetValue(key, out length))
						length = element.IsEnum ? 0 : EnumKeyedLength(element);
					array = Array.CreateInstance(element, length);
				}
				for (int i = 0; i < array.Length; i++)
				{
					object item = array.GetValue(i);
					object made = Make(owner, element, field.Name + " " + i, item, depth, i);
					if (!ReferenceEquals(made, item))
						array.SetValue(made, i);
				}
				return array;
			}
			if (fieldType.IsGenericType && fieldType.GetGenericTypeDefinition() == typeof(List<>))
				return value;
			return Make(owner, fieldType, field.Name, value, depth, 0);
		}

		/// <summary>
		/// Element classes keyed by an enum field get one element per enum member; other plain classes none (their keys
		/// are the scene's data); engine objects one.
		/// </summary>
		static int EnumKeyedLength(Type element)
		{
			if (typeof(Object).IsAssignableFrom(element))
				return 1;
			FieldInfo label = EnumKey(element);
			return label != null ? Enum.GetValues(label.FieldType).Length : 0;
		}

		static FieldInfo EnumKey(Type element)
		{
			if (typeof(Object).IsAssignableFrom(element))
				return null;
			return element.GetFields(InstanceFields).FirstOrDefault(f => f.FieldType.IsEnum);
		}

		static bool Fillable(Type type)
		{
			if (typeof(Object).IsAssignableFrom(type))
				return true;
			return type.IsClass && !type.IsAbstract && type != typeof(string) && type.IsSerializable
				&& type.GetConstructor(Type.EmptyTypes) != null && !typeof(IEnumerable).IsAssignableFrom(type)
				&& !typeof(Delegate).IsAssignableFrom(type);
		}

		static object Make(object owner, Type type, string name, object current, int depth, int index)
		{
			if (!Fillable(type))
				return current;
			if (typeof(Object).IsAssignableFrom(type))
			{
				if (current is Object existing && existing != null)
					return current;
				return MakeObject(owner as Component, type, name, depth);
			}
			// A plain serializable class: create it, key it by its enum field, and fill its own references.
			object made = current ?? Activator.CreateInstance(type);
			FieldInfo enumKey = EnumKey(type);
			if (current == null && enumKey != null)
			{
				Array values = Enum.GetValues(enumKey.FieldType);
				enumKey.SetValue(made, values.GetValue(index % values.Length));
			}
			foreach (FieldInfo field in type.GetFields(InstanceFields))
			{
				if (!IsSerialized(field))
					continue;
				object value = field.GetValue(made);
				object filled = FillValue(owner, field, value, depth + 1);
				if (!ReferenceEquals(filled, value))
					field.SetValue(made, filled);
			}
			return made;
		}

		static Object MakeObject(Component owner, Type type, string name, int depth)
		{
			Component shared;
			if (SceneComponents.TryGetValue(type, out shared))
				return type == typeof(GameObject) ? (Object)shared.gameObject : shared;
			if (type == typeof(GameObject))
				return owner != null ? Child(owner.gameObject, name) : new GameObject(name);
			if (type == typeof(Transform))
				return (owner != null ? Child(owner.gameObject, name) : new GameObject(name)).transform;
			if (typeof(Component).IsAssignableFrom(type))
			{
				if (type.IsAbstract || type.IsGenericTypeDefinition)
					return null;
				if (depth >= MaxDepth)
					return null;
				GameObject holder = owner != null ? Child(owner.gameObject, name) : new GameObject(name);
				Component component = AddWithCompanions(holder, type);
				Fill(component, depth + 1);
				Link(component);
				return component;
			}
			return Asset(type, name);
		}

		/// <summary>A blank asset of the type (an abstract texture type gets a texture).</summary>
		public static Object Asset(Type type, string name)
		{
			Object asset;
			if (type == typeof(Texture) || type == typeof(Texture2D))
				asset = new Texture2D(4, 4);
			else if (type == typeof(AudioClip))
				asset = AudioClip.Create(name, 4410, 1, 44100, false);
			else if (type.IsAbstract)
				return null;
			else
				asset = (Object)Activator.CreateInstance(type, true);
			asset.name = name;
			return asset;
		}
	}
}
