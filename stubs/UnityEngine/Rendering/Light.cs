// Stand-in for UnityEngine.Light: intensity and shadow mode held for the lighting scripts; nothing is lit.
namespace UnityEngine
{
	/// <summary>A light source.</summary>
	public class Light : Behaviour
	{
		public float intensity { get; set; } = 1f;
		public LightShadows shadows { get; set; }
	}
}
