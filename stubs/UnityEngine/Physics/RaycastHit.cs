// Stand-in for UnityEngine.RaycastHit: what a ray query reports about the shape it hit.
namespace UnityEngine
{
	/// <summary>
	/// Result of a ray query; all fields are zero/null when nothing was hit.
	/// </summary>
	public struct RaycastHit
	{
		internal Vector3 m_Point;
		internal Vector3 m_Normal;
		internal float m_Distance;
		internal Vector2 m_UV;
		internal Collider m_Collider;

		public Vector3 point { get { return m_Point; } }
		internal Vector3 normal { get { return m_Normal; } }
		public float distance { get { return m_Distance; } }
		public Collider collider { get { return m_Collider; } }
		public Vector2 textureCoord { get { return m_UV; } }
	}
}
