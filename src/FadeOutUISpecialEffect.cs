/*
 * Fades an agent interface object's per-material _Alpha from 1 down to a floor of 0.25. Once the
 * floor is reached, it disables the renderer and reports the activity finished.
 */
using UnityEngine;

public class FadeOutUISpecialEffect : Activity<UserInterfaceObject>
{
	private GameEntityUserInterfaceObject<AgentGameEntity> agentUI;
	private float alpha = 1;
	private float minFadeAlpha = 0.25f;

	public override void OnStart (ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget, float time, float deltaTime)
	{
		agentUI = activityTarget as GameEntityUserInterfaceObject<AgentGameEntity>;
	}

	public override void OnInitialisation (out bool blocking, out float delay, out float startDelay)
	{
		blocking = true;
		delay = 0;
		startDelay = 0;
	}
		
	public override bool OnUpdate (ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget, float time, float deltaTime)
	{
		if (alpha > minFadeAlpha) {
			agentUI.ApplyPerMaterialProperty("_Alpha", alpha);
			// At 0.75 per second, the fade from 1 to 0.25 takes about one second. The clamp lands
			// exactly on the floor, so the equality test below can succeed.
			alpha = Mathf.Clamp(alpha - 0.75f * deltaTime, minFadeAlpha, 1);
		}

		if (alpha == minFadeAlpha) {
			agentUI.Renderer.enabled = false;
			return true;
		}
		return false;
	}
}
