// Stand-in for UnityEngine.MeshFilter: holds the mesh a MeshRenderer draws.
namespace UnityEngine
{
	/// <summary>
	/// The mesh of an object. A filter that was never given a mesh makes a blank one on first read.
	/// </summary>
	public class MeshFilter : Component
	{
		private Mesh assigned;

		public Mesh sharedMesh
		{
			get
			{
				if (assigned == null) assigned = new Mesh();
				return assigned;
			}
			set { assigned = value; }
		}

		/// <summary>This filter's own copy of the mesh (made from the shared one on first read).</summary>
		public Mesh mesh
		{
			get
			{
				if (!ownsMesh)
				{
					assigned = assigned == null ? new Mesh() : Object.Instantiate(assigned);
					ownsMesh = true;
				}
				return assigned;
			}
			set
			{
				assigned = value;
				ownsMesh = value != null;
			}
		}

		private bool ownsMesh;
	}
}
