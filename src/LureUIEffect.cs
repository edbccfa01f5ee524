/*
 * Ping-pongs the per-material _Lerp property between 0 and 1 and never finishes on its own. It
 * ends only once its target has been destroyed.
 */
using UnityEngine;

public class LureUIEffect : Activity<UserInterfaceObject> {
	private float lureLerp = 0;
	private float lureLerpTarget = 1;

	public override void OnInitialisation (out bool blocking, out float delay, out float startDelay)
	{
		blocking = false;
		delay = 0;
		startDelay = 0;
	}
	
	public override bool OnUpdate (ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget, float time, float deltaTime)
	{
		if (MonoBehaviourBase.IsNullOrDestroyed(activityTarget)) {
			return true; //This happens when the button is removed already.
		}
		lureLerp = Mathf.MoveTowards(lureLerp, lureLerpTarget, 1.5f * deltaTime);
		activityTarget.ApplyPerMaterialProperty("_Lerp", lureLerp);
		// MoveTowards lands exactly on the target, so this equality flips direction. At 1.5 per
		// second each sweep takes about 0.67 seconds.
		if (lureLerp == lureLerpTarget) {
			lureLerpTarget = lureLerpTarget == 1 ? 0 : 1;
		}
		return false;
	}
}
