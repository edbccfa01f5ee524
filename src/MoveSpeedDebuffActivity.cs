/*
 * Holds a speed multiplier that MoveActivity applies to an agent's MovementSpeed while this
 * activity is in the list, so 0.5 halves it. The duration becomes the start delay, and the first
 * update returns true.
 */
using UnityEngine;

public class MoveSpeedDebuffActivity : Activity<AgentGameEntity>
{
    private readonly float debuffDuration;
    public readonly float SpeedReduction = 1f;

    public MoveSpeedDebuffActivity(float duration, float speedModifier)
    {
        SpeedReduction = speedModifier;
        debuffDuration = duration;
    }

    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = 0f;
        startDelay = debuffDuration;
    }

    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        return true;
    }
}
