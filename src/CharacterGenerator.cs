/*
 * Drives the point-buy creation or editing of one Deadnaut agent, held in DeadnautInProgress. The
 * agent's age picks the current backstory phase. Options chosen for a phase are stored in the
 * agent's BackstoryOptions under that phase. Ending a phase moves the age into the next phase,
 * while rewinding removes a phase's options and sets the age back. Every spending check recomputes
 * the remaining points from the attribute base values, the set situation preferences and the costs
 * of all chosen options, so nothing is cached between calls. Names are checked against the roster,
 * which also receives the finished agent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CharacterGenerator
{
    /// <summary>
    /// Registry that supplies the backstory phases and every kind of option template.
    /// </summary>
    private BackstoryManager backstoryTemplates;
    private RosterManager rosterManager;

    /// <summary>
    /// The agent being built or edited; every method reads and writes this one object.
    /// </summary>
    public DeadnautAgentGameModel DeadnautInProgress;

    /// <summary>
    /// Total budget that GetPointsRemaining subtracts all spending from.
    /// </summary>
    private int startPoints = 30;

    /// <summary>
    /// Points charged per unit of attribute base total above 4.
    /// </summary>
    public int VAWGPointCost = 2;
    /// <summary>
    /// Points charged per situation preference that is set, meaning its value is not -1.
    /// </summary>
    public int SituationPointCost = 1;


    /// <summary>
    /// Builds a new agent on the Deadnaut template and resets it with GenerateBlankSlate.
    /// </summary>
    public CharacterGenerator()
    {
        this.backstoryTemplates = Singleton<RootTemplateManager>.Instance.backstory;
        this.rosterManager = Singleton<RootTemplateManager>.Instance.rosterManager;

        //Make a new agent for this character.
        DeadnautAgentGameModel agentGameModel = new DeadnautAgentGameModel();
        agentGameModel.template = Singleton<RootTemplateManager>.Instance.agents.DeadnautTemplate;
        agentGameModel.GenerateBlankSlate();

        this.DeadnautInProgress = agentGameModel;
    }

    /// <summary>
    /// Edits the passed agent in place with no copy, so changes land on that object even if editing
    /// is abandoned.
    /// </summary>
    public CharacterGenerator(DeadnautAgentGameModel existingDeadnaut)
    {
        this.backstoryTemplates = Singleton<RootTemplateManager>.Instance.backstory;
        this.rosterManager = Singleton<RootTemplateManager>.Instance.rosterManager;

        this.DeadnautInProgress = existingDeadnaut;
    }


    /// <summary>
    /// Returns the first registered phase whose half-open range minAge &lt;= age &lt; maxAge holds.
    /// For example, age 5 matches a phase from 5 to 12 but not one from 0 to 5. Returns null when
    /// no range covers the age.
    /// </summary>
    public BackstoryPhase GetCurrentPhase()
    {

        int age = DeadnautInProgress.age;
        return
            backstoryTemplates.RegisteredPhases
                .Where(p => age >= p.minAge && age < p.maxAge)
                .FirstOrDefault();
    }

    /// <summary>
    /// Rebuilds the remaining budget on each call: (sum of attribute base values − 4) ×
    /// VAWGPointCost, plus SituationPointCost for each preference not equal to -1, plus the summed
    /// GetCost of every option in every phase, all taken from startPoints. For example, bases
    /// summing to 7, two set preferences and options costing 3 and -2 give 30 − 6 − 2 − 1 = 21.
    /// Negative-cost options therefore add points.
    /// </summary>
    public int GetPointsRemaining()
    {
        int VAWGSum =
            (DeadnautInProgress.VAWGBase.Values.Sum() - 4) * VAWGPointCost;
        int SituationSum =
            DeadnautInProgress.SituationPreference.Count(
                kvp => kvp.Value != -1) * SituationPointCost;

        int backstoryAdjustmentsSum =
            DeadnautInProgress.BackstoryOptions.SelectMany(boList => boList.Value.Select(bo => bo.GetCost()))
                .Sum();

        return startPoints - VAWGSum
               - SituationSum
               - backstoryAdjustmentsSum;

    }

    /// <summary>
    /// Returns an error message, or an empty string on success, in which case the trimmed name is
    /// stored.
    /// </summary>
    public string SetFirstName(string name)
    {
        // A null name throws here. A whitespace-only name becomes empty and is rejected below.
        name = name.Trim();
        if (name.Length == 0 || string.IsNullOrEmpty(name))
        {
            return "First name cannot be blank";
        }

        // Case-insensitive clash check against every other roster entry. The agent itself is
        // skipped by reference, so re-saving its own name passes.
        if (rosterManager.GetRoster().Any(dn => DeadnautInProgress != dn && dn.FirstName.ToLower() == name.ToLower()))
        {
            return "First name already taken";
        }

        DeadnautInProgress.FirstName = name;

        return "";
    }

    /// <summary>
    /// Same return contract as SetFirstName, with the uniqueness check but no blank check, so an
    /// all-whitespace name is stored as empty.
    /// </summary>
    public string SetSecondName(string name)
    {
        name = name.Trim();
        if (rosterManager.GetRoster().Any(dn => DeadnautInProgress != dn && dn.SecondName.ToLower() == name.ToLower()))
        {
            return "Second name already taken";
        }

        DeadnautInProgress.SecondName = name;
        return "";
    }

    /// <summary>
    /// Gate for EndCurrentPhase. The current phase must already have an entry in BackstoryOptions,
    /// even an empty one. Phases starting at age 0 or 5 then always pass. Any other phase needs an
    /// option whose exact type is BackstoryTrainer; subclasses do not count.
    /// </summary>
    public bool CanEndPhase()
    {
        if (!DeadnautInProgress.BackstoryOptions.TryGetValue(GetCurrentPhase(), out var options))
        {
            return false;
        }

        //Always let players proceed past birth.
        if (GetCurrentPhase().minAge == 0)
        {
            return true;
        }
        
        if (GetCurrentPhase().minAge == 5)
        {
            //Don't want to enforce a state transition here, let always let them happen.
            return true;
        }

        //Otherwise, make them pick at least one expertise for the preceding phase.
        return options.Count(p => p.GetType() == typeof(BackstoryTrainer)) > 0;
    }

    /// <summary>
    /// Adds the phase's yearsAdded to the age, which moves GetCurrentPhase on to the phase covering
    /// the new age. For example, age 12 in a phase that adds 6 years becomes 18. force skips
    /// CanEndPhase.
    /// </summary>
    public void EndCurrentPhase(bool force = false)
    {
        if (force || CanEndPhase())
        {
            DeadnautInProgress.age += GetCurrentPhase().yearsAdded;
        }
    }

    /// <summary>
    /// Return a list of options for the current phase that can
    /// currently be chosen by the player - ie. they're allowed during this phase
    /// and all requirements are met.
    /// Does not include points restriction.
    /// </summary>
    /// <returns></returns>
    List<BackstoryOption> GetAllOptionsForPhase(bool filterForDeadnaut = false)
    {
        // Collects templates from five registries in a fixed order: trainers, flaws, relationship
        // mods, attribute adjustments, then situation adjustments. The result keeps that grouping.
        // With filterForDeadnaut the agent-aware IsAvailable overload is used; otherwise only the
        // phase is checked.
        BackstoryPhase phase = GetCurrentPhase();
        List<BackstoryOption> availableOptions = new List<BackstoryOption>();
        foreach (var templateTrainer in backstoryTemplates.RegisteredTrainers)
        {
            bool isAvailable = false;
            if (filterForDeadnaut)
            {
                isAvailable = templateTrainer.IsAvailable(phase, DeadnautInProgress);
            }
            else
            {
                isAvailable = templateTrainer.IsAvailable(phase);
            }

            if (isAvailable)
            {
                availableOptions.Add(templateTrainer);
            }
        }

        foreach (var templateFlaw in backstoryTemplates.RegisteredFlaws)
        {
            bool isAvailable = false;
            if (filterForDeadnaut)
            {
                isAvailable = templateFlaw.IsAvailable(phase, DeadnautInProgress);
            }
            else
            {
                isAvailable = templateFlaw.IsAvailable(phase);
            }

            if (isAvailable)
            {
                availableOptions.Add(templateFlaw);
            }
        }

        foreach (var templateRelMod in backstoryTemplates.RegisteredRelationshipMods)
        {
            bool isAvailable = false;
            if (filterForDeadnaut)
            {
                isAvailable = templateRelMod.IsAvailable(phase, DeadnautInProgress);
            }
            else
            {
                isAvailable = templateRelMod.IsAvailable(phase);
            }

            if (isAvailable)
            {
                availableOptions.Add(templateRelMod);
            }
        }

        foreach (var templateAdjustment in backstoryTemplates.RegisteredAttribAdj)
        {
            bool isAvailable = false;
            if (filterForDeadnaut)
            {
                isAvailable = templateAdjustment.IsAvailable(phase, DeadnautInProgress);
            }
            else
            {
                isAvailable = templateAdjustment.IsAvailable(phase);
            }

            if (isAvailable)
            {
                availableOptions.Add(templateAdjustment);
            }
        }

        foreach (var templateAdjustment in backstoryTemplates.RegisteredSitPrefAdj)
        {
            bool isAvailable = false;
            if (filterForDeadnaut)
            {
                isAvailable = templateAdjustment.IsAvailable(phase, DeadnautInProgress);
            }
            else
            {
                isAvailable = templateAdjustment.IsAvailable(phase);
            }

            if (isAvailable)
            {
                availableOptions.Add(templateAdjustment);
            }
        }

        return availableOptions;
    }

    /// <summary>
    /// Return a list of options for the current phase that can
    /// currently be chosen by the player - ie. they're allowed during this phase
    /// and all requirements are met, and the player has points for
    /// </summary>
    /// <returns></returns>
    public List<BackstoryOption> GetAvailableOptions()
    {
        // Points are read once, so every option is compared against the same total.
        int pointsRemaining = GetPointsRemaining();
        return GetAllOptionsForPhase(true).Where(bo => bo.GetCost() <= pointsRemaining).ToList();
    }

    /// <summary>
    /// Return a list of options for the current phase that
    /// cannot currently be chosen by the player - ie. their requirements
    /// are not met, or the player lacks the points for them
    /// </summary>
    /// <returns></returns>
    public List<BackstoryOption> GetUnavailableOptions()
    {
        int pointsRemaining = GetPointsRemaining();
        // Starts from the phase-only list, then keeps the options that fail the agent-specific
        // check or cost more than the points left.
        return GetAllOptionsForPhase().Where(bo =>
            !bo.IsAvailable(GetCurrentPhase(), DeadnautInProgress)
            || (bo.GetCost() > pointsRemaining)).ToList();
    }


    /// <summary>
    /// Appends the option to the current phase's list, creating that list on first use. force skips
    /// the availability check. There is no points or duplicate check here.
    /// </summary>
    public void AddOptionToCurrentPhase(BackstoryOption option, bool force = false)
    {
        BackstoryPhase phase = this.GetCurrentPhase();

        if (!force && !option.IsAvailable(phase, DeadnautInProgress))
        {
            throw new System.Exception("Cannot add option, not available for this phase or Deadnaut. ");
        }

        if (!DeadnautInProgress.BackstoryOptions.ContainsKey(phase))
        {
            DeadnautInProgress.BackstoryOptions.Add(phase, new List<BackstoryOption>());
        }

        DeadnautInProgress.BackstoryOptions[phase].Add(option);
    }

    public void RemoveOption(BackstoryOption option)
    {
        // Removal is handed to the option itself and always targets the current phase.
        option.RemoveBackstoryOption(GetCurrentPhase(), DeadnautInProgress);
    }

    /// <summary>
    /// Finds the registered phase with the highest minAge below this one's and does nothing if
    /// there is none, so the earliest phase cannot be removed. Otherwise it removes every option
    /// stored for the phase and sets the age to the previous phase's minAge. For example, removing
    /// a phase starting at 12, with earlier phases at 0 and 5, sets age 5.
    /// </summary>
    public void RemovePhase(BackstoryPhase phase)
    {
        BackstoryPhase previousPhase = backstoryTemplates.RegisteredPhases.Where(ph => ph.minAge < phase.minAge)
            .OrderBy(ph => ph.minAge).LastOrDefault();
        if (previousPhase == null)
        {
            return;
        }

        if (DeadnautInProgress.BackstoryOptions.ContainsKey(phase))
        {
            // Iterates over a copy because removing an option may change the stored list.
            foreach (var option in DeadnautInProgress.BackstoryOptions[phase].ToList())
            {
                RemoveOption(option);
            }

            DeadnautInProgress.BackstoryOptions.Remove(phase);
        }
        DeadnautInProgress.age = previousPhase.minAge;
    }

    public void RewindHistory()
    {
        // Removes the phase the agent is in now, dropping the age to the start of the previous
        // phase.
        this.RemovePhase(this.GetCurrentPhase());
    }

    /// <summary>
    /// Changes one attribute base by amount if affordable and within the template's limits. The
    /// cost check uses the points before the change: with 3 points left, +2 costs 4 and is refused.
    /// A negative amount only needs the points left to be at least VAWGPointCost × amount, which is
    /// a negative number.
    /// </summary>
    public bool AdjustVAWG(AgentTemplate.Attributes attribute, int amount)
    {
        if (GetPointsRemaining() < (VAWGPointCost * amount))
        {
            return false;
        }

        // Element 0 is the minimum and element 1 the maximum, both inclusive.
        var minMaxValues = DeadnautInProgress.template.MinMaxAttributes[attribute];

        int newValue = DeadnautInProgress.VAWGBase[attribute] + amount;
        if (newValue < minMaxValues[0] || newValue > minMaxValues[1])
        {
            return false;
        }

        DeadnautInProgress.VAWGBase[attribute] = newValue;

        // After a successful change, one random option from GetAvailableOptions is added to the
        // current phase unless it is already there.
        var nextOption = NumericUtilities.Random(GetAvailableOptions());
        if (nextOption != null)
        {
            BackstoryPhase phase = this.GetCurrentPhase();
            if (!DeadnautInProgress.BackstoryOptions.ContainsKey(phase))
            {
                DeadnautInProgress.BackstoryOptions.Add(phase, new List<BackstoryOption>());
            }

            if (!DeadnautInProgress.BackstoryOptions[phase].Contains(nextOption))
            {
                DeadnautInProgress.BackstoryOptions[phase].Add(nextOption);
            }
        }

        return true;
    }

    /// <summary>
    /// Sets the preference when at least one SituationPointCost remains, whether or not the factor
    /// was already set. Then the first available BackstorySituationAdjustment, if any, is added to
    /// the current phase unless already present.
    /// </summary>
    public bool ApplySituationPreference(AgentManager.SituationFactors sitFactor, int val)
    {
        if (GetPointsRemaining() < SituationPointCost)
        {
            return false;
        }

        DeadnautInProgress.SituationPreference[sitFactor] = val;
        Debug.Log("Setting situation factor: " + sitFactor + " to " + val);


        var nextOption = GetAvailableOptions().FirstOrDefault(bo => bo is BackstorySituationAdjustment);
        if (nextOption != null)
        {
            BackstoryPhase phase = this.GetCurrentPhase();
            if (!DeadnautInProgress.BackstoryOptions.ContainsKey(phase))
            {
                DeadnautInProgress.BackstoryOptions.Add(phase, new List<BackstoryOption>());
            }

            if (!DeadnautInProgress.BackstoryOptions[phase].Contains(nextOption))
            {
                DeadnautInProgress.BackstoryOptions[phase].Add(nextOption);
            }
        }

        return true;
    }

    public bool ResetSituationPreference(AgentManager.SituationFactors sitFactor)
    {
        // -1 is the unset marker that GetPointsRemaining skips, so this refunds the preference's
        // cost.
        DeadnautInProgress.SituationPreference[sitFactor] = -1;
        return true;
    }

    public bool HasUniqueName()
    {
        return rosterManager.IsUniqueName(DeadnautInProgress);
    }

    /// <summary>
    /// Adds the agent on first save, matched by the roster's Contains. Later saves go through
    /// UpdateRosteredDN.
    /// </summary>
    public void SaveToRoster()
    {
        if (!rosterManager.GetRoster().Contains(DeadnautInProgress))
        {
            rosterManager.AssignToRoster(this.DeadnautInProgress, true);
        }
        else
        {
            UpdateRosteredDN();
        }
    }

    public void UpdateRosteredDN()
    {
        rosterManager.UpdateRosteredDN(this.DeadnautInProgress);
    }

    public void DeleteFromRoster()
    {
        rosterManager.DeleteFromRoster(this.DeadnautInProgress);
    }


    /// <summary>
    /// Returns the agent's own list for the current phase, so changing it changes the agent. With
    /// no phase or no entry yet, it returns a new empty list that is not stored.
    /// </summary>
    public List<BackstoryOption> GetSelectedOptions()
    {
        BackstoryPhase phase = GetCurrentPhase();
        if (phase == null)
        {
            return new List<BackstoryOption>();
        }

        if (!DeadnautInProgress.BackstoryOptions.ContainsKey(phase))
        {
            return new List<BackstoryOption>();
        }

        return DeadnautInProgress.BackstoryOptions[phase];
    }

    public List<BackstoryOption> GetAllOptions()
    {
        return GetAllOptionsForPhase();
    }

    /// <summary>
    /// Returns the first option in the current phase that is a T or derives from it, or null when
    /// there is none or the phase has no entry.
    /// </summary>
    public BackstoryOption GetOptionOfTypeInCurrentPhase<T>() where T : BackstoryOption
    {
        BackstoryPhase phase = GetCurrentPhase();
        if (!DeadnautInProgress.BackstoryOptions.ContainsKey(phase))
        {
            return null;
        }

        return DeadnautInProgress.BackstoryOptions[phase].FirstOrDefault(x => x is T);
    }

    public List<BackstoryFlaw> GetAssignedFlaws()
    {
        return this.DeadnautInProgress.Flaws;
    }

    public List<BackstoryRelMod> GetAssignedRelMods()
    {
        return this.DeadnautInProgress.RelationshipMods;
    }

    /// <summary>
    /// Invalidates the cache first so the bonuses reflect the options chosen so far.
    /// </summary>
    public Dictionary<BackstorySkill, int> GetSkillBonuses()
    {
        this.DeadnautInProgress.InvalidateSkillBonusCache();
        return this.DeadnautInProgress.SkillBonuses;
    }

    public void AssignPortraitFilename(string filename)
    {
        this.DeadnautInProgress.PortraitFileName = filename;
    }

    public string GetPortraitFilename()
    {
        return DeadnautInProgress.PortraitFileName;
    }

    /// <summary>
    /// Ranks affordable, available trainers by how closely their skills' attribute bonuses align
    /// with the agent's base values. Each trainer scores the mean cosine similarity over its
    /// skills, highest first. Trainers with no skills are dropped beforehand, since Average over an
    /// empty sequence throws.
    /// </summary>
    public List<BackstoryTrainer> GetTrainersOrderedByVAWGMatch()
    {
        return GetAvailableOptions().Where(o => o is BackstoryTrainer)
            .Select(o => new {o, t = (BackstoryTrainer) o})
            .Where(a => a.t.Skills.Count > 0)
            .OrderByDescending(
                a => a.t.Skills.Average(s => NumericUtilities.CosineSimilarity(DeadnautInProgress.VAWGBase, s.VAWGBonuses))
            ).Select(a => a.t).ToList();
    }

    /// <summary>
    /// Negative-cost options give points back. One is picked at random from the affordable,
    /// available ones, or null is returned when there are none.
    /// </summary>
    public BackstoryOption ChooseRandomNegativeTrait()
    {
        List<BackstoryOption> possibleNegatives
            = GetAvailableOptions().Where(bo => bo.GetCost() < 0).Shuffle().ToList();

        if (possibleNegatives.Any())
        {
            return possibleNegatives.First();
        }

        return null;
    }

    /// <summary>
    /// Adds shuffled negative-cost options one at a time until the points left reach pointsNeeded;
    /// the candidate list is built once, before any are added. Example: with 2 points left, a
    /// target of 5 and options costing -2 and -3, if -2 comes first it leaves 4, so -3 is added too
    /// and 7 remain. In the other order, -3 alone reaches 5. Returns false if the candidates run
    /// out first.
    /// </summary>
    public bool ApplyRandomNegativeTraitsToScore(int pointsNeeded)
    {
        foreach (var negativeOption in GetAvailableOptions().Where(bo => bo.GetCost() < 0).Shuffle().ToList())
        {
            if (GetPointsRemaining() >= pointsNeeded)
            {
                break;
            }

            this.AddOptionToCurrentPhase(negativeOption);
        }

        if (GetPointsRemaining() >= pointsNeeded)
        {
            return true;
        }

        return false;
    }
}
