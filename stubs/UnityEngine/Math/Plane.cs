// Stand-in for UnityEngine.Plane: an infinite plane from a normal and a distance.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Plane with a unit normal; points p on it satisfy Dot(normal, p) + distance = 0.
	/// </summary>
	[Serializable]
	public struct Plane
	{
		private Vector3 m_Normal;
		private float m_Distance;

		public Plane(Vector3 inNormal, Vector3 inPoint)
		{
			m_Normal = inNormal.normalized;
			m_Distance = -Vector3.Dot(m_Normal, inPoint);
		}

		/// <summary>
		/// Distance along the ray to the plane. A ray parallel to the plane gives enter 0 and false; a plane behind
		/// the origin gives a negative enter and false.
		/// </summary>
		public bool Raycast(Ray ray, out float enter)
		{
			float vdot = Vector3.Dot(ray.direction, m_Normal);
			float ndot = -Vector3.Dot(ray.origin, m_Normal) - m_Distance;
			if (Mathf.Approximately(vdot, 0f))
			{
				enter = 0f;
				return false;
			}
			enter = ndot / vdot;
			return enter > 0f;
		}
	}
}
