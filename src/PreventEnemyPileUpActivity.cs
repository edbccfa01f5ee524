/*
 * Separates enemies that stand on one spot. While the agent is still and its current target is
 * valid, any other still enemy within 0.1 units makes it pick a free spot on a small ring around
 * the target. It then starts a straight shift move to that spot.
 */
using System.Linq;
using UnityEngine;

public class PreventEnemyPileUpActivity : Activity<AgentGameEntity>
{
    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = 0.1f;
        startDelay = 0f;
    }

    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        if (activityTarget.IsMoving)
        {
            return false;
        }

        var attacker = activityTarget as Combat.ICombatAttacker;
        Combat.ICombatTarget target;
        if (attacker.GetCurrentTarget(out target) && target.IsValidTarget &&
            EntityManager.GetUncastEntitiesOfType<EnemyAgentGameEntity>().Any(x =>
                x != null &&
                (x as AgentGameEntity) != null &&
                x != activityTarget &&
                Vector3.Distance(x.transform.position, activityTarget.transform.position) <= 0.1f &&
                !(x as AgentGameEntity).IsMoving))
        {
            var position = Vector3.zero;
            if (GetClosestMeleeCombatPositionsAroundTarget(attacker, target, out position))
            {
                // Shift mode with a raw final position: no pathfinding, straight to the spot.
                var moveActivity = new MoveActivity(position, true, 1f, true);
                list.Add(moveActivity, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 0);
            }
        }

        return false;
    }

    private bool GetClosestMeleeCombatPositionsAroundTarget(Combat.ICombatAttacker attacker, Combat.ICombatTarget target, out Vector3 position)
    {
        position = Vector3.zero;
        using (var list = PooledList<Vector3>.GetFreeCollection(32))
        {
            // Twelve candidates, one every 30 degrees from 30 to 360, each 0.125 units from the
            // target at the target's height; blocked ones are skipped.
            for (var angle = 1; angle <= 360 / 30; angle++)
            {
                var currentAngle = angle * 30f;
                var direction = target.Position;
                // The direction is the target's position vector rotated about the vertical axis. A
                // zero vector is replaced so that normalising still gives a direction.
                if (direction == Vector3.zero)
                {
                    direction = new Vector3(0.001f, 0f, 0.001f);
                }

                var position1 = (Quaternion.AngleAxis(currentAngle, Vector3.up) * direction).normalized;
                position1 = target.Position + position1 * 0.125f; // offset from center of target
                position1.y = target.Position.y;
                if (!LocationGameEntity.CurrentLocation.IsPositionBlocked(position1))
                {
                    list.Add(position1);
                }

                Debug.DrawLine(target.Position, position1, Color.magenta, 30);
            }

            // Drops candidates within 0.1 of any still enemy within 1 unit of the target, other
            // than the attacker and the target, and stops early once no candidate is left.
            foreach (EnemyAgentGameEntity enteredEnemy in EntityManager.GetUncastEntitiesOfType<EnemyAgentGameEntity>())
            {
                if (list.Count == 0)
                {
                    return false;
                }

                if (enteredEnemy == (object)attacker || enteredEnemy == (object)target || enteredEnemy.IsMoving || Vector3.Distance(target.Position, enteredEnemy.transform.position) > 1f)
                {
                    continue;
                }

                for (var index = list.Count - 1; index >= 0; index--)
                {
                    if (Vector3.Distance(list[index], enteredEnemy.transform.position) <= 0.1f)
                    {
                        list.RemoveAt(index);
                    }
                }
            }

            if (list.Count == 0)
            {
                return false;
            }

            if ((attacker as GameEntity) == null)
            {
                return false;
            }

            // Picks the free candidate nearest the attacker. The pooled list goes back to the pool
            // on every return through the using block.
            position = list.OrderBy(x => Vector3.Distance(x, attacker.Position)).First();
            return true;
        }
    }
}
