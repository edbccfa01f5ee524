/// <summary>
/// A timed marker buff holding agent, description, magnitude and duration, with hooks that always
/// succeed unchanged.
/// </summary>
public class TakingDamageBuff : BuffData
{

    public TakingDamageBuff(AgentGameModel agent, string description, int magnitude, float duration)
    {
        Agent = agent;
        Description = description;
        Magnitude = magnitude;
        Milliseconds = duration;
    }

    public override bool OnApply()
    {
        return true;
    }

    public override bool OnRemove(bool force = false)
    {
        return true;
    }
}
