/*
 * Builds, runs and tears down a hostile agent that both attacks and can be attacked. GenerateEnemy
 * wraps a template in a model. OnAgentStart then sets health and derives a capability set from the
 * combat AI profile, and that set decides which behaviour activities are added. The explicit
 * Combat interface members let the combat system query attacks, range, sight and validity, and
 * deliver damage. On damage a HORROR variant may teleport, which sets a flag read by the next
 * ApplyAttackEffects call. On death the entity is recycled, and may be re-queued as a zombie or
 * resurrected later by a coroutine running on the location.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using System.Text;

public class EnemyAgentGameEntity : AgentGameEntity, Combat.ICombatAttacker, Combat.ICombatTarget
{

	#region Enemy Generation - Fields and Methods

	/// <summary>
	/// Set only in OnAgentStart when the Resurrects capability is present. It is read on death, and
	/// it also keeps the CheckForResurrection loop going.
	/// </summary>
	bool enemyResurrects;

	/// <summary>
	/// A non-null value marks this enemy as a zombie Deadnaut. That raises its health and movement
	/// speed by 15%, changes its death handling and triggers a Deadnaut reaction when the player
	/// first sees it.
	/// </summary>
	private DeadnautAgentGameModel zombieDeadnautModel;

	/// <summary>
	/// The model must be assigned before FinaliseGeneration runs, since later steps read it through
	/// GetGameModel.
	/// </summary>
	public void GenerateEnemy(AgentTemplate enemyTemplate)
	{
		EnemyAgentGameModel enemy = new EnemyAgentGameModel(enemyTemplate);
		AssignModel(enemy);

		FinaliseGeneration();
	}

	/// <summary>
	/// All three checks must pass: a body size of at least MEDIUM, at least one body part in the
	/// HAND category, and base WITS of 2 or more. For example, a MEDIUM agent with hands but WITS 1
	/// returns false. ConfigureEnemyCapabilities uses the result to grant both CanOpenDoors and
	/// InvestigatesDoors.
	/// </summary>
	public bool CanOpenDoors()
	{
		AgentGameModel agentModel = GetGameModel<AgentGameModel>();

		if (agentModel.bodySize.type < CharacteristicsManager.AgentSizes.MEDIUM)
		{
			return false;
		}

		if (!agentModel.bodyParts.Any(bp => bp.bodyPartCategory.label == ArtifactTemplateManager.BodyParts.HAND))
		{
			return false;
		}

		if (agentModel.VAWGBase[AgentTemplate.Attributes.WITS] < 2)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Returns 0 when the agent occupies no partition or no current location exists. Otherwise the
	/// location computes the modifier from the occupied partition's model.
	/// </summary>
	public float GetDamageModifierFromLifeSupport()
	{
		PartitionGameEntity covering = OccupiedPartition;
		if (covering == null)
		{
			return 0;
		}

		if (LocationGameEntity.CurrentLocation == null)
		{
			return 0;
		}

		PartitionGameModel coveringModel = covering.GetGameModel<PartitionGameModel>();
		return LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>().GetLifeSupportDamageModifier(coveringModel);
	}

	/// <summary>
	/// Writes one debug log entry describing base attributes, template, action types, move bonus,
	/// size, composition, motility and body parts. Body part names are grouped and written as
	/// name(count) pairs.
	/// </summary>
	public void OutputDetails(EnemyAgentGameModel enemy)
	{
		StringBuilder details = new StringBuilder();
		details.AppendLine(@"Enemy: > " + StringUtilities.JoinAsString(enemy.VAWGBase.Select(kvp => $"{kvp.Key}: {kvp.Value}"), " |", true));
		details.AppendLine($"{enemy.template.baseVariantType}: {enemy.template.name}");
		details.AppendLine(@".. active actions: " + StringUtilities.JoinAsString(enemy.activeActions.Select(a => a.Key.type), ",", true));
		details.AppendLine(@".. passive actions: " + StringUtilities.JoinAsString(enemy.passiveActions.Select(a => a.Key.type), ",", true));
		details.AppendLine($".. move bonus: {GetActionBonus(ActionManager.ACTIONS.MOVE)}");

		AgentGameModel agent = GetGameModel<AgentGameModel>();
		details.AppendLine(@".. size: " + agent.bodySize.name);
		details.AppendLine(@".. comp: " + agent.bodyComposition.name);
		details.AppendLine(@".. motility: " + agent.motility.name);
		details.AppendLine(@".. body parts: " + StringUtilities.JoinAsString(agent.bodyParts.Select(bp => bp.name).CountByElement().Select(kvp => $"{kvp.Key}({kvp.Value})"), ", ", true));

		Debug.Log(details.ToString());
	}

	#endregion Enemy Generation - Fields and Methods

	/// <summary>
	/// The zombie state is derived purely from whether a Deadnaut model has been set through
	/// SetZombieDeadnautModel.
	/// </summary>
	public bool IsZombieDeadnaut { get { return zombieDeadnautModel != null; } }

	public DeadnautAgentGameModel ZombieDeadnautModel { get { return zombieDeadnautModel; } }

	public void SetZombieDeadnautModel(DeadnautAgentGameModel model)
	{
		zombieDeadnautModel = model;
	}

	protected override void OnAgentStart()
	{
		// Health scales from maximumHealth by the model's HealthModifier, and zombies get a
		// further 1.15×. For example, 100 × 0.8 = 80, or 92 for a zombie. Both current and maximum
		// health are then overwritten with that value.
		float initialHealth = maximumHealth * GetGameModel<AgentGameModel>().HealthModifier;
		if (IsZombieDeadnaut)
		{
			initialHealth *= 1.15f;
		}

		currentHealth = initialHealth;
		maximumHealth = initialHealth;

		// Capabilities are computed first because every optional activity below is gated on them.
		EnemyCapabilitiesActivity capabilitiesActivity = ConfigureEnemyCapabilities();

		// The scanner is built here but added only after the door check below. That way the
		// InvestigatesDoors branch can still register DoorGameEntity as scannable.
		ScanForGameEntitiesActivity scanActivity = new ScanForGameEntitiesActivity(true);
		scanActivity.AddScannableGameEntity<DeadnautAgentGameEntity>();
		scanActivity.AddScannableGameEntity<LureAgentGameEntity>();
		scanActivity.AddScannableGameEntity<MineGameEntity>();
		scanActivity.AddScannableGameEntity<EnemyAgentGameEntity>();

		MemoryActivity memoryActivity = new MemoryActivity();
		Activities.Add(memoryActivity, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);

		// Environment damage is added unless the capability set says to ignore it, which happens
		// for the GHOST variant.
		if (!capabilitiesActivity[EnemyCapabilitiesActivity.EnemyCapabilities.IgnoreEnvironmentDamage])
		{
			AgentEnvironmentDamageActivity damageActivity = new AgentEnvironmentDamageActivity();
			Activities.Add(damageActivity, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);
		}

		if (capabilitiesActivity[EnemyCapabilitiesActivity.EnemyCapabilities.HidesOnSpawn])
		{
			HideInCornerActivity hideActivity = new HideInCornerActivity();
			Activities.Add(hideActivity, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);
		}

		if (capabilitiesActivity[EnemyCapabilitiesActivity.EnemyCapabilities.Patrols])
		{
			PatrolActivity patrolActivity = new PatrolActivity();
			Activities.Add(patrolActivity, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);
		}

		if (capabilitiesActivity[EnemyCapabilitiesActivity.EnemyCapabilities.InvestigatesDoors])
		{
			InvestigateDoorActivity investigateDoorActivity = new InvestigateDoorActivity();
			Activities.Add(investigateDoorActivity, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);

			scanActivity.AddScannableGameEntity<DoorGameEntity>();
		}

		if (capabilitiesActivity[EnemyCapabilitiesActivity.EnemyCapabilities.Regenerates])
		{
			// The regeneration activity is constructed with a rate argument of .02.
			AgentRegenerateHealthActivity healthRegeneration = new AgentRegenerateHealthActivity(.02f);
			Activities.Add(healthRegeneration, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);
		}

		Activities.Add(scanActivity, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);

		// Deadnauts, lures and sentinels are registered as hostile types to react to.
		ReactToEnemiesActivity reactToEnemies = new ReactToEnemiesActivity();
		reactToEnemies.AddEnemyType<DeadnautAgentGameEntity>();
		reactToEnemies.AddEnemyType<LureAgentGameEntity>();
		reactToEnemies.AddEnemyType<SentinelGameEntity>();
		Activities.Add(reactToEnemies, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);

		PreventEnemyPileUpActivity pileUp = new PreventEnemyPileUpActivity();
		Activities.Add(pileUp, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);

		// The flag is only ever set to true here, never cleared in this class.
		if (capabilitiesActivity[EnemyCapabilitiesActivity.EnemyCapabilities.Resurrects])
		{
			enemyResurrects = true;
		}

		// DISEASED variants get a speed multiplier read live from dynamicSpeed. The lurch
		// coroutine keeps varying that field every frame.
		if (GetGameModel<AgentGameModel>().template.baseVariantType == AgentTemplate.AgentVariants.DISEASED)
		{
			SetDynamicSpeedModifier(() => dynamicSpeed);
			StartSelfEnablingCoroutine(DoLurchDynamicSpeed());
		}
	}

	/// <summary>
	/// Maps profile biases onto a capability set and registers the result as an activity. Order
	/// matters: the GHOST step removes DragsAway after the DRAGGING step may have added it. The
	/// HashSet ignores duplicate additions.
	/// </summary>
	private EnemyCapabilitiesActivity ConfigureEnemyCapabilities()
	{
		var enemyProfile = GetCombatAIProfile();
		AgentGameModel agentData = GetGameModel<AgentGameModel>();
		HashSet<EnemyCapabilitiesActivity.EnemyCapabilities> capabilities = new HashSet<EnemyCapabilitiesActivity.EnemyCapabilities>();

		// Both HIGH and LOW coordination add CallsForHelp; any other bias adds nothing.
		AgentTemplate.Biases coordination = enemyProfile[CharacteristicsManager.AgentCharacteristicDimensions.COORDINATION];
		switch (coordination)
		{
			case AgentTemplate.Biases.HIGH:
				capabilities.Add(EnemyCapabilitiesActivity.EnemyCapabilities.CallsForHelp);
				break;
			case AgentTemplate.Biases.LOW:
				capabilities.Add(EnemyCapabilitiesActivity.EnemyCapabilities.CallsForHelp);
				break;
			default:
				break;
		}

		// HIGH or LOW pattern adds Patrols, and NONE adds HidesOnSpawn. So an enemy gets at most
		// one of the two from this dimension.
		AgentTemplate.Biases pattern = enemyProfile[CharacteristicsManager.AgentCharacteristicDimensions.PATTERN];
		switch (pattern)
		{
			case AgentTemplate.Biases.HIGH:
				capabilities.Add(EnemyCapabilitiesActivity.EnemyCapabilities.Patrols);
				break;
			case AgentTemplate.Biases.LOW:
				capabilities.Add(EnemyCapabilitiesActivity.EnemyCapabilities.Patrols);
				break;
			case AgentTemplate.Biases.NONE:
				capabilities.Add(EnemyCapabilitiesActivity.EnemyCapabilities.HidesOnSpawn);
				break;
			default:
				break;
		}

		// Only HIGH brutality grants CanLeap.
		AgentTemplate.Biases brutality = enemyProfile[CharacteristicsManager.AgentCharacteristicDimensions.BRUTALITY];
		switch (brutality)
		{
			case AgentTemplate.Biases.HIGH:
				capabilities.Add(EnemyCapabilitiesActivity.EnemyCapabilities.CanLeap);
				break;
			case AgentTemplate.Biases.LOW:
				break;
			default:
				break;
		}

		AgentTemplate.Biases regeneration = enemyProfile[CharacteristicsManager.AgentCharacteristicDimensions.REGENERATION];
		if (regeneration == AgentTemplate.Biases.HIGH)
		{
			capabilities.Add(EnemyCapabilitiesActivity.EnemyCapabilities.Regenerates);
		}

		AgentTemplate.Biases dragging = enemyProfile[CharacteristicsManager.AgentCharacteristicDimensions.DRAGGING];
		if (dragging == AgentTemplate.Biases.HIGH)
		{
			capabilities.Add(EnemyCapabilitiesActivity.EnemyCapabilities.DragsAway);
		}

		AgentTemplate.Biases resurrection = enemyProfile[CharacteristicsManager.AgentCharacteristicDimensions.RESURRECTION];
		if (resurrection == AgentTemplate.Biases.HIGH)
		{
			capabilities.Add(EnemyCapabilitiesActivity.EnemyCapabilities.Resurrects);
		}

		// Ghosts pass through collisions, ignore environment damage and can never drag, whatever
		// their profile says.
		if (agentData.template.baseVariantType == AgentTemplate.AgentVariants.GHOST)
		{
			capabilities.Add(EnemyCapabilitiesActivity.EnemyCapabilities.IgnoresCollision);
			capabilities.Add(EnemyCapabilitiesActivity.EnemyCapabilities.IgnoreEnvironmentDamage);
			capabilities.Remove(EnemyCapabilitiesActivity.EnemyCapabilities.DragsAway);
		}

		if (CanOpenDoors())
		{
			capabilities.Add(EnemyCapabilitiesActivity.EnemyCapabilities.CanOpenDoors);
			capabilities.Add(EnemyCapabilitiesActivity.EnemyCapabilities.InvestigatesDoors);
		}

		// The activity is created from a snapshot array of the set. It is also returned so
		// OnAgentStart can query it by indexer.
		EnemyCapabilitiesActivity capabilitiesActivity = new EnemyCapabilitiesActivity(capabilities.ToArray());
		Activities.Add(capabilitiesActivity, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);

		return capabilitiesActivity;
	}

	/// <summary>
	/// Only zombie Deadnauts react here. The first visible Deadnaut that exists and is alive gets a
	/// direct response, with the zombie's Deadnaut model passed along.
	/// </summary>
	public override void OnFirstSightingByPlayer()
	{
		if (IsZombieDeadnaut)
		{
			DeadnautAgentGameEntity deadnaut = GetGameEntitiesVisibleTo().OfType<DeadnautAgentGameEntity>().FirstOrDefault();
			if (!MonoBehaviourBase.IsNullOrDestroyed(deadnaut) && !deadnaut.IsDead)
			{
				deadnaut.TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.SEES_ZOMBIE_DN_FIRST, zombieDeadnautModel);
			}
		}
	}

	/// <summary>
	/// Zombies move at 1.15× the base speed.
	/// </summary>
	public override float BaseMovementSpeed { get { return IsZombieDeadnaut ? base.BaseMovementSpeed * 1.15f : base.BaseMovementSpeed; } }

	/// <summary>
	/// The value -1 means no blast delay has been set yet. Otherwise it holds the TimeManager time
	/// from which the blast is allowed.
	/// </summary>
	private float horrorBlastDelayHack = -1;
	private float blastHackDelay = 11;

	/// <summary>
	/// Schedules the next permitted blast between 9.9 and 11 time units ahead. TYPE_B morphologies
	/// multiply that by .33, giving roughly 3.3 to 3.6.
	/// </summary>
	public void SetHorrorBlastHackDelay()
	{
		float delay = UnityEngine.Random.Range(blastHackDelay * .9f, blastHackDelay);

		AgentGameModel agentModel = GetGameModel<AgentGameModel>();
		if (agentModel != null && agentModel.template.Morphology == AgentTemplate.Morphologies.TYPE_B)
		{
			delay *= .33f;
		}

		horrorBlastDelayHack = TimeManager.Time + delay;
	}

	/// <summary>
	/// On first use the -1 sentinel is replaced by a short initial delay of 1.1 to 2.2 units. So
	/// the first blast comes much sooner than the ones SetHorrorBlastHackDelay schedules.
	/// </summary>
	public bool CanHorrorUseBlastAttack()
	{
		if (horrorBlastDelayHack == -1)
		{
			horrorBlastDelayHack = TimeManager.Time + UnityEngine.Random.Range(blastHackDelay * .1f, blastHackDelay * .2f);
		}

		return TimeManager.Time >= horrorBlastDelayHack;
	}

	protected override void FinaliseEntityGeneration()
	{
	}

	/// <summary>
	/// Only the ranged attack is cleared so it is rebuilt on next use. The cached melee attack is
	/// kept.
	/// </summary>
	public override void ResetGameEntity()
	{
		enemyAttack = null;
		OnStart();
	}

	/// <summary>
	/// Attackers currently engaging this enemy. The set ignores duplicate registrations and
	/// removals of absent attackers.
	/// </summary>
	private HashSet<Combat.ICombatAttacker> attackers = new HashSet<Combat.ICombatAttacker>();

	Combat.AttackerReactionRules reactionRule = Combat.AttackerReactionRules.ShootFirst;

	#region Attacker

	/// <summary>
	/// Both attacks are built lazily on first request and then cached for this entity.
	/// </summary>
	private Combat.Attack enemyAttack, enemyMeleeAttack;

	Combat.Attack Combat.ICombatAttacker.GetAttack()
	{
		if (enemyAttack == null)
		{
			enemyAttack = CreateAttackForAgent();
		}

		return enemyAttack;
	}

	Combat.Attack Combat.ICombatAttacker.GetCloseCombatAttack()
	{
		if (enemyMeleeAttack == null)
		{
			enemyMeleeAttack = CreateAttackForAgent(false, true);
		}

		return enemyMeleeAttack;
	}

	bool Combat.ICombatAttacker.HasLineOfSight(Combat.ICombatTarget target)
	{
		return CanAgentSeeEntity(target as GameEntity);
	}

	bool Combat.ICombatAttacker.IsInRange(Combat.ICombatTarget target, out float distance)
	{
		return DoAgentAttackRangeCheck(target, out distance);
	}

	/// <summary>
	/// The score is the straight-line distance to the target, doubled for Deadnauts. For example, a
	/// Deadnaut 5 units away scores 10, while any other target at that distance scores 5.
	/// </summary>
	float Combat.ICombatAttacker.GetThreatAssessment(Combat.ICombatTarget target)
	{
		float threat = Vector3.Distance(((Combat.ICombatAttacker)this).Position, target.Position);
		if (target is DeadnautAgentGameEntity)
		{
			threat *= 2.0f;
		}
		return threat;
	}

	#endregion Attacker

	#region Target

	IEnumerable<Combat.ICombatAttacker> Combat.ICombatTarget.Attackers
	{
		get { return attackers; }
	}

	void Combat.ICombatTarget.AddAttacker(Combat.ICombatAttacker attacker)
	{
		attackers.Add(attacker);
	}

	void Combat.ICombatTarget.RemoveAttacker(Combat.ICombatAttacker attacker)
	{
		attackers.Remove(attacker);
	}

	Combat.Defence Combat.ICombatTarget.GetDefence()
	{
		// A new default defence object is returned on every call.
		return new Combat.DefaultDefence();
	}

	void Combat.ICombatTarget.TakeDamage(float damage)
	{
		// The hit flash plays before damage is applied, so it shows even when this hit kills.
		GetUserInterfaceObject<EnemyAgentUserInterfaceObject>().DoFlashSpecialEffect(Color.white);
		DoAgentTakeDamage(damage);

		// Teleport logic runs only if the enemy survived the damage.
		if (!MonoBehaviourBase.IsNullOrDestroyed(this) && !IsDead)
		{
			if (GetGameModel<EnemyAgentGameModel>().template.baseVariantType == AgentTemplate.AgentVariants.HORROR)
			{
				// 10% chance to teleport on damage
				if (UnityEngine.Random.Range(1, 101) > 10)
				{
					return;
				}
				IEnumerable<UnityEngine.Point> availableCells = null;
				// Candidate partitions must be accessible, not corridors, not the current one, at
				// least 3 units away and have a free cell. The Where is lazy, so this filter is
				// re-evaluated by Any and again by the random pick.
				IEnumerable<PartitionGameEntity> partitions = LocationGameEntity.CurrentLocation.Partitions.Values.Where(x => x.IsAccessible && !x.IsCorridor && x != OccupiedPartition && Vector3.Distance(x.transform.position, transform.position)>=3.0f && LocationGameEntity.CurrentLocation.GetAvailableCellsInPartition(x).Any());
				if (partitions.Any())
				{
					availableCells = LocationGameEntity.CurrentLocation.GetAvailableCellsInPartition(NumericUtilities.Random(partitions));
				}

				// If no partition qualifies or the chosen one yields no cells, the enemy stays put
				// and nothing else happens.
				if (availableCells == null || !availableCells.Any())
				{
					return;
				}

				SoundEmitter emitter = GetComponent<SoundEmitter>();
				if (emitter != null)
				{
					if (emitter.CanPlaySound("HorrorTeleport"))
					{
						emitter.PlaySound("HorrorTeleport");
					}
				}

				LocationGameEntity.CurrentLocation.GetUserInterfaceObject<LocationUserInterfaceObject>().PlayAgentTeleportAnimation(this);
				// Visibility data and lane 0 activities are cleared before moving. This keeps an
				// in-progress move from carrying on from the old spot.
				ClearVisibilityInformation();
				Activities.ClearLane(0); // clear the activities, i.e. move

				transform.position = LocationGameEntity.CurrentLocation.ModelToWorldPosition(NumericUtilities.Random(availableCells));

				// Any Deadnaut attacking this enemy, or remembering it as preferred target, drops
				// its move, attack, close-in and remember activities so it stops pursuing the old
				// position.
				foreach (DeadnautAgentGameEntity deadnaut in EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>())
				{
					AttackActivity attack = deadnaut.Activities.GetPerformingActivity<AttackActivity>();
					RememberPreferredCombatTargetActivity remember = deadnaut.Activities.GetPerformingActivity<RememberPreferredCombatTargetActivity>();
					if ((attack != null && attack.Target == this) || ((remember != null) && (remember.PreferredTarget == this)))
					{
						deadnaut.Activities.RemoveAllActivitiesOfType<MoveActivity>();
						deadnaut.Activities.RemoveAllActivitiesOfType<AttackActivity>();
						deadnaut.Activities.RemoveAllActivitiesOfType<CloseOnEnemyActivity>();
						deadnaut.Activities.RemoveAllActivitiesOfType<RememberPreferredCombatTargetActivity>();
					}
				}
				// This flag stays set until the next ApplyAttackEffects call reads and clears it.
				didTeleportOnDamage = true;
			}
		}
	}

	protected override void OnAgentDeath()
	{
		// This is read before the model is killed and the entity removed and recycled. It later
		// gates both zombie respawn and resurrection.
		bool hasLifeSupport = LocationGameEntity.CurrentLocation.IsPartitionPowerDamaged(OccupiedPartition);

		#region Achievements

		if (Game.Build == Game.Builds.Steam)
		{
			EnemyAgentGameModel enemyAgentModel = GetGameModel<EnemyAgentGameModel>();
			// Per-morphology kill counters are raised only on difficulties other than Easy.
			// Killing a zombie Deadnaut also completes its own achievement.
			if (CampaignConfigurationUI.SelectedDifficulty != DomainGameEntity.DifficultyModes.Easy)
			{
				switch (enemyAgentModel.template.Morphology)
				{
					case AgentTemplate.Morphologies.TYPE_A:
						Steam.DoAchievementAction("DN_KILL_TYPEA", Steam.AchievementActions.Increase, "200");
						break;

					case AgentTemplate.Morphologies.TYPE_B:
						Steam.DoAchievementAction("DN_KILL_TYPEB", Steam.AchievementActions.Increase, "100");
						break;

					case AgentTemplate.Morphologies.TYPE_C:
						Steam.DoAchievementAction("DN_KILL_TYPEC", Steam.AchievementActions.Increase, "50");
						break;

					case AgentTemplate.Morphologies.TYPE_D:
						Steam.DoAchievementAction("DN_KILL_TYPED", Steam.AchievementActions.Increase, "10");
						break;
				}
				if (IsZombieDeadnaut)
				{
					Steam.DoAchievementAction("DN_KILL_ZOMBIE_DN", Steam.AchievementActions.Complete);
				}
			}
		}
		#endregion Achievements

		GetGameModel<EnemyAgentGameModel>().Kill();

		RemoveFromModel();

		LocationUserInterfaceObject partitionUI = LocationGameEntity.CurrentLocation.GetUserInterfaceObject<LocationUserInterfaceObject>();
		// The death animation plays only where the player can see the point.
		if (!partitionUI.IsPointShrouded(ModelPosition))
		{
			partitionUI.PlayAgentDeathAnimation(this);
		}

		// Zombies take the respawn queue first. Otherwise resurrecting enemies start a coroutine
		// on the location, which keeps running independently of this entity recycled below.
		if (IsZombieDeadnaut && hasLifeSupport)
		{
			LocationGameEntity.CurrentLocation.QueueDeadnautToZombieSpawn(this);
		}
		else if (enemyResurrects && hasLifeSupport)
		{
			LocationGameEntity.CurrentLocation.StartCoroutine(CheckForResurrection(this));
		}

		if (Activities != null)
		{
			Activities.Clear();
		}

		Recycle();
	}

	/// <summary>
	/// Position and model are captured up front, so the respawn uses the state at death. After a
	/// fixed 1 second wait, it respawns a fresh enemy of the same template once the death point is
	/// shrouded. Until then it rechecks every 4.5 to 7.5 seconds.
	/// </summary>
	IEnumerator CheckForResurrection(AgentGameEntity agent)
	{
		Point modelPosition = agent.ModelPosition;
		AgentGameModel model = agent.GetGameModel<AgentGameModel>();

		LocationUserInterfaceObject locationUI = LocationGameEntity.CurrentLocation.GetUserInterfaceObject<LocationUserInterfaceObject>();
		yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 1f));

		while (enemyResurrects)
		{
			if (locationUI.IsPointShrouded(modelPosition))
			{
				EnemyAgentGameModel enemy = new EnemyAgentGameModel(model.template);

				LocationGameEntity.CurrentLocation.CreateAndPlaceEnemy(modelPosition, enemy, null);
				yield break;
			}
			else
			{
				yield return new WaitForSeconds(UnityEngine.Random.Range(4.5f, 7.5f));
			}
		}
	}

	/// <summary>
	/// Set by a successful teleport in TakeDamage and consumed in ApplyAttackEffects.
	/// </summary>
	bool didTeleportOnDamage;

	void Combat.ICombatTarget.ApplyAttackEffects(Combat.Attack attack, List<ArtifactTemplateManager.DamageCriticals> effects, Combat.Projectile projectile)
	{
		// When a teleport just happened and the projectile's attacker is a live Deadnaut, that
		// Deadnaut reacts. The flag is then cleared after the effects are applied.
		if (didTeleportOnDamage && !MonoBehaviourBase.IsNullOrDestroyed(projectile.Attacker) && projectile.Attacker is DeadnautAgentGameEntity)
		{
			(projectile.Attacker as DeadnautAgentGameEntity).TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.ATTACKER_DN_SEES_TELEPORT);
		}

		DoAgentApplyAttackEffects(attack, effects, projectile);
		didTeleportOnDamage = false;
	}

	float Combat.ICombatTarget.Health { get { return Health; } }
	
	/// <summary>
	/// A target counts as valid only if the object still exists, is alive and is still registered
	/// with the EntityManager.
	/// </summary>
	bool Combat.ICombatTarget.IsValidTarget
	{
		get
		{
			if (MonoBehaviourBase.IsNullOrDestroyed(this))
			{
				return false;
			}

			if (IsDead)
			{
				return false;
			}

			if (!EntityManager.DoesEntityExist(this))
			{
				return false;
			}

			return true;
		}
	}

	Vector3 Combat.ICombatAttacker.Position
	{
		get
		{
			return transform.position;
		}
	}

	bool Combat.ICombatAttacker.HasAttackChanged
	{
		get { return false; }
	}

	Vector3 Combat.ICombatTarget.Position
	{
		get
		{
			return transform.position;
		}
	}

	void Combat.ICombatAttacker.AcceptAttackChange()
	{ }

	bool Combat.ICombatTarget.DoHitCheck(Combat.Projectile projectile)
	{
		return DoHitCheckOnAgent(projectile);
	}

	bool Combat.ICombatTarget.IsHostileToAttacker(Combat.ICombatAttacker attacker)
	{
		// Every attacker is treated as hostile.
		return true;
	}

	bool Combat.ICombatAttacker.IsSafeToAttack(Combat.ICombatTarget target)
	{
		return AreFriendliesInWayOfTarget<EnemyAgentGameEntity>(target);
	}

	bool Combat.ICombatAttacker.IsValidAttacker
	{
		get
		{
			// Attacker validity reuses the target checks.
			return ((Combat.ICombatTarget)this).IsValidTarget;
		}
	}

	bool Combat.ICombatAttacker.CanAttack(Combat.Attack attack)
	{
		if (IsDead)
		{
			return false;
		}

		// Melee attacks also need a melee weapon to be available. Other attacks need only the
		// agent to be alive.
		if (attack.IsMelee)
		{
			if (GetBestMeleeWeapon() == null)
				return false;
		}

		return true;
	}

	void Combat.ICombatAttacker.OnPostAttack(Combat.Attack attack)
	{
		AgentGameEntity.PlaySoundEffectForAttack(this, attack);
	}

	public Combat.AttackerReactionRules CurrentAttackReactionRule
	{
		get { return reactionRule; }
	}
	#endregion Target

	/// <summary>
	/// Placement at start locations is entirely handled by the location.
	/// </summary>
	public static void AddEnemiesToLocation(LocationGameEntity location)
	{
		location.PlaceEnemiesAtStartLocations();
	}

	/// <summary>
	/// Call this before disposing (don't use Recycle) - because you'll just never be used for anything again.
	/// </summary>
	public override void Delete()
	{
        // An entity no longer registered is left alone, so calling Delete again does nothing.
        if (!EntityManager.DoesEntityExist(this))
        {
            return;
        }

		RemoveFromModel();
		Recycle();
	}

	/// <summary>
	/// The public getter and this interface property share the same field. Only this explicit
	/// interface member can change the rule, which starts as ShootFirst.
	/// </summary>
	Combat.AttackerReactionRules Combat.ICombatAttacker.CurrentAttackReactionRule
	{
		get
		{
			return reactionRule;
		}
		set
		{
			reactionRule = value;
		}
	}

	bool Combat.ICombatAttacker.GetCurrentTarget(out Combat.ICombatTarget target)
	{
		return GetCurrentCombatTarget(out target);
	}

	/// <summary>
	/// Returns true only when activities exist, a MemoryActivity is running and it holds an
	/// intended combat target.
	/// </summary>
	public bool HasMemoryCombatTarget()
	{
		if (Activities == null)
		{
			return false;
		}

		MemoryActivity memory = Activities.GetPerformingActivity<MemoryActivity>();
		if (memory == null)
		{
			return false;
		}

		return memory.IntendedCombatTarget != null;
	}

	#region Dynamic Speed

	/// <summary>
	/// Multiplier fed to the DISEASED speed modifier. The target and smoothing time are changed by
	/// the lurch coroutine.
	/// </summary>
	float dynamicSpeed = 1;
	float dynamicSpeedTarget = 1;
	float dynamicDeltaSpeed = 1;
	/// <summary>
	/// Each frame it eases dynamicSpeed toward its target with SmoothDamp. Once within 0.01, it
	/// alternates between two phases. Recovery targets 1 with a quick 0.1 smoothing time. Slowdown
	/// targets 0.15 to 0.2 with a slower 0.3 to 0.4 smoothing time. The first slowdown starts from
	/// 1 toward 0.2 with smoothing time 1.
	/// </summary>
	private IEnumerator DoLurchDynamicSpeed()
	{
		float velocity = 0;
		dynamicSpeedTarget = 0.2f;

		while (true)
		{
			dynamicSpeed = Mathf.SmoothDamp(dynamicSpeed, dynamicSpeedTarget, ref velocity, dynamicDeltaSpeed);

			if (Mathf.Abs(dynamicSpeed - dynamicSpeedTarget) <= 0.01f)
			{
				if (dynamicSpeedTarget != 1)
				{
					dynamicSpeedTarget = 1;
					dynamicDeltaSpeed = 0.1f;
				}
				else
				{
					dynamicSpeedTarget = UnityEngine.Random.Range(0.15f, 0.2f);
					dynamicDeltaSpeed = UnityEngine.Random.Range(0.3f, 0.4f);
				}
			}

			// Yielding null resumes the loop on the next frame, indefinitely.
			yield return null;
		}
	}

	#endregion
}
