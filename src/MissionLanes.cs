/// <summary>
/// Named lanes of an agent's ActivityList during a mission. Agent lists have three lanes: the
/// current activity in 0, effects and cool-downs in 1, and queued player orders in 2 (the lane
/// AgentOrderActivity clears when a new move order replaces a running one).
/// </summary>
public static class MissionLanes
{
    public const int Order = 2;
}
