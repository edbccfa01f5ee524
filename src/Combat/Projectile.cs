/*
 * Simulates attack projectiles in flight, held in one static list and advanced once per frame by a
 * coroutine that starts when the first projectile is registered. Each frame, DoProjectileUpdates
 * checks world collision and lets the projectile's Attack move it through Update. Unless the
 * projectile has already hit or has hit detection off, it then tests either arrival at the
 * destination or each available combat target, and resolves damage on the first hit. ResolveHit
 * computes damage from Attack's model or a fallback formula, applies multipliers, deals at least 1
 * damage, applies effects and logs the hit to Encounter.Log. The time, target and collision
 * providers are static and shared by every projectile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static UnityEvents;

namespace Combat
{
    public class Projectile
    {
        /// <summary>
        /// Guards Initialise so the update coroutine is started at most once.
        /// </summary>
        static bool initialised = false;
        static List<Projectile> projectiles = new List<Projectile>(64);

        static ITimeProvider time;
        static ICombatTargetsProvider targets;
        static ICombatWorldCollisionProvider worldCollision;

        /// <summary>
        /// Reused each frame as the removal buffer instead of allocating a new list.
        /// </summary>
        static List<Projectile> tempProjectiles = new List<Projectile>();
        /// <summary>
        /// When set, targets whose runtime type equals it exactly are skipped by hit checks;
        /// subclasses of that type are still tested.
        /// </summary>
        static Type ignoreType = null;

        ICombatAttacker sourceAttacker;
        ICombatTarget intendedTarget;
        Attack sourceAttack;
        SpecialEffect linkedEffect;

        Vector3 origin;
        Vector3 previousPosition;
        Vector3 position;

        Vector3 destination;

        /// <summary>
        /// Stored by Update so that Travel, called during the same frame, moves the projectile by
        /// that frame's delta.
        /// </summary>
        float currentTimeDelta;

        /// <summary>
        /// Unit vector from origin to destination; it is recomputed only by the constructor and
        /// UpdateDirection, not when Origin or Destination are assigned.
        /// </summary>
        Vector3 direction;
        Vector3 reverseDirection;


        /// <summary>
        /// Skips both the world-collision check and all target hit checks, so the projectile only
        /// ends through its Attack or its effect.
        /// </summary>
        public bool DisableHitDetection;
        /// <summary>
        /// Makes reaching or passing Destination count as a hit with no target; target checks still
        /// run on frames before arrival.
        /// </summary>
        public bool OnHitAtDestination;

        /// <summary>
        /// Set by ResolveHit and by world collision; once true, no further hit checks run for this
        /// projectile.
        /// </summary>
        bool hasHit;
        /// <summary>
        /// Ensures the Attack's OnProjectileHit callback fires at most once, even if both world
        /// collision and a target hit occur.
        /// </summary>
        bool triggeredOnHit;

        /// <summary>
        /// Shared crit buffer filled and consumed inside a single ResolveHit call; it holds nothing
        /// meaningful between calls.
        /// </summary>
        private static List<ArtifactTemplateManager.DamageCriticals> sharedCritsList = new List<ArtifactTemplateManager.DamageCriticals>(8);

        /// <summary>
        /// Calls after the first are ignored, so these providers cannot be replaced here; only the
        /// collision provider can be swapped, through UpdateCollisionProvider.
        /// </summary>
        public static void Initialise(IEventSubscriber updateEventSubscriber, ITimeProvider timeProvider, ICombatTargetsProvider targetsProvider, ICombatWorldCollisionProvider collisionProvider)
        {
            if (initialised) { return; }
            time = timeProvider;
            targets = targetsProvider;
            worldCollision = collisionProvider;
            updateEventSubscriber.StartCoroutine(UpdateProjectiles());
            initialised = true;
        }

        public static void UpdateCollisionProvider(ICombatWorldCollisionProvider collisionProvider)
        {
            worldCollision = collisionProvider;
        }

        private static IEnumerator UpdateProjectiles()
        {
            while (true)
            {
                DoProjectileUpdates();
                // Yielding null resumes the loop on the next frame, so every projectile advances
                // exactly once per frame.
                yield return null;
            }
        }

        private static void DoProjectileUpdates()
        {
            // With no projectiles, nothing runs, not even the delta-time or target queries.
            if (projectiles.Count > 0)
            {
                float deltaTime = time.GetDeltaTime();
                List<Projectile> tempProjectilesForRemoval = tempProjectiles;
                tempProjectilesForRemoval.Clear();
                var availableTargets = targets.GetAvailableCombatTargets();

                for (int i = projectiles.Count - 1; i >= 0; --i)
                {
                    var projectile = projectiles[i];

                    // A world collision fires OnProjectileHit with a null target and marks the
                    // hit, but deals no damage and logs no record.
                    if (!projectile.DisableHitDetection && worldCollision.CollidesWithWorld(projectile))
                    {
                        projectile.OnProjectileHit(null);
                        projectile.hasHit = true;
                    }

                    // Update still runs after a world hit in the same frame, so the effect can be
                    // destroyed; a true result only queues the projectile for removal.
                    if (projectile.Update(deltaTime))
                    {
                        tempProjectilesForRemoval.Add(projectile);
                    }

                    // A projectile queued for removal this frame is still hit-tested before it is
                    // removed.
                    if (!projectile.HasHit && !projectile.DisableHitDetection)
                    {
                        bool hit = false;

                        if (projectile.OnHitAtDestination)
                        {
                            // Arrival within 0.005 units of the destination counts as a hit.
                            if (Vector3.Distance(projectile.Position, projectile.Destination) <= 0.005f)
                            {
                                hit = true;
                            }

                            else if (Vector3.Dot((projectile.Destination - projectile.Position).normalized, projectile.Direction) <= 0)
                            {
                                projectile.Position = projectile.Destination;
                                hit = true;
                            }
                        }

                        if (hit)
                        {
                            // Destination hits pass a null target, so neither of ResolveHit's
                            // GameEntity damage branches runs and RecordHit logs nothing, but
                            // hasHit is still set.
                            projectile.ResolveHit(null);
                            projectile.OnProjectileHit(null);
                        }

                        else
                        {
                            // Targets are scanned in the provider's order, skipping invalid
                            // targets and the firing attacker; the first one whose DoHitCheck
                            // succeeds takes the hit and ends the scan.
                            foreach (ICombatTarget target in availableTargets)
                            {
                                if (target.IsValidTarget && target != projectile.GetAttackerAsTarget())
                                {
                                    Type targetType = target.GetType();

                                    if (ignoreType == null || targetType != ignoreType)
                                    {
                                        hit = target.DoHitCheck(projectile);

                                        if (hit)
                                        {
                                            projectile.ResolveHit(target);
                                            projectile.OnProjectileHit(target);

                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                if (tempProjectilesForRemoval.Count > 0)
                {
                    // Removal is deferred until after the loop so indices stay stable while
                    // iterating.
                    projectiles.RemoveRange(tempProjectilesForRemoval);
                }
            }
        }

        public static void RegisterProjectile(Projectile projectile)
        {
            // The first registration initialises the system with the default singletons and the
            // current location as the collision provider.
            if (!initialised)
            {
                Initialise(new UpdateEventSubscriber(), Singleton<TimeManager>.Instance, Singleton<EntityManager>.Instance, LocationGameEntity.CurrentLocation);
            }

            projectiles.Add(projectile);
        }

        public static void DestroyAllProjectiles()
        {
            // Destroys any linked effects still alive, then drops every projectile without
            // resolving hits.
            for (int i = projectiles.Count - 1; i >= 0; --i)
            {
                var projectile = projectiles[i];

                if (projectile.linkedEffect != null && !projectile.linkedEffect.IsDestroyed)
                {
                    projectile.linkedEffect.Destroy();
                }
            }

            projectiles.Clear();
        }

        public ICombatAttacker Attacker
        {
            get { return sourceAttacker; }
        }

        /// <summary>
        /// Null when the attacker is not also a combat target; hit checks then exclude nothing.
        /// </summary>
        public ICombatTarget GetAttackerAsTarget()
        {
            return sourceAttacker as ICombatTarget;
        }

        public ICombatTarget IntendedTarget
        {
            get { return intendedTarget; }
        }

        public Attack SourceAttack
        {
            get { return sourceAttack; }
        }

        public Vector3 Origin
        {
            get { return origin; }
            set { origin = value; }
        }

        public Vector3 PreviousPosition
        {
            get { return previousPosition; }
        }

        public Vector3 Position
        {
            get { return position; }
            // Each assignment moves the old value into previousPosition, so two assignments in one
            // frame lose the earlier segment.
            set
            {
                previousPosition = position;
                position = value;
            }
        }

        public float CollisionPositionOffset { get; set; }

        public Vector3 Destination
        {
            get { return destination; }
            set { destination = value; }
        }

        public Vector3 Direction
        {
            get { return direction; }
        }

        public Vector3 ReverseDirection
        {
            get { return reverseDirection; }
        }

        public bool DestroySpecialEffectOnHit
        {
            get; set;
        }

        public bool UseFixedTarget
        {
            get; set;
        }

        public bool HasHit
        {
            get { return hasHit; }
        }

        /// <summary>
        /// Call after changing Origin or Destination, because their setters do not refresh
        /// direction.
        /// </summary>
        public void UpdateDirection()
        {
            direction = (destination - origin).normalized;
            reverseDirection = -direction;
        }

        public Projectile(Attack attack, ICombatAttacker attacker, ICombatTarget target, Vector3 startPosition, Vector3 targetPosition)
        {
            // By default the linked effect is destroyed as soon as the projectile hits or its
            // Attack stops updating it.
            DestroySpecialEffectOnHit = true;

            this.origin = startPosition;
            this.position = startPosition;
            this.destination = targetPosition;
            direction = (destination - origin).normalized;
            reverseDirection = -direction;
            this.previousPosition = startPosition;
            this.sourceAttacker = attacker;
            this.intendedTarget = target;
            this.sourceAttack = attack;

            // Called last, so the attack sees the position, direction and combatants already set.
            attack.OnProjectileSpawn(this);
        }

        public bool Update(float deltaTime)
        {
            // The effect is created on the first Update rather than in the constructor.
            if (linkedEffect == null)
            {
                linkedEffect = sourceAttack.SpawnProjectileSpecialEffect(this);
            }

            currentTimeDelta = deltaTime;

            // A false result from the Attack ends the projectile at once: Update returns true and
            // the projectile is queued for removal.
            if (sourceAttack.UpdateProjectile(this, deltaTime))
            {
                // Keeps the effect's origin, position and target in sync with the projectile each
                // frame while the Attack keeps it alive.
                linkedEffect.Origin = origin;
                linkedEffect.Position = position;
                linkedEffect.Target = destination;

                if (!linkedEffect.IsPlaying && !linkedEffect.HasExpired)
                {
                    linkedEffect.Play();
                }
            }

            else
            {
                if (DestroySpecialEffectOnHit)
                {
                    linkedEffect.Destroy();
                }

                return true;
            }

            if (hasHit && DestroySpecialEffectOnHit)
            {
                linkedEffect.Destroy();
            }

            // Otherwise the projectile stays in the list until its linked effect reports expiry.
            return linkedEffect.HasExpired;
        }

        void ResolveHit(ICombatTarget target)
        {
            float damage = 0;
            GameEntity entityAttacker = Attacker as GameEntity;
            GameEntity entityTarget = target as GameEntity;

            bool recordHit = true;

            // Lures always take a fixed 0.2 damage, and the hit is not logged.
            if (entityTarget is LureAgentGameEntity)
            {
                target.TakeDamage(0.2f);
                recordHit = false;
            }

            else if (entityAttacker != null && entityTarget != null)
            {
                // Attacks with their own model data compute damage and crits from their stored
                // penetrations and damage types instead of the attacker entity's model.
                if (sourceAttack.HasSeparateModelAttackData)
                {
                    damage = Attack.GetDamageUsingModel(sourceAttack.ModelPenetrations, sourceAttack.ModelDamageTypes, target);
                    Attack.GetCriticalHitEffects(sharedCritsList, Attacker, target, sourceAttack.ModelPenetrations, sourceAttack.ModelDamageTypes);
                }

                else
                {
                    damage = Attack.GetDamageUsingModel(entityAttacker, entityTarget);
                    Attack.GetCriticalHitEffects(sharedCritsList, Attacker, target);
                }
                
                EnemyAgentGameEntity enemy = entityTarget as EnemyAgentGameEntity;

                // Fielded enemies hit by a deadnaut take 1.33 times the damage; for example, 30
                // becomes 39.9.
                if (enemy != null && entityAttacker as DeadnautAgentGameEntity && CastFieldsActivity.IsEntityFielded(enemy))
                {
                    damage = damage * 1.33f;
                }

                // Difficulty modifiers are chosen by pairing: sentinel on deadnaut, other
                // non-deadnaut attacker on deadnaut, or deadnaut on non-deadnaut.
                // Deadnaut-on-deadnaut and sentinel-on-non-deadnaut hits get no modifier.
                if (entityAttacker as SentinelGameEntity && entityTarget as DeadnautAgentGameEntity)
                {
                    CampaignConfigurationUI.ApplySentinelDamageModifer(ref damage);
                }
                else if (!(entityAttacker as SentinelGameEntity) && !(entityAttacker as DeadnautAgentGameEntity) && entityTarget as DeadnautAgentGameEntity)
                {
                    CampaignConfigurationUI.ApplyEnemyDamageModifer(ref damage);
                }
                else if (entityAttacker as DeadnautAgentGameEntity && !(entityTarget as DeadnautAgentGameEntity))
                {
                    CampaignConfigurationUI.ApplyDeadnautDamageModifer(ref damage);
                }
                
                // At least 1 damage is dealt, but the logged value is the unclamped damage; a
                // computed 0.4 deals 1 yet records 0.4.
                target.TakeDamage(Mathf.Max(1, damage));
                target.ApplyAttackEffects(sourceAttack, sharedCritsList, this);

                // Steam achievement for kills made by hacked sentinels.
                if (Game.Build == Game.Builds.Steam && entityAttacker as SentinelGameEntity && (entityAttacker as IGameEntityHackable).IsHacked && entityTarget as EnemyAgentGameEntity && (entityTarget == null || (entityTarget as EnemyAgentGameEntity).IsDead) && (CampaignConfigurationUI.SelectedDifficulty != DomainGameEntity.DifficultyModes.Easy))
                {
                    Steam.DoAchievementAction("DN_HACKED_KILLS", Steam.AchievementActions.Increase, "15");
                }
            }
			
            // If one or other is missing, fall back to a basic damage calculation.
			
            else if (!MonoBehaviourBase.IsNullOrDestroyed(Attacker) && !MonoBehaviourBase.IsNullOrDestroyed(target))
            {
                Debug.LogWarning("PROJECTILE USED FALLBACK CODE! " + Attacker.GetType().Name + " on " + target.GetType().Name);
				
                var defence = target.GetDefence();
				
                if (!defence.IsInvincible)
                {
                    var attack = sourceAttack;
                    
                    var itemDamageProfile = attack.GetDamageProfiles();

                    var defenceResistanceProfile = defence.GetResistanceProfiles();

                    // Penetration becomes a multiplier of 0.1 per point of difference, kept
                    // between 0.1 and 1.9. For example, 5 against 8 gives 0.7, 12 against 4 gives
                    // 1.8, a difference of 15 caps at 1.9, and -12 floors at 0.1.
                    float penetration = attack.BasePenetration - defence.PenetrationResistance;

                    if (penetration < 0)
                    {
                        penetration = Mathf.Max(0.1f, 1 - Mathf.Abs(penetration) * 0.1f);
                    }

                    else
                    {
                        penetration = Mathf.Min(1.9f, 1f + (penetration * 0.1f));
                    }

                    // Each damage type is reduced by the matching resistance, never below zero,
                    // and the results are summed; for example, 10 damage against resistance 4
                    // contributes 6.
                    foreach (Type t in itemDamageProfile.Keys)
                    {
                        float itemDamage = itemDamageProfile[t].BaseDamage;

                        Defence.ResistanceProfile profile;

                        if (defenceResistanceProfile.TryGetValue(t, out profile))
                        {
                            itemDamage = Mathf.Max(0, itemDamage - profile.BaseResistance);
                        }

                        damage += itemDamage;
                    }

                    damage *= penetration;
                    damage = Mathf.Max(1, damage);

                    target.TakeDamage(damage);

                    // The fallback computes no crits, so the shared list is cleared to keep crits
                    // from earlier hits from being applied.
                    sharedCritsList.Clear();
                    target.ApplyAttackEffects(attack, sharedCritsList, this);
                }
            }
			
            // Logs the computed damage, which stays 0 when the fallback meets an invincible
            // defence.
            if (recordHit)
            {
                RecordHit(damage, target);
            }

            // Set on every path, including null targets, so the frame loop stops hit-testing this
            // projectile.
            hasHit = true;
        }

        private void OnProjectileHit(ICombatTarget target)
        {
            if (triggeredOnHit) { return; }
            sourceAttack.OnProjectileHit(this, target);
            triggeredOnHit = true;
        }

        void RecordHit(float damage,  ICombatTarget target)
        {
            // Hits with no target are not logged; the partition is the one containing the target's
            // position at the time of the hit.
            if(target != null)
            {
                PartitionGameEntity targetPartition = LocationGameEntity.CurrentLocation.GetPartitionForWorldPosition(target.Position);
                Encounter.Log.AddRecord(Attacker, target, damage, targetPartition);
            }
        }

        /// <summary>
        /// Moves along direction by BaseSpeed times the stored delta; for example, speed 20 with
        /// delta 0.05 moves 1 unit. Because it goes through Position, PreviousPosition is updated
        /// too.
        /// </summary>
        public void Travel()
        {
            Position += direction * sourceAttack.BaseSpeed * currentTimeDelta;
        }
    }
}
