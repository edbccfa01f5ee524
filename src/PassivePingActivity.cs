/*
 * Every update asks the agent's Deadnaut interface object to do a passive ping and returns false.
 * The delay is 2, and a random start delay of 0 to 1 spreads agents apart.
 */
using UnityEngine;

public class PassivePingActivity : Activity<AgentGameEntity>
{
    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = 2f;
        startDelay = Random.Range(0f, 1f);
    }

    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        activityTarget.GetUserInterfaceObject<DeadnautAgentUserInterfaceObject>().DoPassivePing();
        return false;
    }
}
