// Stand-in for UnityEngine.SphereCollider: a sphere shape given by centre and radius in the object's local space.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Sphere collider. In world space the radius is scaled by the largest absolute axis of the object's scale.
	/// </summary>
	public class SphereCollider : Collider
	{
		private Vector3 m_Center = Vector3.zero;
		private float m_Radius = 0.5f;

		internal Vector3 center
		{
			get { return m_Center; }
			set { m_Center = value; }
		}

		public float radius
		{
			get { return m_Radius; }
			set { m_Radius = value; }
		}

		internal override Bounds LocalBounds
		{
			get { return new Bounds(m_Center, Vector3.one * (m_Radius * 2f)); }
		}

		private void WorldSphere(out Vector3 worldCenter, out float worldRadius)
		{
			Transform t = transform;
			worldCenter = t.localToWorldMatrix.MultiplyPoint3x4(m_Center);
			Vector3 s = t.LossyScale;
			float scale = Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
			worldRadius = Math.Abs(m_Radius) * scale;
		}

		internal override Bounds ComputeWorldBounds()
		{
			WorldSphere(out Vector3 c, out float r);
			return new Bounds(c, Vector3.one * (r * 2f));
		}

		internal override bool RaycastShape(Ray ray, float maxDistance, out RaycastHit hit)
		{
			hit = new RaycastHit();
			WorldSphere(out Vector3 c, out float r);
			Vector3 d = ray.direction;
			if (d == Vector3.zero) return false;
			Vector3 m = ray.origin - c;
			float c2 = Vector3.Dot(m, m) - r * r;
			// Starting inside (or on) the sphere is not a hit.
			if (c2 <= 0f) return false;
			float b = Vector3.Dot(m, d);
			if (b > 0f) return false;
			float disc = b * b - c2;
			if (disc < 0f) return false;
			float t = -b - (float)Math.Sqrt(disc);
			if (t < 0f) t = 0f;
			if (t > maxDistance) return false;

			hit.m_Point = ray.GetPoint(t);
			hit.m_Normal = r > 0f ? (hit.m_Point - c) / r : -d;
			hit.m_Distance = t;
			hit.m_Collider = this;
			return true;
		}
	}
}
