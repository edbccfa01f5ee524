// Stand-in for UnityEngine.HideFlags: editor visibility and saving flags (held, never acted on).
using System;

namespace UnityEngine
{
	/// <summary>Bit flags for editor visibility and saving; held by objects, no effect here.</summary>
	[Flags]
	public enum HideFlags
	{
		None = 0,
		HideInHierarchy = 1,
		NotEditable = 8,
		DontSaveInEditor = 4,
	}
}
