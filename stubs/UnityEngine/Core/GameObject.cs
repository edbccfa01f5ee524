// Stand-in for UnityEngine.GameObject: a named, tagged object holding a Transform and components, with activation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// A scene object. Always has a Transform. Activation follows the engine: an object is active in the hierarchy
	/// when it and all its parents are active; messages, coroutines and look-ups see only such objects.
	/// </summary>
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		readonly Transform ownTransform;
		bool active = true;
		string tagName = "Untagged";
		string goName;

		/// <summary>Set for prefab assets (see Resources.CreatePrefab / Resources.Register).</summary>
		internal bool isAssetRoot;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			goName = name ?? "";
			ownTransform = new Transform();
			ownTransform.AttachTo(this);
			components.Add(ownTransform);
			SceneRegistry.Register(this);
		}

		internal override string GetObjectName() { return goName; }
		internal override void SetObjectName(string value) { goName = value ?? ""; }

		public Transform transform { get { return ownTransform; } }

		public GameObject gameObject { get { return this; } }

		public string tag
		{
			get { return tagName; }
			// Any non-empty string becomes the tag in this stub, while Unity rejects a tag not
			// defined in its tag settings with an error; null or empty falls back to "Untagged"
			// here.
			set { tagName = string.IsNullOrEmpty(value) ? "Untagged" : value; }
		}

		/// <summary>
		/// Any integer is stored as the layer in this stub, while Unity accepts only layers 0 to 31
		/// and logs an error for others.
		/// </summary>
		public int layer { get; set; }

		public bool isStatic { get; set; }

		public bool activeSelf { get { return active; } }

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = ownTransform; t != null; t = t.parentTransform)
					if (!t.gameObjectRef.active)
						return false;
				return true;
			}
		}

		/// <summary>True when this object belongs to a prefab asset rather than to the scene.</summary>
		internal bool IsAsset
		{
			get
			{
				for (Transform t = ownTransform; t != null; t = t.parentTransform)
					if (t.gameObjectRef.isAssetRoot)
						return true;
				return false;
			}
		}

		/// <summary>Active in the hierarchy and part of the scene (not a prefab asset, not destroyed).</summary>
		internal bool IsLive
		{
			get { return !isDestroyed && activeInHierarchy && !IsAsset; }
		}

		public void SetActive(bool value)
		{
			if (isDestroyed || active == value)
				return;
			active = value;
			RefreshHierarchy();
		}

		/// <summary>Sends Awake/OnEnable/OnDisable as needed to every script in this object's subtree.</summary>
		internal void RefreshHierarchy()
		{
			List<GameObject> subtree = new List<GameObject>();
			CollectSubtree(subtree);
			foreach (GameObject go in subtree)
			{
				if (go.isDestroyed)
					continue;
				foreach (Component c in go.components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null && !mb.isDestroyed)
						mb.RefreshState();
				}
			}
		}

		internal void CollectSubtree(List<GameObject> into)
		{
			into.Add(this);
			foreach (Transform child in ownTransform.children.ToArray())
				child.gameObjectRef.CollectSubtree(into);
		}

		// ---- Components --------------------------------------------------------------------------------

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			if (isDestroyed)
				throw new InvalidOperationException("Cannot add a component to a destroyed GameObject");
			if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type))
				throw new ArgumentException("Cannot add component of type " + type);
			// No RequireComponent or DisallowMultipleComponent attribute is read in this stub, so
			// required components are not added first and duplicates are allowed, unlike Unity.
			Component c = (Component)Activator.CreateInstance(type, true);
			c.AttachTo(this);
			components.Add(c);
			SceneRegistry.RegisterComponent(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
				mb.RefreshState();
			return c;
		}

		internal void RemoveComponent(Component c)
		{
			components.Remove(c);
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components)
				if (c is T && !c.isDestroyed)
					return (T)(object)c;
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (type.IsInstanceOfType(c) && !c.isDestroyed)
					return c;
			return null;
		}

		internal Component GetComponentByName(string typeName)
		{
			foreach (Component c in components)
			{
				if (c.isDestroyed)
					continue;
				for (Type t = c.GetType(); t != null && t != typeof(Component); t = t.BaseType)
					if (t.Name == typeName || t.FullName == typeName)
						return c;
			}
			return null;
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> found = new List<T>();
			CollectInChildren(found, includeInactive, false);
			return found.ToArray();
		}

		internal void CollectInChildren<T>(List<T> found, bool includeInactive, bool firstOnly)
		{
			if (!includeInactive && !activeInHierarchy)
				return;
			foreach (Component c in components)
			{
				if (c is T && !c.isDestroyed)
				{
					found.Add((T)(object)c);
					if (firstOnly)
						return;
				}
			}
			foreach (Transform child in ownTransform.children)
			{
				child.gameObjectRef.CollectInChildren(found, includeInactive, firstOnly);
				if (firstOnly && found.Count > 0)
					return;
			}
		}

		public Renderer renderer { get { return GetComponent<Renderer>(); } }

		// ---- Static look-ups ---------------------------------------------------------------------------

		/// <summary>Finds an active scene object by name; a name with '/' is a path from a root object.</summary>
		public static GameObject Find(string name)
		{
			if (name == null)
				return null;
			if (name.Contains("/"))
			{
				string[] parts = name.TrimStart('/').Split('/');
				foreach (GameObject root in SceneRegistry.AllGameObjects())
				{
					if (root.ownTransform.parentTransform != null || root.name != parts[0] || !root.IsLive)
						continue;
					Transform t = root.ownTransform;
					for (int i = 1; i < parts.Length && t != null; i++)
						t = t.Find(parts[i]);
					if (t != null && t.gameObjectRef.IsLive)
						return t.gameObjectRef;
				}
				return null;
			}
			foreach (GameObject go in SceneRegistry.AllGameObjects())
				if (go.goName == name && go.IsLive)
					return go;
			return null;
		}

		/// <summary>
		/// A tag that is not defined gives an empty array in this stub, unlike Unity, which throws.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> found = new List<GameObject>();
			foreach (GameObject go in SceneRegistry.AllGameObjects())
				if (go.tagName == tag && go.IsLive)
					found.Add(go);
			return found.ToArray();
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach (GameObject go in SceneRegistry.AllGameObjects())
				if (go.tagName == tag && go.IsLive)
					return go;
			return null;
		}

		// ---- Destruction -------------------------------------------------------------------------------

		bool destroying;

		internal override void DestroyNow()
		{
			if (isDestroyed || destroying)
				return;
			destroying = true;
			List<GameObject> subtree = new List<GameObject>();
			CollectSubtree(subtree);
			// OnDisable for everything that was enabled, then OnDestroy, as the engine does.
			foreach (GameObject go in subtree)
				foreach (Component c in go.components.ToArray())
					if (c is MonoBehaviour mb && !mb.isDestroyed)
						mb.SendDisableForDestroy();
			foreach (GameObject go in subtree)
				foreach (Component c in go.components.ToArray())
					if (!c.isDestroyed)
						c.DestroyComponentNow();
			ownTransform.DetachFromParent();
			foreach (GameObject go in subtree)
			{
				go.isDestroyed = true;
				go.ownTransform.children.Clear();
				SceneRegistry.Unregister(go);
			}
		}
	}
}
