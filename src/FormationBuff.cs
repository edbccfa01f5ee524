/// <summary>
/// A timed marker buff whose apply and remove hooks always succeed without changing the agent.
/// </summary>
public class FormationBuff : BuffData
{
    public FormationBuff(AgentGameModel agent, string description, int magnitude, float duration)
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
