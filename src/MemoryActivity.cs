/*
 * Keeps a short memory for an agent. While a MoveActivity is running, it records doors whose grid
 * cell the agent stands on. Each update it also drops an intended combat target that is no longer
 * valid, and unless the agent is dragging it resets the attack reaction rule to ShootFirst.
 */
using System.Collections.Generic;
using UnityEngine;

public class MemoryActivity : Activity<AgentGameEntity>
{
    private const int doorMemoryLimit = 2;
    /// <summary>
    /// Last door recorded, so a door is queued once per visit rather than on every tick the agent
    /// stays in its cell. A door passed again after a different one is recorded again.
    /// </summary>
    private DoorGameEntity lastDoor;
    public Combat.ICombatTarget IntendedCombatTarget;
    private Queue<DoorGameEntity> lastPassedDoors = new Queue<DoorGameEntity>();

    public DoorGameEntity[] GetPassedDoors()
    {
        // Returns a copy in queue order, oldest door first.
        return lastPassedDoors.ToArray();
    }

    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = 0.05f;
        startDelay = 0f;
    }

    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        if (list.IsPerformingActivity<MoveActivity>(-1))
        {
            var agentPosition = LocationGameEntity.CurrentLocation.WorldToModelPosition(activityTarget.transform.position);
            foreach (DoorGameEntity door in EntityManager.GetEntitiesOfType(typeof(DoorGameEntity)))
            {
                var doorPosition = LocationGameEntity.CurrentLocation.WorldToModelPosition(door.transform.position);
                if (agentPosition == doorPosition && door != lastDoor)
                {
                    // Caps the queue at doorMemoryLimit: with two doors stored, the oldest is
                    // dropped before the new one is added. Only the first matching door is taken
                    // each update.
                    if (lastPassedDoors.Count == doorMemoryLimit)
                    {
                        lastPassedDoors.Dequeue();
                    }

                    lastPassedDoors.Enqueue(door);
                    lastDoor = door;
                    break;
                }
            }
        }

        if (IntendedCombatTarget != null && !IntendedCombatTarget.IsValidTarget)
        {
            IntendedCombatTarget = null;
        }

        if (!list.IsPerformingActivity<DragTargetActivity>(-1))
        {
            (activityTarget as Combat.ICombatAttacker).CurrentAttackReactionRule = Combat.AttackerReactionRules.ShootFirst;
        }

        return false;
    }
}
