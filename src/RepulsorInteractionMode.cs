/*
 * Lets a deadnaut with a repulsor send a wave from itself toward the cursor. The wave knocks back
 * and briefly stops the enemies it passes. CanDeadnautRepulse checks the repulsor and power.
 * Repulse fixes the wave's end point, plays the sound and starts the DoRepulseWave coroutine on
 * the current location, then ends the mode straight away. The coroutine then runs on its own, one
 * frame at a time, until the wave reaches its end or the deadnaut or location goes away.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Deadnauts.Missions;

public class RepulsorInteractionMode : InteractionMode
{
	public void Repulse()
	{
		// Without a live deadnaut and a loaded location, nothing is launched, but the mode still
		// closes below.
		if (!MonoBehaviourBase.IsNullOrDestroyed(this.deadnaut) && !this.deadnaut.IsDead && LocationGameEntity.IsLocationLoaded)
		{
			Vector3 position = this.deadnaut.transform.position;
			Vector3 interactionCursorPosition = GameEntityInteractionsRenderer.InteractionCursorPosition;
			interactionCursorPosition.y = position.y;
			// The direction is level, because the cursor is raised or lowered to the deadnaut's
			// height first.
			Vector3 direction = (interactionCursorPosition - position).normalized;
			int repulsorBonus = 0;
			ArtifactGameModel equippedRepulsor = this.deadnaut.GetEquippedRepulsor(out repulsorBonus);
			repulsorBonus = 15;
			// With the value 15, the wave travels 15 × 0.5 × 0.35 × 0.35 = 0.91875 units from the
			// deadnaut toward the cursor, whatever the cursor distance.
			float distance = repulsorBonus * 0.5f * 0.35f * 0.35f;
			interactionCursorPosition = position + direction * distance;
			SoundEmitter component = this.deadnaut.GetComponent<SoundEmitter>();
			if (component.CanPlaySound("Repulse"))
			{
				component.PlaySound("Repulse", 0f, 0.95f, null, false);
			}
			// The coroutine runs on the location object, so it does not depend on this mode, which
			// is cleared on the next line.
			LocationGameEntity.CurrentLocation.StartCoroutine(this.DoRepulseWave(position, interactionCursorPosition));
		}
		GameEntityInteractionsRenderer.ClearInteractionMode();
	}

	/// <summary>
	/// Requires an equipped repulsor with a non-zero bonus and a passing power check. A power
	/// failure plays "NoPower".
	/// </summary>
	public static bool CanDeadnautRepulse(DeadnautAgentGameEntity deadnaut)
	{
		if (MonoBehaviourBase.IsNullOrDestroyed(deadnaut))
		{
			return false;
		}
		int repulsorBonus = 0;
		ArtifactGameModel equippedRepulsor = deadnaut.GetEquippedRepulsor(out repulsorBonus);
		if (equippedRepulsor == null || repulsorBonus == 0)
		{
			return false;
		}
		if (!deadnaut.UsePowerForItem(equippedRepulsor, true))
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

	public RepulsorInteractionMode(DeadnautAgentGameEntity repulsingDeadnaut)
	{
		this.deadnaut = repulsingDeadnaut;
		this.deadnautTransform = this.deadnaut.transform;
	}

	public override void OnInitialisation(out GameEntityInteractionsRenderer.Cursors cursor, out GameEntityInteractionsRenderer.CursorBehaviours cursorBehaviour)
	{
		cursor = GameEntityInteractionsRenderer.Cursors.None;
		cursorBehaviour = GameEntityInteractionsRenderer.CursorBehaviours.Free;
	}

	public override void EnableRangeOverlay(out Func<float> rangeProvider, out Func<Vector3> overlayOriginProvider, out Func<float> altRangeProvider, out Func<Vector3> altOverlayOriginProvider, out bool useArc)
	{
		// useArc is true here only, so the overlay is drawn as an arc.
		useArc = true;
		altRangeProvider = null;
		altOverlayOriginProvider = null;
		int repulsorBonus = 0;
		this.deadnaut.GetEquippedRepulsor(out repulsorBonus);
		float value = 15f;
		// The radius is 15 × 0.5 × 0.35 = 2.625, the same whatever the repulsor bonus.
		rangeProvider = (() => value * 0.5f * rangeModifier);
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

	/// <summary>
	/// The wave advances 1.75 units per unit of delta time and is drawn as a quad facing down along
	/// dir. Each enemy is hit at most once per wave. The loop yields once per frame.
	/// </summary>
	private IEnumerator DoRepulseWave(Vector3 start, Vector3 end)
	{
		if (MonoBehaviourBase.IsNullOrDestroyed(this.deadnaut) || this.deadnaut.IsDead)
		{
			yield break;
		}
		int bonus = 0;
		this.deadnaut.GetEquippedRepulsor(out bonus);
		// The PROTECT bonus divided by 50 is added to both knockback force and movement-lock time.
		// For example, a bonus of 25 gives 0.5.
		float skillBonus = this.deadnaut.GetActionBonus(ActionManager.ACTIONS.PROTECT) / 50f;
		ScalableMesh quad = new ScalableMesh(SpecialEffectsManager.GetQuadMesh(), true);
		Material material = SpecialEffectsManager.GetMaterial("ArcWaveMaterial", false);
		MaterialPropertyBlock propertyBlock = SpecialEffectsManager.SharedMaterialBlock;
		Vector3 currentPosition = start;
		float totalDistance = Vector3.Distance(start, end);
		Vector3 dir = (end - start).normalized;
		Vector3 rotation = Quaternion.LookRotation(dir).eulerAngles;
		// Pitching the quad by 90° lays it flat on the ground while keeping the yaw of dir.
		rotation.x = 90f;
		rotation.z = 0f;
		HashSet<GameEntity> entitiesHit = new HashSet<GameEntity>();
		for (;;)
		{
			// Stops early if the location unloads or the deadnaut dies. The loop then falls
			// through to dispose the mesh.
			if (!LocationGameEntity.IsLocationLoaded || MonoBehaviourBase.IsNullOrDestroyed(this.deadnaut) || this.deadnaut.IsDead)
			{
				break;
			}
			// This is the fraction of the path still left: 1 at the start and 0 at the end. So
			// alpha fades from 0.95 to 0.01, and the scale grows from 0.075 to 0.65.
			float percentComplete = Vector3.Distance(currentPosition, end) / totalDistance;
			// The property block is shared, so it is cleared before this frame's alpha is set.
			propertyBlock.Clear();
			propertyBlock.AddFloat("_Alpha", Mathf.Lerp(0.01f, 0.95f, percentComplete));
			currentPosition = Vector3.MoveTowards(currentPosition, end, 1.75f * TimeManager.DeltaTime);
			quad.Scale(Mathf.Lerp(0.65f, 0.075f, percentComplete));
			Graphics.DrawMesh(quad.Mesh, currentPosition, Quaternion.Euler(rotation), material, 0, CameraManager.Camera, 0, propertyBlock);
			// The final frame at the end point is still drawn, but it hits nothing.
			if (percentComplete <= 0f)
			{
				break;
			}
			HashSet<GameEntity> entitiesOfType = EntityManager.GetEntitiesOfType(typeof(EnemyAgentGameEntity));
			// The hit radius is half the quad's width, but never below 0.2.
			float radius = Mathf.Max(0.2f, quad.Mesh.bounds.size.x * 0.5f);
			foreach (GameEntity gameEntity in entitiesOfType)
			{
				if (!entitiesHit.Contains(gameEntity))
				{
					bool visibilityResult = false;
					// The enemy must be visible from the deadnaut's current position and within
					// the radius of the wave's current position.
					if (LocationGameEntity.CurrentLocation.AreWorldPointsVisible(this.deadnaut.transform.position, gameEntity.transform.position, out visibilityResult) && Vector3.Distance(gameEntity.transform.position, currentPosition) <= radius)
					{
						EnemyAgentGameEntity enemyAgentGameEntity = gameEntity as EnemyAgentGameEntity;
						// A leaping enemy has its leap removed and a PreventLeapAtEnemyActivity
						// added.
						if (enemyAgentGameEntity.Activities.IsPerformingActivity<LeapAtEnemyActivity>(-1))
						{
							enemyAgentGameEntity.Activities.RemoveAllActivitiesOfType<LeapAtEnemyActivity>(-1);
							enemyAgentGameEntity.Activities.Add(new PreventLeapAtEnemyActivity(), 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, -1);
						}
						BodySize bodySize = enemyAgentGameEntity.GetGameModel<EnemyAgentGameModel>().bodySize;
						// For example, a repulsor bonus of 10 with no skill bonus gives 5.5 × 1 +
						// 0 = 5.5. A SMALL enemy then gets 8.25 and a HUGE one 2.75.
						float knockbackForce = 5.5f * (bonus / 10f) + skillBonus;
						switch (bodySize.type)
						{
						case CharacteristicsManager.AgentSizes.TINY:
						case CharacteristicsManager.AgentSizes.SMALL:
							knockbackForce *= 1.5f;
							break;
						case CharacteristicsManager.AgentSizes.MEDIUM:
							knockbackForce *= 1.25f;
							break;
						case CharacteristicsManager.AgentSizes.LARGE:
							knockbackForce *= 0.75f;
							break;
						case CharacteristicsManager.AgentSizes.HUGE:
							knockbackForce *= 0.5f;
							break;
						}
						// The factor is a random 0.95–1.05 times the smaller of 0.35 and the
						// remaining fraction. So the force is scaled by at most 0.35, and by less
						// in the last 35% of the path.
						knockbackForce *= UnityEngine.Random.Range(0.95f, 1.05f) * Mathf.Min(new float[]
						{
							0.35f,
							2f,
							percentComplete
						});
						KnockbackEffectActivity knockbackActivity = new KnockbackEffectActivity(dir, knockbackForce, false);
						enemyAgentGameEntity.Activities.Add(knockbackActivity, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 0);
						// The enemy is held in place for 1.25 plus the skill bonus.
						PreventMovementActivity preventMovementActivity = new PreventMovementActivity(1.25f + skillBonus);
						enemyAgentGameEntity.Activities.Add(preventMovementActivity, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, -1);
						// Recording the hit stops the same enemy being pushed again on later
						// frames of this wave.
						entitiesHit.Add(enemyAgentGameEntity);
					}
				}
			}
			yield return null;
		}
		// The quad is released only after the loop. The early exit at the top returns before any
		// mesh is made.
		quad.Dispose();
		yield break;
	}

	private const float rangeModifier = 0.35f;

	private DeadnautAgentGameEntity deadnaut;

	private Transform deadnautTransform;
}
