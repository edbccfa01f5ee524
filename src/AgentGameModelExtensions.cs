/*
 * Bulk helpers over agent sequences: shift every relationship of each agent by one amount, or keep
 * only the agents not found in an exclusion set.
 */
using System.Collections.Generic;
using System.Linq;

public static class AgentGameModelExtensions
{
    public static void AdjustAllRelationships<T>(this IEnumerable<T> agents, int adjustment) where T :AgentGameModel
    {
        foreach (var agent in agents)
        {
            // The keys are copied first so the loop still works if AdjustRelationship writes to
            // Relationships.
            foreach (var relationship in agent.Relationships.Keys.ToList())
            {
                agent.AdjustRelationship(relationship, adjustment);
            }
        }
    }

    public static IEnumerable<T> GetAllBut<T>(this IEnumerable<T> agents, IEnumerable<T> exclusions) where T : AgentGameModel
    {
        return agents.Except(exclusions);
    }
}
