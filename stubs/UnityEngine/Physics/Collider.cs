// Stand-in for UnityEngine.Collider: the base of the shapes that physics queries test against.
namespace UnityEngine
{
	/// <summary>
	/// A shape attached to a GameObject. bounds is the world-space box around the shape (empty when the collider is
	/// disabled or its object inactive); Raycast tests this one shape. A ray starting inside the shape reports no hit.
	/// </summary>
	public class Collider : Component
	{
		private bool m_Enabled = true;
		private bool m_IsTrigger;

		public bool enabled
		{
			get { return m_Enabled; }
			set { m_Enabled = value; }
		}

		public bool isTrigger
		{
			get { return m_IsTrigger; }
			set { m_IsTrigger = value; }
		}

		/// <summary>
		/// The Rigidbody on this object or the nearest parent that has one.
		/// </summary>
		public Rigidbody attachedRigidbody
		{
			get
			{
				Transform t = transform;
				while (t != null)
				{
					Rigidbody body = t.gameObject.GetComponent<Rigidbody>();
					if (body != null) return body;
					t = t.parent;
				}
				return null;
			}
		}

		/// <summary>
		/// True when the collider takes part in queries: enabled, not destroyed, on an object active in the hierarchy.
		/// </summary>
		internal bool IsQueryable
		{
			get
			{
				GameObject go = gameObject;
				return m_Enabled && !isDestroyed && go != null && go.activeInHierarchy;
			}
		}

		public Bounds bounds
		{
			get
			{
				if (!IsQueryable) return new Bounds(Vector3.zero, Vector3.zero);
				return ComputeWorldBounds();
			}
		}

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			if (!IsQueryable) return false;
			return RaycastShape(ray, maxDistance, out hitInfo);
		}

		/// <summary>
		/// The shape's box in its own local space (before the object's transform).
		/// </summary>
		internal virtual Bounds LocalBounds
		{
			get { return new Bounds(Vector3.zero, Vector3.zero); }
		}

		internal virtual Bounds ComputeWorldBounds()
		{
			Bounds local = LocalBounds;
			Matrix4x4 m = transform.localToWorldMatrix;
			Vector3 c = local.center;
			Vector3 e = local.extents;
			Bounds world = new Bounds(m.MultiplyPoint3x4(c), Vector3.zero);
			for (int i = 0; i < 8; i++)
			{
				Vector3 corner = new Vector3(
					(i & 1) == 0 ? c.x - e.x : c.x + e.x,
					(i & 2) == 0 ? c.y - e.y : c.y + e.y,
					(i & 4) == 0 ? c.z - e.z : c.z + e.z);
				world.Encapsulate(m.MultiplyPoint3x4(corner));
			}
			return world;
		}

		/// <summary>
		/// Ray against the local box, done in the collider's local space so rotation and scale are honoured. The ray
		/// parameter is the same in both spaces, so the hit distance is in world units.
		/// </summary>
		internal virtual bool RaycastShape(Ray ray, float maxDistance, out RaycastHit hit)
		{
			hit = new RaycastHit();
			Bounds local = LocalBounds;
			Matrix4x4 toWorld = transform.localToWorldMatrix;
			Matrix4x4 toLocal = toWorld.inverse;
			Vector3 o = toLocal.MultiplyPoint3x4(ray.origin);
			Vector3 d = toLocal.MultiplyVector(ray.direction);
			Vector3 lo = local.min;
			Vector3 hi = local.max;
			if (!Bounds.IntersectRay(o, d, lo, hi, out float tNear, out float tFar)) return false;
			// Starting inside (or behind the box) is not a hit.
			if (tNear < 0f || tNear > maxDistance) return false;

			Vector3 localPoint = o + d * tNear;
			Vector3 localNormal = Vector3.zero;
			float best = float.PositiveInfinity;
			for (int axis = 0; axis < 3; axis++)
			{
				float toMin = System.Math.Abs(localPoint[axis] - lo[axis]);
				float toMax = System.Math.Abs(localPoint[axis] - hi[axis]);
				if (toMin < best) { best = toMin; localNormal = Vector3.zero; localNormal[axis] = -1f; }
				if (toMax < best) { best = toMax; localNormal = Vector3.zero; localNormal[axis] = 1f; }
			}
			// Normals go through the inverse transpose so that scaled boxes keep perpendicular normals.
			Vector3 worldNormal = toLocal.transpose.MultiplyVector(localNormal).normalized;

			hit.m_Point = ray.GetPoint(tNear);
			hit.m_Normal = worldNormal;
			hit.m_Distance = tNear;
			hit.m_Collider = this;
			hit.m_UV = LocalTextureCoord(localPoint, lo, hi);
			return true;
		}

		/// <summary>
		/// Texture coordinate reported for a hit; only mesh colliders have one.
		/// </summary>
		internal virtual Vector2 LocalTextureCoord(Vector3 localPoint, Vector3 lo, Vector3 hi)
		{
			return Vector2.zero;
		}
	}
}
