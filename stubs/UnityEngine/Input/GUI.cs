// Stand-in for UnityEngine.GUI and UnityEngine.ScaleMode: immediate-mode GUI drawing, which draws nothing.
namespace UnityEngine
{
	/// <summary>How a texture is fitted into a rectangle.</summary>
	public enum ScaleMode
	{
		StretchToFill = 0,
		ScaleAndCrop = 1,
		ScaleToFit = 2,
	}

	/// <summary>Immediate-mode GUI (a sink); the tint colour is held.</summary>
	public static class GUI
	{
		public static Color color { get; set; } = new Color(1f, 1f, 1f, 1f);

		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
	}
}
