/*
 * Makes an agent cycle through a few patrol points chosen once in OnStart. OnUpdate issues a slow
 * MoveActivity to the next point, waits for any move to finish and then rests for 4.5 to 7.5. It
 * pauses while investigating a door and cancels its own move while attacking or closing on an
 * enemy.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PatrolActivity : Activity<AgentGameEntity>
{
    private const int patrolPointLimit = 3;
    private PartitionGameEntity partitionToPatrol;
    private int patrolPositionsIndex;
    private bool wasMoving;
    private MoveActivity patrolMoveActivity;
    private bool isGhost;
    private List<Vector3> patrolPositions = new List<Vector3>(8);
    /// <summary>
    /// No new patrol move is issued before this time; -1 lets the first move start at once.
    /// </summary>
    private float patrolCooldown = -1f;

    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = 0.2f;
        startDelay = 1f;
    }

    public override void OnStart(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        var location = LocationGameEntity.CurrentLocation;
        var capabilities = list.GetPerformingActivity<EnemyCapabilitiesActivity>(-1);
        // Agents that ignore collision patrol up to three random accessible partitions, other than
        // the starting one, that have more than one available cell. They get one random non-empty
        // cell in each, and no return point is added.
        if (capabilities != null && capabilities[EnemyCapabilitiesActivity.EnemyCapabilities.IgnoresCollision])
        {
            isGhost = true;
            var partitions = location.Partitions.Values
                .Where(x => x != location.StartingPartition && x.IsAccessible && location.GetAvailableCellsInPartition(x, false).Count() > 1)
                .Shuffle()
                .Take(patrolPointLimit);
            var points = new List<Point>();
            partitions.ForEach(x => points.Add(NumericUtilities.Random(location.GetAvailableCellsInPartition(x, false).Where(p => p != Point.Empty))));
            patrolPositions.AddRange(points.Select(x => location.ModelToWorldPosition(x)));
            return;
        }

        if (partitionToPatrol == null)
        {
            partitionToPatrol = location.GetPartitionForWorldPosition(activityTarget.transform.position);
        }

        // Points are only chosen when the list is empty, so a restart keeps the existing route.
        if (patrolPositions.Count == 0)
        {
            var availableCells = new HashSet<Point>(location.GetAvailableCellsInPartition(partitionToPatrol, false));
            availableCells.Remove(activityTarget.ModelPosition);
            // Takes up to three free cells besides the agent's own.
            for (var index = 0; index < patrolPointLimit && availableCells.Count > 0; index++)
            {
                var cell = NumericUtilities.Random<Point>(availableCells);
                patrolPositions.Add(location.ModelToWorldPosition(cell));
                availableCells.Remove(cell);
            }

            // Ends the loop at the agent's starting position; with two free cells the route is
            // cell, cell, start.
            patrolPositions.Add(activityTarget.transform.position);
        }
    }

    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        if (list.IsPerformingActivity<AttackActivity>(-1) || list.IsPerformingActivity<CloseOnEnemyActivity>(-1))
        {
            StopPatrolling(list);
            return false;
        }

        var reactToEnemies = list.GetPerformingActivity<ReactToEnemiesActivity>(-1);
        if (reactToEnemies != null && reactToEnemies.CurrentAttackActivity != null)
        {
            StopPatrolling(list);
            return false;
        }

        var investigateDoor = list.GetPerformingActivity<InvestigateDoorActivity>(-1);
        if (investigateDoor != null && investigateDoor.IsInvestigatingDoor)
        {
            return false;
        }

        // Any MoveActivity counts, not only one issued here, so other moves also hold patrolling
        // back and start the rest period when they end.
        if (list.IsPerformingActivity<MoveActivity>(-1))
        {
            wasMoving = true;
            return false;
        }

        if (wasMoving)
        {
            wasMoving = false;
            patrolCooldown = time + Random.Range(4.5f, 7.5f);
            return false;
        }

        if (time >= patrolCooldown && patrolPositions.Count > 0)
        {
            // Wraps the index, so the route repeats from its first point.
            if (patrolPositionsIndex >= patrolPositions.Count)
            {
                patrolPositionsIndex = 0;
            }

            // The 0.45 modifier scales MoveActivity's speed before its cap, making patrol moves
            // slower.
            var moveActivity = new MoveActivity(patrolPositions[patrolPositionsIndex], false, 0.45f, false);
            list.Add(moveActivity, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, -1);
            patrolMoveActivity = moveActivity;
            patrolPositionsIndex++;
        }

        return false;
    }

    private void StopPatrolling(ActivityList<AgentGameEntity> list)
    {
        // Only the move issued here is removed; other moves are left running.
        if (patrolMoveActivity != null)
        {
            list.Remove(patrolMoveActivity);
            patrolMoveActivity = null;
        }
    }
}
