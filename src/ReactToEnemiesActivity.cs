using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Combat;

/// <summary>
///     Scans visible game entities and determines which ones are close enough to close in on.
/// </summary>
public class ReactToEnemiesActivity : Activity<AgentGameEntity>
{
    #region Fields
    /// <summary>
    /// The maximum number of engagements.
    /// </summary>
    private const int maxEngagements = 4;
    #endregion

    /// <summary>
    /// The current attack activity.
    /// </summary>
    private Activity<AgentGameEntity> currentAttackActivity;
    /// <summary>
    /// Null when the agent has no live attack, and also cleared once the stored activity has
    /// finished.
    /// </summary>
    public Activity<AgentGameEntity> CurrentAttackActivity { get { return currentAttackActivity; } }

    /// <summary>
    /// Exact runtime types only; subclasses of an added type are not matched by IsEnemy.
    /// </summary>
    HashList<Type> enemyAgentTypes = new HashList<Type>();
    
    private List<GameEntity> visibleEntities = new List<GameEntity>(32);

    /// <summary>
    /// The target engagement count.
    /// </summary>
    private static Dictionary<ICombatTarget, int> targetEngagements = new Dictionary<ICombatTarget, int>(64);

    /// <summary>
    /// The filtered entities as a list.
    /// </summary>
    private static List<ICombatTarget> tempFilteredEntities = new List<ICombatTarget>();

    /// <summary>
    /// The filtered entities.
    /// </summary>
    private static HashSet<ICombatTarget> filteredEntities = new HashSet<ICombatTarget>();
    
    /// <summary>
    /// The enemy target.
    /// </summary>
    private static List<ICombatTarget> enemyTargets = new List<ICombatTarget>();

    /// <summary>
    /// Add an enemy type.
    /// </summary>
    public void AddEnemyType<T>()
        where T : GameEntity, ICombatTarget
    {
        Type t = typeof(T);
        if (!enemyAgentTypes.Contains(t))
        {
            enemyAgentTypes.Add(t);
        }
    }
    
    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = 0.1f;
        startDelay = 0f;
    }
    
    /// <summary>
    /// Always returns false, so the activity keeps running; it only picks a new target when the
    /// previous attack has finished.
    /// </summary>
    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        AgentGameEntity agentEntity = activityTarget;
        
        var agentAttacker = agentEntity as ICombatAttacker;
        
        if (agentAttacker == null)
        {
            // Agents that cannot attack, have no attack, or are set to DoNothing do no scanning at
            // all.
            return false;
        }
        
        if (agentAttacker.GetAttack() == null)
        {
            return false;
        }
        
        var attackReactionRule = agentAttacker.CurrentAttackReactionRule;
        
        if (attackReactionRule == AttackerReactionRules.Ignore)
        {
            return false;
        }
        
        // clean up finished attacks
        if (currentAttackActivity != null)
        {
            if (currentAttackActivity.HasFinished)
            {
                currentAttackActivity = null;
            }
        }

        // A new target is only chosen once no attack is in progress, so a running attack is never
        // replaced here.
        if (currentAttackActivity == null)
        {
            agentEntity.GetVisibleGameEntities(visibleEntities);
            
            // filter visible targets
            filteredEntities.Clear();
            
            foreach (var entity in visibleEntities)
            {
                var target = entity as ICombatTarget;
                if (target != null)
                {
                    filteredEntities.Add(target);
                }
            }
            
            // Filter out any targets that already have too many melee enemies engaging them.
            if (activityTarget is EnemyAgentGameEntity && agentAttacker.GetAttack().IsMelee)
            {
                // Counts how many melee enemies already target each entity; a target stays
                // eligible up to maxEngagements (4) and is dropped at 5 or more.
                var enemyAttackers = EntityManager.GetEntitiesOfType(typeof(EnemyAgentGameEntity));
                enemyTargets.Clear();
                
                foreach (var entity in enemyAttackers)
                {
                    var entityAttacker = entity as ICombatAttacker;
                    
                    ICombatTarget enemyTarget = null; 
                    
                    // Ranged enemies leave enemyTarget null, so only melee engagements are
                    // counted.
                    if (entityAttacker.GetAttack() != null && entityAttacker.GetAttack().IsMelee)
                        entityAttacker.GetCurrentTarget(out enemyTarget);
                        
                    if (enemyTarget != null)
                        enemyTargets.Add(enemyTarget);
                }

                targetEngagements.Clear();
                
                foreach (var target in enemyTargets)
                {
                    if (target != null)
                    {
                        if (!targetEngagements.ContainsKey(target))
                            targetEngagements.Add(target, 0);
                            
                        targetEngagements[target]++;
                    }
                }

                // make a copy of the list
                tempFilteredEntities.Clear();
                // Iterates a copy because removing from the HashSet while enumerating it would
                // throw.
                tempFilteredEntities.AddRange(filteredEntities);
                
                // remove targets that are already over-engaged
                foreach (var target in tempFilteredEntities)
                {
                    int engagements = 0;

                    if (targetEngagements.TryGetValue(target, out engagements) && engagements > maxEngagements)
                    {
                        filteredEntities.Remove(target);
                    }
                }
            }
            
            // order our targets by current threat level for our attacker
            var potentialTargets = filteredEntities.OrderBy( x => agentAttacker.GetThreatAssessment(x));
            
            ICombatTarget returnFireEnemy = null;
            IEnumerable<ICombatTarget> returnFireTargets = null;
            
            if (attackReactionRule == AttackerReactionRules.ReturnFire)
            {
                returnFireEnemy = agentEntity as ICombatTarget;
                if (returnFireEnemy != null)
                {
                    // Only attackers that are combat targets can be returned fire on; ordered by
                    // threat the same way as the main list.
                    returnFireTargets = returnFireEnemy.Attackers.OfType<ICombatTarget>().OrderBy(x => agentAttacker.GetThreatAssessment(x));
                }
            }

            // go through them until we find one that we can perform an attack on
            ICombatTarget inRangeEnemyTarget = null;
            ICombatTarget outOfRangeEnemyTarget = null;
            
            float shortestRange = 0;
            bool hasValidPreferredTarget = false;
            
            // if we have an opinion on the enemies we favour fighting, fight that enemy first
            var preferredTargetActivity = list.GetPerformingActivity<RememberPreferredCombatTargetActivity>();
            
            // A confused agent ignores its preferred target so confusion can redirect its attacks.
            if (list.IsPerformingActivity<CriticalEffectConfusionActivity>())
            {
                preferredTargetActivity = null;
            }
            
            PooledList<ICombatTarget> filteredEntitiesList;
            
            // Puts the preferred target first so it is tried before any other;
            // hasValidPreferredTarget also waives the hostility and enemy-type checks for it.
            if (preferredTargetActivity != null && preferredTargetActivity.PreferredTarget != null)
            {
                filteredEntitiesList = PooledList<ICombatTarget>.GetFreeCollection(32);
                
                filteredEntitiesList.Add(preferredTargetActivity.PreferredTarget);
                
                // then add the enemies in any old order
                filteredEntitiesList.AddRange(potentialTargets.Where(x => x != preferredTargetActivity.PreferredTarget));
                
                hasValidPreferredTarget = true;
            }
            else
            {
                filteredEntitiesList = PooledList<ICombatTarget>.GetFreeCollection(potentialTargets);
            }
            
            // Factor in the system targeted enemy as a preferred target
            if (activityTarget is EnemyAgentGameEntity)
            {
                // The memory target goes ahead of everything, including a preferred target, so
                // enemies favour it.
                var memoryActivity = list.GetPerformingActivity<MemoryActivity>();
                
                if (memoryActivity != null && memoryActivity.IntendedCombatTarget != null)
                {
                    // A second pooled list is needed because filteredEntitiesList cannot be read
                    // from while it is rebuilt.
                    var activityTargetFilteredEntitiesList = PooledList<ICombatTarget>.GetFreeCollection(32);
                    activityTargetFilteredEntitiesList.Add(memoryActivity.IntendedCombatTarget);
                    
                    activityTargetFilteredEntitiesList.AddRange(filteredEntitiesList);
                    
                    filteredEntitiesList.Clear();
                    filteredEntitiesList.AddRange(activityTargetFilteredEntitiesList);
                    
                    activityTargetFilteredEntitiesList.Dispose();
                }
            }
            
            foreach (var target in filteredEntitiesList)
            {
                // does this target want us blown away?
                if (target != null && target.IsValidTarget)
                {
                    // With a preferred target present every candidate passes this hostility check,
                    // but IsEnemy below still filters out non-preferred entities.
                    if (target.IsHostileToAttacker(agentAttacker) || hasValidPreferredTarget)
                    {
                        if ((hasValidPreferredTarget && preferredTargetActivity.PreferredTarget == target) || IsEnemy(target, list))
                        {         
                            // is it safe to attack this target or are there allies in the way?
                            if (agentAttacker.IsSafeToAttack(target))
                            {
                                // Deadnauts don't attack hacked sentinels
                                if (agentAttacker is DeadnautAgentGameEntity && target is SentinelGameEntity && (target as SentinelGameEntity).IsHackedSentinel)
                                {
                                    continue;
                                }
                                
                                // The stealth rule does not apply to the preferred target.
                                if (!(hasValidPreferredTarget && preferredTargetActivity.PreferredTarget == target))
                                {
                                    if (agentAttacker is DeadnautAgentGameEntity && target is EnemyAgentGameEntity)
                                    {
                                        var deadnaut = agentAttacker as DeadnautAgentGameEntity;
                                        var enemy = target as EnemyAgentGameEntity;
                                    
                                        if (deadnaut.DoesDeadnautPreferStealth())
                                        {
                                            // only engage enemies that can already see us
                                            if (!enemy.CanSeeGameEntity(deadnaut))
                                            {
                                                continue;
                                            }
                                        }
                                    }
                                }
                                
                                // Deadnauts and enemies need line of sight to the target
                                if (agentAttacker is DeadnautAgentGameEntity || agentAttacker is EnemyAgentGameEntity)
                                {
                                    // if it's a door, is it visible from some part of it?
                                    if (target is DoorGameEntity)
                                    {
                                        // A door counts as visible if any one of its visible-from
                                        // points has a clear line.
                                        var doorVisiblePositions = (target as DoorGameEntity).GetPointsVisibleFrom();
                                        
                                        var wasVisible = false;
                                       
                                        for (var i = 0; i < doorVisiblePositions.Length; i++)
                                        {
                                            bool blocked = true;

                                            if (LocationGameEntity.CurrentLocation.AreWorldPointsVisible(agentAttacker.Position, doorVisiblePositions[i], out blocked) && !blocked)
                                            {
                                                wasVisible = true;
                                                break;
                                            }
                                        }
                                        
                                        if (!wasVisible)
                                        {
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        bool blocked = false;
    
                                        // is it currently obscured then skip it
                                        if (!LocationGameEntity.CurrentLocation.AreWorldPointsVisible(agentAttacker.Position, target.Position, out blocked) || blocked)
                                        {
                                            continue;
                                        }
                                    }
                                }

                                // if we don't have a current attacker, consider closing on the first enemy we see
                                float range = 0f;
                                
                                // Out-of-range candidates are remembered as a fallback for closing
                                // in. shortestRange is never updated, so after the first one is
                                // taken only a negative range would replace it.
                                if (!agentAttacker.IsInRange(target, out range))
                                {
                                    if (outOfRangeEnemyTarget == null || range < shortestRange)
                                    {
                                        outOfRangeEnemyTarget = target;
                                    }
                                }
                                // if they are in range then we immediately shoot the first enemy we see
                                else
                                {
                                    // ShootFirst takes the first in-range target in list order;
                                    // ReturnFire takes it only if that target is attacking this
                                    // agent.
                                    if (attackReactionRule == AttackerReactionRules.ShootFirst)
                                    {
                                        inRangeEnemyTarget = target;
                                        break;
                                    }
                                    // or if they were being shot at by them regardless of current range.
                                    else if (attackReactionRule == AttackerReactionRules.ReturnFire)
                                    {
                                        if (returnFireEnemy != null && returnFireTargets.Contains(target))
                                        {
                                            inRangeEnemyTarget = target;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Returns the pooled list; it must not be used after this.
            filteredEntitiesList.Dispose();

            // the enemy's capabilities
            var enemyCapabilities = list.GetPerformingActivity<EnemyCapabilitiesActivity>();

            bool foundValidTarget = false;
            ICombatTarget targetForAttack = null;
            
            // if we found an enemy in this range, immediately fire at them
            if (inRangeEnemyTarget != null)
            {
                currentAttackActivity = new AttackActivity(inRangeEnemyTarget);
                list.Add(currentAttackActivity, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);
                
                targetForAttack = inRangeEnemyTarget;
                foundValidTarget = true;
            }
            else if (outOfRangeEnemyTarget != null && agentAttacker is EnemyAgentGameEntity && !hasValidPreferredTarget)
            {
                bool doNormalMove = true;

                // enemies that can leap will leap at their target when possible
                if (enemyCapabilities != null && enemyCapabilities[EnemyCapabilitiesActivity.EnemyCapabilities.CanLeap])
                {
                    // The 0.35 and 1 limits are passed to CanLeapAtTarget; the leap aims at the
                    // target's position at this moment.
                    if (LeapAtEnemyActivity.CanLeapAtTarget(agentAttacker, agentAttacker.Position, outOfRangeEnemyTarget.Position,LeapAtEnemyActivity.LeapMinRange, LeapAtEnemyActivity.LeapMaxRange))
                    {
                        currentAttackActivity = new LeapAtEnemyActivity(outOfRangeEnemyTarget.Position);
                        list.Add(currentAttackActivity, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);
                        
                        doNormalMove = false;
                        
                        targetForAttack = outOfRangeEnemyTarget;
                        foundValidTarget = true;

                        // also remember this target for our memory activity
                        MemoryActivity memoryActivity = list.GetPerformingActivity<MemoryActivity>();
                        if (memoryActivity != null)
                        {
                            memoryActivity.IntendedCombatTarget = outOfRangeEnemyTarget;
                        }
                    }
                }

                if (doNormalMove)
                {
                    // perform a move and attack towards the target
                    currentAttackActivity = new CloseOnEnemyActivity(outOfRangeEnemyTarget, false);
                    // Priority 1 here, while attacks and leaps are added at priority 0.
                    list.Add(currentAttackActivity, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);
                        
                    targetForAttack = outOfRangeEnemyTarget;
                    foundValidTarget = true;
                }
            }

            // Factor alerting nearby allies to target for this agent
            if (foundValidTarget && targetForAttack != null && enemyCapabilities != null && enemyCapabilities[EnemyCapabilitiesActivity.EnemyCapabilities.CallsForHelp])
            {
                var targetsPartition = agentEntity.OccupiedPartition;

                if (targetsPartition != null)
                {
                    // Also want to set all other agents of the same type in the same partition
                    var enemyAgents = EntityManager.GetEntitiesOfType<EnemyAgentGameEntity>();
                    
                    foreach (var bTraitorEnemyAgent in enemyAgents)
                    {
                        // Helpers must share this agent's partition and must not already be
                        // attacking, closing in or leaping.
                        if (bTraitorEnemyAgent != agentEntity && bTraitorEnemyAgent.OccupiedPartition == targetsPartition)
                        {
                            // Don't override existing attack tasks
                            if ( !bTraitorEnemyAgent.Activities.IsPerformingActivity<AttackActivity>() && !bTraitorEnemyAgent.Activities.IsPerformingActivity<CloseOnEnemyActivity>() && !bTraitorEnemyAgent.Activities.IsPerformingActivity<LeapAtEnemyActivity>()) 
                            {
                                var bTraitorCounter = 0;
                                
                                // Do not assign agents targets if there are too many attacking the target (Spread them out)
                                foreach (ICombatAttacker bOtherTraitorAgent in EntityManager.GetEntitiesOfType(typeof(EnemyAgentGameEntity)))
                                {
                                    if (agentEntity != bOtherTraitorAgent)
                                    {
                                        ICombatTarget otherTargetEntity;
                                        
                                        bOtherTraitorAgent.GetCurrentTarget(out otherTargetEntity);
                                        
                                        if (otherTargetEntity == targetForAttack)
                                            ++bTraitorCounter;
                                    }
                                }

                                // Also assign alert agent to close on the target
                                if (bTraitorCounter <= maxEngagements)
                                {
                                    var newAttack = new CloseOnEnemyActivity(targetForAttack, false);
                                    bTraitorEnemyAgent.Activities.Add(newAttack, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);
                                    
                                    // Agent type specific attack activity action
                                    SetAttackActivityForAgent(bTraitorEnemyAgent, newAttack);

                                    var bAgentDetection = bTraitorEnemyAgent.Activities.GetPerformingActivity<ScanForGameEntitiesActivity>();
                                    if (bAgentDetection != null)
                                    {
                                        // A target that is not an AgentGameEntity is passed as
                                        // null.
                                        bAgentDetection.MakeAwareOfEntityImmediately(targetForAttack as AgentGameEntity);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        
        // Keep running; this activity is never finished from within.
        return false;
    }

    /// <summary>
    /// Sets the attack activity for agent.
    /// </summary>
    /// <param name="agentEntity">Agent entity.</param>
    /// <param name="activity">Activity.</param>
    public static void SetAttackActivityForAgent(AgentGameEntity agentEntity, Activity<AgentGameEntity> activity)
    {
        // Does nothing when the agent has no ReactToEnemiesActivity running.
        var attackManager = agentEntity.Activities.GetPerformingActivity<ReactToEnemiesActivity>();
        
        if (attackManager != null)
        {
            attackManager.currentAttackActivity = activity;
        }
    }
    
    /// <summary>
    /// Determines whether this instance is an enemy the specified entity list.
    /// </summary>
    /// <returns><c>true</c> if this instance is enemy the specified list; otherwise, <c>false</c>.</returns>
    /// <param name="entity">Entity.</param>
    /// <param name="list">List.</param>
    public bool IsEnemy(ICombatTarget entity, ActivityList<AgentGameEntity> list)
    {
        // a confused agent may treat the entity as an enemy
        if (list != null)
        {
            // Confusion can only add enemies here; it never removes a registered enemy type.
            var playerObjectTarget = list.GetPerformingActivity<CriticalEffectConfusionActivity>();
            
            if (playerObjectTarget != null)
            {
                if (playerObjectTarget.IsNowEnemy(entity))
                {
                    return true;
                }
            }
        }
        
        // Exact type match against the registered enemy types.
        return enemyAgentTypes.Contains(entity.GetType());
    }
    
    /// <summary>
    /// Determines whether this instance is enemy the specified attackerEntity targetEntity.
    /// </summary>
    /// <returns><c>true</c> if this instance is enemy the specified attackerEntity targetEntity; otherwise, <c>false</c>.</returns>
    /// <param name="attackerEntity">Attacker entity.</param>
    /// <param name="targetEntity">Target entity.</param>
    public bool IsEnemy(GameEntity attackerEntity, GameEntity targetEntity)
    {
        var targetCombatTarget = targetEntity as ICombatTarget;
        
        if (targetCombatTarget == null)
        {
            return false;
        }
        
        // Entities that cannot attack are treated as hostile, so only the type check decides.
        var isHostile = true;
        
        var combatAttacker = attackerEntity as ICombatAttacker;
        if (combatAttacker != null)
        {
            isHostile = targetCombatTarget.IsHostileToAttacker(combatAttacker);
        }
  
        return (isHostile &&  IsEnemy(targetCombatTarget, null));
    }
}
