// Stand-in for the engine's scene bookkeeping: the live GameObjects and scripts, in creation order, and pending destroys.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>Live GameObjects and scripts in creation order, and the objects waiting for end-of-frame destruction.</summary>
	internal static class SceneRegistry
	{
		static readonly SortedDictionary<int, GameObject> gameObjects = new SortedDictionary<int, GameObject>();
		static readonly SortedDictionary<int, MonoBehaviour> behaviours = new SortedDictionary<int, MonoBehaviour>();
		static GameObject[] gameObjectSnapshot;
		static MonoBehaviour[] behaviourSnapshot;

		internal static readonly List<Object> pendingDestroy = new List<Object>();

		internal static void Register(GameObject go)
		{
			gameObjects[go.instanceId] = go;
			gameObjectSnapshot = null;
		}

		internal static void Unregister(GameObject go)
		{
			if (gameObjects.Remove(go.instanceId))
				gameObjectSnapshot = null;
		}

		internal static void RegisterComponent(Component c)
		{
			if (c is MonoBehaviour mb)
			{
				behaviours[mb.instanceId] = mb;
				behaviourSnapshot = null;
			}
		}

		internal static void UnregisterComponent(Component c)
		{
			if (c is MonoBehaviour mb && behaviours.Remove(mb.instanceId))
				behaviourSnapshot = null;
		}

		/// <summary>A snapshot of every GameObject not yet destroyed (assets and inactive ones included).</summary>
		internal static GameObject[] AllGameObjects()
		{
			if (gameObjectSnapshot == null)
			{
				gameObjectSnapshot = new GameObject[gameObjects.Count];
				gameObjects.Values.CopyTo(gameObjectSnapshot, 0);
			}
			return gameObjectSnapshot;
		}

		internal static MonoBehaviour[] AllBehaviours()
		{
			if (behaviourSnapshot == null)
			{
				behaviourSnapshot = new MonoBehaviour[behaviours.Count];
				behaviours.Values.CopyTo(behaviourSnapshot, 0);
			}
			return behaviourSnapshot;
		}

		/// <summary>Objects of the type (GameObject or component) on live, active scene objects.</summary>
		internal static IEnumerable<Object> FindActive(Type type)
		{
			bool wantGameObject = type.IsAssignableFrom(typeof(GameObject));
			foreach (GameObject go in AllGameObjects())
			{
				if (!go.IsLive)
					continue;
				if (wantGameObject)
					yield return go;
				List<Component> list = go.components;
				for (int i = 0; i < list.Count; i++)
					if (!list[i].isDestroyed && type.IsInstanceOfType(list[i]))
						yield return list[i];
			}
		}

		internal static IEnumerable<T> LiveObjects<T>() where T : Object
		{
			foreach (GameObject go in AllGameObjects())
			{
				if (go.isDestroyed || go.IsAsset)
					continue;
				if (go is T g)
					yield return g;
				List<Component> list = go.components;
				for (int i = 0; i < list.Count; i++)
					if (list[i] is T t && !t.isDestroyed)
						yield return t;
			}
		}

		internal static IEnumerable<T> ActiveComponents<T>() where T : Component
		{
			foreach (GameObject go in AllGameObjects())
			{
				if (!go.IsLive)
					continue;
				List<Component> list = go.components;
				for (int i = 0; i < list.Count; i++)
					if (list[i] is T t && !t.isDestroyed && (!(list[i] is Behaviour b) || b.enabled))
						yield return t;
			}
		}

		/// <summary>Destroys everything that Destroy marked during the frame.</summary>
		internal static void ProcessPendingDestroys()
		{
			int guard = 0;
			while (pendingDestroy.Count > 0 && guard++ < 100)
			{
				Object[] batch = pendingDestroy.ToArray();
				pendingDestroy.Clear();
				foreach (Object o in batch)
				{
					if (!o.isDestroyed)
						o.DestroyNow();
				}
			}
		}

		/// <summary>Destroys every scene object at once and forgets it; prefab assets stay.</summary>
		internal static void Clear()
		{
			foreach (GameObject go in AllGameObjects())
			{
				if (!go.isDestroyed && !go.IsAsset && go.transform.parentTransform == null)
				{
					try
					{
						go.DestroyNow();
					}
					catch (Exception e)
					{
						Debug.LogException(e);
					}
				}
			}
			foreach (GameObject go in AllGameObjects())
			{
				if (go.IsAsset)
					continue;
				go.isDestroyed = true;
				gameObjects.Remove(go.instanceId);
			}
			foreach (MonoBehaviour b in AllBehaviours())
				if (b.isDestroyed || b.gameObject == null || !b.gameObject.IsAsset)
					behaviours.Remove(b.instanceId);
			gameObjectSnapshot = null;
			behaviourSnapshot = null;
			pendingDestroy.Clear();
		}
	}
}
