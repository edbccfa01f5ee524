// Stand-in for UnityEngine.LayerMask: the project's layer names and their numbers.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Layer table: the engine's built-in layers plus the project's own ("Agents", "Open Doors", "Hull").
	/// </summary>
	public struct LayerMask
	{
		private static readonly Dictionary<string, int> layers = new Dictionary<string, int>
		{
			{ "Default", 0 },
			{ "TransparentFX", 1 },
			{ "Ignore Raycast", 2 },
			{ "Water", 4 },
			{ "UI", 5 },
			{ "Agents", 8 },
			{ "Open Doors", 9 },
			{ "Hull", 10 },
		};

		/// <summary>
		/// The layer number for a name, or -1 for a name the project does not define.
		/// </summary>
		public static int NameToLayer(string layerName)
		{
			if (layerName != null && layers.TryGetValue(layerName, out int layer)) return layer;
			return -1;
		}
	}
}
