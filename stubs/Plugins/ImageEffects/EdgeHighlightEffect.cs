// Stand-in for the EdgeHighlightEffect camera image effect. It holds which screen edges are highlighted; it draws
// nothing.
using UnityEngine;

/// <summary>
/// Highlights the left and/or right edge of the camera image.
/// </summary>
public class EdgeHighlightEffect : MonoBehaviour
{
	public bool ShowLeftHighlight;
	public bool ShowRightHighlight;
}
