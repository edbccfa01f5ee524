/*
 * At a 0.25 interval, chooses which entity a sentinel targets. It gathers candidates according to
 * the sentinel's hack state and keeps those in range with a clear line of sight. It then scores
 * them and exposes the lowest-scored one as CurrentTarget, which SentinelAttackEnemiesActivity
 * reads. visibleEntities also answers CanSee.
 */
using System.Collections.Generic;
using UnityEngine;

public class SentinelScanActivity : Activity<SentinelGameEntity>
{
	private GameEntity currentTarget;

	private float sentinelRange = 2f;

	private HashSet<GameEntity> visibleEntities = new HashSet<GameEntity>();

	private HashSet<GameEntity> previouslyVisibleEntities = new HashSet<GameEntity>();

	private Dictionary<GameEntity, float> threats = new Dictionary<GameEntity, float>();

	private List<GameEntity> targets = new List<GameEntity>();

	public GameEntity CurrentTarget => currentTarget;

	public bool CanSee(GameEntity entity)
	{
		return visibleEntities.Contains(entity);
	}

	public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
	{
		blocking = false;
		delay = 0.25f;
		startDelay = 0.1f;
	}

	public override bool OnUpdate(ActivityList<SentinelGameEntity> list, SentinelGameEntity activityTarget, float time, float deltaTime)
	{
		ArtifactGameModel gameModel = activityTarget.GetGameModel<ArtifactGameModel>();
		LocationGameEntity currentLocation = LocationGameEntity.CurrentLocation;
		SentinelUserInterfaceObject userInterfaceObject = activityTarget.GetUserInterfaceObject<SentinelUserInterfaceObject>();
		this.targets.Clear();
		// When friendly, the sentinel hunts enemy agents and other sentinels; otherwise it hunts
		// deadnauts and enemy agents.
		bool flag = gameModel.GetHackState() == HackableStates.FRIENDLY;
		if (flag)
		{
			this.targets.AddRange(EntityManager.GetUncastEntitiesOfType<SentinelGameEntity>());
			this.targets.AddRange(EntityManager.GetUncastEntitiesOfType<EnemyAgentGameEntity>());
		}
		else
		{
			this.targets.AddRange(EntityManager.GetUncastEntitiesOfType<DeadnautAgentGameEntity>());
			this.targets.AddRange(EntityManager.GetUncastEntitiesOfType<EnemyAgentGameEntity>());
		}
		currentLocation.EnableCachedVisibilityChecks();
		threats.Clear();
		// previouslyVisibleEntities is only ever added to, so the alert sound below plays the
		// first time each entity is seen, not on every later sighting.
		previouslyVisibleEntities.UnionWith(visibleEntities);
		visibleEntities.Clear();
		for (int i = 0; i < this.targets.Count; i++)
		{
			GameEntity gameEntity = this.targets[i];
			if (gameEntity == activityTarget)
			{
				continue;
			}
			Combat.ICombatTarget combatTarget = gameEntity as Combat.ICombatTarget;
			// Skips non-targets and, for a friendly sentinel, sentinels that are themselves
			// hacked.
			if (combatTarget == null || (flag && gameEntity is SentinelGameEntity && (gameEntity as IGameEntityHackable).IsHacked))
			{
				continue;
			}
			float num = Vector3.Distance(activityTarget.transform.position, gameEntity.transform.position);
			if (!(num > sentinelRange))
			{
				bool collided = false;
				// An entity counts as visible only if the points are visible and nothing was
				// collided with between them.
				if (currentLocation.AreWorldPointsVisible(activityTarget.transform.position, gameEntity.transform.position, out collided) && !collided)
				{
					visibleEntities.Add(gameEntity);
					if (!previouslyVisibleEntities.Contains(gameEntity))
					{
						userInterfaceObject.PlayAlertSound();
					}
					if (combatTarget != null)
					{
						// The score is distance plus health, e.g. an entity 1.5 away with 20
						// health scores 21.5.
						threats.Add(gameEntity, num + combatTarget.Health);
					}
					else
					{
						threats.Add(gameEntity, num);
					}
				}
			}
		}
		currentLocation.DisableCachedVisibilityChecks();
		if (threats.Count > 0)
		{
			currentTarget = GetHighestThreat();
		}
		else
		{
			currentTarget = null;
		}
		return false;
	}

	/// <summary>
	/// Returns the entry with the smallest score, so the nearest and weakest entity wins: scores
	/// 21.5, 8.2 and 12 pick 8.2. On a tie, the later entry in dictionary order wins.
	/// </summary>
	private GameEntity GetHighestThreat()
	{
		GameEntity result = null;
		float num = 0f;
		foreach (KeyValuePair<GameEntity, float> threat in threats)
		{
			if (result == null || !(threat.Value > num))
			{
				result = threat.Key;
				num = threat.Value;
			}
		}
		return result;
	}
}
