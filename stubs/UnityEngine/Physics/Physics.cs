// Stand-in for UnityEngine.Physics: ray queries against the colliders of the active scene objects.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Scene queries. A collider takes part when it is enabled, its object is active in the hierarchy and the
	/// object's layer is in the mask. Triggers are hit too; rays starting inside a shape do not hit it.
	/// </summary>
	public static class Physics
	{
		/// <summary>
		/// Every layer except "Ignore Raycast".
		/// </summary>
		internal const int DefaultRaycastLayers = ~(1 << 2);

		private static readonly List<KeyValuePair<Collider, Collider>> ignoredPairs = new List<KeyValuePair<Collider, Collider>>();

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			bool found = false;
			foreach (Collider collider in Candidates(DefaultRaycastLayers))
			{
				if (collider.RaycastShape(ray, maxDistance, out RaycastHit hit) && (!found || hit.m_Distance < hitInfo.m_Distance))
				{
					hitInfo = hit;
					found = true;
				}
			}
			return found;
		}

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (Collider collider in Candidates(layerMask))
			{
				if (collider.RaycastShape(ray, maxDistance, out RaycastHit hit))
				{
					hits.Add(hit);
				}
			}
			return hits.ToArray();
		}

		/// <summary>
		/// Records that the two colliders should not collide with each other. Queries are not affected, and nothing is
		/// simulated, so the pair is only kept.
		/// </summary>
		public static void IgnoreCollision(Collider collider1, Collider collider2)
		{
			if (IsIgnored(collider1, collider2)) return;
			ignoredPairs.RemoveAll(pair => ReferenceEquals(pair.Key, null) || pair.Key.isDestroyed || ReferenceEquals(pair.Value, null) || pair.Value.isDestroyed);
			ignoredPairs.Add(new KeyValuePair<Collider, Collider>(collider1, collider2));
		}

		internal static bool IsIgnored(Collider a, Collider b)
		{
			foreach (KeyValuePair<Collider, Collider> pair in ignoredPairs)
			{
				if ((ReferenceEquals(pair.Key, a) && ReferenceEquals(pair.Value, b)) || (ReferenceEquals(pair.Key, b) && ReferenceEquals(pair.Value, a)))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Forgets the recorded pairs (for a fresh scene).
		/// </summary>
		internal static void ResetState()
		{
			ignoredPairs.Clear();
		}

		private static IEnumerable<Collider> Candidates(int layerMask)
		{
			// Copied first, so that a query made while objects change cannot trip over the live collection.
			List<Collider> colliders = new List<Collider>(Object.ActiveComponents<Collider>());
			foreach (Collider collider in colliders)
			{
				if (!collider.IsQueryable) continue;
				int layer = collider.gameObject.layer;
				if (layer < 0 || layer > 31 || (layerMask & (1 << layer)) == 0) continue;
				yield return collider;
			}
		}
	}
}
