/*
 * Lets a deadnaut holding a trap item place one mine at the cursor, then wait 8 time units before
 * the next one. Two static tables, shared by all instances, hold each deadnaut's live mine and its
 * cooldown end. CanDeadnautPlaceMine removes entries for mines that no longer exist, then enforces
 * one mine per deadnaut, a valid spot, power and the cooldown. PlaceMine spawns and configures the
 * mine from the trap bonus. RemoveMine lets a mine clear its own entry. The overlay shows a small
 * circle at the cursor and a second circle around the deadnaut.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Deadnauts.Missions;

public class PlaceMineInteractionMode : InteractionMode
{
	/// <summary>
	/// Removes the first entry whose mine equals the given one, which frees that deadnaut to place
	/// again. If no entry matches, nothing changes.
	/// </summary>
	public static void RemoveMine(MineGameEntity mine)
	{
		IEnumerable<KeyValuePair<DeadnautAgentGameEntity, MineGameEntity>> source = from x in PlaceMineInteractionMode.minesPlaced
		where x.Value == mine
		select x;
		if (source.Any<KeyValuePair<DeadnautAgentGameEntity, MineGameEntity>>())
		{
			PlaceMineInteractionMode.minesPlaced.Remove(source.First<KeyValuePair<DeadnautAgentGameEntity, MineGameEntity>>().Key);
		}
	}

	/// <summary>
	/// A spot is rejected if it does not map to a valid model point, if any live placed mine lies
	/// within 0.25 world units, or if the model point is blocked.
	/// </summary>
	public static bool IsPositionValidForMine(Vector3 position)
	{
		bool isValid = false;
		Point point = LocationGameEntity.CurrentLocation.WorldToModelPosition(position, out isValid, false);
		if (!isValid)
		{
			return false;
		}
		// Destroyed mines are skipped, so a stale entry does not block the spot.
		if (PlaceMineInteractionMode.minesPlaced.Values.Any((MineGameEntity x) => !MonoBehaviourBase.IsNullOrDestroyed(x) && Vector3.Distance(x.transform.position, position) <= 0.25f))
		{
			return false;
		}
		if (LocationGameEntity.CurrentLocation.IsPointBlocked(point))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// doPositionCheck lets callers skip the cursor-position test, for example when no spot is
	/// chosen yet. Check order matters: the power test (with its "NoPower" sound) runs only after
	/// the item, the mine count and the position have passed.
	/// </summary>
	public static bool CanDeadnautPlaceMine(DeadnautAgentGameEntity deadnaut, bool doPositionCheck)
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
		// Only items with a non-zero trap bonus count as mine layers. This is the opposite of
		// CanDeadnautFire's test.
		if (activeItemUsedForAction.GetTrapBonus() == 0)
		{
			return false;
		}
		MineGameEntity value;
		PlaceMineInteractionMode.minesPlaced.TryGetValue(deadnaut, out value);
		// If the recorded mine is destroyed or unknown to EntityManager, the entry is dropped so
		// the deadnaut may place again.
		if (PlaceMineInteractionMode.minesPlaced.ContainsKey(deadnaut) && (MonoBehaviourBase.IsNullOrDestroyed(value) || !EntityManager.DoesEntityExist(value)))
		{
			PlaceMineInteractionMode.minesPlaced.Remove(deadnaut);
		}
		// A deadnaut with a live mine on record cannot place a second one.
		if (PlaceMineInteractionMode.minesPlaced.ContainsKey(deadnaut))
		{
			return false;
		}
		if (doPositionCheck && !PlaceMineInteractionMode.IsPositionValidForMine(GameEntityInteractionsRenderer.InteractionCursorPosition))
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
		return !PlaceMineInteractionMode.attackDelay.TryGetValue(deadnaut, out nextAttackTime) || TimeManager.Time >= nextAttackTime;
	}

	public void PlaceMine()
	{
		ArtifactGameModel activeItemUsedForAction = this.deadnaut.GetActiveItemUsedForAction(ActionManager.ACTIONS.ATTACK);
		// Rechecks the item, because it may have changed since the Can check. Without a trap item,
		// the mode just closes.
		if (activeItemUsedForAction != null && activeItemUsedForAction.GetTrapBonus() > 0)
		{
			Vector3 position = GameEntityInteractionsRenderer.InteractionCursorPosition;
			// Mines sit at ground height, y = 0.
			position.y = 0f;
			MineGameEntity newGameEntityForWorld = EntityManager.GetNewGameEntityForWorld<MineGameEntity>(LocationGameEntity.CurrentLocation.EntityAnchor.transform, position, null, null);
			int trapBonus = activeItemUsedForAction.GetTrapBonus();
			float skillBonus = this.deadnaut.GetActionBonus(ActionManager.ACTIONS.ATTACK) / 100f;
			// The countdown is 2.5 plus (trapBonus − 5). A bonus of 5 gives 2.5, a bonus of 7
			// gives 4.5 and a bonus of 3 gives 0.5.
			newGameEntityForWorld.SetDetonationCountdown(2.5f + (trapBonus - 5));
			// For example, a trap bonus of 5 gives a radius of 0.3 + 5 × 0.035 = 0.475.
			newGameEntityForWorld.SetRadius(0.3f + trapBonus * 0.035f);
			newGameEntityForWorld.SetCriticalEffects(this.deadnaut.GetCritChance(false).Keys);
			newGameEntityForWorld.SetEffectStrength(trapBonus);
			newGameEntityForWorld.SetDeadnautBonus(skillBonus);
			// Replaces any entry for this deadnaut. Remove comes first, because Add throws on a
			// duplicate key.
			PlaceMineInteractionMode.minesPlaced.Remove(this.deadnaut);
			PlaceMineInteractionMode.minesPlaced.Add(this.deadnaut, newGameEntityForWorld);
			SoundEmitter component = newGameEntityForWorld.GetComponent<SoundEmitter>();
			// Unlike the other sound calls here, the emitter is null-checked before use.
			if (null != component && component.CanPlaySound("PlaceMine"))
			{
				component.PlaySound("PlaceMine", 0f, 0.8f, null, false);
			}
			PlaceMineInteractionMode.attackDelay.Remove(this.deadnaut);
			// The cooldown is a flat 8, not the attack's BaseDelay.
			PlaceMineInteractionMode.attackDelay.Add(this.deadnaut, TimeManager.Time + 8f);
		}
		GameEntityInteractionsRenderer.ClearInteractionMode();
	}

	public PlaceMineInteractionMode(DeadnautAgentGameEntity attackingDeadnaut)
	{
		this.deadnaut = attackingDeadnaut;
		this.deadnautTransform = this.deadnaut.transform;
	}

	public override void OnInitialisation(out GameEntityInteractionsRenderer.Cursors cursor, out GameEntityInteractionsRenderer.CursorBehaviours cursorBehaviour)
	{
		cursor = GameEntityInteractionsRenderer.Cursors.Mine;
		cursorBehaviour = GameEntityInteractionsRenderer.CursorBehaviours.Free;
	}

	public override void EnableRangeOverlay(out Func<float> rangeProvider, out Func<Vector3> overlayOriginProvider, out Func<float> altRangeProvider, out Func<Vector3> altOverlayOriginProvider, out bool useArc)
	{
		useArc = false;
		// The main circle has a fixed radius of 0.35 and is drawn at the cursor (see
		// overlayOriginProvider).
		rangeProvider = (() => 0.35f);
		// The second circle, around the deadnaut, is trapBonus × 0.035. For example, a bonus of 5
		// gives 0.175. If the deadnaut is gone or no longer holds a trap item, it closes the mode
		// and returns 0.
		altRangeProvider = delegate()
		{
			if (MonoBehaviourBase.IsNullOrDestroyed(this.deadnaut) || this.deadnaut.IsDead)
			{
				GameEntityInteractionsRenderer.ClearInteractionMode();
				return 0f;
			}
			ArtifactGameModel activeItemUsedForAction = this.deadnaut.GetActiveItemUsedForAction(ActionManager.ACTIONS.ATTACK);
			if (activeItemUsedForAction != null && activeItemUsedForAction.GetTrapBonus() != 0)
			{
				return activeItemUsedForAction.GetTrapBonus() * rangeModifier;
			}
			GameEntityInteractionsRenderer.ClearInteractionMode();
			return 0f;
		};
		overlayOriginProvider = delegate()
		{
			if (!MonoBehaviourBase.IsNullOrDestroyed(this.deadnaut) && !this.deadnaut.IsDead)
			{
				return new Vector3(GameEntityInteractionsRenderer.InteractionCursorPosition.x, 0f, GameEntityInteractionsRenderer.InteractionCursorPosition.z);
			}
			GameEntityInteractionsRenderer.ClearInteractionMode();
			return Vector3.zero;
		};
		altOverlayOriginProvider = delegate()
		{
			if (!MonoBehaviourBase.IsNullOrDestroyed(this.deadnaut) && !this.deadnaut.IsDead)
			{
				return new Vector3(this.deadnaut.transform.position.x, 0f, this.deadnaut.transform.position.z);
			}
			GameEntityInteractionsRenderer.ClearInteractionMode();
			return Vector3.zero;
		};
	}

	private DeadnautAgentGameEntity deadnaut;

	private int trapBonus;

	private Transform deadnautTransform;

	/// <summary>
	/// The earliest time each deadnaut may place its next mine. It is written by PlaceMine and
	/// checked last in CanDeadnautPlaceMine.
	/// </summary>
	private static Dictionary<DeadnautAgentGameEntity, float> attackDelay = new Dictionary<DeadnautAgentGameEntity, float>();

	/// <summary>
	/// At most one live mine per deadnaut. Entries are removed by RemoveMine, or by
	/// CanDeadnautPlaceMine when the mine no longer exists.
	/// </summary>
	private static Dictionary<DeadnautAgentGameEntity, MineGameEntity> minesPlaced = new Dictionary<DeadnautAgentGameEntity, MineGameEntity>();

	private const float rangeModifier = 0.035f;
}
