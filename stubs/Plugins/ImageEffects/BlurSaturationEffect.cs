// Stand-in for the BlurSaturationEffect camera image effect. It holds the blur, saturation and brightness the game
// animates; it draws nothing.
using UnityEngine;

/// <summary>
/// Blurs, desaturates and dims the camera image. The defaults leave the image unchanged.
/// </summary>
public class BlurSaturationEffect : MonoBehaviour
{
	/// <summary>
	/// 0 is sharp, 1 is fully blurred.
	/// </summary>
	public float Blur = 0f;
	/// <summary>
	/// 1 is full colour, 0 is grey.
	/// </summary>
	public float Saturation = 1f;
	/// <summary>
	/// 1 is unchanged brightness.
	/// </summary>
	public float Brightness = 1f;
}
