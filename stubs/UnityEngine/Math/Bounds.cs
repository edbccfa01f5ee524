// Stand-in for UnityEngine.Bounds: an axis-aligned box in world space.
using System;
using System.Globalization;

namespace UnityEngine
{
	/// <summary>
	/// Axis-aligned box kept as centre and extents (half the size). Contains includes the faces.
	/// </summary>
	[Serializable]
	public struct Bounds
	{
		private Vector3 m_Center;
		private Vector3 m_Extents;

		public Bounds(Vector3 center, Vector3 size)
		{
			m_Center = center;
			m_Extents = size * 0.5f;
		}

		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		public Vector3 extents { get { return m_Extents; } set { m_Extents = value; } }
		public Vector3 size { get { return m_Extents * 2f; } set { m_Extents = value * 0.5f; } }
		public Vector3 min { get { return m_Center - m_Extents; } }
		public Vector3 max { get { return m_Center + m_Extents; } }

		internal void SetMinMax(Vector3 min, Vector3 max)
		{
			m_Extents = (max - min) * 0.5f;
			m_Center = min + m_Extents;
		}

		public bool Contains(Vector3 point)
		{
			Vector3 lo = min;
			Vector3 hi = max;
			return point.x >= lo.x && point.x <= hi.x
				&& point.y >= lo.y && point.y <= hi.y
				&& point.z >= lo.z && point.z <= hi.z;
		}

		public void Encapsulate(Vector3 point)
		{
			SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));
		}

		public void Encapsulate(Bounds bounds)
		{
			Encapsulate(bounds.center - bounds.extents);
			Encapsulate(bounds.center + bounds.extents);
		}

		public void Expand(Vector3 amount)
		{
			m_Extents += amount * 0.5f;
		}

		/// <summary>
		/// Slab test. On a hit, distance is where the ray enters the box (negative when the ray starts inside it);
		/// on a miss it is 0.
		/// </summary>
		public bool IntersectRay(Ray ray, out float distance)
		{
			if (IntersectRay(ray.origin, ray.direction, min, max, out float tNear, out float tFar) && tFar >= 0f)
			{
				distance = tNear;
				return true;
			}
			distance = 0f;
			return false;
		}

		/// <summary>
		/// Entry and exit parameters of the line origin + t * direction through the box [lo, hi].
		/// </summary>
		internal static bool IntersectRay(Vector3 origin, Vector3 direction, Vector3 lo, Vector3 hi, out float tNear, out float tFar)
		{
			tNear = float.NegativeInfinity;
			tFar = float.PositiveInfinity;
			for (int axis = 0; axis < 3; axis++)
			{
				float o = origin[axis];
				float d = direction[axis];
				float a = lo[axis];
				float b = hi[axis];
				if (Math.Abs(d) < 1E-12f)
				{
					if (o < a || o > b) return false;
					continue;
				}
				float t1 = (a - o) / d;
				float t2 = (b - o) / d;
				if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
				if (t1 > tNear) tNear = t1;
				if (t2 < tFar) tFar = t2;
				if (tNear > tFar) return false;
			}
			return true;
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "Center: {0}, Extents: {1}", m_Center, m_Extents);
		}
	}
}
