// Stand-in for the UnityEngine rendering enums the scripts name: TextureFormat, TextureWrapMode, FilterMode,
// RenderTextureFormat, RenderTextureReadWrite, TransparencySortMode and LightShadows.
namespace UnityEngine
{
	/// <summary>Pixel format of a texture; only 8-bit RGBA is used.</summary>
	public enum TextureFormat
	{
		ARGB32 = 5,
	}

	/// <summary>How texture coordinates outside [0,1] are treated.</summary>
	public enum TextureWrapMode
	{
		Repeat = 0,
		Clamp = 1,
	}

	/// <summary>Texture sampling filter.</summary>
	public enum FilterMode
	{
		Point = 0,
		Bilinear = 1,
		Trilinear = 2,
	}

	/// <summary>Pixel format of a render texture.</summary>
	public enum RenderTextureFormat
	{
		ARGB32 = 0,
	}

	/// <summary>Colour space conversion of a render texture.</summary>
	public enum RenderTextureReadWrite
	{
		Default = 0,
	}

	/// <summary>How a camera sorts transparent objects.</summary>
	public enum TransparencySortMode
	{
		Default = 0,
		Perspective = 1,
		Orthographic = 2,
	}

	/// <summary>Shadow casting mode of a light.</summary>
	public enum LightShadows
	{
		None = 0,
		Hard = 1,
		Soft = 2,
	}
}
