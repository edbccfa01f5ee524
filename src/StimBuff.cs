/*
 * Raises or lowers an agent's VAWG modifiers by a stored amount per attribute while active. When a
 * positive stim is removed without force, it queues a withdrawal StimBuff that lowers randomly
 * chosen attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class StimBuff : BuffData
{
    private Dictionary<AgentTemplate.Attributes, int> buffAmounts;
    private int stimPhase;
    private float withdrawalDuration;
   
    public StimBuff(AgentGameModel agent, string description, int magnitude, float duration, bool flushActionCache,
        Dictionary<AgentTemplate.Attributes,int> buffs, int phase, float withdrawalTimeLimit)
    {
        Agent = agent;
        Description = description;
        Magnitude = magnitude;
        Milliseconds = duration;
        buffAmounts = buffs;
        stimPhase = phase;
        withdrawalDuration = withdrawalTimeLimit;
    }

    public override bool OnApply()
    {
        foreach (var kvp in buffAmounts)
        {
            // Each modifier is clamped to the range -5 to 5, so a modifier of 4 given +3 becomes
            // 5.
            Agent.VAWGmods[kvp.Key] = Mathf.Clamp(Agent.VAWGmods[kvp.Key] + kvp.Value, -5, 5);
        }
        return true;
    }

    public override bool OnRemove(bool force = false)
    {
        foreach (var kvp in buffAmounts)
        {
            Agent.VAWGmods[kvp.Key] = Mathf.Clamp(Agent.VAWGmods[kvp.Key] - kvp.Value, -5, 5);
        }

        // force skips withdrawal. Withdrawal buffs have magnitude -1, so removing one never starts
        // another.
        if (!force && Magnitude > 0)
        {
            //Add a temporary withdrawal buff
            Dictionary<AgentTemplate.Attributes, int> withdrawalStims =
                new Dictionary<AgentTemplate.Attributes, int>();
            // Makes one draw per stim phase among base attributes above 1. Draws can repeat, so
            // phase 3 may lower fewer than three attributes, each by 1.
            for (int i = 0; i < stimPhase; i++)
            {
                var options = Agent.VAWGBase.Where(kvp => kvp.Value > 1).Select(kvp => kvp.Key);
                if (options.Any())
                {
                    withdrawalStims[NumericUtilities.Random(options)] = -1;
                }
            }

            string desc = "Withdrawal: " + StringUtilities.JoinAsString(
                withdrawalStims.Keys.Select(k => k.ToString().ToLower()), ",", true);
            // Passes a withdrawal time limit of 0 because this buff never creates a withdrawal of
            // its own.
            StimBuff withdrawalBuff = new StimBuff(Agent, desc, -1, withdrawalDuration, true, withdrawalStims, stimPhase,
                0);
            Agent.TryApplyBuff(withdrawalBuff);

        }
        
        return true;
    }
}
