// Stand-in for UnityEngine.MeshCollider: a mesh shape, tested here as the box around the object's mesh.
namespace UnityEngine
{
	/// <summary>
	/// Mesh collider taken as the bounds of the mesh in the object's MeshFilter. A hit reports a texture coordinate
	/// across the box's x and y, which is what a flat screen quad with 0 to 1 coordinates gives.
	/// </summary>
	public class MeshCollider : Collider
	{
		internal override Bounds LocalBounds
		{
			get
			{
				MeshFilter filter = gameObject != null ? gameObject.GetComponent<MeshFilter>() : null;
				if (filter == null) return new Bounds(Vector3.zero, Vector3.zero);
				return filter.sharedMesh.bounds;
			}
		}

		internal override Vector2 LocalTextureCoord(Vector3 localPoint, Vector3 lo, Vector3 hi)
		{
			float w = hi.x - lo.x;
			float h = hi.y - lo.y;
			return new Vector2(w > 0f ? (localPoint.x - lo.x) / w : 0f, h > 0f ? (localPoint.y - lo.y) / h : 0f);
		}
	}
}
