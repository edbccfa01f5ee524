/*
 * Drives one attacker-versus-target engagement and keeps a static log of damage records. Engage
 * checks the combatants and picks an attack: the close-combat attack when the target can itself
 * attack and stands within 1.25 grid increments, otherwise the normal attack. It starts the
 * encounter only if line of sight and range both hold, then runs one zero-delta Update. Each later
 * Update checks validity, attack choice, range, safety and readiness again, spawns projectiles
 * through Projectile.RegisterProjectile, and returns true once the encounter has ended.
 * Projectiles report hits back through Log.AddRecord. SetCombatants must come before Engage, and
 * the log's time provider must be set before any record is added.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Combat
{
    public class Encounter
    {
        /// <summary>
        /// Static log shared by every encounter; hits reach it from Projectile.RecordHit rather
        /// than from Encounter itself.
        /// </summary>
        public static class Log
        {
            /// <summary>
            /// AddRecord calls GetTime on this directly, so SetTimeProvider has to run before the
            /// first record is added.
            /// </summary>
            private static ITimeProvider timestampProvider;
            /// <summary>
            /// 512 is only the starting capacity; the list grows past it and is emptied only by
            /// Clear.
            /// </summary>
            private static readonly List<Record> log = new List<Record>(512);

            public static void SetTimeProvider(ITimeProvider provider)
            {
                timestampProvider = provider;
            }
            
            public static List<Record> Records
            {
                // Returns a new list on each read, so callers can modify or hold the result
                // without affecting the log, and later AddRecord calls do not disturb their
                // enumeration.
                get { return new List<Record>(log); }
            }
            
            public static void AddRecord(ICombatAttacker attacker, ICombatTarget target, float damage,  PartitionGameEntity targetPartition)
            {
                // Records are timestamped by the provider's clock at the moment of the hit, not at
                // the moment the projectile was fired.
                Record r = new Record(timestampProvider.GetTime(), attacker, target, damage, targetPartition);
                log.Add(r);
                // Each record is passed to the current domain's stat tracker right after being
                // stored, so stats and log stay in step.
                DomainGameEntity.CurrentDomain.KnowledgeManager.StatTracker.ParseCombatRecord(r);
            }
            
            public static void Clear()
            {
                // Only the records are cleared; the time provider set earlier stays in place.
                log.Clear();
            }
            
            /// <summary>
            /// Read-only snapshot of one damaging hit: who hit whom, how hard, and in which
            /// partition the target stood.
            /// </summary>
            public struct Record
            {
                public readonly float Timestamp;
                public readonly ICombatAttacker Attacker;
                public readonly ICombatTarget Target;
                public readonly float Damage;
                public readonly PartitionGameEntity Partition;
                
                public TimeSpan GetTimeSpanSinceStart()
                {
                    // Conversion from the stored raw timestamp into elapsed time is left entirely
                    // to TimeManager.
                    return TimeManager.GetTimeSpanForTimestamp(Timestamp);
                }
                
                public AgentGameEntity AttackerAsAgent
                {
                    // Null when the attacker is not an AgentGameEntity; the same applies to
                    // TargetAsAgent for the target.
                    get { return Attacker as AgentGameEntity; }
                }

                public AgentGameEntity TargetAsAgent
                {
                    get { return Target as AgentGameEntity; }
                }
                
                public Record(float rTime, ICombatAttacker rAttacker, ICombatTarget rTarget, float rDamage, PartitionGameEntity rPartition)
                {
                    Timestamp = rTime;
                    Attacker = rAttacker;
                    Target = rTarget;
                    Damage = rDamage;
                    Partition = rPartition;
                }
            }
        }
        
        /// <summary>
        /// Outcome reported by Update; every value except Ongoing comes with Update returning true
        /// and the encounter stopped.
        /// </summary>
        public enum EncounterResolutionStates
        {
            NotSpecified = 0,
            NotEngaged,
            Ongoing,
            OutOfAttackRange,
            LostLineOfSight,
            AttackWasUnsafe,
            TargetNotValid,
            AttackerNotValid
        }
        
        /// <summary>
        /// What the attacker did during the last Update; AttackOnDelay means it was otherwise able
        /// to attack but was still waiting on its delay.
        /// </summary>
        public enum EncounterActions
        {
            NoAction = 0,            
            AttackOnDelay,            
            DidMeleeAttack,
            DidRangedAttack                        
        }
        
        private ICombatAttacker attacker;
        private ICombatTarget target;
        /// <summary>
        /// True only between an Engage that passed every check and the first Update that ends the
        /// encounter, or a call to Disengage.
        /// </summary>
        private bool isEncounterRunning;
        /// <summary>
        /// Replaced on every Engage and Update, so a change in distance can swap between the
        /// close-combat and normal attacks from one tick to the next.
        /// </summary>
        private Attack sourceAttack;
        private float timeUntilNextAttack;
        
        public ICombatAttacker Attacker
        {
            get { return attacker; }
        }
        
        public ICombatTarget Target
        {
            get { return target; }
        }
        
        public bool IsEncounterRunning
        {
            get { return isEncounterRunning; }
        }
        
        public void SetCombatants(ICombatAttacker combatAttacker, ICombatTarget combatTarget)
        {
            // Combatants are locked while running; call Disengage first to swap them.
            if (isEncounterRunning)
            {
                throw new Exception("Can't change combatants while encounter is running.");
            }
            
            attacker = combatAttacker;
            target = combatTarget;
        }
        
        public void Engage()
        {
            if (isEncounterRunning) { throw new Exception("An encounter is already running!"); }
            if (attacker == null || target == null) { throw new Exception("Combatants not set!"); }
            
            // Cleared up front so every early return below leaves the encounter not running.
            isEncounterRunning = false;
            
            // Attacker and target sanity checks.
            if (!target.IsValidTarget || !(attacker as GameEntity)) { return; }
            
            DeadnautAgentGameEntity attackerAsDeadnautAgent = attacker as DeadnautAgentGameEntity;
            
            if(attackerAsDeadnautAgent != null)
            {
                attackerAsDeadnautAgent.CurrentAttackTarget = target as GameEntity;
            }
            
            // Close-combat rule: the target must also be an ICombatAttacker and be within 1.25
            // grid increments. For example, with an increment of 2 the cutoff is 2.5, so a target
            // 2.4 away gets the close-combat attack.
            if (target is ICombatAttacker && Vector3.Distance(attacker.Position, target.Position) <= LocationGameEntity.GetWorldGridIncrement() * 1.25f)
            {
                sourceAttack = attacker.GetCloseCombatAttack();
            }

            else
            {
                sourceAttack = attacker.GetAttack();
            }
             
            // No attack available means the encounter simply does not start; a missing parameter
            // set, by contrast, throws.
            if (sourceAttack == null) { return; }
            if (!sourceAttack.AreParametersSet) { throw new Exception("Attacker's attack parameters haven't been set!"); }
            
            if (attacker.HasLineOfSight(target))
            {
                float distance = 0;

                // Only the range check decides the start; the distance it reports is not used
                // here.
                if (attacker.IsInRange(target, out distance))
                {
                    // The flag must be set before calling Update, which otherwise exits at once
                    // with NotEngaged. The zero-delta call lets the first shot fire immediately if
                    // the attack's delay has already elapsed.
                    isEncounterRunning = true;
                    target.AddAttacker(attacker);
                    EncounterResolutionStates state;
                    EncounterActions action;
                    Update(0, out state, out action);
                }
            }
        }

        /// <summary>
        /// Returns true when the encounter is over or was never running, with encounterState giving
        /// the reason, and false while it continues. Checks run in the order validity, attack
        /// selection, attack change, range, safety, then readiness and line of sight.
        /// </summary>
        public bool Update(float deltaTime, out EncounterResolutionStates encounterState, out EncounterActions encounterAction)
        {
            encounterAction = EncounterActions.NoAction;
            
            if (!isEncounterRunning)
            {
                encounterState = EncounterResolutionStates.NotEngaged;
                return true;
            }
            
            // Attacker and target sanity checks.
            if (!target.IsValidTarget) 
            {
                encounterState = EncounterResolutionStates.TargetNotValid;
                isEncounterRunning = false;
                return true;
            }
            
            if (!attacker.IsValidAttacker) 
            {
                encounterState = EncounterResolutionStates.AttackerNotValid;
                isEncounterRunning = false;
                return true;
            }
            
            DeadnautAgentGameEntity attackerAsDeadnautAgent = attacker as DeadnautAgentGameEntity;
            
            if(attackerAsDeadnautAgent != null)
            {
                attackerAsDeadnautAgent.CurrentAttackTarget = target as GameEntity;
            }
            
            // Same close-range selection as in Engage, repeated every tick so the chosen attack
            // follows the current distance.
            if (target is ICombatAttacker && Vector3.Distance(attacker.Position, target.Position) <= LocationGameEntity.GetWorldGridIncrement() * 1.25f)
            {
                sourceAttack = attacker.GetCloseCombatAttack();
                attacker.AcceptAttackChange();
            }

            else
            {
                sourceAttack = attacker.GetAttack();
                attacker.AcceptAttackChange();
            }
             
            if (sourceAttack == null) 
            {
                // NotSpecified is the state used when the attacker currently has no attack at all.
                encounterState = EncounterResolutionStates.NotSpecified;
                isEncounterRunning = false;
                return true;
            }
    
            // If the attacker still reports a changed attack, the change is accepted and this tick
            // is skipped: the encounter stays Ongoing with no action.
            if(attacker.HasAttackChanged)
            {
                attacker.AcceptAttackChange();
                encounterState = EncounterResolutionStates.Ongoing;
                return false;
            }
            
            // Attack range/safety/LoS constraints check.
            float distance = 0;
            if (!attacker.IsInRange(target, out distance))
            {
                encounterState = EncounterResolutionStates.OutOfAttackRange;
                isEncounterRunning = false;
                return true;
            }
            
            if (!attacker.IsSafeToAttack(target))
            {
                encounterState = EncounterResolutionStates.AttackWasUnsafe;
                isEncounterRunning = false;
                return true;
            }
            
            // Readiness normally means ResidualAttackDelay has reached zero or below. An enemy
            // attacker using a BlastAttack is instead governed by CanHorrorUseBlastAttack.
            bool attackerResidualDelayElapsed = sourceAttack.ResidualAttackDelay <= 0;
            EnemyAgentGameEntity attackerAsEnemy = attacker as EnemyAgentGameEntity;
            if(attackerAsEnemy != null && sourceAttack as BlastAttack != null)
            {
                attackerResidualDelayElapsed = attackerAsEnemy.CanHorrorUseBlastAttack();
            }
            
            // Check if attacker is OK to attack.
            if (attackerResidualDelayElapsed && attacker.CanAttack(sourceAttack))
            {
                // Line of sight is rechecked only when ready to fire, so losing sight while
                // waiting on a delay does not end the encounter.
                if (attacker.HasLineOfSight(target))
                {
                    // Damage is not dealt here: each projectile carries the attack from the
                    // attacker's current position toward the target's current position, and
                    // ProjectileCount 3 spawns three projectiles along the same path.
                    for (int i=0; i<sourceAttack.ProjectileCount; ++i)
                    {
                        Projectile.RegisterProjectile(new Projectile(sourceAttack, attacker, target, attacker.Position, target.Position));
                    }
                    
                    if(attackerAsEnemy != null)
                    {
                        // After an enemy fires any attack, its blast delay is set; this delay is
                        // what CanHorrorUseBlastAttack later consults.
                        attackerAsEnemy.SetHorrorBlastHackDelay();
                    }
                    
                    // Called after the projectiles are registered, so the attacker can reset its
                    // delay or other state for the attack it just made.
                    attacker.OnPostAttack(sourceAttack);
                    
                    if(sourceAttack.IsMelee)
                    {
                        encounterAction = EncounterActions.DidMeleeAttack;
                    }
                    
                    else
                    {
                        encounterAction = EncounterActions.DidRangedAttack;
                    }
                }
                
                else
                {
                    encounterState = EncounterResolutionStates.LostLineOfSight;
                    isEncounterRunning = false;
                    return true;
                }
            }
            
            else
            {
                // Attacker was lined up for an attack but had to satisfy an attack
                // delay. Store for effects evaluation.
                encounterAction = EncounterActions.AttackOnDelay;
            }

            // Reached both after firing and while waiting on a delay; both cases keep the
            // encounter alive.
            encounterState = EncounterResolutionStates.Ongoing;
            return false;
        }
        
        public void Disengage()
        {
            // Only clears the flag; it neither undoes target.AddAttacker nor resets the attacker's
            // CurrentAttackTarget.
            isEncounterRunning = false;
        }
    }
}
