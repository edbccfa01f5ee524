// Stand-in for UnityEngine.Renderer and its kinds MeshRenderer and SkinnedMeshRenderer: material and property
// block holders whose world bounds come from the mesh and the transform.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Draws a mesh with a material (here: holds them). A renderer that was never given a material makes a blank
	/// one on first read, so scripts that read its colour find one.
	/// </summary>
	public class Renderer : Component
	{
		private bool isEnabled = true;
		private Material shared;
		private bool materialIsInstance;
		private Dictionary<int, object> blockValues;

		public bool enabled
		{
			get { return isEnabled; }
			set { isEnabled = value; }
		}

		public Material sharedMaterial
		{
			get
			{
				if (shared == null) shared = new Material();
				return shared;
			}
			set
			{
				shared = value;
				materialIsInstance = false;
			}
		}

		/// <summary>This renderer's own copy of its material, made from the shared one on first use.</summary>
		public Material material
		{
			get
			{
				if (!materialIsInstance || shared == null)
				{
					Material source = sharedMaterial;
					shared = new Material(source);
					shared.name = source.name + " (Instance)";
					materialIsInstance = true;
				}
				return shared;
			}
			set
			{
				shared = value;
				materialIsInstance = value != null;
			}
		}

		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
			blockValues = properties == null || properties.values.Count == 0 ? null : new Dictionary<int, object>(properties.values);
		}

		public void GetPropertyBlock(MaterialPropertyBlock dest)
		{
			if (dest == null) return;
			dest.values.Clear();
			if (blockValues != null)
			{
				foreach (KeyValuePair<int, object> pair in blockValues) dest.values[pair.Key] = pair.Value;
			}
		}

		/// <summary>True while enabled on an active object; nothing is culled here.</summary>
		public bool isVisible
		{
			get { return isEnabled && gameObject != null && gameObject.activeInHierarchy; }
		}

		/// <summary>The mesh whose box the world bounds are made from.</summary>
		internal virtual Mesh BoundsMesh
		{
			get
			{
				MeshFilter filter = GetComponent<MeshFilter>();
				return filter != null ? filter.sharedMesh : null;
			}
		}

		/// <summary>The world-space box around the mesh: its local box's corners put through the transform.</summary>
		public Bounds bounds
		{
			get
			{
				Mesh mesh = BoundsMesh;
				Transform t = transform;
				if (mesh == null) return new Bounds(t.position, new Vector3(0f, 0f, 0f));
				Bounds local = mesh.bounds;
				Vector3 c = local.center, e = local.extents;
				float minX = float.MaxValue, minY = float.MaxValue, minZ = float.MaxValue;
				float maxX = float.MinValue, maxY = float.MinValue, maxZ = float.MinValue;
				for (int i = 0; i < 8; i++)
				{
					var corner = new Vector3(
						c.x + ((i & 1) == 0 ? -e.x : e.x),
						c.y + ((i & 2) == 0 ? -e.y : e.y),
						c.z + ((i & 4) == 0 ? -e.z : e.z));
					Vector3 w = t.TransformPoint(corner);
					if (w.x < minX) minX = w.x;
					if (w.y < minY) minY = w.y;
					if (w.z < minZ) minZ = w.z;
					if (w.x > maxX) maxX = w.x;
					if (w.y > maxY) maxY = w.y;
					if (w.z > maxZ) maxZ = w.z;
				}
				return new Bounds(
					new Vector3((minX + maxX) * 0.5f, (minY + maxY) * 0.5f, (minZ + maxZ) * 0.5f),
					new Vector3(maxX - minX, maxY - minY, maxZ - minZ));
			}
		}
	}

	/// <summary>Renders the mesh of the MeshFilter on the same object.</summary>
	public class MeshRenderer : Renderer
	{
	}

	/// <summary>Renders a skinned mesh deformed by bones.</summary>
	public class SkinnedMeshRenderer : Renderer
	{
		private Mesh skinnedMesh;

		public Transform[] bones { get; set; } = new Transform[0];

		public bool updateWhenOffscreen { get; set; }

		/// <summary>The mesh; a blank one is made on first read when none was given.</summary>
		public Mesh sharedMesh
		{
			get
			{
				if (skinnedMesh == null) skinnedMesh = new Mesh();
				return skinnedMesh;
			}
			set { skinnedMesh = value; }
		}

		internal override Mesh BoundsMesh { get { return skinnedMesh; } }
	}
}
