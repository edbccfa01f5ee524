/*
 * Once per second, while the target's renderer is enabled, reads the light share of the current
 * location's power distribution for the target's partition and maps it onto the _PowerLevel shader
 * property. It never finishes on its own; ending or removing it resets _PowerLevel to 1.
 */
using UnityEngine;
using System.Collections.Generic;

public class PartitionLightingUIEffect : Activity<UserInterfaceObject> {
	private float maximumPower = 500;
	private float lastCheckTime;

	public override void OnInitialisation (out bool blocking, out float delay, out float startDelay)
	{
		blocking = false;
		delay = 0;
		startDelay = 0;
	}

	public override bool OnUpdate (ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget, float time, float deltaTime)
	{
		if (time >= lastCheckTime) {
			if (activityTarget.Renderer.enabled) {
				PartitionGameEntity entity = activityTarget.GetComponent<PartitionGameEntity>();
				Dictionary<PlacesTemplateManager.PowerFactors, int> power = LocationGameEntity.CurrentLocation.GetPowerDistributionForPartition(entity);
				float lightLevel = power[PlacesTemplateManager.PowerFactors.LIGHTS];
				// lightLevel is treated as a value from 0 to 100. For example, 50 gives Lerp(0.1,
				// 3.25, 0.5) = 1.675, and values outside the range clamp to the ends.
				activityTarget.ApplyPerMaterialProperty("_PowerLevel", Mathf.Lerp(0.1f, 3.25f, lightLevel / 100));
			}
			// The next check is scheduled a second ahead even when the renderer is disabled.
			lastCheckTime = time + 1.0f;
		}
		return false;
	}

	public override void OnEnd (ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget, float time, float deltaTime)
	{
		OnRemove (list, activityTarget);
	}

	public override void OnRemove (ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget)
	{
		activityTarget.ApplyPerMaterialProperty("_PowerLevel", 1.0f);
	}
}
