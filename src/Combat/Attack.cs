using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DamageMethods = ArtifactTemplateManager.DamageMethods;
using DamageEffects = ArtifactTemplateManager.DamageEffects;
using DamageCriticals = ArtifactTemplateManager.DamageCriticals;

namespace Combat
{
    /// <summary>
    /// One way of attacking, built from a weapon: its reach, timing, penetration, projectile count
    /// and damage per damage type, and how its projectiles spawn, fly, are drawn and land. The
    /// subclasses are the four damage methods. Timing and range are read through providers, so
    /// they follow the attacker's current stats.
    /// </summary>
    public abstract class Attack
    {
        /// <summary>
        /// Damage of one damage type.
        /// </summary>
        public class DamageProfile
        {
            public float BaseDamage;

            public DamageProfile(float baseDamage)
            {
                BaseDamage = baseDamage;
            }
        }

        /// <summary>
        /// A shot that hits nothing is dropped once it is this far from where it was fired.
        /// </summary>
        protected const float MaxFlightDistance = 32f;

        /// <summary>
        /// A shot that fails its accuracy roll leaves its line by between these angles, in
        /// degrees; the worse the accuracy, the wider.
        /// </summary>
        private const float minMissAngle = 4f;
        private const float maxMissAngle = 12f;

        private string attackName;
        private Func<float> accuracyProvider;
        private Func<float> rangeProvider;
        private Func<float> delayProvider;
        private Func<float> residualDelayProvider;

        private readonly Dictionary<Type, DamageProfile> damageProfiles = new Dictionary<Type, DamageProfile>();

        private static readonly Dictionary<DamageMethods, int> noPenetrations = new Dictionary<DamageMethods, int>();
        private static readonly Dictionary<DamageEffects, int> noDamageEffects = new Dictionary<DamageEffects, int>();

        public bool AreParametersSet { get; private set; }

        public bool IsMelee { get; private set; }

        /// <summary>
        /// Projectiles fired per attack; scatter weapons fire several.
        /// </summary>
        public int ProjectileCount { get; private set; }

        /// <summary>
        /// Sum of the weapon's penetration values.
        /// </summary>
        public float BasePenetration { get; private set; }

        /// <summary>
        /// Speed of the projectiles in world units per second.
        /// </summary>
        public float BaseSpeed { get; private set; }

        /// <summary>
        /// Reach of the attack in world units.
        /// </summary>
        public float BaseRange
        {
            get { return rangeProvider != null ? rangeProvider() : 0f; }
        }

        /// <summary>
        /// Seconds between attacks.
        /// </summary>
        public float BaseDelay
        {
            get { return delayProvider != null ? delayProvider() : 0f; }
        }

        /// <summary>
        /// Seconds until the attack is ready again; zero or less means ready. Reading it can start
        /// the next wait, depending on the provider given.
        /// </summary>
        public float ResidualAttackDelay
        {
            get { return residualDelayProvider != null ? residualDelayProvider() : 0f; }
        }

        /// <summary>
        /// Whether damage is worked out from the penetrations and damage effects given here
        /// rather than from the attacker's current equipment.
        /// </summary>
        public bool HasSeparateModelAttackData { get; private set; }

        public Dictionary<DamageMethods, int> ModelPenetrations { get; private set; }

        public Dictionary<DamageEffects, int> ModelDamageTypes { get; private set; }

        public void SetAttackName(string name)
        {
            attackName = name;
        }

        /// <param name="accuracy">Chance, 0 to 1, that a shot stays on its line.</param>
        /// <param name="range">Reach in world units.</param>
        /// <param name="speed">Projectile speed in world units per second.</param>
        /// <param name="delay">Seconds between attacks.</param>
        /// <param name="residualDelay">Seconds until the attack is ready.</param>
        /// <param name="penetration">Sum of the weapon's penetration values.</param>
        /// <param name="melee">Whether this is a close-combat attack.</param>
        /// <param name="projectiles">Projectiles per attack; at least one is fired.</param>
        public void SetAttackParameters(Func<float> accuracy, Func<float> range, float speed, Func<float> delay, Func<float> residualDelay, int penetration, bool melee, int projectiles)
        {
            accuracyProvider = accuracy;
            rangeProvider = range;
            BaseSpeed = speed;
            delayProvider = delay;
            residualDelayProvider = residualDelay;
            BasePenetration = penetration;
            IsMelee = melee;
            ProjectileCount = Mathf.Max(1, projectiles);
            AreParametersSet = true;
        }

        /// <summary>
        /// Keeps copies of the tables: the attacker's cached tables are emptied when its bonuses are flushed.
        /// </summary>
        public void SetAttackPenetrationAndDamage(Dictionary<DamageMethods, int> penetrations, Dictionary<DamageEffects, int> damageTypes)
        {
            ModelPenetrations = new Dictionary<DamageMethods, int>(penetrations);
            ModelDamageTypes = new Dictionary<DamageEffects, int>(damageTypes);
            HasSeparateModelAttackData = true;
        }

        /// <summary>
        /// Adds damage of an effect's damage type; damage of the same effect adds up.
        /// </summary>
        public void AddDamageProfile(DamageEffects effect, float damage)
        {
            Type type = DamageType.ForEffect(effect);
            DamageProfile profile;
            if (damageProfiles.TryGetValue(type, out profile))
            {
                profile.BaseDamage += damage;
            }
            else
            {
                damageProfiles.Add(type, new DamageProfile(damage));
            }
        }

        public IDictionary<Type, DamageProfile> GetDamageProfiles()
        {
            return damageProfiles;
        }

        #region Projectile behaviour

        /// <summary>
        /// Called when a projectile of this attack is created. A shot fired from the attacker at
        /// a target may fail its accuracy roll, and is then turned off its line. Melee strikes,
        /// shots aimed at a point and shots that start elsewhere (a penetrating follow-up) keep
        /// their line.
        /// </summary>
        public virtual void OnProjectileSpawn(Projectile projectile)
        {
            if (IsMelee || projectile.IntendedTarget == null || MonoBehaviourBase.IsNullOrDestroyed(projectile.Attacker) || accuracyProvider == null)
            {
                return;
            }

            if (Vector3.Distance(projectile.Origin, projectile.Attacker.Position) > 0.001f)
            {
                return;
            }

            float accuracy = Mathf.Clamp01(accuracyProvider());
            if (UnityEngine.Random.value < accuracy)
            {
                return;
            }

            float angle = Mathf.Lerp(maxMissAngle, minMissAngle, accuracy);
            if (UnityEngine.Random.value < 0.5f)
            {
                angle = -angle;
            }

            Vector3 line = projectile.Destination - projectile.Origin;
            projectile.Destination = projectile.Origin + Quaternion.AngleAxis(angle, Vector3.up) * line;
            projectile.UpdateDirection();
        }

        /// <summary>
        /// Creates the visual that follows the projectile; it is never null.
        /// </summary>
        public abstract SpecialEffect SpawnProjectileSpecialEffect(Projectile projectile);

        /// <summary>
        /// Moves the projectile for this frame. Returns false when the projectile is finished: it
        /// has hit something, or flown too far without hitting anything.
        /// </summary>
        public virtual bool UpdateProjectile(Projectile projectile, float deltaTime)
        {
            if (projectile.HasHit)
            {
                return false;
            }

            projectile.Travel();

            return Vector3.Distance(projectile.Origin, projectile.Position) <= MaxFlightDistance;
        }

        /// <summary>
        /// Called once when the projectile lands, on a target or (with a null target) on the
        /// world or its aim point.
        /// </summary>
        public virtual void OnProjectileHit(Projectile projectile, ICombatTarget target)
        {
        }

        /// <summary>
        /// Whether the projectile has reached the point it was sent to.
        /// </summary>
        protected static bool HasReachedDestination(Projectile projectile)
        {
            return Vector3.Distance(projectile.Position, projectile.Destination) <= 0.001f;
        }

        #endregion Projectile behaviour

        #region Damage

        /// <summary>
        /// Damage of the given penetrations and damage effects against a target, using the
        /// target's armour and resistances: those of an agent, of an artifact's model, or else
        /// of its defence. At least 1.
        /// </summary>
        public static float GetDamageUsingModel(Dictionary<DamageMethods, int> penetrations, Dictionary<DamageEffects, int> damageTypes, ICombatTarget target)
        {
            if (penetrations == null)
            {
                penetrations = noPenetrations;
            }

            if (damageTypes == null)
            {
                damageTypes = noDamageEffects;
            }

            AgentGameEntity agent = target as AgentGameEntity;
            if (agent != null)
            {
                float modifier = 1f;
                EnemyAgentGameEntity enemy = agent as EnemyAgentGameEntity;
                if (enemy != null)
                {
                    modifier = enemy.GetDamageModifierFromLifeSupport();
                }

                return Mathf.Max(1f, AgentGameEntity.GetPenetrationVersusArmourRatio(penetrations, agent) * AgentGameEntity.GetEffectVersusResistance(damageTypes, agent) * modifier);
            }

            GameEntity entity = target as GameEntity;
            if (entity != null && entity.GetGameModel<ArtifactGameModel>() != null)
            {
                return AgentGameEntity.GetDamageDealtModifiedByPenetrationOnArtifact(penetrations, damageTypes, entity);
            }

            return GetDamageAgainstDefence(penetrations.Values.Sum(), damageTypes, target);
        }

        /// <summary>
        /// Damage of an attacker's current weapon against a target. Agents attack with their
        /// equipped weapon; other attackers (sentinels) with their own artifact.
        /// </summary>
        public static float GetDamageUsingModel(GameEntity attacker, GameEntity target)
        {
            AgentGameEntity agentAttacker = attacker as AgentGameEntity;
            if (agentAttacker != null)
            {
                AgentGameEntity agentTarget = target as AgentGameEntity;
                if (agentTarget != null)
                {
                    return agentAttacker.GetDamageDealtModifiedByPenetration(agentTarget);
                }

                if (target != null && target.GetGameModel<ArtifactGameModel>() != null)
                {
                    return agentAttacker.GetDamageDealtModifiedByPenetrationOnArtifact(target);
                }

                return GetDamageUsingModel(agentAttacker.GetDamagePenetrationsForAttack(), agentAttacker.GetDamageEffectsForAttack(), target as ICombatTarget);
            }

            ArtifactGameModel weapon = attacker != null ? attacker.GetGameModel<ArtifactGameModel>() : null;
            if (weapon != null)
            {
                return GetDamageUsingModel(weapon.GetOffensiveDamageMethodBonuses(), weapon.GetOffensiveDamageEffectBonuses(), target as ICombatTarget);
            }

            return 1f;
        }

        /// <summary>
        /// Damage against a target's defence: penetration beyond its resistance raises the damage
        /// by 10% a point (up to 1.9 times), a shortfall lowers it by 10% a point (down to 0.1
        /// times), and each damage type is reduced by the matching resistance. At least 1, or 0
        /// against an invincible target.
        /// </summary>
        private static float GetDamageAgainstDefence(float penetration, Dictionary<DamageEffects, int> damageTypes, ICombatTarget target)
        {
            Defence defence = target != null ? target.GetDefence() : null;
            if (defence == null)
            {
                return Mathf.Max(1f, damageTypes.Values.Where(v => v > 0).Sum());
            }

            if (defence.IsInvincible)
            {
                return 0f;
            }

            float difference = penetration - defence.PenetrationResistance;
            float multiplier = 1f;
            if (difference < 0)
            {
                multiplier = Mathf.Max(0.1f, 1f - Mathf.Abs(difference) * 0.1f);
            }
            else if (difference > 0)
            {
                multiplier = Mathf.Min(1.9f, 1f + difference * 0.1f);
            }

            IDictionary<Type, Defence.ResistanceProfile> resistances = defence.GetResistanceProfiles();
            float damage = 0f;
            foreach (KeyValuePair<DamageEffects, int> kvp in damageTypes)
            {
                float typeDamage = kvp.Value;
                Defence.ResistanceProfile profile;
                if (resistances.TryGetValue(DamageType.ForEffect(kvp.Key), out profile))
                {
                    typeDamage = Mathf.Max(0f, typeDamage - profile.BaseResistance);
                }
                damage += Mathf.Max(0f, typeDamage);
            }

            return Mathf.Max(1f, damage * multiplier);
        }

        /// <summary>
        /// Rolls the critical effects of a hit into output (cleared first). Only agents score
        /// critical hits: each effect their weapon can cause is rolled at the agent's chance,
        /// reduced by the target agent's resistance to it. With penetrations or damage effects
        /// given, the chances come from those instead of the attacker's current weapon.
        /// </summary>
        public static void GetCriticalHitEffects(List<DamageCriticals> output, ICombatAttacker attacker, ICombatTarget target, Dictionary<DamageMethods, int> penetrations = null, Dictionary<DamageEffects, int> damageTypes = null)
        {
            output.Clear();

            AgentGameEntity agentAttacker = attacker as AgentGameEntity;
            if (MonoBehaviourBase.IsNullOrDestroyed(agentAttacker))
            {
                return;
            }

            Dictionary<DamageCriticals, float> chances;
            if (penetrations != null || damageTypes != null)
            {
                chances = AgentGameEntity.GetCritChance(agentAttacker, penetrations ?? noPenetrations, damageTypes ?? noDamageEffects);
            }
            else
            {
                chances = agentAttacker.GetCritChance();
            }

            AgentGameEntity agentTarget = target as AgentGameEntity;
            Dictionary<DamageCriticals, float> resistances = MonoBehaviourBase.IsNullOrDestroyed(agentTarget) ? null : agentTarget.GetCritResist();

            foreach (KeyValuePair<DamageCriticals, float> kvp in chances)
            {
                float resistance = 0f;
                if (resistances != null)
                {
                    resistances.TryGetValue(kvp.Key, out resistance);
                }

                if (UnityEngine.Random.value < AgentGameEntity.GetCritChanceVersusResist(kvp.Value, resistance))
                {
                    output.Add(kvp.Key);
                }
            }
        }

        #endregion Damage

        public override string ToString()
        {
            return attackName ?? GetType().Name;
        }
    }
}
