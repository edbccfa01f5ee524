// Stand-in for the SimpleSmoothMouseLook camera script: a mouse-look camera that can run cinematic camera moves.
using UnityEngine;

/// <summary>Mouse-look camera. No cinematic camera move runs here, so DoingCinematics stays false.</summary>
public class SimpleSmoothMouseLook : MonoBehaviour
{
	public static bool DoingCinematics;
}
