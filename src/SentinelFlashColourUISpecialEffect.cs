/*
 * Flashes every mesh renderer of a sentinel interface object from a flash colour back to the first
 * renderer's shared-material colour. At the default speed this takes 0.4 seconds. While the
 * sentinel is hacked, cyan replaces the flash colour. Colour is written through a single static
 * MaterialPropertyBlock shared by all instances and refilled before each apply.
 */
using UnityEngine;

public class SentinelFlashColourUISpecialEffect : Activity<UserInterfaceObject>
{
	private float flashTime;
	private Color originalColour;
	private Color flashColour = Color.white;
	private float flashSpeed = 2.5f;
	private SentinelGameEntity entity;
	/// <summary>
	/// Created on the first start and reused by every instance.
	/// </summary>
	private static MaterialPropertyBlock propertyBlock;

	public SentinelFlashColourUISpecialEffect(Color colour)
	{
		flashColour  = colour;
	}
	public override void OnInitialisation (out bool blocking, out float delay, out float startDelay)
	{
		blocking = true;
		delay = 0;
		startDelay = 0;
	}
	
	public override void OnStart (ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget, float time, float deltaTime)
	{
		MeshRenderer[] renderers = ((SentinelUserInterfaceObject)activityTarget).Renderers;
		originalColour = renderers[0].sharedMaterial.color;
		entity = activityTarget.GetComponent<SentinelGameEntity>();

		if (propertyBlock == null) {
			propertyBlock = new MaterialPropertyBlock();
		}

		flashTime = 0;
	}
	
	public override bool OnUpdate (ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget, float time, float deltaTime)
	{
		Color start = originalColour;
		Color end = flashColour;

		if (((IGameEntityHackable)entity).IsHacked) {
			end = UserInterfaceManager.Colours.Cyan;
		}

		Color target = Color.Lerp(end, start, flashTime);
		MeshRenderer[] renderers = ((SentinelUserInterfaceObject)activityTarget).Renderers;
		// Clearing first leaves only _Color in the block pushed to each renderer, so nothing
		// carries over from another instance's use.
		propertyBlock.Clear();
		propertyBlock.AddColor("_Color", target);
		for (int i = 0; i < renderers.Length; i++) {
			renderers[i].SetPropertyBlock(propertyBlock);
		}

		// Testing before the increment applies the fully original colour once before finishing.
		if (flashTime == 1) {
			return true;
		}
		flashTime = Mathf.Min(1, flashTime + deltaTime * flashSpeed);
		return false;
	}
}
