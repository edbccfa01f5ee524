/*
 * Portals are placed at a location's enemy spawner points and then act as passive combat targets
 * and as teleporters. Once started, each portal runs a coroutine that polls once a second while a
 * location is loaded. On each poll it looks for a deadnaut standing within 0.3 units and, with a
 * 25% chance, moves it to a random free cell in a nearby explored room. A second coroutine then
 * checks the landing spot and can undo the move and stop all further teleporting from that portal.
 * Damage lowers the portal's own health, and at zero the portal removes its artifact and recycles
 * itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Combat;
using UnityEngine;

public class PortalGameEntity : GameEntity, ICombatTarget
{
	/// <summary>
	/// Starts at 100. TakeDamage removes 3.6 to 4.4 per hit whatever value it is given, so a portal
	/// falls after 23 to 28 hits.
	/// </summary>
	private float health = 100f;
	/// <summary>
	/// Set by CheckDeadnautPostTeleport when a landing spot proves unusable; CheckForTeleport then
	/// leaves its loop and this portal does not teleport again.
	/// </summary>
	private bool disableTeleporting;
	/// <summary>
	/// Shared empty array returned as Attackers by every portal.
	/// </summary>
	private static ICombatAttacker[] portalAttackersCache = new ICombatAttacker[0];

	/// <summary>
	/// Spawns one portal per enemy spawner point, after the location may swap the point for another
	/// placement point. The same set is handed to every call in the loop. A point is skipped when
	/// no placement is found, or when its partition is a corridor or not accessible.
	/// </summary>
	public static void AddPortalsToLocation(LocationGameEntity location)
	{
		Dictionary<Point, ArtifactGameModel> enemySpawnersAtPoints = location.GetEnemySpawnersAtPoints();
		HashSet<Point> set = new HashSet<Point>();
		foreach (KeyValuePair<Point, ArtifactGameModel> entry in enemySpawnersAtPoints)
		{
			Point key = entry.Key;
			ArtifactGameModel value = entry.Value;
			if (location.CheckAndSubstitutePlacementPoint(key, out var result, set) && !location.GetPartitionForModelPoint(result).IsCorridor && location.GetPartitionForModelPoint(result).IsAccessible)
			{
				// The spawner's artifact model becomes the portal's model, which TakeDamage later
				// removes from the location.
				EntityManager.GetNewGameEntityForWorld<PortalGameEntity>(location.EntityAnchor.transform, location.ModelToWorldPosition(result), value, null);
			}
		}
	}

	protected override void OnStart()
	{
		StartSelfEnablingCoroutine(CheckForTeleport());
	}

	public override void OnFirstSightingByPlayer()
	{
		GetUserInterfaceObject<PortalUserInterfaceObject>().RevealPortal();
		// Only the first deadnaut that can see the portal reacts; if none can see it, the portal
		// is still revealed but no reaction follows.
		IEnumerable<DeadnautAgentGameEntity> enumerable = GetGameEntitiesVisibleTo().OfType<DeadnautAgentGameEntity>();
		if (enumerable.Any())
		{
			enumerable.First().TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.PORTAL_REVEALED);
		}
	}

	IEnumerable<ICombatAttacker> ICombatTarget.Attackers => portalAttackersCache;

	void ICombatTarget.AddAttacker(ICombatAttacker attacker)
	{
	}

	void ICombatTarget.RemoveAttacker(ICombatAttacker attacker)
	{
	}

	Defence ICombatTarget.GetDefence()
	{
		// A fresh defence with both parameters zero is built on each call.
		DefaultDefence defence = new DefaultDefence();
		defence.SetDefenceParameters(0f, 0f);
		return defence;
	}

	void ICombatTarget.TakeDamage(float damage)
	{
		GetUserInterfaceObject<PortalUserInterfaceObject>().DoTakeDamageFlash();
		damage = 4f * UnityEngine.Random.Range(0.9f, 1.1f);
		// Health is clamped at 0. Once it reaches 0, IsValidTarget reports false.
		health = Mathf.Max(0f, health - damage);
		if (health <= 0f)
		{
			// The artifact is removed only when a model is assigned; a portal without one still
			// fades and recycles.
			if (GameModel != null)
			{
				LocationGameEntity.CurrentLocation.RemoveArtifactFromModel(GetGameModel<ArtifactGameModel>());
			}
			LocationUserInterfaceObject userInterfaceObject = LocationGameEntity.CurrentLocation.GetUserInterfaceObject<LocationUserInterfaceObject>();
			PortalUserInterfaceObject userInterfaceObject2 = GetUserInterfaceObject<PortalUserInterfaceObject>();
			// The location plays a fade-out copy using the portal's current mesh, material alpha
			// and colour, position and rotation, because the portal itself is recycled on the next
			// line.
			userInterfaceObject.PlayFadeOutAnimationForMeshAndMaterial(userInterfaceObject2.GetComponent<MeshFilter>().sharedMesh, userInterfaceObject2.GetComponent<MeshRenderer>().sharedMaterial, userInterfaceObject2.GetComponent<MeshRenderer>().sharedMaterial.GetFloat("_Alpha"), userInterfaceObject2.GetComponent<MeshRenderer>().sharedMaterial.GetColor("_Color"), userInterfaceObject2.transform.position, userInterfaceObject2.transform.rotation);
			Recycle(false);
		}
	}

	void ICombatTarget.ApplyAttackEffects(Attack attack, List<ArtifactTemplateManager.DamageCriticals> effects, Projectile projectile)
	{
	}

	bool ICombatTarget.IsValidTarget
	{
		get
		{
			if (health <= 0f)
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

	Vector3 ICombatTarget.Position => base.transform.position;

	bool ICombatTarget.DoHitCheck(Projectile projectile)
	{
		return DoHitCheckOnGameEntity(projectile);
	}

	float ICombatTarget.Health => health;

	bool ICombatTarget.IsHostileToAttacker(ICombatAttacker attacker)
	{
		return false;
	}

	/// <summary>
	/// Runs on the deadnaut 0.25 s after it lands. It stops quietly if the deadnaut or location is
	/// gone, no location is loaded, or the deadnaut died. Otherwise, if the deadnaut has no
	/// occupied partition or at most one accessible point around it, the move is undone, its lane 0
	/// and remembered combat target are cleared, and this portal stops teleporting.
	/// </summary>
	private IEnumerator CheckDeadnautPostTeleport(DeadnautAgentGameEntity deadnaut, LocationGameEntity location, Vector3 previousPosition)
	{
		yield return new WaitForSeconds(0.25f);
		if (deadnaut == null)
		{
			yield break;
		}
		if (location == null)
		{
			yield break;
		}
		if (!LocationGameEntity.IsLocationLoaded)
		{
			yield break;
		}
		if (!EntityManager.DoesEntityExist(deadnaut))
		{
			yield break;
		}
		if (deadnaut.IsDead)
		{
			yield break;
		}
		List<Point> list = location.GetAccessiblePointsAroundPoint(location.WorldToModelPosition(deadnaut.transform.position), false, false).ToList();
		if (deadnaut.OccupiedPartition == null || list.Count <= 1)
		{
			deadnaut.Activities.ClearLane(0);
			deadnaut.Activities.RemoveAllActivitiesOfType<RememberPreferredCombatTargetActivity>(-1);
			deadnaut.transform.position = previousPosition;
			disableTeleporting = true;
		}
	}

	/// <summary>
	/// Waits without ending while no location is loaded, and ends for good once the portal is
	/// destroyed or teleporting is disabled. Only the closest deadnaut within 0.3 units is a
	/// candidate.
	/// </summary>
	private IEnumerator CheckForTeleport()
	{
		WaitForSeconds wfs = new WaitForSeconds(1f);
		yield return wfs;
		while (true)
		{
			if (!LocationGameEntity.IsLocationLoaded)
			{
				yield return wfs;
				continue;
			}
			LocationGameEntity location = LocationGameEntity.CurrentLocation;
			bool didTeleport = false;
			if (MonoBehaviourBase.IsNullOrDestroyed(this))
			{
				break;
			}
			if (disableTeleporting)
			{
				break;
			}
			IOrderedEnumerable<DeadnautAgentGameEntity> enumerable = from x in EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>()
				where Vector3.Distance(x.transform.position, base.transform.position) <= 0.3f
				orderby Vector3.Distance(x.transform.position, base.transform.position)
				select x;
			if (!enumerable.Any())
			{
				yield return wfs;
				continue;
			}
			DeadnautAgentGameEntity closestDeadnaut = enumerable.FirstOrDefault();
			if (closestDeadnaut != null && UnityEngine.Random.Range(0f, 1f) <= 0.25f)
			{
				// A candidate room must be explored, accessible and not a corridor, have integrity
				// above 10, have its centre within 8 units of the portal, and have at least one
				// available cell. Rooms holding an enemy agent or a sentinel are then removed.
				List<PartitionGameEntity> potentialPartitions = (from x in location.Partitions.Values
					where x.ExplorationState == PartitionGameEntity.ExplorationStates.Explored && x.IsAccessible && !x.IsCorridor && x.GetGameModel<PartitionGameModel>().StructuralIntegrity > 10 && Vector3.Distance(x.transform.position, base.transform.position) <= 8f && location.GetAvailableCellsInPartition(x, false).Count() > 0
					select x).ToList();
				IEnumerable<EnemyAgentGameEntity> entitiesOfType = EntityManager.GetEntitiesOfType<EnemyAgentGameEntity>();
				IEnumerable<SentinelGameEntity> entitiesOfType2 = EntityManager.GetEntitiesOfType<SentinelGameEntity>();
				potentialPartitions = potentialPartitions.Except(entitiesOfType.Select((EnemyAgentGameEntity x) => x.OccupiedPartition)).Except(entitiesOfType2.Select((SentinelGameEntity x) => location.GetPartitionForWorldPosition(x.transform.position))).ToList();
				if (potentialPartitions.Any())
				{
					PartitionGameEntity anyPartition = potentialPartitions.Random();
					List<Point> list = location.GetReachableAvailableCellsInPartition(anyPartition).ToList();
					if (list.Any())
					{
						Point point = list.Random();
						// A blocked cell cancels this attempt, and the portal tries again on the
						// next one-second poll.
						if (!location.IsPointBlocked(point))
						{
							Vector3 vector = location.ModelToWorldPosition(point);
							// The cell's height is replaced by the entity anchor's height.
							vector.y = location.EntityAnchor.transform.position.y;
							Vector3 position = closestDeadnaut.transform.position;
							closestDeadnaut.transform.position = vector;
							// The position before the teleport is passed along so the check can
							// move the deadnaut back.
							closestDeadnaut.StartCoroutine(CheckDeadnautPostTeleport(closestDeadnaut, location, position));
							GetUserInterfaceObject<PortalUserInterfaceObject>().PlayPortalSpawnSound();
							closestDeadnaut.TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.IS_TELEPORTED);
							closestDeadnaut.Activities.ClearLane(0);
							closestDeadnaut.Activities.RemoveAllActivitiesOfType<RememberPreferredCombatTargetActivity>(-1);
							// The nearest other living deadnaut that can see the teleported one
							// reacts to it.
							DeadnautAgentGameEntity deadnautAgentGameEntity = (from x in EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>()
								where !MonoBehaviourBase.IsNullOrDestroyed(x) && !x.IsDead && x != closestDeadnaut && x.CanSeeGameEntity(closestDeadnaut)
								orderby Vector3.Distance(x.transform.position, closestDeadnaut.transform.position)
								select x).FirstOrDefault();
							if (deadnautAgentGameEntity != null)
							{
								deadnautAgentGameEntity.TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.SEES_TELEPORT, closestDeadnaut);
							}
							didTeleport = true;
						}
					}
				}
			}
			if (didTeleport)
			{
				if (Game.Build == Game.Builds.Steam && CampaignConfigurationUI.SelectedDifficulty != DomainGameEntity.DifficultyModes.Easy)
				{
					Steam.DoAchievementAction("DN_TELEPORT_DEADNAUT", Steam.AchievementActions.Complete, null);
				}
				// After a successful teleport, the portal rests 15 to 30 s before polling again.
				yield return new WaitForSeconds(UnityEngine.Random.Range(15f, 30f));
			}
			else
			{
				yield return wfs;
			}
		}
	}
}
