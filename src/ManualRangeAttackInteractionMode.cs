/*
 * Lets a deadnaut fire a projectile at the point under the interaction cursor, with a per-deadnaut
 * cooldown. Callers use CanDeadnautFire as a gate before entering or using the mode. Attack then
 * builds the projectile and records when the next shot is allowed. The renderer reads the cursor
 * settings from OnInitialisation and the range circle from EnableRangeOverlay. The cooldown table
 * is static, so it is shared by every instance and survives after a mode ends.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Deadnauts.Missions;

public class ManualRangeAttackInteractionMode : InteractionMode
{
	/// <summary>
	/// Returns true only when the deadnaut exists, holds an attack item, that item is not a trap,
	/// the power check passes and any cooldown has run out. A failed power check also plays the
	/// "NoPower" sound when the emitter allows it.
	/// </summary>
	public static bool CanDeadnautFire(DeadnautAgentGameEntity deadnaut)
	{
		if (MonoBehaviourBase.IsNullOrDestroyed(deadnaut))
		{
			return false;
		}
		ArtifactGameModel activeItemUsedForAction = deadnaut.GetActiveItemUsedForAction(ActionManager.ACTIONS.ATTACK);
		if (activeItemUsedForAction == null)
		{
			return false;
		}
		// Items with a trap bonus are rejected here, because PlaceMineInteractionMode takes them
		// (its check requires a non-zero trap bonus).
		if (activeItemUsedForAction.GetTrapBonus() > 0)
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
		float nextAttackTime = 0f;
		// A deadnaut with no entry has never fired, so it may fire now. Otherwise the current time
		// must have reached the stored time, for example 12.0 >= 11.5.
		return !ManualRangeAttackInteractionMode.attackDelay.TryGetValue(deadnaut, out nextAttackTime) || TimeManager.Time >= nextAttackTime;
	}

	public void Attack()
	{
		Vector3 interactionCursorPosition = GameEntityInteractionsRenderer.InteractionCursorPosition;
		// Sets the target to the deadnaut's own height, so the shot stays level.
		interactionCursorPosition.y = this.deadnaut.transform.position.y;
		Vector3 direction = (interactionCursorPosition - this.deadnaut.transform.position).normalized;
		Combat.ICombatAttacker attacker = this.deadnaut;
		Combat.Attack attack = this.deadnaut.CreateAttackForAgent(false, false);
		attack.SetAttackPenetrationAndDamage(this.deadnaut.GetDamagePenetrationsForAttack(false), this.deadnaut.GetDamageEffectsForAttack(false));
		// The projectile flies from the attacker's position to the cursor point and has no target
		// entity (null). OnHitAtDestination makes it resolve where the cursor was.
		Combat.Projectile.RegisterProjectile(new Combat.Projectile(attack, attacker, null, attacker.Position, interactionCursorPosition)
		{
			OnHitAtDestination = true
		});
		// Remove before Add, because Dictionary.Add throws if the key is already there. The next
		// allowed time is now plus the attack's BaseDelay.
		ManualRangeAttackInteractionMode.attackDelay.Remove(this.deadnaut);
		ManualRangeAttackInteractionMode.attackDelay.Add(this.deadnaut, TimeManager.Time + attack.BaseDelay);
		// Ends this mode once the single shot has been fired.
		GameEntityInteractionsRenderer.ClearInteractionMode();
	}

	public ManualRangeAttackInteractionMode(DeadnautAgentGameEntity attackingDeadnaut)
	{
		this.deadnaut = attackingDeadnaut;
		this.deadnautTransform = this.deadnaut.transform;
	}

	public override void OnInitialisation(out GameEntityInteractionsRenderer.Cursors cursor, out GameEntityInteractionsRenderer.CursorBehaviours cursorBehaviour)
	{
		cursor = GameEntityInteractionsRenderer.Cursors.Attack;
		cursorBehaviour = GameEntityInteractionsRenderer.CursorBehaviours.Free;
	}

	public override void EnableRangeOverlay(out Func<float> rangeProvider, out Func<Vector3> overlayOriginProvider, out Func<float> altRangeProvider, out Func<Vector3> altOverlayOriginProvider, out bool useArc)
	{
		useArc = false;
		altRangeProvider = null;
		altOverlayOriginProvider = null;
		// The circle radius is read live each time it is asked for. For example, a visual range of
		// 4 gives 4 × 2.75 = 11.
		rangeProvider = (() => this.deadnaut.GetVisualRange() * rangeModifier);
		// If the deadnaut is destroyed or dead, the provider ends the mode itself and returns the
		// origin (zero).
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

	private const float rangeModifier = 2.75f;

	private DeadnautAgentGameEntity deadnaut;

	private Transform deadnautTransform;

	/// <summary>
	/// Keyed by deadnaut, and the value is the earliest time of its next shot. It is written only
	/// by Attack and read only by CanDeadnautFire.
	/// </summary>
	private static Dictionary<DeadnautAgentGameEntity, float> attackDelay = new Dictionary<DeadnautAgentGameEntity, float>();
}
