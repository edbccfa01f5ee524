// Stand-in for UnityEngine.Component: something attached to a GameObject, with the component look-ups and shortcuts.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Base of everything attached to a GameObject. The old shortcut properties (renderer, collider, rigidbody,
	/// camera) return the typed component or null.
	/// </summary>
	public class Component : Object
	{
		internal GameObject gameObjectRef;

		internal void AttachTo(GameObject go)
		{
			gameObjectRef = go;
		}

		internal override string GetObjectName() { return gameObjectRef != null ? gameObjectRef.name : ""; }
		internal override void SetObjectName(string value) { if (gameObjectRef != null) gameObjectRef.name = value; }

		public GameObject gameObject { get { return gameObjectRef; } }

		public Transform transform { get { return gameObjectRef != null ? gameObjectRef.transform : null; } }

		public T GetComponent<T>()
		{
			return gameObjectRef.GetComponent<T>();
		}

		public Component GetComponent(string type)
		{
			return gameObjectRef.GetComponentByName(type);
		}

		public T GetComponentInChildren<T>()
		{
			List<T> found = new List<T>(1);
			gameObjectRef.CollectInChildren(found, false, true);
			return found.Count > 0 ? found[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return gameObjectRef.GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return gameObjectRef.GetComponentsInChildren<T>(includeInactive);
		}

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }

		internal override void DestroyNow()
		{
			if (isDestroyed)
				return;
			if (this is Transform)
			{
				Debug.LogError("Can't destroy Transform component of '" + name + "'. Destroy the GameObject instead.");
				return;
			}
			if (this is MonoBehaviour mb)
				mb.SendDisableForDestroy();
			DestroyComponentNow();
		}

		/// <summary>Sends OnDestroy (scripts), detaches the component and marks it destroyed.</summary>
		internal virtual void DestroyComponentNow()
		{
			isDestroyed = true;
			if (gameObjectRef != null)
				gameObjectRef.RemoveComponent(this);
			SceneRegistry.UnregisterComponent(this);
		}
	}
}
