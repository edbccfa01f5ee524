// Stand-in for UnityEngine.Resources: assets by path, answered from placeholders the host registers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Asset look-up by path ("Prefabs/DoorPrefab"). There are no asset files: the host registers a placeholder
	/// object per path with Register. A registered GameObject becomes a prefab asset: it gets no messages and is
	/// invisible to scene look-ups; Instantiate makes live copies of it.
	/// </summary>
	public static class Resources
	{
		static readonly List<KeyValuePair<string, Object>> assets = new List<KeyValuePair<string, Object>>();

		static string Normalize(string path)
		{
			return (path ?? "").Replace('\\', '/').Trim('/');
		}

		/// <summary>Registers (or replaces) the asset answered for a path.</summary>
		public static void Register(string path, Object asset)
		{
			string key = Normalize(path);
			assets.RemoveAll(kv => string.Equals(kv.Key, key, StringComparison.OrdinalIgnoreCase));
			if ((object)asset == null)
				return;
			GameObject go = asset as GameObject;
			if (go != null && !go.isAssetRoot)
			{
				go.isAssetRoot = true;
				go.RefreshHierarchy();
			}
			assets.Add(new KeyValuePair<string, Object>(key, asset));
		}

		/// <summary>
		/// A new GameObject that is a prefab asset from the start, so components added to it (and to children
		/// parented under it before their components are added) are not woken.
		/// </summary>
		public static GameObject CreatePrefab(string name)
		{
			GameObject go = new GameObject(name);
			go.isAssetRoot = true;
			return go;
		}

		public static Object Load(string path)
		{
			string key = Normalize(path);
			foreach (KeyValuePair<string, Object> kv in assets)
				if (string.Equals(kv.Key, key, StringComparison.OrdinalIgnoreCase) && kv.Value != null)
					return kv.Value;
			return null;
		}

		public static T Load<T>(string path) where T : Object
		{
			string key = Normalize(path);
			foreach (KeyValuePair<string, Object> kv in assets)
				if (string.Equals(kv.Key, key, StringComparison.OrdinalIgnoreCase) && kv.Value is T t && t != null)
					return t;
			return null;
		}

		/// <summary>Every registered asset of type T whose path lies directly in the folder.</summary>
		public static T[] LoadAll<T>(string path) where T : Object
		{
			string folder = Normalize(path);
			List<T> found = new List<T>();
			foreach (KeyValuePair<string, Object> kv in assets)
			{
				int slash = kv.Key.LastIndexOf('/');
				string dir = slash < 0 ? "" : kv.Key.Substring(0, slash);
				if (string.Equals(dir, folder, StringComparison.OrdinalIgnoreCase) && kv.Value is T t && t != null)
					found.Add(t);
			}
			return found.ToArray();
		}

		/// <summary>Assets stay registered; the engine reloads an unloaded asset on its next use.</summary>
		public static void UnloadAsset(Object assetToUnload)
		{
		}

		internal static void Clear()
		{
			assets.Clear();
		}
	}
}
