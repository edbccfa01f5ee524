// Stand-in for TMPro.Mesh_Extents: the 2D extents of a block of text mesh, used as a field type by the game's TMPro
// shared declarations.
using UnityEngine;

namespace TMPro
{
	/// <summary>
	/// Lower-left and upper-right corners of a text mesh region.
	/// </summary>
	public struct Mesh_Extents
	{
		public Vector2 min;
		public Vector2 max;
	}
}
