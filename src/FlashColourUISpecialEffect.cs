/*
 * Flashes an interface object's _Color from a given colour back to the colour it had when the
 * activity started. At the default speed this takes 0.4 seconds. The starting colour comes from
 * the per-material property if one is set, otherwise from the shared material. Any pulse effect
 * running on the same list is reset to full alpha when the flash begins.
 */
using UnityEngine;

public class FlashColourUISpecialEffect : Activity<UserInterfaceObject>
{
	private float flashTime;
	private Color originalColour;
	private Color flashColour = Color.white;
	private float flashSpeed = 2.5f;
	public FlashColourUISpecialEffect(Color colour){
		flashColour  = colour;
	}

	public void ResetFlashTime() {
		flashTime = 0.0f;
	}

	public override void OnInitialisation (out bool blocking, out float delay, out float startDelay)
	{
		blocking = true;
		delay = 0;
		startDelay = 0;
	}
	
	public override void OnStart (ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget, float time, float deltaTime)
	{
		if (activityTarget.HasPerMaterialProperty("_Color")) {
			activityTarget.GetPerMaterialProperty("_Color", out originalColour);
		} else {
			originalColour = activityTarget.Renderer.sharedMaterial.color;
		}

		flashTime = 0;
		PulseUISpecialEffect pulse = list.GetPerformingActivity<PulseUISpecialEffect>(-1);
		if (pulse != null) {
			pulse.ResetPulse();
		}
	}
	
	public override bool OnUpdate (ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget, float time, float deltaTime)
	{
		// flashTime runs from 0 to 1, so the first update shows the flash colour and the last
		// shows the original.
		Color target = Color.Lerp(flashColour, originalColour, flashTime);
		activityTarget.ApplyPerMaterialProperty("_Color", target);
		// Testing before the increment means the fully original colour is applied once before the
		// activity finishes.
		if (flashTime == 1) {
			return true;
		}
		flashTime = Mathf.Min(1, flashTime + deltaTime * flashSpeed);
		return false;
	}
}
