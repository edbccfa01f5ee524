// Stand-in for UnityEngine.AnimationCurve: only declared by the game's scripts, never evaluated.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Placeholder for a serialized curve; holds nothing.
	/// </summary>
	[Serializable]
	public class AnimationCurve
	{
	}
}
