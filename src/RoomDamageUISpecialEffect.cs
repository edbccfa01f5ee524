/*
 * Tints a partition's interface object toward a pulsing red as its structural integrity drops
 * below 50, and otherwise shows its original colour. An inaccessible partition uses a fixed
 * half-transparent grey in place of the original colour. The activity never reports completion.
 */
using UnityEngine;

public class RoomDamageUISpecialEffect : Activity<UserInterfaceObject> {
	private float currentColour = 1;
	private float colourTarget = 1;
	private float velocity = 0;
	private float pulse;
	private float pulseTarget = 1;
	private PartitionGameEntity partition;
	
	public override void OnInitialisation (out bool blocking, out float delay, out float startDelay)
	{
		blocking = false;
		delay = 0.05f;
		startDelay = 0.1f;
	}

	public override void OnStart (ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget, float time, float deltaTime)
	{
		partition = activityTarget.GetComponent<PartitionGameEntity>();
	}

	public override bool OnUpdate (ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget, float time, float deltaTime)
	{
		// If the component was missing at start, it is looked up again and this frame is skipped.
		if (partition == null) {
			partition = activityTarget.GetComponent<PartitionGameEntity>();
			return false;
		}
		Color originalColour = activityTarget.OriginalColour;
		if (!partition.IsAccessible) {
			originalColour = new Color(0.4f, 0.4f, 0.4f, 0.5f);
		}
		float integrity = partition.GetGameModel<PartitionGameModel>().StructuralIntegrity;

		// currentColour eases toward integrity/50 over roughly 0.75 s, so the tint lags behind
		// changes in integrity.
		currentColour = Mathf.SmoothDamp(currentColour, colourTarget, ref velocity, 0.75f);
		pulse = Mathf.MoveTowards(pulse, pulseTarget, 5.0f * deltaTime);
		if (pulse == pulseTarget) {
			pulseTarget = pulse == 1 ? 0 : 1;
		}

		if (integrity < 50) {
			// For example, integrity 25 gives a target of 0.5, a half-way mix of red and the
			// original colour, while integrity 0 gives pure red. The red's alpha pulses between
			// 1.1 and 2 times the original alpha.
			colourTarget = integrity / 50;
			Color damagedColour = UserInterfaceManager.Colours.Red;
			damagedColour.a = originalColour.a * Mathf.Lerp(1.1f, 2, pulse);
			activityTarget.ApplyPerMaterialProperty("_Color", Color.Lerp(damagedColour, originalColour, currentColour));
		} else {
			activityTarget.ApplyPerMaterialProperty("_Color", originalColour);
		}
		return false;
	}
}
