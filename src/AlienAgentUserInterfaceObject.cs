/*
 * Makes an alien agent pulse only while a deadnaut can see it. Once the alien is investigated, the
 * pulse stops for good and the alien fades to 0.4 alpha.
 */
using System;
using System.Collections;
using UnityEngine;

public class AlienAgentUserInterfaceObject : AgentUserInterfaceObject<AlienAgentGameEntity>
{
	protected override void OnAgentUserInterfaceObjectStart()
	{
		// Gives this renderer its own copy of the material, so later per-object changes leave the
		// shared material alone.
		this.Renderer.material = UnityEngine.Object.Instantiate(this.Renderer.sharedMaterial);
		this.pulseEffect = new PulseUISpecialEffect(0.05f);
		base.PlayUISpecialEffect(this.pulseEffect, false);
		this.Entity.StartEntityLifetimeCoroutine(this.CheckVisibility());
	}

	/// <summary>
	/// Polls every 0.2 seconds, and the break ends the coroutine at the first check that finds the
	/// alien investigated.
	/// </summary>
	private IEnumerator CheckVisibility()
	{
		WaitForSeconds wfs = new WaitForSeconds(0.2f);
		for (;;)
		{
			if (this.Entity.Investigated)
			{
				base.StopUISpecialEffect<PulseUISpecialEffect>();
				base.ApplyPerMaterialProperty("_Alpha", 0.4f);
				break;
			}
			if (this.Entity.GetVisibilityToEntityType<DeadnautAgentGameEntity>() == GameEntity.GameEntityVisibilityStates.NotVisible)
			{
				this.pulseEffect.Stop();
			}
			else
			{
				this.pulseEffect.Start();
			}
			yield return wfs;
		}
		yield break;
	}

	protected override void OnUserInterfaceDrawGizmos()
	{
		Gizmos.color = new Color(0.5f, 0.5f, 0.5f, 0.75f);
		Gizmos.DrawCube(base.transform.position, new Vector3(0.1f, 0.1f, 0.1f));
	}

	private PulseUISpecialEffect pulseEffect;
}
