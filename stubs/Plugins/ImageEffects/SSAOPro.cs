// Stand-in for the SSAOPro camera image effect (screen-space ambient occlusion). It only exists to be found on the
// camera and switched on or off; it draws nothing.
using UnityEngine;

/// <summary>
/// Ambient-occlusion post-process on a camera.
/// </summary>
public class SSAOPro : MonoBehaviour
{
}
