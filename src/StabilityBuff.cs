/*
 * Shifts an agent's SituationModifier by a fixed amount while active and subtracts the same amount
 * on removal.
 */
using System.Linq;

public class StabilityBuff : BuffData
{
    private float mod;

    public StabilityBuff(AgentGameModel agent, string description, int magnitude, float duration,
        float stabilityMod, bool onlyOne)
    {
        Agent = agent;
        Description = description;
        Magnitude = magnitude;
        Milliseconds = duration;

        mod = stabilityMod;
    }

    public override bool OnApply()
    {
        // Only one StabilityBuff is allowed at a time; a second is refused before it touches the
        // modifier.
        if (Agent.Buffs.Any(b => b is StabilityBuff))
        {
            return false;
        }

        Agent.SituationModifier += mod;
        return true;
    }

    public override bool OnRemove(bool force = false)
    {
        Agent.SituationModifier -= mod;
        return true;
    }
}
