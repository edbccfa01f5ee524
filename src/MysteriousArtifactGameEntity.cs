/*
 * A destructible artifact placed in a location that periodically brings dead enemies back to life
 * and blocks pathing as a static obstacle. The static AddMysteriousArtifactsToLocation spawns an
 * entity for each artifact point the location reports, and each entity then runs a respawn loop
 * started in OnStart. As a combat target it ignores attacker tracking, defence and attack effects,
 * and it loses a fixed amount of health per hit. When its health runs out it removes its model
 * from the location, plays a fade-out and recycles itself.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Combat;

public class MysteriousArtifactGameEntity : GameEntity, ICombatTarget, IGameEntityPathCollider
{
	/// <summary>
	/// Shared empty array returned as the attacker list, because attackers are never recorded.
	/// </summary>
	private static ICombatAttacker[] artifactAttackersCache = new ICombatAttacker[0];
	
	private float health = startingHealth;
	
	private const float startingHealth = 100f;

	protected override void OnStart()
	{
		StartSelfEnablingCoroutine(CheckForRespawns());
	}
	
	private IEnumerator CheckForRespawns()
	{
		while (!LocationGameEntity.IsLocationLoaded)
		{
			yield return null;
		}
			
		// The interval, between 50 and 60 seconds, and the accessible points around the artifact
		// are both computed once and reused for every cycle.
		WaitForSeconds wfs = new WaitForSeconds(Random.Range(50f, 60f));
			
		ArtifactGameModel model = GetGameModel<ArtifactGameModel>();
		IEnumerable<Point> accessiblePoints = LocationGameEntity.CurrentLocation.GetAccessiblePointsAroundPoint(LocationGameEntity.CurrentLocation.WorldToModelPosition(transform.position), false, false);

		while (true)
		{
			// At most one dead controlled enemy is revived per cycle, because the break stops
			// after the first one is placed.
			foreach (EnemyAgentGameModel enemy in model.GetControlledEnemies())
			{
				if (enemy.IsDead)
				{
					enemy.IsDead = false;
					LocationGameEntity.CurrentLocation.CreateAndPlaceEnemy(accessiblePoints.Random(), enemy);
					break;
				}
			}
			
			yield return wfs;
		}
	}
	
	public static void AddMysteriousArtifactsToLocation(LocationGameEntity location)
	{
		Dictionary<Point, ArtifactGameModel> mysteriousArtifacts = location.GetMysteriousArtifactsAtPoints();
		
		HashSet<Point> placedArtifactPoints = new HashSet<Point>();
		
		foreach (KeyValuePair<Point, ArtifactGameModel> artifactEntry in mysteriousArtifacts)
		{
			Point artifactPoint = artifactEntry.Key;
			ArtifactGameModel artifact = artifactEntry.Value;
			Point chosenPoint = Point.Empty;
			
			// placedArtifactPoints is shared across all entries and passed to each check. Entries
			// whose point cannot be resolved, or that land in a corridor or inaccessible
			// partition, get no entity.
			if (location.CheckAndSubstitutePlacementPoint(artifactPoint, out chosenPoint, placedArtifactPoints))
			{
				PartitionGameEntity partition = location.GetPartitionForModelPoint(chosenPoint);
				
				if (!partition.IsCorridor && partition.IsAccessible)
				{
					EntityManager.GetNewGameEntityForWorld<MysteriousArtifactGameEntity>(location.EntityAnchor.transform, location.ModelToWorldPosition(chosenPoint), artifact);
				}
			}
		}
	}

	public override void OnFirstSightingByPlayer()
	{
		GetUserInterfaceObject<MysteriousArtifactUserInterfaceObject>().RevealArtifact();

		IEnumerable<DeadnautAgentGameEntity> deadnauts = GetGameEntitiesVisibleTo().OfType<DeadnautAgentGameEntity>();

		// Only the first deadnaut that can see the artifact reacts.
		if (deadnauts.Any())
		{
			deadnauts.First().TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.ARTIFACT_REVEALED);
		}

	}

    #region ICombatTarget and IGameEntityPathCollider members

    IEnumerable<ICombatAttacker> ICombatTarget.Attackers { get { return artifactAttackersCache; } }
	void ICombatTarget.AddAttacker(ICombatAttacker attacker) { /* DO NOTHING */ }
	void ICombatTarget.RemoveAttacker(ICombatAttacker attacker) { /* DO NOTHING */ }

	Defence ICombatTarget.GetDefence()
	{
		DefaultDefence defence = new DefaultDefence();
		defence.SetDefenceParameters(0, 0);
		return defence;
	}

	void ICombatTarget.TakeDamage (float damage)
	{
        // The incoming damage is replaced by 4 scaled by 0.9 to 1.1. Each hit therefore removes
        // 3.6 to 4.4 health, and the starting 100 lasts 23 to 28 hits whatever the weapon.
        damage = 4 * UnityEngine.Random.Range(0.9f, 1.1f);

		health = Mathf.Max (0, health - damage);

		if (health <= 0)
		{
            // The model is removed only when one is attached. The fade-out copies the current
            // mesh, material, alpha, colour and pose so that it can outlive this entity once
            // Recycle runs.
            if (GameModel != null)
            {
                LocationGameEntity.CurrentLocation.RemoveArtifactFromModel(GetGameModel<ArtifactGameModel>());

            }
			LocationUserInterfaceObject locationUserInterfaceObject = LocationGameEntity.CurrentLocation.GetUserInterfaceObject<LocationUserInterfaceObject>();
			MysteriousArtifactUserInterfaceObject artifactUserInterfaceObject = GetUserInterfaceObject<MysteriousArtifactUserInterfaceObject>();
			locationUserInterfaceObject.PlayFadeOutAnimationForMeshAndMaterial(artifactUserInterfaceObject.GetComponent<MeshFilter>().sharedMesh,
																					artifactUserInterfaceObject.GetComponent<MeshRenderer>().sharedMaterial,
																					artifactUserInterfaceObject.GetComponent<MeshRenderer>().sharedMaterial.GetFloat("_Alpha"),
																					artifactUserInterfaceObject.GetComponent<MeshRenderer>().sharedMaterial.GetColor("_Color"),
																					artifactUserInterfaceObject.transform.position,
																					artifactUserInterfaceObject.transform.rotation);
			Recycle();
		}
	}

	void ICombatTarget.ApplyAttackEffects (Attack attack, List<ArtifactTemplateManager.DamageCriticals> effects, Projectile projectile)
	{
		// DO NOTHING
	}

	bool ICombatTarget.IsValidTarget
	{
		get
		{
			// The artifact stops being a valid target once its health reaches zero or the entity
			// manager no longer holds it.
			if (health <= 0)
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

	Vector3 ICombatTarget.Position
	{
		// The aim point is raised 0.14 above the entity's base.
		get { return transform.position + new Vector3(0,0.14f,0); }
	}

	bool ICombatTarget.DoHitCheck(Projectile projectile)
	{
		return DoHitCheckOnGameEntity(projectile);
	}

	float ICombatTarget.Health
	{
		get { return health; }
	}

	bool ICombatTarget.IsHostileToAttacker(ICombatAttacker attacker)
	{
		return false;
	}

	bool IGameEntityPathCollider.IsCollidable
	{
		get { return true; }
	}

	bool IGameEntityPathCollider.IsStatic
	{
		get { return true; }
	}

	Point IGameEntityPathCollider.Position
	{
		get
		{
			// Returns Point.Empty while no location is loaded, because converting to a model
			// position needs the current location.
			if (!LocationGameEntity.IsLocationLoaded)
			{
				return Point.Empty;
			}

			return LocationGameEntity.CurrentLocation.WorldToModelPosition(transform.position);
		}
	}

	#endregion 
}
