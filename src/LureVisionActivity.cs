/*
 * Each update marks a temporary visibility point at the target agent's grid cell. It also plays a
 * brief pulse between the agent and every enemy within 1.1 grid increments, with both pulse values
 * set by the lure bonus. It returns true without touching the location once the agent is gone or
 * dead, or when no location is loaded.
 */
using UnityEngine;

public class LureVisionActivity : Activity<AgentGameEntity>
{
    private float lureBonus;

    public LureVisionActivity(int bonus)
    {
        // Scales the integer bonus to 0..1 by float division: 30 gives 0.4, 75 or more gives 1,
        // and zero or a negative bonus gives 0.
        lureBonus = Mathf.Clamp01(bonus / 75f);
    }

    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = 0.1f;
        startDelay = 0.1f;
    }

    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        if (MonoBehaviourBase.IsNullOrDestroyed(activityTarget) || activityTarget.IsDead)
        {
            return true;
        }

        if (!LocationGameEntity.IsLocationLoaded)
        {
            return true;
        }

        var location = LocationGameEntity.CurrentLocation;
        var locationInterface = location.GetUserInterfaceObject<LocationUserInterfaceObject>();
        var modelPosition = location.WorldToModelPosition(activityTarget.transform.position);
        locationInterface.AddTemporaryVisibilityPoint(modelPosition, LocationGameEntity.GetWorldGridIncrement(), 0.105f, false);

        foreach (EnemyAgentGameEntity enemy in EntityManager.GetEntitiesOfType(typeof(EnemyAgentGameEntity)))
        {
            if (Vector3.Distance(activityTarget.transform.position, enemy.transform.position) > LocationGameEntity.GetWorldGridIncrement() * 1.1f)
            {
                continue;
            }

            // With lureBonus 0.4 the values are Lerp(0.25, 0.75) = 0.45 and Lerp(0.9, 0.25) =
            // 0.64, so a higher bonus raises the first value and lowers the second.
            locationInterface.PlayAgentBriefPulse(activityTarget, enemy, Mathf.Lerp(0.25f, 0.75f, lureBonus), Mathf.Lerp(0.9f, 0.25f, lureBonus), false);
        }

        return false;
    }
}
