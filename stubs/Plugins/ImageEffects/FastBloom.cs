// Stand-in for the FastBloom camera image effect (a bloom post-process). It only exists to be found on the camera
// by name and switched on or off; it draws nothing.
using UnityEngine;

/// <summary>
/// Bloom post-process on a camera.
/// </summary>
public class FastBloom : MonoBehaviour
{
}
