using System.Collections.Generic;
using System.Linq;

public class RelationshipBuff : BuffData
{
    
    HashSet<DeadnautAgentGameEntity> OtherDNs;
    bool fromFlaw;

    public RelationshipBuff(AgentGameModel agent, string description, int magnitude, float duration,
        IEnumerable<DeadnautAgentGameEntity> otherDNs, bool fromFlaw)
    {
        Agent = agent;
        Description = description;
        Magnitude = magnitude;
        Milliseconds = duration;
        // Copied into a set so that duplicate agents in the input get the modifier only once.
        OtherDNs = GeneralUtilities.ToHashSet(otherDNs);
        this.fromFlaw = fromFlaw;
    }

    public bool IsFromFlawEvent()
    {
        return fromFlaw;
    }

    public override bool OnApply()
    {
        foreach (var otherDN
                 in OtherDNs.Select(o=>o.GetGameModel<AgentGameModel>()))
        {
            // Adds Magnitude once for each other agent in the group; an empty group changes
            // nothing.
            Agent.AddRelationshipTempMod(otherDN,Magnitude, false);
        }

        return true;
    }

    public override bool OnRemove(bool force = false)
    {
        
        // Clears every temporary relationship change on the agent, including ones from other
        // buffs.
        Agent.RelationshipTempChange.Clear();
        return true;
    }
}
