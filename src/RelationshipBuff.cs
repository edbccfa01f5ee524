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
        
        // Takes back the Magnitude this buff added for each other agent in the group, leaving
        // changes from other buffs in place. ResetFlawMods may already have cleared the change, so
        // the take-back stops at 0 instead of turning the buff's effect round.
        foreach (var otherDN
                 in OtherDNs.Select(o=>o.GetGameModel<AgentGameModel>()))
        {
            int current;
            if (Agent.RelationshipTempChange.TryGetValue(otherDN, out current))
                Agent.RelationshipTempChange[otherDN] = Magnitude < 0
                    ? System.Math.Min(0, current - Magnitude)
                    : System.Math.Max(0, current - Magnitude);
        }
        return true;
    }
}
