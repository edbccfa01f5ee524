/*
 * Non-blocking activity with a start delay of 2 whose first update returns true. It does no work
 * itself, so only its presence in the activity list can matter.
 */
using UnityEngine;

public class PreventLeapAtEnemyActivity : Activity<AgentGameEntity>
{
    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = 0f;
        startDelay = 2f;
    }

    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        return true;
    }
}
