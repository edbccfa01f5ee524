/*
 * Spreads out idle agents. Once the owning agent has no move under way, it collects the positions
 * of all other stopped, non-alien agents; if pointToUse is among them, it queues a move to a
 * random free neighbour of that point. When every neighbour is taken, it picks the best-connected
 * neighbour instead, and OnEnd queues a fresh copy of itself aimed there, so the search widens one
 * step per run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Moves this agent off a point that another idle agent also occupies; it polls every 0.1s while
/// the agent moves and finishes after one check once the agent has stopped.
/// </summary>
public class PreventPileUpActivity : Activity<AgentGameEntity>
{
    /// <summary>
    /// Point whose neighbours are searched; it is replaced by a better-connected neighbour when all
    /// neighbours are occupied.
    /// </summary>
    private Point pointToUse;
    /// <summary>
    /// Set only when no free neighbour exists; it tells OnEnd to queue a follow-up activity on the
    /// new pointToUse.
    /// </summary>
    private bool tryNewPoint;
    
    public PreventPileUpActivity(Point pileUpPoint)
    {
        this.pointToUse = pileUpPoint;
    }
    
    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = 0.1f;
        startDelay = 0f;
    }
    
    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        // While a move is already queued or running, wait, so the check only runs once the agent
        // has stopped.
        if (list.IsPerformingActivity<MoveActivity>())
        {
            return false;
        }
        
        // Moving agents are left out, so only agents that have settled count as occupying a point.
        var agents = EntityManager.GetEntitiesOfType(typeof(AgentGameEntity)).Where( x => x != activityTarget && !(x is AlienAgentGameEntity) && !(x as AgentGameEntity).Activities.IsPerformingActivity<MoveActivity>());
        var agentPoints = new HashSet<Point>(agents.Select( x => (x as AgentGameEntity).ModelPosition).Distinct());
        
        var location = LocationGameEntity.CurrentLocation;
        
        if (agentPoints.Contains(pointToUse))
        {
            var accessiblePoints = location.GetAccessiblePointsAroundPoint(pointToUse, false, false);
            var accessibleNonAgentPoints = accessiblePoints.Where(  x => !agentPoints.Contains(x) );
            
            if (accessibleNonAgentPoints.Count() > 0)
            {
                MoveActivity move = new MoveActivity( location.ModelToWorldPosition(NumericUtilities.Random(accessibleNonAgentPoints)), false );
                list.Add( move, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite );
            }
            else
            {
                // Example: if neighbours A (3 accessible points) and B (5) are both occupied, B
                // becomes the next point to try.
                var pointsWithMostExits = accessiblePoints.OrderByDescending( x => location.GetAccessiblePointsAroundPoint(x, false, false).Count() );
                if (pointsWithMostExits.Count() > 0)
                {
                    pointToUse = pointsWithMostExits.First();
                    tryNewPoint = true;
                }
                else
                {
                    // Reached only when the point has no accessible neighbours; the activity still
                    // ends, with no retry queued.
                    Debug.LogWarning("Can't find point to spread to!");
                }
            }

        }

        // Returning true ends the activity after this single check, which is what lets OnEnd run.
        return true;
    }
    
    public override void OnEnd(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        if (tryNewPoint)
        {
            PreventPileUpActivity newActivity = new PreventPileUpActivity(pointToUse);
            list.Add(newActivity, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);
        }
    }
}
