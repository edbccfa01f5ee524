using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DamageCriticals = ArtifactTemplateManager.DamageCriticals;

namespace Combat
{
    /// <summary>
    /// Lobs a slow charge that bursts where it lands: on the first target or wall it meets, or at
    /// the point it was aimed at. The burst also hurts every other target within its radius, less
    /// towards the edge, under the same friendly-fire rules as a direct hit.
    /// </summary>
    public class BlastAttack : Attack
    {
        /// <summary>
        /// Radius of the burst, in world grid cells.
        /// </summary>
        private const float blastRadiusInCells = 1.5f;

        /// <summary>
        /// Share of the damage still dealt at the edge of the burst.
        /// </summary>
        private const float edgeDamage = 0.5f;

        /// <summary>
        /// The blast of a horror variant enemy; its charge and burst look different.
        /// </summary>
        public bool IsHorrorBlastAttack { get; set; }

        public override void OnProjectileSpawn(Projectile projectile)
        {
            base.OnProjectileSpawn(projectile);

            // A charge that meets nothing on the way bursts at its aim point.
            projectile.OnHitAtDestination = true;
        }

        public override SpecialEffect SpawnProjectileSpecialEffect(Projectile projectile)
        {
            return new ProjectileSpecialEffect(ProjectileSpecialEffect.Styles.Orb, LocationGameEntity.GetWorldGridIncrement() * 0.5f, ChargeColour);
        }

        public override void OnProjectileHit(Projectile projectile, ICombatTarget target)
        {
            Vector3 centre = projectile.Position;
            float radius = LocationGameEntity.GetWorldGridIncrement() * blastRadiusInCells;

            ICombatTargetsProvider provider = Singleton<EntityManager>.Instance;
            ICombatTarget attackerAsTarget = projectile.GetAttackerAsTarget();

            // A copy, since targets may die and leave the provider while the burst resolves.
            foreach (ICombatTarget caught in provider.GetAvailableCombatTargets().ToList())
            {
                if (caught == target || caught == attackerAsTarget || MonoBehaviourBase.IsNullOrDestroyed(caught) || !caught.IsValidTarget)
                {
                    continue;
                }

                float distance = Vector3.Distance(centre, caught.Position);
                if (distance > radius || !IsCaughtInBlast(projectile.Attacker, caught))
                {
                    continue;
                }

                ResolveBlastHit(projectile, caught, Mathf.Lerp(1f, edgeDamage, distance / radius));
            }

            var burst = new ProjectileSpecialEffect(ProjectileSpecialEffect.Styles.Burst, radius * 2f, ChargeColour, 0.35f);
            burst.Origin = centre;
            burst.Position = centre;
            burst.Target = centre;
            burst.Play();
        }

        private Color ChargeColour
        {
            get { return IsHorrorBlastAttack ? new Color(0.75f, 0.35f, 1f, 1f) : new Color(1f, 0.55f, 0.2f, 1f); }
        }

        /// <summary>
        /// The friendly-fire rules of a direct hit: lures ignore deadnauts, enemies do not hurt
        /// each other, and deadnauts only hurt each other while confused.
        /// </summary>
        private static bool IsCaughtInBlast(ICombatAttacker attacker, ICombatTarget target)
        {
            if (target is LureAgentGameEntity && attacker is DeadnautAgentGameEntity)
            {
                return false;
            }

            if (target is EnemyAgentGameEntity && attacker is EnemyAgentGameEntity)
            {
                return false;
            }

            if (target is DeadnautAgentGameEntity && attacker is DeadnautAgentGameEntity && !MonoBehaviourBase.IsNullOrDestroyed(attacker) && attacker.IsValidAttacker)
            {
                return (attacker as DeadnautAgentGameEntity).Activities.IsPerformingActivity<CriticalEffectConfusionActivity>();
            }

            return true;
        }

        /// <summary>
        /// Deals the burst's damage to one target caught in it, scaled by falloff, with the same
        /// modifiers, critical effects and hit record as a direct hit.
        /// </summary>
        private void ResolveBlastHit(Projectile projectile, ICombatTarget target, float falloff)
        {
            if (target is LureAgentGameEntity)
            {
                target.TakeDamage(0.2f);
                return;
            }

            GameEntity attackerEntity = projectile.Attacker as GameEntity;
            GameEntity targetEntity = target as GameEntity;
            List<DamageCriticals> effects = new List<DamageCriticals>();
            float damage;

            if (HasSeparateModelAttackData)
            {
                damage = GetDamageUsingModel(ModelPenetrations, ModelDamageTypes, target);
                GetCriticalHitEffects(effects, projectile.Attacker, target, ModelPenetrations, ModelDamageTypes);
            }
            else if (attackerEntity != null && targetEntity != null)
            {
                damage = GetDamageUsingModel(attackerEntity, targetEntity);
                GetCriticalHitEffects(effects, projectile.Attacker, target);
            }
            else
            {
                damage = GetDamageUsingModel(null, null, target);
            }

            damage *= falloff;

            EnemyAgentGameEntity enemy = targetEntity as EnemyAgentGameEntity;
            if (enemy != null && attackerEntity is DeadnautAgentGameEntity && CastFieldsActivity.IsEntityFielded(enemy))
            {
                damage *= 1.33f;
            }

            if (attackerEntity is SentinelGameEntity && targetEntity is DeadnautAgentGameEntity)
            {
                CampaignConfigurationUI.ApplySentinelDamageModifer(ref damage);
            }
            else if (!(attackerEntity is SentinelGameEntity) && !(attackerEntity is DeadnautAgentGameEntity) && targetEntity is DeadnautAgentGameEntity)
            {
                CampaignConfigurationUI.ApplyEnemyDamageModifer(ref damage);
            }
            else if (attackerEntity is DeadnautAgentGameEntity && !(targetEntity is DeadnautAgentGameEntity))
            {
                CampaignConfigurationUI.ApplyDeadnautDamageModifer(ref damage);
            }

            damage = Mathf.Max(1f, damage);
            target.TakeDamage(damage);
            target.ApplyAttackEffects(this, effects, projectile);

            if (LocationGameEntity.IsLocationLoaded)
            {
                PartitionGameEntity partition = LocationGameEntity.CurrentLocation.GetPartitionForWorldPosition(target.Position);
                Encounter.Log.AddRecord(projectile.Attacker, target, damage, partition);
            }
        }
    }
}
