/*
 * Moves an agent through a list of world points, one current target point at a time. OnStart
 * builds the list: a straight line for shift moves and collision-ignoring agents, otherwise a path
 * from the location. An unreachable destination falls back to the nearest reachable cell beside
 * it. OnUpdate steps toward the current point at a capped, debuffed speed, yields to drags, leaps,
 * movement locks and doors, stops short of blocked cells, and returns true on arrival. The pooled
 * point list belongs to this activity and is released in OnRemove, which OnEnd also calls.
 */
using System.Linq;
using UnityEngine;

public class MoveActivity : Activity<AgentGameEntity>
{
    private Vector3 destination;
    private bool hasOriginalDestination;
    private Vector3 originalDestination;
    private Vector3 movingPoint;
    /// <summary>
    /// Pooled list of points still to visit after movingPoint. Any list it replaces is disposed
    /// first so none is lost from the pool.
    /// </summary>
    private PooledList<Vector3> movingPoints;
    /// <summary>
    /// Set only when OnStart found at least one point; while false, OnUpdate returns true at once.
    /// </summary>
    private bool moving;
    private bool useRawPositionAsFinal;
    private bool isShift;
    /// <summary>
    /// Upper bound on MovementSpeed times speedModifier, applied before the critical slow effect.
    /// </summary>
    public const float MaximumSpeed = 0.5f;
    private float manualStartDelay;
    private bool ignoreCollision;
    private DoorGameEntity waitingForDoor;
    public float speedModifier = 1f;
    private float endPositionCheckTimer = -1f;

    public MoveActivity(Vector3 destinationPoint, bool useRawPositionAsFinalPosition = false, float moveSpeedModifier = 1f, bool shift = false)
    {
        destination = destinationPoint;
        useRawPositionAsFinal = useRawPositionAsFinalPosition;
        speedModifier = moveSpeedModifier;
        isShift = shift;
    }

    public void SetStartDelay(float delay)
    {
        // Only read by OnInitialisation, so it takes effect only if set before that runs.
        manualStartDelay = delay;
    }

    public void SetOriginalDestination(Vector3 position)
    {
        originalDestination = position;
        hasOriginalDestination = true;
    }

    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = true;
        delay = 0f;
        startDelay = manualStartDelay;
    }

    public override void OnStart(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        var agent = activityTarget;
        var anchorPosition = LocationGameEntity.CurrentLocation.EntityAnchor.transform.position;
        var targetPosition = activityTarget.transform.position;
        // Puts the agent at the height of the location's entity anchor; every later point copies
        // the agent's y, so movement stays on this plane.
        targetPosition.y = anchorPosition.y;
        activityTarget.transform.position = targetPosition;

        // Shift moves skip pathfinding and head straight for the destination with an empty list of
        // further points.
        if (isShift)
        {
            if (movingPoints != null)
            {
                movingPoints.Dispose();
                movingPoints = null;
            }

            movingPoints = PooledList<Vector3>.GetFreeCollection(32);
            movingPoint = new Vector3(destination.x, agent.transform.position.y, destination.z);
            moving = true;
            return;
        }

        var startPosition = agent.transform.position;
        var capabilities = list.GetPerformingActivity<EnemyCapabilitiesActivity>(-1);
        // Collision is ignored for ghost agents and for agents whose capabilities activity grants
        // IgnoresCollision. This flag also disables the door and blocking checks in OnUpdate.
        ignoreCollision = (capabilities != null && capabilities[EnemyCapabilitiesActivity.EnemyCapabilities.IgnoresCollision]) || activityTarget is GhostAgentGameEntity;
        var location = LocationGameEntity.CurrentLocation;

        if (ignoreCollision)
        {
            if (movingPoints != null)
            {
                movingPoints.Dispose();
                movingPoints = null;
            }

            movingPoints = PooledList<Vector3>.GetFreeCollection(32);
            // The destination is added and then taken straight off again, so the list ends up
            // empty and the agent flies directly to it.
            movingPoints.Add(destination);
            movingPoint = movingPoints[0];
            movingPoint.y = agent.transform.position.y;
            movingPoints.RemoveAt(0);
            moving = true;
            return;
        }

        var path = location.GetPathToWorldPositionFromPosition(startPosition, destination, false, false, false);
        // For a raw final position the exact destination is appended after the cell path, so this
        // path is never empty and the fallback below does not run.
        if (useRawPositionAsFinal)
        {
            if (path == null)
            {
                path = PooledList<Vector3>.GetFreeCollection(32);
            }

            path.Add(new Vector3(destination.x, agent.transform.position.y, destination.z));
        }

        // No route: find an accessible cell next to the destination's cell and path there instead.
        // The requested destination is kept as the original one.
        if (path == null || path.Count == 0)
        {
            var closestPoint = Point.Empty;
            if (path != null)
            {
                path.Dispose();
                path = null;
            }

            if (location.GetClosestAccessiblePointNextToPointFromPoint(location.WorldToModelPosition(startPosition), location.WorldToModelPosition(destination), out closestPoint))
            {
                path = location.GetPathToWorldPositionFromPosition(startPosition, location.ModelToWorldPosition(closestPoint), false, false, false);
            }

            originalDestination = destination;
            hasOriginalDestination = true;
            destination = location.ModelToWorldPosition(closestPoint);
        }

        // With no points at all, moving stays false and the first update returns true.
        if (path != null && path.Count > 0)
        {
            if (movingPoints != null)
            {
                movingPoints.Dispose();
                movingPoints = null;
            }

            movingPoints = path;
            // The first point is taken off the list as the current target; the rest are visited in
            // order.
            movingPoint = movingPoints[0];
            movingPoint.y = agent.transform.position.y;
            movingPoints.RemoveAt(0);
            moving = true;
        }

        endPositionCheckTimer = time + 0.1f;
    }

    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        if (!moving)
        {
            return true;
        }

        // Being dragged, dragging or leaping at an enemy returns true. A movement lock returns
        // false, so the move waits without progress.
        if (list.IsPerformingActivity<TargetOfDragActivity>(-1) || list.IsPerformingActivity<DragTargetActivity>(-1))
        {
            return true;
        }

        if (list.IsPerformingActivity<PreventMovementActivity>(-1))
        {
            return false;
        }

        if (list.IsPerformingActivity<LeapAtEnemyActivity>(-1))
        {
            return true;
        }

        // An enemy that started opening a door waits here until that door reports Open.
        if (waitingForDoor != null)
        {
            if (waitingForDoor.DoorState == DoorGameEntity.DoorStates.Open)
            {
                waitingForDoor = null;
            }
            else
            {
                return false;
            }
        }

        var agent = activityTarget;
        movingPoint.y = agent.transform.position.y;

        // Example: MovementSpeed 0.8 with a 0.5 debuff gives 0.4, and a patrol modifier of 0.45
        // brings it to 0.18, under the 0.5 cap. A critical slow magnitude then multiplies the
        // capped value.
        var movementSpeed = agent.MovementSpeed;
        var speedDebuff = list.GetPerformingActivity<MoveSpeedDebuffActivity>(-1);
        if (speedDebuff != null)
        {
            movementSpeed *= speedDebuff.SpeedReduction;
        }

        var location = LocationGameEntity.CurrentLocation;
        var currentCell = location.WorldToModelPosition(agent.transform.position);
        var speed = Mathf.Min(MaximumSpeed, movementSpeed * speedModifier);
        var slowEffect = list.GetPerformingActivity<CriticalEffectSlowActivity>(-1);
        if (slowEffect != null)
        {
            speed *= slowEffect.Magnitude;
        }

        // MoveTowards never overshoots and returns movingPoint exactly when it is within one step,
        // which makes the equality test below reliable.
        var newPosition = Vector3.MoveTowards(agent.transform.position, movingPoint, deltaTime * speed);
        newPosition.y = agent.transform.position.y;
        var newCell = location.WorldToModelPosition(newPosition);

        if (!ignoreCollision)
        {
            var direction = (newPosition - agent.transform.position).normalized;
            // Cell one grid increment ahead along this step's direction.
            var nextCell = location.WorldToModelPosition(agent.transform.position + direction * LocationGameEntity.GetWorldGridIncrement());

            if ((agent as EnemyAgentGameEntity) != null)
            {
                // Doors are looked for one and then 1.25 increments ahead, so an enemy that can
                // open doors starts opening before it reaches the door's cell.
                var furtherCell = location.WorldToModelPosition(agent.transform.position + direction * LocationGameEntity.GetWorldGridIncrement() * 1.25f);
                var capabilities = list.GetPerformingActivity<EnemyCapabilitiesActivity>(-1);
                if (capabilities != null && capabilities[EnemyCapabilitiesActivity.EnemyCapabilities.CanOpenDoors])
                {
                    var door = location.GetGameEntityAtPosition<DoorGameEntity>(nextCell, null);
                    if (door == null)
                    {
                        door = location.GetGameEntityAtPosition<DoorGameEntity>(furtherCell, null);
                    }

                    if (door != null)
                    {
                        var doorInterface = door.GetUserInterfaceObject<DoorUserInterfaceObject>();
                        // Only a closed door that is neither being hacked nor animating is
                        // switched, and then the move pauses. Otherwise the enemy carries on
                        // without waiting.
                        if (door.DoorState == DoorGameEntity.DoorStates.Closed && !door.IsBeingManuallyHacked && !doorInterface.IsAnimating)
                        {
                            waitingForDoor = door;
                            doorInterface.SwitchDoorState(false);
                            return false;
                        }
                    }
                }
            }

            // When this step crosses into a new cell and the cell ahead is blocked, the target
            // becomes the centre of the current cell and all remaining points are dropped. The
            // step computed above is still applied, and later updates pull the agent back to that
            // centre, where the move ends.
            if (newCell != currentCell && location.IsPointBlocked(nextCell))
            {
                movingPoint = location.ModelToWorldPosition(currentCell);
                movingPoint.y = agent.transform.position.y;
                destination = movingPoint;
                movingPoints.Clear();
            }
        }

        agent.transform.position = newPosition;

        // On reaching a point the next one is taken. After the last, a Deadnaut reports
        // DESTINATION_REACHED, the agent is snapped onto the point and the update returns true.
        if (agent.transform.position == movingPoint)
        {
            if (movingPoints.Count > 0)
            {
                movingPoint = movingPoints[0];
                movingPoint.y = agent.transform.position.y;
                movingPoints.RemoveAt(0);
            }
            else
            {
                var deadnaut = activityTarget as DeadnautAgentGameEntity;
                if (deadnaut != null)
                {
                    deadnaut.TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.DESTINATION_REACHED, deadnaut.OccupiedPartition);
                }

                agent.transform.position = movingPoint;
                moving = false;
                return true;
            }
        }

        return false;
    }

    public override void OnEnd(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        // Releases the point list and the Deadnaut's ad hoc group, then gives a Deadnaut a
        // PreventPileUpActivity for its final cell.
        OnRemove(list, activityTarget);
        if (activityTarget is DeadnautAgentGameEntity)
        {
            list.Add(new PreventPileUpActivity(activityTarget.ModelPosition), 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, -1);
        }
    }

    public override void OnRemove(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget)
    {
        // Also called from OnEnd, so the pooled list is returned on both paths.
        if (movingPoints != null)
        {
            movingPoints.Dispose();
            movingPoints = null;
        }

        var deadnaut = activityTarget as DeadnautAgentGameEntity;
        if (deadnaut != null)
        {
            deadnaut.ClearAdhocGroup();
        }
    }
}
