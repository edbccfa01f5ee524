/*
 * Finds an alien agent's subordinates among its relationship keys, optionally only the living
 * ones, and can order them by relationship value, highest first.
 */
using System.Collections.Generic;
using System.Linq;

public static class AlienAgentGameModelExtensions
{
    public static IEnumerable<AlienAgentGameModel> GetSubordinates(this AlienAgentGameModel agent, bool alive = true)
    {
        // Every key is cast to AlienAgentGameModel, so a key of any other type throws. With alive
        // false, dead subordinates are kept.
        return agent.Relationships.Keys.Where(r => ((AlienAgentGameModel)r).Rank.reportsTo == agent.Rank && (alive ? !r.IsDead : true)).Select(y => (AlienAgentGameModel)y).ToList();
    }

    public static List<AlienAgentGameModel> GetFavouriteSubordinates(this AlienAgentGameModel agent, bool alive = true)
    {
        return GetSubordinates(agent, alive).OrderByDescending(x => agent.Relationships[x]).ToList();
    }
}
