/*
 * Reveals an interface object in three steps on a jittered update delay: the alpha multiplier
 * rises to 0.4, falls to 0.1, then rises to 1. Each update writes the multiplier times the
 * captured block alpha to _Alpha. The constructor captures that alpha and immediately sets _Alpha
 * to 0, and OnEnd removes the override.
 */
using UnityEngine;

public class PartitionRevealUISpecialEffect : Activity<UserInterfaceObject> {
	private float currentAlpha;
	private float alphaModifier;
	private int step;
	private float speed = 50.0f;

	public PartitionRevealUISpecialEffect(UserInterfaceObject target)
	{
		currentAlpha = target.MaterialBlockAlpha;
		target.ApplyPerMaterialProperty("_Alpha", 0);
	}

	public override void OnInitialisation (out bool blocking, out float delay, out float startDelay)
	{
		blocking = false;
		// Each instance gets a delay somewhere between 0.06 and 0.10 seconds.
		delay = 0.08f + Random.Range(-0.02f, 0.02f);
		startDelay = 0;
	}

	public override bool OnUpdate (ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget, float time, float deltaTime)
	{
		float target = currentAlpha * alphaModifier;
		activityTarget.ApplyPerMaterialProperty("_Alpha", target); 
		switch (step) {
		//
		//step 0 - up to 40, constant
		//step 1 - down to 10, constant
		//step 2 - up to 100
		//
		case 0:
			if (alphaModifier >= 0.4f) {
				step++;
			} else {
				// Step 0 is capped at 0.5, so one update can overshoot the 0.4 threshold. For
				// example, a deltaTime of 0.08 adds 4, which jumps straight to the cap.
				alphaModifier = Mathf.Min(0.5f, alphaModifier + (1 * deltaTime * speed));
			}
			break;
		case 1:
			if (alphaModifier <= 0.1f) {
				step++;
			} else {
				alphaModifier = Mathf.Max(0.1f, alphaModifier - (1 * deltaTime * speed));
			}
			break;
		case 2:
			if (alphaModifier >= 1.0f) {
				return true;
			} else {
				alphaModifier = Mathf.Min(1, alphaModifier + (1.5f * deltaTime * speed));
			}
			break;
		}
		return false;
	}
	
	public override void OnEnd (ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget, float time, float deltaTime)
	{
		activityTarget.RemovePerMaterialProperty("_Alpha");
	}
}
