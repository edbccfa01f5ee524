// Stand-in for UnityEngine.Mesh: vertex, triangle and bone-weight arrays with a bounding box computed from them.
namespace UnityEngine
{
	/// <summary>
	/// Mesh geometry. The array properties hand out and take copies, as the engine does, and the bounds follow the
	/// vertices whenever they or the triangles are set, or RecalculateBounds is called. The bounds can also be set.
	/// </summary>
	public sealed class Mesh : Object
	{
		private Vector3[] vertexArray = new Vector3[0];
		private int[] triangleArray = new int[0];
		private BoneWeight[] boneWeightArray = new BoneWeight[0];
		private Bounds localBounds;

		public Mesh() { }

		protected internal override void OnCloned()
		{
			base.OnCloned();
			vertexArray = (Vector3[])vertexArray.Clone();
			triangleArray = (int[])triangleArray.Clone();
			boneWeightArray = (BoneWeight[])boneWeightArray.Clone();
		}

		public Vector3[] vertices
		{
			get { return (Vector3[])vertexArray.Clone(); }
			set
			{
				vertexArray = value == null ? new Vector3[0] : (Vector3[])value.Clone();
				RecalculateBounds();
			}
		}

		public int vertexCount { get { return vertexArray.Length; } }

		public int[] triangles
		{
			get { return (int[])triangleArray.Clone(); }
			set
			{
				triangleArray = value == null ? new int[0] : (int[])value.Clone();
				RecalculateBounds();
			}
		}

		public BoneWeight[] boneWeights
		{
			get { return (BoneWeight[])boneWeightArray.Clone(); }
			set { boneWeightArray = value == null ? new BoneWeight[0] : (BoneWeight[])value.Clone(); }
		}

		public Bounds bounds
		{
			get { return localBounds; }
			set { localBounds = value; }
		}

		/// <summary>The box around all vertices; an empty mesh has a zero box at the origin.</summary>
		public void RecalculateBounds()
		{
			if (vertexArray.Length == 0)
			{
				localBounds = new Bounds(new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 0f));
				return;
			}
			float minX = float.MaxValue, minY = float.MaxValue, minZ = float.MaxValue;
			float maxX = float.MinValue, maxY = float.MinValue, maxZ = float.MinValue;
			foreach (Vector3 v in vertexArray)
			{
				if (v.x < minX) minX = v.x;
				if (v.y < minY) minY = v.y;
				if (v.z < minZ) minZ = v.z;
				if (v.x > maxX) maxX = v.x;
				if (v.y > maxY) maxY = v.y;
				if (v.z > maxZ) maxZ = v.z;
			}
			localBounds = new Bounds(
				new Vector3((minX + maxX) * 0.5f, (minY + maxY) * 0.5f, (minZ + maxZ) * 0.5f),
				new Vector3(maxX - minX, maxY - minY, maxZ - minZ));
		}

		/// <summary>Lighting normals; nothing is lit here.</summary>
		public void RecalculateNormals() { }

		/// <summary>Reorders data for the graphics card; the data is left as it is.</summary>
		public void Optimize() { }

		/// <summary>Appends the meshes' vertices, triangles and bone weights into this one.</summary>
		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
		{
			var verts = new System.Collections.Generic.List<Vector3>();
			var tris = new System.Collections.Generic.List<int>();
			var weights = new System.Collections.Generic.List<BoneWeight>();
			if (combine != null)
			{
				foreach (CombineInstance ci in combine)
				{
					if (ci.mesh == null) continue;
					int offset = verts.Count;
					verts.AddRange(ci.mesh.vertexArray);
					foreach (int t in ci.mesh.triangleArray) tris.Add(t + offset);
					weights.AddRange(ci.mesh.boneWeightArray);
				}
			}
			vertexArray = verts.ToArray();
			triangleArray = tris.ToArray();
			boneWeightArray = weights.ToArray();
			RecalculateBounds();
		}
	}

	/// <summary>One mesh to be merged by Mesh.CombineMeshes.</summary>
	public struct CombineInstance
	{
		public Mesh mesh { get; set; }
	}

	/// <summary>Skinning weights of one vertex (the first bone is what the scripts read).</summary>
	public struct BoneWeight
	{
		public int boneIndex0 { get; set; }
		public float weight0 { get; set; }
	}
}
