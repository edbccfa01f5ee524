/*
 * Backstory option for a flaw of a given FLAWS type, offered in the phases it is associated with.
 * It can be taken only once per agent: availability checks every phase the agent has recorded.
 * Apply and Remove keep the per-phase lists in the agent's BackstoryOptions.
 */
using System.Linq;

public class BackstoryFlaw : BackstoryOption
{
    /// <summary>
    /// Set from the constructor's id; stays 0 until then.
    /// </summary>
    public int flawId = 0;

    private string name { get; set; }

    public string Name { get { return name; } }

    private string desc { get; set; }

    public FLAWS flawType { get; set; }

    public BackstoryFlaw(string name, string desc, int id, FLAWS flawType, int cost)
    {
        this.name = name;
        this.desc = desc;
        this.flawId = id;
        this.flawType = flawType;
        this.cost = cost;
    }

    public void AssociatePhase(BackstoryPhase phase)
    {
        phases.Add(phase);
    }

    /// <summary>
    /// Requires both that the flaw belongs to the phase and that the agent holds it in no phase;
    /// the options from all phases are flattened, so taking it in one phase blocks it in all
    /// others.
    /// </summary>
    public override bool IsAvailable(BackstoryPhase phase, AgentGameModel deadnaut)
    {
        if (IsAvailable(phase))
        {
            if (!deadnaut.BackstoryOptions.SelectMany(phaseList => phaseList.Value).Contains(this))
            {
                return true;
            }
        }
        return false;
    }

    public override bool IsAvailable(BackstoryPhase phase)
    {
        return phases.Contains(phase);
    }

    public override string GetDescription()
    {
        return name + ": " + desc;
    }

    public override void ApplyBackstoryOption(BackstoryPhase phase, AgentGameModel deadnaut)
    {
        if (!deadnaut.BackstoryOptions.ContainsKey(phase))
        {
            deadnaut.BackstoryOptions.Add(phase, new System.Collections.Generic.List<BackstoryOption>());
        }
        deadnaut.BackstoryOptions[phase].Add(this);
    }
    /// <summary>
    /// Only removes the flaw from the given phase's list; the other phases are left as they are.
    /// </summary>
    public override void RemoveBackstoryOption(BackstoryPhase phase, AgentGameModel deadnaut)
    {
        if (deadnaut.BackstoryOptions.ContainsKey(phase) && deadnaut.BackstoryOptions[phase].Contains(this))
        {
            deadnaut.BackstoryOptions[phase].Remove(this);
        }
    }
    /// <summary>
    /// Formatting is delegated to the base class's GenerateToString with the flaw's name.
    /// </summary>
    public override string ToString()
    {
        return GenerateToString(name);
    }
}
