// Stand-in for UnityEngine.Object: identity, Unity's null rule for destroyed objects, Instantiate, Destroy and scene look-ups.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Base of every engine object. A destroyed object compares equal to null (==, Equals, implicit bool),
	/// as in the engine.
	/// </summary>
	public class Object
	{
		static int nextInstanceId;

		internal int instanceId;
		internal bool isDestroyed;
		internal bool destroyPending;
		string objectName = "";

		public Object()
		{
			instanceId = NewInstanceId();
		}

		internal static int NewInstanceId()
		{
			return System.Threading.Interlocked.Increment(ref nextInstanceId);
		}

		public string name
		{
			get { return GetObjectName(); }
			set { SetObjectName(value); }
		}

		internal virtual string GetObjectName() { return objectName; }
		internal virtual void SetObjectName(string value) { objectName = value; }

		public HideFlags hideFlags { get; set; }

		static bool IsNullOrDead(Object o)
		{
			return (object)o == null || o.isDestroyed;
		}

		public static bool operator ==(Object x, Object y)
		{
			bool xNull = IsNullOrDead(x);
			bool yNull = IsNullOrDead(y);
			if (xNull || yNull)
				return xNull && yNull;
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !(x == y);
		}

		public static implicit operator bool(Object exists)
		{
			return !IsNullOrDead(exists);
		}

		public override bool Equals(object other)
		{
			Object otherObject = other as Object;
			if (otherObject == null && other != null && !(other is Object))
				return false;
			return this == otherObject;
		}

		public override int GetHashCode()
		{
			return instanceId;
		}

		public override string ToString()
		{
			return isDestroyed ? "null" : name + " (" + GetType().FullName + ")";
		}

		/// <summary>
		/// Called on a memberwise copy made by Instantiate of an asset (Material, Mesh, Texture...), after arrays and
		/// generic collections held in fields have been copied. Override to copy anything else that must not be shared.
		/// </summary>
		protected internal virtual void OnCloned() { }

		/// <summary>Called when the object is destroyed (after OnDestroy for components).</summary>
		internal virtual void DestroyNow()
		{
			isDestroyed = true;
		}

		// ---- Instantiate -------------------------------------------------------------------------------

		public static Object Instantiate(Object original)
		{
			return ObjectCloner.Clone(original);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)ObjectCloner.Clone(original);
		}

		// ---- Destroy -----------------------------------------------------------------------------------

		/// <summary>Destroys the object at the end of the current frame.</summary>
		public static void Destroy(Object obj)
		{
			if (IsNullOrDead(obj) || obj.destroyPending)
				return;
			obj.destroyPending = true;
			SceneRegistry.pendingDestroy.Add(obj);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (IsNullOrDead(obj))
				return;
			obj.DestroyNow();
		}

		// ---- Look-ups ----------------------------------------------------------------------------------

		public static Object FindObjectOfType(Type type)
		{
			foreach (Object o in SceneRegistry.FindActive(type))
				return o;
			return null;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> found = new List<T>();
			foreach (Object o in SceneRegistry.FindActive(typeof(T)))
				found.Add((T)o);
			return found.ToArray();
		}

		// ---- Registry access for the other engine parts ------------------------------------------------

		/// <summary>Every live (not destroyed) GameObject or Component of type T in the scene, active or not; prefab assets excluded.</summary>
		internal static IEnumerable<T> LiveObjects<T>() where T : Object
		{
			return SceneRegistry.LiveObjects<T>();
		}

		/// <summary>Components of type T whose GameObject is active in the hierarchy (and, for Behaviours, enabled); prefab assets excluded.</summary>
		internal static IEnumerable<T> ActiveComponents<T>() where T : Component
		{
			return SceneRegistry.ActiveComponents<T>();
		}
	}
}
