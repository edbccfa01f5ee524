/// <summary>
/// Runs a single combat encounter against one target; what follows depends on how that encounter
/// ended.
/// </summary>
public class AttackActivity : Activity<AgentGameEntity>
{
	public Combat.ICombatTarget Target { get { return target; } }

	private Combat.ICombatAttacker attacker;
	private Combat.ICombatTarget target;
	private Combat.Encounter.EncounterResolutionStates lastEncounterState;
	private Combat.Encounter.EncounterActions lastEncounterAction;
	private UnityEngine.Vector3 lastVisibleTargetPosition;

	private Combat.Encounter activeEncounter;

	public AttackActivity(Combat.ICombatTarget attackTarget)
	{
		target = attackTarget;
	}

	public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
	{
		blocking = false;
		delay = 0.0f;
		startDelay = 0.0f;
	}

	public override void OnStart(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		attacker = (Combat.ICombatAttacker)activityTarget;
		activeEncounter = new Combat.DefaultEncounter();
		activeEncounter.SetCombatants(attacker, target);

		if(attacker is DeadnautAgentGameEntity && target is EnemyAgentGameEntity)
		{
			(attacker as DeadnautAgentGameEntity).TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.TARGET_ACQUIRED, target as EnemyAgentGameEntity);
		}

		activeEncounter.Engage();
	}

	public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		// Delay is zero, so the encounter is stepped on every update with the real frame time.
		activeEncounter.Update(deltaTime, out lastEncounterState, out lastEncounterAction);

		if (!activeEncounter.IsEncounterRunning)
		{
			return true;
		}

		// Kept so that an enemy which loses sight of its target can walk to where it was last seen
		// once the attack ends.
		lastVisibleTargetPosition = target.Position;

		//check if we want the enemy to drag the target etc.
		if(lastEncounterAction == Combat.Encounter.EncounterActions.DidMeleeAttack && 
			activityTarget is EnemyAgentGameEntity && 
			target is DeadnautAgentGameEntity)
		{
			AgentGameEntity targetAgent = target as AgentGameEntity;
			ArtifactGameModel shieldEquipment = targetAgent.GetEquippedShield();

			// The dodge value is a percentage: 30 gives a 0.3 chance to avoid being dragged.
			float dodgeFactor = targetAgent.GetDodgeForDefense() / 100.0f;
			bool didDrag = UnityEngine.Random.Range(0.0f, 1.0f) > dodgeFactor;

			// check if the target has a primary equipped, if they do then they are not susceptible to drag..
			bool hasPrimaryWeapon = false;
			ArtifactGameModel primaryMeleeEquipment = targetAgent.GetBestMeleeWeapon();
			if(primaryMeleeEquipment != null && primaryMeleeEquipment.EquippableTypes != null)
			{
				hasPrimaryWeapon = primaryMeleeEquipment.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.PRIMARY);
			}

			// All four conditions must hold before a drag can happen; any one of them prevents it.
			if(!hasPrimaryWeapon &&			//they have no item in a primary slot
				didDrag  &&					//they failed to dodge the drag
				shieldEquipment == null &&	//they are not using a shield as a melee dodge
				!CastFieldsActivity.IsEntityFielded(target as AgentGameEntity))	//they do not have a drag field applied
			{
				//if this is an enemy with the drag capability, then do so
				EnemyCapabilitiesActivity enemy = list.GetPerformingActivity<EnemyCapabilitiesActivity>(-1);
				// Only one drag runs at a time, so a drag already under way is never replaced.
				if(enemy != null && enemy[EnemyCapabilitiesActivity.EnemyCapabilities.DragsAway] &&
					!list.IsPerformingActivity<DragTargetActivity>(-1))
				{
					//continue the encounter until it has finished dragging the target
					lastEncounterState = Combat.Encounter.EncounterResolutionStates.Ongoing;

					//play drag animation
					DragTargetActivity dragAwayActivity = new DragTargetActivity(target);
					list.Add(dragAwayActivity, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 0);
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Player units only announce that the target was lost. Enemies follow up: out of range starts
	/// closing in again, and lost sight starts moving to the last seen spot while hunting.
	/// </summary>
	public override void OnEnd(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		if(activityTarget is DeadnautAgentGameEntity)
		{
			DeadnautAgentGameEntity playerCharacter = activityTarget as DeadnautAgentGameEntity;

			switch(lastEncounterState)
			{
				case Combat.Encounter.EncounterResolutionStates.OutOfAttackRange:
				case Combat.Encounter.EncounterResolutionStates.LostLineOfSight:
					playerCharacter.TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.TARGET_LOST, target as GameEntity);
					break;
			}
		}
		else if (activityTarget is EnemyAgentGameEntity)
		{
			switch (lastEncounterState)
			{
				case Combat.Encounter.EncounterResolutionStates.OutOfAttackRange:
				{
					CloseOnEnemyActivity closeOnEnemyActivity = new CloseOnEnemyActivity(target, false);
					list.Add(closeOnEnemyActivity, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 0);
					break;
				}
				case Combat.Encounter.EncounterResolutionStates.LostLineOfSight:
				{
					//walk toward the last target position
					MoveActivity targetPositionMoveActivity = new MoveActivity(lastVisibleTargetPosition, false, 1.0f, false);
					list.Add(targetPositionMoveActivity, 0, 
						ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 0);

					//while moving try finding the target
					HuntForEnemiesActivity huntActivity = new HuntForEnemiesActivity(lastVisibleTargetPosition, activityTarget.GetType());
					list.Add(huntActivity, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 0);
					break;
				}
			}
		}
	}
}
