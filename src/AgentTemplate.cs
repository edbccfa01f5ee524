/*
 * Describes one kind of agent as a template: its class and variant, attribute ranges and biases,
 * names, actions, body makeup, damage weights and the artifacts it can reach. Most state is public
 * weight and range dictionaries that other code fills in and reads.
 * GenerateAccessibleArtifactsFromTemplates reads the offense weight maps and the canWieldArtifacts
 * and canWearSuit flags to rebuild accessibleArtifacts with newly generated gear. GetReporter
 * turns the fields into a two-column table for inspection. DisplayName is chosen lazily from
 * AltDisplayNames on first read, unless SetDisplayName has set it first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using System.Linq.Expressions;

public class AgentTemplate : ModelTemplate
{
    public enum Morphologies { UNDEFINED, TYPE_A, TYPE_B, TYPE_C, TYPE_D };

    public enum AgentClasses { UNDEFINED, DEADNAUT, HOST, MUTANT, SPECTRAL, DEMIGOD, AFTERLIFE, BESTIAL };
    public enum AgentVariants { HUMAN, SOPHONT, POSSESSED, DISEASED, ENHANCED, GHOST, POLTERGEIST, HORROR, CONTROLLER, ANGEL, DEMON, CRITTER, CREATURE, HYBRID };

    public int id { get; set; }
    public string name { get; set; }
    /// <summary>
    /// Cache behind DisplayName; null means no name has been chosen yet.
    /// </summary>
    string _displayName = null;
    public string DisplayName
    {
        // The first read picks a random entry from AltDisplayNames and keeps it, so later reads
        // return the same name until SetDisplayName replaces it.
        get
        {
            if(_displayName == null)
            {
                _displayName = NumericUtilities.Random(AltDisplayNames);
            }
            return _displayName;
        }
    }
    /// <summary>
    /// Overrides the cached name; passing null makes the next DisplayName read pick again from
    /// AltDisplayNames.
    /// </summary>
    public void SetDisplayName(string name)
    {
        _displayName = name;
    }

    public string desc { get; set; }

    /// <summary>
    /// Starts at -1.
    /// </summary>
    public long dbRef = -1;

    public List<string> AltDisplayNames = new List<string>();

    public IKnowledgeMirror Knowledge { get; set; }

    public AgentClasses baseAgentType { get; set; }
    public AgentVariants baseVariantType { get; set; }
    public bool IsBaseVariantTemplate { get; set; }
    public Morphologies Morphology { get; set; }
    public AgentTemplate ParentTemplate { get; set; }
    public int maxVAWGAllocation { get; set; }

    public CultureAspect DefiningCultureAspectPrimary { get; set; }
    public CultureAspect DefiningCultureAspectSecondary { get; set; }

    public enum Attributes { VIGOR, ACUITY, WITS, GRIT };
    /// <summary>
    /// Each attribute maps to a two-slot array, index 0 the minimum and index 1 the maximum, as
    /// GetReporter prints them; every range starts as 0-0 until filled in.
    /// </summary>
    public Dictionary<Attributes, int[]> MinMaxAttributes = new Dictionary<Attributes, int[]>()
    {
        { Attributes.VIGOR, new int[2] },
        { Attributes.ACUITY, new int[2] },
        { Attributes.WITS, new int[2] },
        { Attributes.GRIT, new int[2] },
    };

    /// <summary>
    /// LOW is pinned to 1, so ANY, HIGH, GENERATE and NONE are 2 to 5 and default(Biases), which is
    /// 0, matches no named member.
    /// </summary>
    public enum Biases { LOW = 1, ANY, HIGH, GENERATE, NONE };

    public Dictionary<Attributes, Biases> AttributeBiases = new Dictionary<Attributes, Biases>();

    public Dictionary<CultureDimension, Biases> cultureBiases = new Dictionary<CultureDimension, Biases>();

    public Dictionary<CharacteristicDimension, Biases> characteristicBiases = new Dictionary<CharacteristicDimension, Biases>();

    public enum Genders { MALE, FEMALE, NONE };

    public Dictionary<Genders, float> genderWeights = new Dictionary<Genders, float>();

    /// <summary>
    /// Per gender, a map from first name to an int; GetReporter shows only how many names each
    /// gender has.
    /// </summary>
    public Dictionary<Genders, Dictionary<string, int>> firstNamesByGender = new Dictionary<Genders, Dictionary<string, int>>();

    public Dictionary<string, int> secondNames = new Dictionary<string, int>();

    public Dictionary<Action, bool> activeActions = new Dictionary<Action, bool>();
    public Dictionary<Action, bool> passiveActions = new Dictionary<Action, bool>();

    public Dictionary<BodyComposition, int> bodyCompositionWeights = new Dictionary<BodyComposition, int>();
    public Dictionary<BodySize, int> bodySizeWeights = new Dictionary<BodySize, int>();

    /// <summary>
    /// Two-element min/max counts per body part, shown by GetReporter as "min-max".
    /// </summary>
    public Dictionary<BodyPart, int[]> bodyPartsMinMax = new Dictionary<BodyPart, int[]>();
    public Dictionary<BodyPart, bool> bodyPartSymmetry = new Dictionary<BodyPart, bool>();

    public Dictionary<ArtifactTemplate, int> bodyPartTemplatePreferences = new Dictionary<ArtifactTemplate, int>();
    public List<ComponentTemplate> bodyPartWeaponComponentMods = new List<ComponentTemplate>();
    public List<ComponentTemplate> bodyPartSkinComponentMods = new List<ComponentTemplate>();
    public List<ArtifactTemplateManager.DamageEffects> bodyPartSkinEffectVulnerabilities = new List<ArtifactTemplateManager.DamageEffects>();
    public List<ArtifactTemplateManager.DamageMethods> bodyPartSkinMethodVulnerabilities = new List<ArtifactTemplateManager.DamageMethods>();

    public Dictionary<ArtifactTemplate, int> bodyAugments = new Dictionary<ArtifactTemplate, int>();

    public Dictionary<DamageEffect, int> damageEffectOffenseWeights = new Dictionary<DamageEffect, int>();
    public Dictionary<DamageEffect, int> damageEffectDefenseWeights = new Dictionary<DamageEffect, int>();

    public Dictionary<DamageMethod, int> damageMethodOffenseWeights = new Dictionary<DamageMethod, int>();
    public Dictionary<DamageMethod, int> damageMethodDefenseWeights = new Dictionary<DamageMethod, int>();

    public Dictionary<Motility, int> motilityWeights = new Dictionary<Motility, int>();

    public Dictionary<ArtifactGameModel, int> accessibleArtifacts = new Dictionary<ArtifactGameModel, int>();
    public bool canWieldArtifacts { get; set; }
    public bool canWearSuit { get; set; }

    /// <summary>
    /// Rebuilds accessibleArtifacts from scratch; the offense weight maps should be filled before
    /// calling when canWieldArtifacts is true, since both a primary effect and a method are drawn
    /// from them.
    /// </summary>
    public void GenerateAccessibleArtifactsFromTemplates()
    {
        var artifactTemplates = Singleton<RootTemplateManager>.Instance.artifacts;

        // UNDEFINED and any morphology not tested below keep this LOW default.
        MarketManager.Quality agentQuality = MarketManager.Quality.LOW;

        if(Morphology == Morphologies.TYPE_A)
        {
            agentQuality = MarketManager.Quality.LOW;
        }
        else if(Morphology == Morphologies.TYPE_B)
        {
            // TYPE_B and TYPE_C each get LOW or MED depending on a coin toss; TYPE_D is always MED
            // and TYPE_A always LOW.
            agentQuality = Coin.Toss() ? MarketManager.Quality.LOW : MarketManager.Quality.MED;
        }
        else if(Morphology == Morphologies.TYPE_C)
        {
            agentQuality = Coin.Toss() ? MarketManager.Quality.LOW : MarketManager.Quality.MED;
        }
        else if(Morphology == Morphologies.TYPE_D)
        {
            agentQuality = MarketManager.Quality.MED;
        }

        // Cleared first so that calling this again replaces, rather than adds to, the earlier
        // gear.
        accessibleArtifacts.Clear();
        if (canWieldArtifacts)
        {
            // Draws one offense effect using each entry's int value as its weight and keeps only
            // its label; the same label also drives the melee weapon below.
            var selectedOffenseEffect = NumericUtilities.RandomElementByWeight(damageEffectOffenseWeights, kvp => kvp.Value).Key.label;
            var accessibleWeapon = MarketManager.GenerateNewWeapon(NumericUtilities.RandomElementByWeight(damageMethodOffenseWeights, kvp => kvp.Value).Key.label, selectedOffenseEffect, agentQuality, true, false, false);

            var logString = new StringBuilder();
            // Only MED quality gets a second effect: a TYPE_D agent always tries for one, while a
            // TYPE_A agent never does.
            if (agentQuality != MarketManager.Quality.LOW)
            {
                // Drops every entry whose label equals the primary, so the secondary can never
                // repeat it; with a single offense effect the set is empty and the weapon stays
                // unmodded.
                var eligibleSecondary = damageEffectOffenseWeights.Where(kvp => kvp.Key.label != selectedOffenseEffect);

                if (!eligibleSecondary.Any())
                {
                    logString.AppendLine("Could not find secondaries for " + Morphology + " which has " + StringUtilities.JoinAsString(damageEffectOffenseWeights.Keys.Select(k => k.name), ",", true));
                }
                else
                {
                    var secondarySelection = NumericUtilities.RandomElementByWeight(eligibleSecondary, s => s.Value).Key.label;
                    logString.AppendLine("Secondary for modding: " + secondarySelection);
                    // The modded weapon replaces the original reference, so only the modded one is
                    // added below.
                    accessibleWeapon = MarketManager.ModWeapon(accessibleWeapon, secondarySelection, agentQuality);
                }
            }
            logString.AppendLine("Weapon chosen for " + Morphology + ": " + accessibleWeapon.name);

            // Each generated artifact is added with the same weight of 100.
            accessibleArtifacts.Add(accessibleWeapon, 100);

            // The melee weapon is always generated at the same quality and with the same primary
            // effect, but never gets the secondary mod.
            var accessibleMelee = MarketManager.GenerateNewWeapon(ArtifactTemplateManager.DamageMethods.MELEE, selectedOffenseEffect, agentQuality, false, false, false);
            accessibleArtifacts.Add(accessibleMelee, 100);
        }
        if (canWearSuit)
        {
            // The suit is requested with the WEAPONS attachment type at the agent's quality,
            // independent of whether a weapon was made.
            var accessibleSuit = MarketManager.GenerateNewSuit(ArtifactTemplateManager.AttachmentTypes.WEAPONS, agentQuality);
            accessibleArtifacts.Add(accessibleSuit, 100);
        }

    }

    /// <summary>
    /// Builds a table titled with the template name, one row per field in a fixed order ending with
    /// Morphology; the rows for each dictionary follow its enumeration order, and empty
    /// dictionaries add no rows.
    /// </summary>
    public StringUtilities.Reporter GetReporter()
    {
        var namedReporter = new StringUtilities.Reporter(name, false, 20, " | ", "-");

        namedReporter.AddRow(new string[] { "ID", "" + id });

        namedReporter.AddRow(new string[] { "Name", name});
        namedReporter.AddRow(new string[] { "Desc", desc});
        namedReporter.AddRow(new string[] { "Base agent", "" + baseAgentType });
        namedReporter.AddRow(new string[] { "Base variant", "" + baseVariantType });
        // The parent row appears only when a parent template is set, showing its name and id.
        if (ParentTemplate != null)
        {
            namedReporter.AddRow(new string[] { "Parent", ParentTemplate.name + "(id: " + ParentTemplate.id + ")" });
        }
        namedReporter.AddRow(new string[] { "Max VAWG", "" + maxVAWGAllocation });


        foreach (KeyValuePair<Attributes, int[]> kvp in MinMaxAttributes)
        {
            namedReporter.AddRow(new string[] { "Min-max " + kvp.Key, "" + kvp.Value[0] + "-" + kvp.Value[1] });
        }

        foreach (KeyValuePair<Attributes, Biases> kvp in AttributeBiases)
        {
            namedReporter.AddRow(new string[] { "Bias " + kvp.Key, "" + kvp.Value });
        }

        foreach (KeyValuePair<CultureDimension, Biases> kvp in cultureBiases)
        {
            namedReporter.AddRow(new string[] { kvp.Key.name, "" + kvp.Value });
        }

        foreach (KeyValuePair<CharacteristicDimension, Biases> kvp in characteristicBiases)
        {
            namedReporter.AddRow(new string[] { kvp.Key.name, "" + kvp.Value });
        }

        foreach (KeyValuePair<Genders, float> kvp in genderWeights)
        {
            namedReporter.AddRow(new string[] { "" + kvp.Key, "" + kvp.Value });
        }

        foreach (KeyValuePair<Genders, Dictionary<string, int>> kvp in firstNamesByGender)
        {
            // Only the count of names per gender is listed, not the names themselves.
            namedReporter.AddRow(new string[] { "" + kvp.Key + " names", "" + kvp.Value.Count });
        }

        namedReporter.AddRow(new string[] { "Second names", "" + secondNames.Count });

        // Active and passive actions use the same "Action: " label, so the two groups can only be
        // told apart by position in the table.
        foreach (KeyValuePair<Action, bool> act in activeActions)
        {
            namedReporter.AddRow(new string[] { "Action: " + act.Key.type.ToString(), "" + act.Value });
        }

        foreach (KeyValuePair<Action, bool> act in passiveActions)
        {
            namedReporter.AddRow(new string[] { "Action: " + act.Key.type.ToString(), "" + act.Value });
        }
        
        foreach (KeyValuePair<BodyComposition, int> kvp in bodyCompositionWeights)
        {
            namedReporter.AddRow(new string[] { "Body comp: " + kvp.Key.name, "" + kvp.Value });
        }

        foreach (KeyValuePair<BodySize, int> kvp in bodySizeWeights)
        {
            namedReporter.AddRow(new string[] { "Body size: " + kvp.Key.name, "" + kvp.Value });
        }

        foreach (KeyValuePair<BodyPart, int[]> kvp in bodyPartsMinMax)
        {
            namedReporter.AddRow(new string[] { "Body part: " + kvp.Key.name, "" + StringUtilities.JoinAsString(kvp.Value, "-", false) });
        }

        foreach (KeyValuePair<Motility, int> kvp in motilityWeights)
        {
            namedReporter.AddRow(new string[] { "Motility: " + kvp.Key.name, "" + kvp.Value });
        }

        foreach (KeyValuePair<DamageEffect, int> weightedEffect in damageEffectOffenseWeights)
        {
            namedReporter.AddRow(new string[] { "Offense Eff: " + weightedEffect.Key.name, "" + weightedEffect.Value });
        }

        foreach (KeyValuePair<DamageMethod, int> weightedMethod in damageMethodOffenseWeights)
        {
            namedReporter.AddRow(new string[] { "Offense Mthd: " + weightedMethod.Key.name, "" + weightedMethod.Value });
        }

        foreach (KeyValuePair<DamageEffect, int> weightedEffect in damageEffectDefenseWeights)
        {
            namedReporter.AddRow(new string[] { "Defense Eff: " + weightedEffect.Key.name, "" + weightedEffect.Value });
        }

        foreach (KeyValuePair<DamageMethod, int> weightedMethod in damageMethodDefenseWeights)
        {
            namedReporter.AddRow(new string[] { "Defense Mthd: " + weightedMethod.Key.name, "" + weightedMethod.Value });
        }

        namedReporter.AddRow(new string[] { "Morphology", "" + Morphology.ToString() });

        return namedReporter;
    }
}
