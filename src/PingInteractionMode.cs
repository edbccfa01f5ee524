/*
 * Lets a deadnaut send a sensor ping to the point under the cursor. CanDeadnautPing checks the
 * deadnaut, its ping item and power. Ping then plays the effect and sound, adds one to the
 * deadnaut's sensor-ping stat and ends the mode. EnableRangeOverlay draws a circle around the
 * deadnaut, sized from the ping item's range. Unlike attacks, pings have no cooldown table.
 */
using System;
using UnityEngine;
using Deadnauts.Missions;

public class PingInteractionMode : InteractionMode
{
	public void Ping()
	{
		// If the deadnaut has gone or died, the mode closes without an effect, sound or stat
		// change.
		if (MonoBehaviourBase.IsNullOrDestroyed(this.deadnaut) || this.deadnaut.IsDead)
		{
			GameEntityInteractionsRenderer.ClearInteractionMode();
			return;
		}
		Vector3 interactionCursorPosition = GameEntityInteractionsRenderer.InteractionCursorPosition;
		this.deadnaut.GetActiveItemUsedForAction(ActionManager.ACTIONS.PING);
		// The effect is centred on the cursor's world position as it is, without flattening y.
		PingSpecialEffect pingSpecialEffect = new PingSpecialEffect(interactionCursorPosition, this.deadnaut, LocationGameEntity.CurrentLocation, false);
		pingSpecialEffect.Play();
		SoundEmitter component = this.deadnaut.GetComponent<SoundEmitter>();
		if (component.CanPlaySound("Ping"))
		{
			component.PlaySound("Ping", 0f, 0.75f, null, false);
		}
		// Each completed ping adds exactly 1 to SENSOR_PINGS for this deadnaut's game model.
		DomainGameEntity.CurrentDomain.KnowledgeManager.StatTracker.AddToStat(this.deadnaut.GetGameModel<DeadnautAgentGameModel>(), StatTracker.Stats.SENSOR_PINGS, 1f);
		GameEntityInteractionsRenderer.ClearInteractionMode();
	}

	/// <summary>
	/// Returns true when the deadnaut exists, has a ping item and passes the power check for it. A
	/// failed power check plays "NoPower" and returns false.
	/// </summary>
	public static bool CanDeadnautPing(DeadnautAgentGameEntity deadnaut)
	{
		if (MonoBehaviourBase.IsNullOrDestroyed(deadnaut))
		{
			return false;
		}
		ArtifactGameModel activeItemUsedForAction = deadnaut.GetActiveItemUsedForAction(ActionManager.ACTIONS.PING);
		if (activeItemUsedForAction == null)
		{
			return false;
		}
		if (!deadnaut.UsePowerForItem(activeItemUsedForAction, true))
		{
			SoundEmitter component = deadnaut.GetComponent<SoundEmitter>();
			if (component.CanPlaySound("NoPower"))
			{
				component.PlaySound("NoPower", 0f, 0.5f, CameraManager.Camera.transform, false);
			}
			return false;
		}
		return true;
	}

	public PingInteractionMode(DeadnautAgentGameEntity pingingDeadnaut)
	{
		this.deadnaut = pingingDeadnaut;
		this.deadnautTransform = this.deadnaut.transform;
	}

	public override void OnInitialisation(out GameEntityInteractionsRenderer.Cursors cursor, out GameEntityInteractionsRenderer.CursorBehaviours cursorBehaviour)
	{
		cursor = GameEntityInteractionsRenderer.Cursors.Ping;
		cursorBehaviour = GameEntityInteractionsRenderer.CursorBehaviours.Free;
	}

	public override void EnableRangeOverlay(out Func<float> rangeProvider, out Func<Vector3> overlayOriginProvider, out Func<float> altRangeProvider, out Func<Vector3> altOverlayOriginProvider, out bool useArc)
	{
		useArc = false;
		altRangeProvider = null;
		altOverlayOriginProvider = null;
		// The ping item is looked up once, when the overlay is enabled. The lambda keeps that item
		// rather than looking it up again each frame.
		ArtifactGameModel pinger = this.deadnaut.GetActiveItemUsedForAction(ActionManager.ACTIONS.PING);
		// The radius is half the item range times rangeModifier (0.5), so a quarter of it. For
		// example, a range of 8 gives 8 × 0.5 × 0.5 = 2.
		rangeProvider = (() => pinger.GetRange(true) * 0.5f * rangeModifier);
		// Draws at the deadnaut's ground position. If the deadnaut is destroyed or dead, it ends
		// the mode and returns the origin.
		overlayOriginProvider = delegate()
		{
			if (!MonoBehaviourBase.IsNullOrDestroyed(this.deadnaut) && !this.deadnaut.IsDead)
			{
				return new Vector3(this.deadnaut.transform.position.x, 0f, this.deadnaut.transform.position.z);
			}
			GameEntityInteractionsRenderer.ClearInteractionMode();
			return Vector3.zero;
		};
	}

	private const float rangeModifier = 0.5f;

	private DeadnautAgentGameEntity deadnaut;

	private Transform deadnautTransform;
}
