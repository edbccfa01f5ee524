/*
 * Pushes an agent along a direction by a number of grid increments, stopping short of the first
 * blocked tile. OnStart works out the landing point from a raycast and arms the push. OnUpdate
 * slides the agent there, slowing near the end; on arrival it may damage an enemy according to
 * body size and play an impact sound. If OnStart bails out, the first update returns true without
 * moving.
 */
using UnityEngine;

/// <summary>
/// Knocks back the target with the given details.
/// </summary>
public class KnockbackEffectActivity : Activity<AgentGameEntity>
{
	Vector3 pushDirection;
	Vector3 targetPosition;
	bool hasTargetPosition = false;
	float pushSpeed;
	float startDistance = 0f;
	bool disableLeapCheck = false;
	bool doDamage = false;
	float pushForce = 1f;

	public KnockbackEffectActivity (Vector3 direction, float force = 1f, bool ignoreLeaping = false)
		: base()
	{
		pushDirection = direction;
		pushForce = force;
		disableLeapCheck = ignoreLeaping;
	}

	public override void OnInitialisation (out bool blocking,  out float delay, out float startDelay)
	{
		blocking = true;
		delay = 0f;
		startDelay = 0f;
	}

	public override void OnStart (ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		// A running leap cancels the push unless ignoreLeaping was passed; drags always cancel it.
		if (!disableLeapCheck && list.IsPerformingActivity<LeapAtEnemyActivity>())
			return;

		if (list.IsPerformingActivity<TargetOfDragActivity>() || list.IsPerformingActivity<DragTargetActivity>())
			return;

		Vector3 anchorPosition = LocationGameEntity.CurrentLocation.EntityAnchor.transform.position;
		LocationGameEntity location = LocationGameEntity.CurrentLocation;
		// For example, direction (1,0,0), an increment of 0.25 and force 2 give a target half a
		// unit along x; its height is then pinned to the entity anchor.
		Vector3 pushTargetPosition = activityTarget.transform.position + (pushDirection * LocationGameEntity.GetWorldGridIncrement () * pushForce);
		pushTargetPosition.y = anchorPosition.y;

		using (PooledList<Point> raycastList = PooledList<Point>.GetFreeCollection()) {
			var endPoint = activityTarget.ModelPosition;
			var fullRaycastPoint = location.WorldToModelPosition(pushTargetPosition);
			location.Raycast(raycastList,location.WorldToModelPosition(activityTarget.transform.position),fullRaycastPoint, false);
			var maxDist = Vector3.Distance (activityTarget.transform.position, pushTargetPosition);

			// Fewer than two points gives nothing to push to.
			if(raycastList.Count <= 1)
				return;

			int lastPosition = 0;

			// lastPosition ends as the index of the furthest usable point. It steps back one on a
			// blocked point, and the loop stops at the first point at least as far as the
			// requested push. If the first point is blocked it becomes -1 and the push is dropped.
			for(int i = 0; i < raycastList.Count ; ++i)
			{
				lastPosition = i;
				if(location.IsPointBlocked(raycastList[i]))
				{
					lastPosition--;
					break;
				}

				if (Vector3.Distance(activityTarget.transform.position,LocationGameEntity.CurrentLocation.ModelToWorldPosition(raycastList[i])) >= maxDist)
					break;
			}

			if (lastPosition < 0)
				return;

			endPoint = raycastList [lastPosition];

			// Landing on the agent's own tile cancels the push.
			if (endPoint == location.WorldToModelPosition (activityTarget.transform.position))
				return;

			pushTargetPosition = location.ModelToWorldPosition(endPoint);
			pushTargetPosition.y = anchorPosition.y;

			targetPosition = pushTargetPosition;
			pushSpeed = 1.5f;


			startDistance = Vector3.Distance (activityTarget.transform.position, targetPosition);
			hasTargetPosition = true;

			// Only enemies take impact damage, and only when the last raycast result reports a
			// non-walkable point.
			if(activityTarget is EnemyAgentGameEntity && !LocationGameEntity.LastRaycastResult.IsWalkable)
			{
				doDamage = true;
			}
		}
	}
	
	public override bool OnUpdate (ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		if (!hasTargetPosition)
			return true;
		
		float distance = Vector3.Distance (activityTarget.transform.position, targetPosition);
		float speed = 1f;
	
		if (distance <= 0.15f) {
			// Inside 0.15 of the target the speed eases from pushSpeed toward 0.2; at 0.075 it is
			// Lerp(0.2, 1.5, 0.5) = 0.85.
			speed = Mathf.Lerp (0.2f, pushSpeed, (distance) / 0.15f);
		}
        else
        {
            speed = pushSpeed;
        }
		
		activityTarget.transform.position = Vector3.MoveTowards (activityTarget.transform.position, targetPosition, speed * deltaTime);

		// MoveTowards never overshoots, so the agent lands exactly on targetPosition and this test
		// is reached.
		if (activityTarget.transform.position == targetPosition) 
		{
			EnemyAgentGameEntity enemy = activityTarget as EnemyAgentGameEntity;
			if(doDamage && enemy != null)
			{
				CharacteristicsManager.AgentSizes bodySize = enemy.GetGameModel<EnemyAgentGameModel>().bodySize.type;
				Combat.ICombatTarget damageTarget = enemy;
				
				// Damage is a share of maximum health by size: 40% for tiny and small, 10% for
				// medium, 2.5% for large and 1% for huge. A medium enemy with 200 maximum health
				// takes 20. Any other size takes none.
				if(bodySize == CharacteristicsManager.AgentSizes.TINY || bodySize == CharacteristicsManager.AgentSizes.SMALL)
				{
					damageTarget.TakeDamage(enemy.MaximumHealth * 0.4f);
				}
				else if(bodySize == CharacteristicsManager.AgentSizes.MEDIUM)
				{
					damageTarget.TakeDamage(enemy.MaximumHealth * 0.1f);
				}
				else if(bodySize == CharacteristicsManager.AgentSizes.LARGE)
				{
					damageTarget.TakeDamage(enemy.MaximumHealth * 0.025f);
				}
				else if(bodySize == CharacteristicsManager.AgentSizes.HUGE)
				{
					damageTarget.TakeDamage(enemy.MaximumHealth * 0.01f);
				}

				//play sound
				SoundEmitter enemySoundEmitter = enemy.GetComponent<SoundEmitter>();
				if(enemySoundEmitter != null && enemySoundEmitter.CanPlaySound("FireMelee"))
				{
					SoundEmitter.LowPassSoundEffectModifier lpModifer = enemySoundEmitter.GetSoundEffectModifier<SoundEmitter.LowPassSoundEffectModifier>();
					lpModifer.CutOff = 700;
					lpModifer.Resonance = 1.0f;

					SoundEmitter.PitchSoundEffectModifier pitchModifier = enemySoundEmitter.GetSoundEffectModifier<SoundEmitter.PitchSoundEffectModifier>();
					pitchModifier.Pitch = UnityEngine.Random.Range(0.8f,1.2f);

					enemySoundEmitter.PlaySound<SoundEmitter.LowPassSoundEffectModifier, SoundEmitter.PitchSoundEffectModifier>("FireMelee", 0f, 0.7f);
				}
			}

			return true;
		}
		
		return false;
	}
}
