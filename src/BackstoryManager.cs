/*
 * Keeps registries of backstory phases, trainers, skills, flaws, relationship mods, attribute and
 * situation adjustments, each as a set plus an id-keyed dictionary that the Register methods fill
 * together. GenerateBackstory needs phases and trainers registered first. It repeatedly finds the
 * phase covering a character's age, stores the available trainer whose skills best fit the
 * character's VAWG base in BackstoryOptions under that phase, and advances the age. The static
 * description methods read BackstoryOptions back, ordered by phase maxAge, into dated history
 * lines via ChatterBox and the private formatters. The skills panel methods list flaw descriptions
 * and mutation results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class BackstoryManager
{
    private readonly HashSet<BackstoryPhase> _registeredPhases = new HashSet<BackstoryPhase>();
    /// <summary>
    /// Returns the live set, not a copy, so anything added through it skips RegisterPhase and never
    /// reaches RegisteredPhasesIDLookup; the same holds for the other exposed sets and lookups.
    /// </summary>
    public HashSet<BackstoryPhase> RegisteredPhases
    {
        get
        {
            return _registeredPhases;
        }
    }

    /// <summary>
    /// Keyed by phaseId; RegisterPhase fills it in step with the set above.
    /// </summary>
    private readonly Dictionary<int, BackstoryPhase> _registeredPhasesIDLookup = new Dictionary<int, BackstoryPhase>();
    public Dictionary<int, BackstoryPhase> RegisteredPhasesIDLookup
    {
        get
        {
            return _registeredPhasesIDLookup;
        }
    }

    private readonly HashSet<BackstoryTrainer> _registeredTrainers = new HashSet<BackstoryTrainer>();
    public HashSet<BackstoryTrainer> RegisteredTrainers
    {
        get
        {
            return _registeredTrainers;
        }
    }

    private readonly Dictionary<int, BackstoryTrainer> _registeredTrainersIDLookup = new Dictionary<int, BackstoryTrainer>();
    public Dictionary<int, BackstoryTrainer> RegisteredTrainersIDLookup
    {
        get
        {
            return _registeredTrainersIDLookup;
        }
    }

    private readonly HashSet<BackstorySkill> _registeredSkills = new HashSet<BackstorySkill>();
    public HashSet<BackstorySkill> RegisteredSkills
    {
        get
        {
            return _registeredSkills;
        }
    }

    private readonly Dictionary<int, BackstorySkill> _registeredSkillsIDLookup = new Dictionary<int, BackstorySkill>();
    public Dictionary<int, BackstorySkill> RegisteredSkillsIDLookup
    {
        get
        {
            return _registeredSkillsIDLookup;
        }
    }

    private readonly HashSet<BackstoryFlaw> _registeredFlaws = new HashSet<BackstoryFlaw>();
    public HashSet<BackstoryFlaw> RegisteredFlaws
    {
        get { return _registeredFlaws; }
    }

    private readonly Dictionary<int, BackstoryFlaw> _registeredFlawsIDLookup = new Dictionary<int, BackstoryFlaw>();
    public Dictionary<int, BackstoryFlaw> RegisteredFlawsIDLookup
    {
        get { return _registeredFlawsIDLookup; }
    }

    /// <summary>
    /// Indexes flaws by their FLAWS value, so only one flaw per type can be registered;
    /// RegisterFlaw throws on a second.
    /// </summary>
    public Dictionary<FLAWS, BackstoryFlaw> FlawData = new Dictionary<FLAWS, BackstoryFlaw>();

    /// <summary>
    /// Unlike the collections above, these and the two pairs below are public fields, but
    /// RegisterRelmod, RegisterAttribAdj and RegisterSitPrefAdj still fill each set and its lookup
    /// together.
    /// </summary>
    public HashSet<BackstoryRelMod> RegisteredRelationshipMods = new HashSet<BackstoryRelMod>();
    public Dictionary<int, BackstoryRelMod> RegisteredRelationshipModsIDLookup = new Dictionary<int, BackstoryRelMod>();

	public HashSet<BackstoryAttribAdj> RegisteredAttribAdj = new HashSet<BackstoryAttribAdj>();
    public Dictionary<int, BackstoryAttribAdj> RegisteredAttribAdjIDLookup = new Dictionary<int, BackstoryAttribAdj>();
    
	public HashSet<BackstorySituationAdjustment> RegisteredSitPrefAdj = new HashSet<BackstorySituationAdjustment>();
    public Dictionary<int, BackstorySituationAdjustment> RegisteredSitPrefAdjIDLookup = new Dictionary<int, BackstorySituationAdjustment>();

    /// Registration
    public void RegisterPhase(BackstoryPhase phase)
    {
        // The set ignores an item already present, but Dictionary.Add throws ArgumentException on
        // a repeated phaseId, by which point the set has already been updated. Ids must therefore
        // be unique, and the same order and rule apply to every Register method.
        _registeredPhases.Add(phase);
        _registeredPhasesIDLookup.Add(phase.phaseId,phase);
    }

    public void RegisterTrainer(BackstoryTrainer trainer)
    {
        _registeredTrainers.Add(trainer);
        _registeredTrainersIDLookup.Add(trainer.trainerId, trainer);
    }

    public void RegisterSkill(BackstorySkill skill)
    {
        _registeredSkills.Add(skill);
        _registeredSkillsIDLookup.Add(skill.skillId, skill);
    }

    public void RegisterFlaw(BackstoryFlaw flaw)
    {
        _registeredFlaws.Add(flaw);
        _registeredFlawsIDLookup.Add(flaw.flawId, flaw);
        // A flaw is indexed a third time by flawType, so a repeated type throws here after the set
        // and id lookup already hold the flaw.
        FlawData.Add(flaw.flawType, flaw);
    }

	public void RegisterRelmod(BackstoryRelMod relMod)
	{
		RegisteredRelationshipMods.Add(relMod);
		RegisteredRelationshipModsIDLookup.Add(relMod.id, relMod);
	}

	public void RegisterAttribAdj(BackstoryAttribAdj attribAdj)
	{
		RegisteredAttribAdj.Add(attribAdj);
		RegisteredAttribAdjIDLookup.Add(attribAdj.id, attribAdj);
	}

	public void RegisterSitPrefAdj(BackstorySituationAdjustment sitPref)
	{
		RegisteredSitPrefAdj.Add(sitPref);
		RegisteredSitPrefAdjIDLookup.Add(sitPref.id, sitPref);
	}

    /// <summary>
    /// Returns a deferred query over every registered trainer, re-run on each enumeration. For
    /// trainers, IsAvailable requires an association with the phase and that the trainer is not
    /// already listed in the character's options for it.
    /// </summary>
    public IEnumerable<BackstoryTrainer> GetTrainersForPhase(BackstoryPhase phase, AgentGameModel deadnaut)
    {
        return RegisteredTrainers.Where(t => t.IsAvailable(phase, deadnaut));
    }

    /// <summary>
    /// Walks the character through the phases matching their age, adding the best matching trainer for each phase.
    /// </summary>
    /// <param name="character"></param>
    public void GenerateBackstory(AgentGameModel character)
    {
        bool generatingBackstory = true;

        //as a safety limit ourselves to 100 entries.
        int loopingProtection = 100;

        // The loop ends in one of four ways: no phase covers the age, a positive-cost phase loses
        // its coin flip, no trainer with skills is available, or 100 picks have been made.
        while (generatingBackstory && loopingProtection > 0)
        {
            loopingProtection--;
            
            //Find the phase matching the current age.
            int age = character.age;
            // Phase windows are half-open: with phases 12–18 and 18–25, age 18 matches only the
            // second. With overlapping windows, the first match in set enumeration order wins.
            var phase =
                (from p in RegisteredPhases
                 where
                     (p.minAge <= age &&
                      p.maxAge > age)
                 select p).FirstOrDefault();
            
            if (phase == null)
            {
                generatingBackstory = false;
                break;
            }
            

            // The int overload of Random.Range excludes its upper bound, so it yields 0 or 1, and
            // a phase with positive cost ends generation half the time; phases with cost zero or
            // below always proceed.
            if (phase.cost > 0 && UnityEngine.Random.Range(0, 2) == 0)
            {
                //Half the time, there is no negative cost gain here
                generatingBackstory = false;
                 break;
            }


            //Find options
            var trainersOfPhase = GetTrainersForPhase(phase, character);
            // Materialised as a list, so the Count and First calls below do not re-run the
            // availability query.
            trainersOfPhase = GetTrainersOrderedByVAWGMatch(character, trainersOfPhase);

            // Empty either when nothing is available for the phase or when every available trainer
            // has no skills, since those are filtered out during ordering.
            if (trainersOfPhase.Count() == 0)
            {
                generatingBackstory = false;
                break;
            }

            
            // The list for a phase is created on its first pick and reused if the same phase is
            // matched again.
            if (!character.BackstoryOptions.ContainsKey(phase))
            {
                character.BackstoryOptions.Add(phase, new List<BackstoryOption>());
            }

            // Takes the best VAWG match and appends it directly, without calling
            // ApplyBackstoryOption.
            character.BackstoryOptions[phase].Add(trainersOfPhase.First());

            // Moving the age on is what leads to the next phase. If yearsAdded is 0, the same
            // phase is found again; its chosen trainers are now excluded by IsAvailable, so the
            // next best is taken until none remain or the 100-pick limit is hit.
            character.age += phase.yearsAdded;

        }
    }

    /// <summary>
    /// Enumerable.Average throws InvalidOperationException on an empty sequence, which is why
    /// trainers without skills are dropped before scoring. OrderByDescending is stable, so trainers
    /// with equal scores keep their input order.
    /// </summary>
    private List<BackstoryTrainer> GetTrainersOrderedByVAWGMatch(AgentGameModel character, IEnumerable<BackstoryTrainer> trainers)
    {
        /*This little piece of code determines the trainer based on preference and VAWG score.
          It simply finds the average similarity of each trainer's skill VAWG bonuses with the predicted VAWG score. 
          It orders them by match, best first.
         */
        return trainers
            // skip any trainers that don't have skills
            .Where(t => t.Skills.Count > 0)
            .OrderByDescending(t => t.Skills.Average(s => NumericUtilities.CosineSimilarity(character.VAWGBase, s.VAWGBonuses))).ToList();
    }

    /// <summary>
    /// Unwraps the entity's AgentGameModel and delegates to the overload below.
    /// </summary>
    public static string GenerateBackstoryDescription(DeadnautAgentGameEntity dn)
    {
        return GenerateBackstoryDescription(dn.GetGameModel<AgentGameModel>());
    }

    /// <summary>
    /// Assumes at least three phases with options; indexes 1 and 2 are read unguarded and throw on
    /// shorter histories, while indexes 3, 4 and 5 are checked.
    /// </summary>
    public static string GenerateBackstoryDescription(AgentGameModel m)
    {
        var phases = RootTemplateManager.Instance.backstory.RegisteredPhases;

        ChatterBox cb = RootTemplateManager.Instance.agents.ChatterBox;

        // Once sorted by maxAge, positions become sections: 0 gives only the initial assessment
        // year, 1 the stability profile year, 2 schooling and flaws, 3 early career, 4 late
        // career, 5 wisdom. Only phases with an entry in BackstoryOptions appear, so a skipped
        // phase shifts the later ones down.
        List<KeyValuePair<BackstoryPhase, List<BackstoryOption>>> backstoryPhases = m.BackstoryOptions.OrderBy(p => p.Key.maxAge).ToList();

        var sb = new StringBuilder();

        // Uses the agent's current age, which GenerateBackstory has already advanced past every
        // phase it picked. For example, game start year Y and age 40 give birth year Y − 40.
        int birthYear = Campaign.GameStartDate.Year - m.age;

        sb.AppendLine("History: " + m.FullName);

        List<string> attributeTexts = new List<string>();

        foreach (KeyValuePair<AgentTemplate.Attributes, int> kvp in m.VAWGBase.OrderByDescending(kvp => kvp.Value))
        {
            // Values of 4 and up read HIGH, 2 and 3 read MED, and 1 and below read LOW. Because
            // the loop follows descending values, the strongest attributes are described first.
            RelativeDescriptionQualifiers quantifier = RelativeDescriptionQualifiers.LOW;
            if (kvp.Value > 3)
            {
                quantifier = RelativeDescriptionQualifiers.HIGH;
            }
            else if (kvp.Value > 1)
            {
                quantifier = RelativeDescriptionQualifiers.MED;
            }
            attributeTexts.Add(cb.GetAttributeDescription(ChatFormat.BACKSTORY, quantifier, kvp.Key));
        }

        int inityear = birthYear;
        // The first phase's maxAge only dates this line; its own options are not printed.
        int firstyear = inityear + backstoryPhases.First().Key.maxAge;
        sb.AppendFormat("[{0}] Initial assessment: " + attributeTexts.JoinAsString(";", true).ToLower() + "\n\n", firstyear);

        // The second phase likewise only supplies the year; the text comes from the agent's
        // situation preferences.
        int secondYear = birthYear + backstoryPhases[1].Key.maxAge;
        sb.AppendFormat("[{0}] Stability profile: " + GetStabilityDescription(m.SituationPreference).ToLower() + "\n\n", secondYear);

        //FLAWS
        int thirdEraBase = birthYear + backstoryPhases[2].Key.maxAge;
        // Starting at 1 minus the option count makes the last entry land on the phase's end year.
        // Three options give offsets −2, −1 and 0, so the years are base−2, base−1 and base; a
        // single option gives offset 0.
        int thirdEraIndex = 1 - (backstoryPhases[2].Value.Count());

        foreach (BackstoryOption opt in backstoryPhases[2].Value.Shuffle())
        {
            string additional = "";
            // Entries appear in the order Shuffle returns. Types other than trainer, flaw and rel
            // mod, such as situation adjustments, leave additional empty, so only the bracketed
            // year is written.
            if (opt is BackstoryTrainer)
            {
                additional = GetYASkillDescription(opt as BackstoryTrainer);
            }
            else if (opt is BackstoryFlaw)
            {
                additional = GetFlawDescription(opt as BackstoryFlaw);
            }
            else if (opt is BackstoryRelMod)
            {
                additional = GetRelModDescription(opt as BackstoryRelMod);
            }
            sb.AppendFormat("[{0}] " + additional + "\n\n", thirdEraBase + thirdEraIndex);
            thirdEraIndex++;
        }

        /// CAREER 1
        string lastCareer = null;
        // Phases beyond the third are optional; each later section repeats the same dating and
        // type dispatch with its own wording for trainers.
        if (backstoryPhases.Count > 3)
        {
            int fourthEraBase = birthYear + backstoryPhases[3].Key.maxAge;
            int fourthEraIndex = 1 - (backstoryPhases[3].Value.Count());

            foreach (BackstoryOption opt in backstoryPhases[3].Value.Shuffle())
            {
                string additional = "";
                if (opt is BackstoryTrainer)
                {
                    additional = "Early " + GetCareerDescription(opt as BackstoryTrainer);
                    // Holds the name of the last trainer written in this phase, for the late
                    // career wording below. It stays null if this phase has no trainer or is
                    // absent.
                    lastCareer = (opt as BackstoryTrainer).name;
                }
                else if (opt is BackstoryFlaw)
                {
                    additional = GetFlawDescription(opt as BackstoryFlaw);
                }
                else if (opt is BackstoryRelMod)
                {
                    additional = GetRelModDescription(opt as BackstoryRelMod);
                }
                sb.AppendFormat("[{0}] " + additional + "\n\n", fourthEraBase + fourthEraIndex);
                fourthEraIndex++;
            }
        }


        /// CAREER 2
        if (backstoryPhases.Count > 4)
        {
            int thirdEraYear = birthYear + backstoryPhases[4].Key.maxAge;
            int thirdEraIndexCareer2 = 1 - (backstoryPhases[4].Value.Count());

            foreach (BackstoryOption opt in backstoryPhases[4].Value.Shuffle())
            {
                string additional = "";
                if (opt is BackstoryTrainer)
                {
                    // Passing lastCareer makes the text say stayed in, joined, or, when there was
                    // no early career, enrolled in.
                    additional = "Late " + GetCareerDescription(opt as BackstoryTrainer, lastCareer);
                }
                else if (opt is BackstoryFlaw)
                {
                    additional = GetFlawDescription(opt as BackstoryFlaw);
                }
                else if (opt is BackstoryRelMod)
                {
                    additional = GetRelModDescription(opt as BackstoryRelMod);
                }
                sb.AppendFormat("[{0}] " + additional + "\n\n", thirdEraYear + thirdEraIndexCareer2);
                thirdEraIndexCareer2++;
            }
        }


        /// WISDOM
        if (backstoryPhases.Count > 5)
        {
            int fifthEraYear = birthYear + backstoryPhases[5].Key.maxAge;
            int fifthEraIndex = 1 - (backstoryPhases[5].Value.Count());

            foreach (BackstoryOption opt in backstoryPhases[5].Value.Shuffle())
            {
                string additional = "";
                if (opt is BackstoryTrainer)
                {
                    // At this stage a trainer is shown as a title with its skills rather than as a
                    // career.
                    additional = GetWisdom(opt as BackstoryTrainer);
                }
                else if (opt is BackstoryFlaw)
                {
                    additional = GetFlawDescription(opt as BackstoryFlaw);
                }
                else if (opt is BackstoryRelMod)
                {
                    additional = GetRelModDescription(opt as BackstoryRelMod);
                }
                sb.AppendFormat("[{0}] " + additional + "\n\n", fifthEraYear + fifthEraIndex);
                fifthEraIndex++;
            }
        }
       

        return sb.ToString();
    }

    /// Descriptions


    private static string GetWisdom(BackstoryTrainer trainer)
    {
        // Skill names come from the keys of SkillBonuses, not from the Skills set.
        string trainerDesc = trainer.name;

        string skills = trainer.SkillBonuses.Select(kvp => kvp.Key.name.ToLower()).JoinAsString(",", true);

        return "Known as " + trainerDesc + ". Skills: " + skills;
    }

    private static string GetCareerDescription(BackstoryTrainer trainer, string lastCareer = null)
    {
        string trainerDesc = trainer.name;

        string skills = trainer.SkillBonuses.Select(kvp => kvp.Key.name.ToLower()).JoinAsString(",", true);

        // Null means no earlier career; names are compared case-insensitively. For example,
        // lastCareer "Guard" and trainer "guard" give stayed in guard, while "Navy" gives joined
        // guard.
        if (lastCareer == null)
        {
            trainerDesc = "enrolled in " + trainerDesc;
        }
        else if (lastCareer.ToLower() == trainerDesc.ToLower())
        {
            trainerDesc = "stayed in " + trainerDesc;
        }
        else
        {
            trainerDesc = "joined " + trainerDesc;
        }

        return "career: " + trainerDesc + ". Skills developed: " + skills;
    }

    private static string GetYASkillDescription(BackstoryTrainer trainer)
    {
        // A trainer name containing streets in any letter case gets fixed wording instead of the
        // Schooling prefix.
        string trainerDesc = trainer.name;

        string skills = trainer.SkillBonuses.Select(kvp => kvp.Key.name.ToLower()).JoinAsString(",", true);

        // hack 
        if (trainerDesc.ToLower().Contains("streets"))
            trainerDesc = "Lived on the streets";
        else
            trainerDesc = "Schooling: " + trainerDesc;

        return trainerDesc + ". Learned: " + skills;
    }

    private static string GetFlawDescription(BackstoryFlaw flaw)
    {
        return "Developed a character flaw: " + flaw.Name.ToLower();
    }

    private static string GetRelModDescription(BackstoryRelMod relmod)
    {
        // Only a negative cost gives the acquaintance wording; zero and positive costs both read
        // as popular.
        if (relmod.GetCost() < 0)
        {
            return "Described by acquaintances as " + relmod.Name.ToLower();
        }
        else
        {
            return "Described as popular and " + relmod.Name.ToLower();
        }
    }

    private static string GetStabilityDescription(Dictionary<AgentManager.SituationFactors, int> sitPrefs)
    {
        //Build the criteria in text
        List<String> preferences = new List<string>();
        foreach (KeyValuePair<AgentManager.SituationFactors, int> kvp in sitPrefs)
        {
            // A factor value of exactly 0 reads HIGH. Any other value reads LOW, including the −1
            // that BackstorySituationAdjustment removal writes.
            RelativeDescriptionQualifiers quantifier = kvp.Value == 0 ? RelativeDescriptionQualifiers.HIGH : RelativeDescriptionQualifiers.LOW;

            preferences.Add(RootTemplateManager.Instance.agents.ChatterBox.GetSituationFactorDescription(ChatFormat.BACKSTORY, kvp.Key, quantifier));
        }
        return preferences.JoinAsString(";", true);
    }

    public static string GenerateFlawTextForSkillsPanel(DeadnautAgentGameEntity dn)
    {
        return GenerateFlawTextForSkillsPanel(dn.GetGameModel<DeadnautAgentGameModel>());
    }

    public static string GenerateFlawTextForSkillsPanel(DeadnautAgentGameModel dn)
    {
        StringBuilder b = new StringBuilder();

        // Flattens every phase's option list and keeps only flaws, writing one description line
        // per flaw in dictionary order.
        foreach (BackstoryOption option in dn.BackstoryOptions.Values.SelectMany(options => options.Where(bo => bo is BackstoryFlaw)))
        {
            BackstoryFlaw flaw = option as BackstoryFlaw;
            b.AppendLine(flaw.GetDescription());
        }

        return b.ToString();

    }

    public static string GenerateMutationTextForSkillsPanel(DeadnautAgentGameEntity dn)
    {
        return GenerateMutationTextForSkillsPanel(dn.GetGameModel<DeadnautAgentGameModel>());
    }

    public static string GenerateMutationTextForSkillsPanel(DeadnautAgentGameModel dn)
    {
        StringBuilder b = new StringBuilder();

        // Writes one line per stored mutation result, in list order; an empty list gives an empty
        // string.
        foreach (string result in dn.MutationResults)
        {
            b.AppendLine(result);
        }

        return b.ToString();
    }
}
