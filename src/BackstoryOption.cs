/*
 * Defines the options a character's backstory can hold and the data they refer to. BackstoryOption
 * carries a cost and the set of phases it is offered in. BackstoryRelMod,
 * BackstorySituationAdjustment and BackstoryTrainer override availability, description, and adding
 * or removing themselves in an agent's BackstoryOptions dictionary, which maps each phase to its
 * list of chosen options. BackstoryPhase holds the age window and year step that generation walks
 * through. BackstorySkill holds per-attribute VAWG bonuses that trainers reference through their
 * skill sets for matching.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using UnityEngine;

public class BackstoryOption
{
    /// <summary>
    /// The sign matters: GenerateToString shows a negative cost with a plus sign, and the rel mod
    /// description uses a negative cost to pick its wording.
    /// </summary>
    protected int cost;

    /// <summary>
    /// Filled by each subclass's association method; the phase-only IsAvailable overrides are plain
    /// membership tests on it.
    /// </summary>
    protected HashSet<BackstoryPhase> phases = new HashSet<BackstoryPhase>();

    /// <summary>
    /// The base overloads return false, so an option type that does not override them is never
    /// offered for any phase.
    /// </summary>
    public virtual bool IsAvailable(BackstoryPhase phase, AgentGameModel deadnaut)
    {
        return false;
    }

    public virtual bool IsAvailable(BackstoryPhase phase)
    {
        return false;
    }

    public int GetCost()
    {
        return cost;
    }


    public virtual string GetDescription()
    {
        return "";
    }

    public virtual void ApplyBackstoryOption(BackstoryPhase phase, AgentGameModel deadnaut)
    {

    }

    public virtual void RemoveBackstoryOption(BackstoryPhase phase, AgentGameModel deadnaut)
    {

    }

    
    /// <summary>
    /// One buffer is shared by every option and cleared at the start of each call.
    /// </summary>
    static StringBuilder nameBuilder = new StringBuilder();
    public string GenerateToString(string name)
    {
        nameBuilder.Length = 0;
        // The sign is inverted for display: cost −2 on a trainer named X gives "+2 | X | Career",
        // cost 3 on a rel mod gives "-3 | X", and cost 0 gives "-0".
        nameBuilder.Append(cost < 0 ? "+" : "-");
        nameBuilder.Append(Mathf.Abs(cost));
        nameBuilder.Append(" | ");
        nameBuilder.Append(name);

        if (this is BackstoryTrainer)
            nameBuilder.Append(" | Career");
        else if (this is BackstoryFlaw)
            nameBuilder.Append(" | Flaw");

        return nameBuilder.ToString();
    }
}

/// <summary>
/// Generation treats minAge as inclusive and maxAge as exclusive, adds yearsAdded to the age after
/// a pick, and lets a positive cost end generation at random. The description code sorts and dates
/// phases by maxAge.
/// </summary>
public class BackstoryPhase
{
    public int phaseId { get; set; }
    public string name { get; set; }
    public string desc { get; set; }
    public int cost { get; set; }
    public int minAge { get; set; }
    public int maxAge { get; set; }
    public int yearsAdded { get; set; }
}


public class BackstoryRelMod : BackstoryOption
{


    private string name { get; set; }
    public string Name
    {
        get { return name; }
    }
    private string desc { get; set; }
    public int id { get; set; }

    public BackstoryRelMod(string name, string desc, int id, int cost)
    {
        this.name = name; this.desc = desc; this.cost = cost; this.id = id;
    }

    public void AssociatePhase(BackstoryPhase phase)
    {
        phases.Add(phase);
    }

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
        return Name + ": " + desc;
    }

    public override void ApplyBackstoryOption(BackstoryPhase phase, AgentGameModel deadnaut)
    {

    }

    /// <summary>
    /// Removes the option only if it is listed for that phase; the phase's list stays in the
    /// dictionary even when emptied.
    /// </summary>
    public override void RemoveBackstoryOption(BackstoryPhase phase, AgentGameModel deadnaut)
    {
        if (deadnaut.BackstoryOptions.ContainsKey(phase))
        {
            if (deadnaut.BackstoryOptions[phase].Contains(this))
            {
                deadnaut.BackstoryOptions[phase].Remove(this);
            }
        }
    }

    public override string ToString()
    {
        return GenerateToString(name);
    }
}



public class BackstorySituationAdjustment : BackstoryOption
{


    private string name { get; set; }
    private string desc { get; set; }
    public int id { get; set; }

    public BackstorySituationAdjustment(string name, string desc, int id, int cost)
    {
        this.name = name; this.desc = desc; this.cost = cost; this.id = id;
    }

    public void AssociatePhase(BackstoryPhase phase)
    {
        phases.Add(phase);
    }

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
    /// Makes sure the phase key exists and adds the adjustment to its list.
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
        if (deadnaut.BackstoryOptions.ContainsKey(phase))
        {
            if (deadnaut.BackstoryOptions[phase].Contains(this))
            {
                deadnaut.BackstoryOptions[phase].Remove(this);
                // The keys are copied with ToList first so the dictionary is not changed while its
                // own key collection is being enumerated. Every factor is reset to −1, which the
                // stability description reads as LOW.
                foreach (AgentManager.SituationFactors key in deadnaut.SituationPreference.Keys.ToList<AgentManager.SituationFactors>())
                {
                    deadnaut.SituationPreference[key] = -1;
                }
            }
        }
    }

    public override string ToString()
    {
        return name;
    }
}

public class BackstorySkill
{
    public int skillId { get; set; }
    public string name { get; set; }
    public string desc { get; set; }
    public string boostDesc { get; set; }
    public string reduceDesc { get; set; }
    public Skills label { get; set; }

    /// <summary>
    /// Starts with all four attributes at 0, so a skill that sets none still has an entry for each.
    /// </summary>
    public Dictionary<AgentTemplate.Attributes, int> VAWGBonuses = new Dictionary<AgentTemplate.Attributes, int>()
        {
            { AgentTemplate.Attributes.VIGOR, 0 },
            { AgentTemplate.Attributes.ACUITY, 0 },
            { AgentTemplate.Attributes.WITS, 0 },
            { AgentTemplate.Attributes.GRIT, 0 }
        };


    public Dictionary<ArtifactTemplateManager.AttachmentTypes, int> attachmentBias = new Dictionary<ArtifactTemplateManager.AttachmentTypes, int>();

    public HashSet<ActionManager.ACTIONS> ActionBoosts = new HashSet<ActionManager.ACTIONS>();
}

public class BackstoryTrainer : BackstoryOption
{

    public int trainerId { get; set; }
    public string name { get; set; }
    public string desc { get; set; }

    private HashSet<int> availableToAgentIds = new HashSet<int>();

    private HashSet<BackstorySkill> _skills = new HashSet<BackstorySkill>();
    public HashSet<BackstorySkill> Skills
    {
        get
        {
            return _skills;
        }
    }

    /// <summary>
    /// The description helpers read skill names from these keys, while the VAWG ordering uses the
    /// Skills set; AssociateSkill keeps the two in step.
    /// </summary>
    public Dictionary<BackstorySkill, int> SkillBonuses = new Dictionary<BackstorySkill, int>();

    public BackstoryTrainer(string name, string desc, int trainerId, int cost)
    {
        this.name = name; this.desc = desc; this.trainerId = trainerId; this.cost = cost;
    }

    public void AssociateToPhase(BackstoryPhase phase)
    {
        phases.Add(phase);
    }

    /// <summary>
    /// Re-associating a skill leaves the set unchanged but overwrites its bonus, so the last bonus
    /// given wins.
    /// </summary>
    public void AssociateSkill(BackstorySkill skill, int bonus)
    {
        _skills.Add(skill);
        SkillBonuses[skill] = bonus;
    }

    public void AssociateToAgentID(int id)
    {
        availableToAgentIds.Add(id);
    }

    public override string GetDescription()
    {
        return name + ". Skills: " + Skills.Select(s => s.name).JoinAsString(",", true);
    }

    /// <summary>
    /// The trainer is offered only for an associated phase, and only when it is not already in the
    /// agent's list for that phase. This keeps GenerateBackstory from picking it twice for one
    /// phase.
    /// </summary>
    public override bool IsAvailable(BackstoryPhase phase, AgentGameModel deadnaut)
    {
        if (IsAvailable(phase))
        {
            if (!deadnaut.BackstoryOptions.ContainsKey(phase))
            {
                return true;
            }
            else if (!deadnaut.BackstoryOptions[phase].Contains(this))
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

    /// <summary>
    /// Creates the phase's list on first use, then appends this trainer to it.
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
        if (deadnaut.BackstoryOptions.ContainsKey(phase))
        {
            if (deadnaut.BackstoryOptions[phase].Contains(this))
            {
                deadnaut.BackstoryOptions[phase].Remove(this);
            }
        }

    }

    public override string ToString()
    {
        return GenerateToString(name);
    }
}
