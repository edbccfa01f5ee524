// Stand-in for the Vignetting camera image effect (darkened screen edges). It only exists to be found on the camera
// by name and switched on or off; it draws nothing.
using UnityEngine;

/// <summary>
/// Vignette post-process on a camera.
/// </summary>
public class Vignetting : MonoBehaviour
{
}
