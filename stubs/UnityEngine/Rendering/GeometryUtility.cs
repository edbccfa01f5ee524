// Stand-in for UnityEngine.GeometryUtility: camera frustum planes and the box-against-planes visibility test.
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	/// <summary>
	/// View-volume tests. The plane arrays made by CalculateFrustumPlanes remember their normals and distances,
	/// which TestPlanesAABB uses.
	/// </summary>
	public static class GeometryUtility
	{
		private sealed class PlaneData
		{
			public Vector3[] Normals = new Vector3[6];
			public float[] Distances = new float[6];
		}

		private static readonly ConditionalWeakTable<Plane[], PlaneData> planeData = new ConditionalWeakTable<Plane[], PlaneData>();

		public static Plane[] CalculateFrustumPlanes(Camera camera)
		{
			var data = new PlaneData();
			camera.FrustumPlanes(data.Normals, data.Distances);
			var planes = new Plane[6];
			for (int i = 0; i < 6; i++)
			{
				Vector3 n = data.Normals[i];
				float d = data.Distances[i];
				planes[i] = new Plane(n, new Vector3(-n.x * d, -n.y * d, -n.z * d));
			}
			planeData.Add(planes, data);
			return planes;
		}

		/// <summary>False when the box lies wholly behind one of the planes.</summary>
		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
		{
			PlaneData data;
			if (planes == null || !planeData.TryGetValue(planes, out data)) return true;
			Vector3 c = bounds.center, e = bounds.extents;
			for (int i = 0; i < data.Normals.Length; i++)
			{
				Vector3 n = data.Normals[i];
				float reach = e.x * System.Math.Abs(n.x) + e.y * System.Math.Abs(n.y) + e.z * System.Math.Abs(n.z);
				float s = n.x * c.x + n.y * c.y + n.z * c.z + data.Distances[i];
				if (s + reach < 0f) return false;
			}
			return true;
		}
	}
}
