using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Combat;

/// <summary>
///     Activity that remembers the preferred target for a ReactToEnemiesActivity
/// </summary>
public class RememberPreferredCombatTargetActivity : Activity<AgentGameEntity>
{
    #region Fields
    /// <summary>
    /// The preferred target.
    /// </summary>
    private ICombatTarget preferredTarget;
    
    /// <summary>
    /// Null after the activity ends.
    /// </summary>
    public ICombatTarget PreferredTarget { get { return preferredTarget; } }
    #endregion
    
    #region public methods
    /// <summary>
    /// Initializes a new instance of the <see cref="RememberPreferredCombatTargetActivity"/> class.
    /// </summary>
    /// <param name="target">Target.</param>
    public RememberPreferredCombatTargetActivity(ICombatTarget target) 
    {
        // The target should not be null; OnUpdate reads IsValidTarget on it before any null check.
        preferredTarget = target;
    }
    #endregion
   
    /// <summary>
    /// Raises the initialisation event.
    /// </summary>
    /// <param name="blocking">If set to <c>true</c> blocking.</param>
    /// <param name="delay">Delay.</param>
    /// <param name="startDelay">Start delay.</param>
    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = 0.05f;
        startDelay = 0f;
    }
    
    /// <summary>
    /// Raises the update event.
    /// </summary>
    /// <returns><c>true</c> if the activity has finished, <c>false</c> otherwise.</returns>
    /// <param name="list">List.</param>
    /// <param name="activityTarget">Activity target.</param>
    /// <param name="time">Time.</param>
    /// <param name="deltaTime">Delta time.</param>
    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        // Ends once the target is invalid, the agent cannot attack, or the agent itself is no
        // longer a valid target.
        if (!preferredTarget.IsValidTarget)
        {
            return true;
        }

        var attacker = activityTarget as ICombatAttacker;

        if (attacker == null)
        {
            return true;
        }
        
        // Assume true unless an ICombatTarget
        var agentIsTargetable = true;

        ICombatTarget combatTargetCast = activityTarget as ICombatTarget;

        if (combatTargetCast != null)
        {
            agentIsTargetable = combatTargetCast.IsValidTarget;
        }
        
        if (!agentIsTargetable)
        {
            return true;
        }
        
        // end if no Deadnaut can see the combat target
        if (activityTarget is DeadnautAgentGameEntity && !EntityManager.GetUncastEntitiesOfType<DeadnautAgentGameEntity>().Cast<ICombatAttacker>().Any(x=>x.HasLineOfSight(preferredTarget)))
        {
            return true;
        }
    
        // close on this target
        var range = 0f;

        // Queues a close-in only when out of range and none is already running, so an existing
        // approach is not restarted every 0.05s.
        if (!attacker.IsInRange(preferredTarget, out range) && !list.IsPerformingActivity<CloseOnEnemyActivity>())
        {
            var closeOnEnemy = new CloseOnEnemyActivity(preferredTarget, true);
            list.Add(closeOnEnemy, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);
        }
        
        return false;
    }
    
    /// <summary>
    /// Raises the end event.
    /// </summary>
    /// <param name="list">List.</param>
    /// <param name="activityTarget">Activity target.</param>
    /// <param name="time">Time.</param>
    /// <param name="deltaTime">Delta time.</param>
    public override void OnEnd(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        // Clears the reference so ReactToEnemiesActivity stops favouring this target.
        preferredTarget = null;
    }
}
