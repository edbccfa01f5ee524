/*
 * Queries a combat encounter's log records by attacker, defender, recent time window and whether
 * damage was dealt. Every public overload funnels into Filter, which returns a new list sorted
 * oldest first. The model overloads first map the agent model to its entity with ModelToEntity.
 */
using static Combat.Encounter.Log;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class CombatLogExtensions
{
    /// <summary>
    /// A record passes the time test when TimeManager.Time minus its seconds since start is at most
    /// secondsPassed. At Time 100, a record at 95 passes a 10-second window and one at 85 fails. A
    /// window of zero keeps only records stamped at the current time.
    /// </summary>
    public static List<Record> Filter(this IEnumerable<Record> records, AgentGameEntity attackerEntity, AgentGameEntity defenderEntity, float secondsPassed, bool damageDealtOnly)
    {
        // Each criterion is optional. A null entity skips that side's check, a negative
        // secondsPassed skips the time window, and damageDealtOnly false skips the damage check.
        return records.Where(r =>
    (attackerEntity != null ? r.AttackerAsAgent == attackerEntity : true)
        && (defenderEntity != null ? r.TargetAsAgent == defenderEntity : true)
        && (secondsPassed >= 0f ? (TimeManager.Time - r.GetTimeSpanSinceStart().TotalSeconds) <= secondsPassed : true)
        && (!damageDealtOnly ? true : r.Damage > 0f)
    ).OrderBy(x => x.GetTimeSpanSinceStart().TotalSeconds).ToList();
    }

    public static List<Record> WithAttackingAgent(this IEnumerable<Record> records, AgentGameEntity agentEntity, bool damageDealtOnly)
    {
        // Passing -1f turns the time window off.
        return Filter(records, agentEntity, null, -1f, damageDealtOnly);
    }

    public static List<Record> WithAttackingAgent(this IEnumerable<Record> records, AgentGameModel agentModel, bool damageDealtOnly)
    {
        return Filter(records, agentModel.ModelToEntity<AgentGameEntity>(), null, -1f, damageDealtOnly);
    }
    public static List<Record> WithAttackingAgent(this IEnumerable<Record> records, AgentGameEntity agentEntity, float seconds, bool damageDealtOnly)
    {
        return Filter(records, agentEntity, null, seconds, damageDealtOnly);
    }

    public static List<Record> WithAttackingAgent(this IEnumerable<Record> records, AgentGameModel agentModel, float seconds, bool damageDealtOnly)
    {
        return Filter(records, agentModel.ModelToEntity<AgentGameEntity>(), null, seconds, damageDealtOnly);
    }

    public static List<Record> WithDefendingAgent(this IEnumerable<Record> records, AgentGameEntity agentEntity, bool damageDealtOnly)
    {
        return Filter(records, null, agentEntity, -1f, damageDealtOnly);
    }

    public static List<Record> WithDefendingAgent(this IEnumerable<Record> records, AgentGameModel agentModel, bool damageDealtOnly)
    {
        return Filter(records, null, agentModel.ModelToEntity<AgentGameEntity>(), -1f, damageDealtOnly);
    }

    public static List<Record> WithDefendingAgent(this IEnumerable<Record> records, AgentGameEntity agentEntity, float seconds, bool damageDealtOnly)
    {
        return Filter(records, null, agentEntity, seconds, damageDealtOnly);
    }

    public static List<Record> WithDefendingAgent(this IEnumerable<Record> records, AgentGameModel agentModel, float seconds, bool damageDealtOnly)
    {
        return Filter(records, null, agentModel.ModelToEntity<AgentGameEntity>(), seconds, damageDealtOnly);
    }

    public static List<Record> InPreviousSeconds(this IEnumerable<Record> records, float seconds, bool damageDealtOnly)
    {
        return records.Filter(null, null, seconds, damageDealtOnly);
    }

    public static List<Record> InPreviousMinutes(this IEnumerable<Record> records, float minutes, bool damageDealtOnly)
    {
        // Minutes are only scaled to seconds, so 2 minutes become a 120-second window.
        return records.Filter(null, null, minutes * 60f, damageDealtOnly);
    }
}
