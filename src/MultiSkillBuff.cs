/*
 * Scales every skill bonus on an agent while active. Applying it passes each skill in the agent's
 * SkillBonuses to ApplyRelationshipSkillBonusOrCurse, and removing it clears each skill's
 * relationship-event buff by label.
 */
using System.Collections.Generic;
using System.Linq;

public class MultiSkillBuff : BuffData
{
    public HashSet<DeadnautAgentGameEntity> othersInGrp;

    public MultiSkillBuff(AgentGameModel agent, string description, int magnitude, float duration,
        HashSet<DeadnautAgentGameEntity> otherDNs)
    {
        Agent = agent;
        Description = description;
        Magnitude = magnitude;
        Milliseconds = duration;
        this.othersInGrp = otherDNs;

        
    }

    public override bool OnApply()
    {
        // Refuses, changing nothing, while the agent already carries a MultiSkillBuff.
        if (Agent.Buffs.Any(b => b is MultiSkillBuff))
        {
            return false;
        }


        foreach (var ds in Agent.SkillBonuses)
        {
            
            // The factor is 1 plus 0.25 per magnitude: magnitude 2 gives 1.5, and -2 gives 0.5.
            Agent.ApplyRelationshipSkillBonusOrCurse(ds.Key, (1+(Magnitude*0.25f)));
        }

        return true;
    }

    public override bool OnRemove(bool force = false)
    {
        foreach (var ds in Agent.SkillBonuses)
        {
           
            Agent.RemoveSkillBuffFromRelEvent(ds.Key.label);
        }

        return true;
    }
}
