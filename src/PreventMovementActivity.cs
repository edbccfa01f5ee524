/*
 * While this activity is in the list, MoveActivity keeps the agent where it is without moving it.
 * The duration is used as the start delay, and the first update returns true.
 */
using UnityEngine;

public class PreventMovementActivity : Activity<AgentGameEntity>
{
    private float effectDuration;

    public PreventMovementActivity(float duration)
    {
        effectDuration = duration;
    }

    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = 0f;
        startDelay = effectDuration;
    }

    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        return true;
    }
}
