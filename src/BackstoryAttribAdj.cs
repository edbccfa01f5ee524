/*
 * Backstory option that a player can take during any phase it has been associated with, with no
 * limit on how often an agent takes it. Removing it from an agent also resets that agent's four
 * base attribute values to 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class BackstoryAttribAdj : BackstoryOption
{

    private string name { get; set; }

    private string desc { get; set; }

    public int id { get; set; }

    public BackstoryAttribAdj(string name, string desc, int id, int cost)
    {
        this.name = name;
        this.desc = desc;
        this.cost = cost;
        this.id = id;
    }

    public void AssociatePhase(BackstoryPhase phase)
    {
        phases.Add(phase);
    }

    /// <summary>
    /// Ignores the agent and checks only the phase, so unlike a flaw this option stays available
    /// after an agent has already taken it.
    /// </summary>
    public override bool IsAvailable(BackstoryPhase phase, AgentGameModel deadnaut)
    {
        return IsAvailable(phase);
    }

    public override bool IsAvailable(BackstoryPhase phase)
    {
        return phases.Contains(phase);
    }

    public override string GetDescription()
    {
        return name + ": " + desc;
    }

    /// <summary>
    /// Makes sure the phase has a list and records this option in it, so
    /// RemoveBackstoryOption can find it later.
    /// </summary>
    public override void ApplyBackstoryOption(BackstoryPhase phase, AgentGameModel deadnaut)
    {
        if (!deadnaut.BackstoryOptions.ContainsKey(phase))
        {
            deadnaut.BackstoryOptions.Add(phase, new List<BackstoryOption>());
        }
        deadnaut.BackstoryOptions[phase].Add(this);
    }
    public override void RemoveBackstoryOption(BackstoryPhase phase, AgentGameModel deadnaut)
    {
        // Does nothing unless the option is recorded for that phase; List.Remove drops only the
        // first match, so if it was applied twice one entry remains.
        if (deadnaut.BackstoryOptions.ContainsKey(phase) && deadnaut.BackstoryOptions[phase].Contains(this))
        {
            deadnaut.BackstoryOptions[phase].Remove(this);
            //Reset attribute allocations
            deadnaut.VAWGBase[AgentTemplate.Attributes.VIGOR] = 1;
            deadnaut.VAWGBase[AgentTemplate.Attributes.ACUITY] = 1;
            deadnaut.VAWGBase[AgentTemplate.Attributes.WITS] = 1;
            deadnaut.VAWGBase[AgentTemplate.Attributes.GRIT] = 1;
        }
    }
    public override string ToString()
    {
        return name;
    }

}
