/*
 * Animates an interface object's destruction as a flickering, jittering alpha that swings up and
 * down while shrinking until it reaches zero. The alpha multiplier chases alternating targets. The
 * per-material _Alpha is the captured block alpha scaled by that multiplier plus random noise, and
 * a _RumbleRandom offset is re-rolled every 10 to 20 ms. On reaching zero, a partition target is
 * marked exploded; OnEnd then zeroes both properties and hides the renderer.
 */
using UnityEngine;

public class PartitionDestructionUISpecialEffect : Activity<UserInterfaceObject> {
	private float currentAlpha;
	private float speed = 20.0f;
	private float previousAlphaTarget;
	private float alphaTarget;
	private float rumbleTimer;
	private float rumbleMagnitude = 0.15f;
	private float realAlpha;

	public PartitionDestructionUISpecialEffect(UserInterfaceObject target, float rumble = 0.15f)
	{
		realAlpha = target.MaterialBlockAlpha;
		currentAlpha = 1;
		alphaTarget = currentAlpha * 2.25f;
		// Placing the previous target above the first one makes the first arrival count as a drop,
		// so it is followed by a rise.
		previousAlphaTarget = alphaTarget + 0.1f;
		rumbleMagnitude = rumble;
	}

	public override void OnInitialisation (out bool blocking, out float delay, out float startDelay)
	{
		blocking = false;
		delay = 0.05f;
		startDelay = 0;
	}

	public override bool OnUpdate (ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget, float time, float deltaTime)
	{
		currentAlpha = Mathf.MoveTowards(currentAlpha, alphaTarget, speed * deltaTime);
		activityTarget.ApplyPerMaterialProperty("_Alpha", realAlpha * (currentAlpha + Random.Range(-0.25f, 0.25f))); 
		if (time >= rumbleTimer) {
			activityTarget.ApplyPerMaterialProperty("_RumbleRandom", new Vector4(Random.Range(-rumbleMagnitude, rumbleMagnitude), Random.Range(-rumbleMagnitude, rumbleMagnitude), 0, 0));
			rumbleTimer = time + Random.Range(0.01f, 0.02f);
		}
		// MoveTowards lands exactly on the target, which is what makes this equality test
		// reachable.
		if (currentAlpha == alphaTarget) {
			if (currentAlpha == 0) {
				if (activityTarget is PartitionUserInterfaceObject) {
					activityTarget.GetComponent<PartitionGameEntity>().MarkAsExploded();
				}
				return true;
			} else {
				// A rise is followed by a drop to 70% and a drop by a rise to 110%, so each cycle
				// nets 0.77x. For example: 2.25, 2.475, 1.73, 1.91, 1.33, and so on, until an
				// arrival at or below 0.15 sets the target to 0.
				if (previousAlphaTarget <= currentAlpha) {
					if (currentAlpha <= 0.15f) { // here we reduce minimum buffer
						alphaTarget = 0;
					} else {
						alphaTarget = currentAlpha * 0.7f;
					}
				} else {
					alphaTarget = currentAlpha * 1.1f;
				}
				previousAlphaTarget = currentAlpha;
			}
		}
		return false;
	}
	
	public override void OnEnd (ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget, float time, float deltaTime)
	{
		activityTarget.ApplyPerMaterialProperty("_Alpha", 0);
		activityTarget.ApplyPerMaterialProperty("_RumbleRandom", new Vector4());
		if (activityTarget.Renderer != null) {
			activityTarget.Renderer.enabled = false;
		}
	}
}
