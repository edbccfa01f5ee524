/*
 * Turns game state into display text: chat lines built from templates, and short descriptions of
 * bodies, movement, armament, health, wounds and deaths. Description text comes from five
 * DataTables that get their columns on first access and are searched by enum numbers in fixed
 * column positions. Wound, death, critical and situation-report strings sit in static maps. Chat
 * needs a set order: templates are loaded under their chat types and each placeholder string is
 * registered per variable kind, and only then does SetChatText filter templates by the entry's
 * counts and tone, skip those already in the per-type history, and fill in the placeholders.
 * Because the history is shared by all entries of one chat type, a template is not repeated until
 * every suitable template for that type has been used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using UnityEngine;

/// <summary>
/// Holds both instance state (templates, usage history, placeholder strings, description tables)
/// and static text maps. Each instance keeps its own history, so two instances can repeat each
/// other's lines.
/// </summary>
public class ChatterBox
{
    public Dictionary<int, ChatTemplate> ChatTemplateIDLookup = new Dictionary<int, ChatTemplate>();
    /// <summary>
    /// Templates per chat type. The constructor gives every ChatType an empty set, so
    /// LoadChatTemplate and FindTemplatesForEntry can index by type without checking for the key
    /// first.
    /// </summary>
    Dictionary<ChatType, HashSet<ChatTemplate>> ChatTemplates;
    /// <summary>
    /// Templates already used per chat type, in order of use. SetChatText relies on this order to
    /// find the oldest suitable template when every one has been used.
    /// </summary>
    Dictionary<ChatType, List<ChatTemplate>> ChatTemplateHistory;
    /// <summary>
    /// Every ChatType value, sorted by its underlying number. Only used here to give each type a
    /// key in ChatTemplates and ChatTemplateHistory.
    /// </summary>
    ChatType[] ChatTypePriorities = ((ChatType[])Enum.GetValues(typeof(ChatType))).OrderBy(t => t).ToArray();
    /// <summary>
    /// Maps each variable kind to the placeholder text that ApplyTemplateToEntry searches for in a
    /// template string. A kind must be registered before any entry that needs it is filled, or the
    /// lookup throws KeyNotFoundException.
    /// </summary>
    Dictionary<ChatVariables, string> ChatVariableFlags = new Dictionary<ChatVariables, string>();

    /// <summary>
    /// Backing fields for the lazily built tables below; each stays null until its property is
    /// first read.
    /// </summary>
    DataTable _pronounTable;
    DataTable _attributeDescriptions;
    DataTable _characteristicDescriptions;
    DataTable _cultureDescriptions;
    DataTable _compositionDescriptions;
    DataTable _sitFactorDescriptions;

    /// <summary>
    /// Creates the columns on first read but adds no rows, so rows must be added through this
    /// property before GetPronoun is called. Lookups read cells by position, so the column order
    /// (Gender, Type, Perspective, Group, Pronoun) is part of the contract, and each key cell must
    /// convert to the number of the matching enum value.
    /// </summary>
    public DataTable PronounTable
    {
        get
        {
            if (_pronounTable == null)
            {
                _pronounTable = new DataTable();
                _pronounTable.Columns.Add("Gender");
                _pronounTable.Columns.Add("Type");
                _pronounTable.Columns.Add("Perspective");
                _pronounTable.Columns.Add("Group");
                _pronounTable.Columns.Add("Pronoun");

            }
            return _pronounTable;
        }
    }

    /// <summary>
    /// Rows are matched on Format, Level and Attribute by position, and GetAttributeDescription
    /// returns the Text cell at position 3.
    /// </summary>
    public DataTable AttributeDescriptions
    {
        get
        {
            if (_attributeDescriptions == null)
            {
                _attributeDescriptions = new DataTable();
                _attributeDescriptions.Columns.Add("Format");
                _attributeDescriptions.Columns.Add("Level");
                _attributeDescriptions.Columns.Add("Attribute");
                _attributeDescriptions.Columns.Add("Text");
            }
            return _attributeDescriptions;
        }
    }

    /// <summary>
    /// Same layout as the attribute table, with Dimension holding a characteristic. Its reader
    /// returns null instead of throwing when no row matches.
    /// </summary>
    public DataTable CharacteristicDescriptions
    {
        get
        {
            if (_characteristicDescriptions == null)
            {
                _characteristicDescriptions = new DataTable();
                _characteristicDescriptions.Columns.Add("Format");
                _characteristicDescriptions.Columns.Add("Level");
                _characteristicDescriptions.Columns.Add("Dimension");
                _characteristicDescriptions.Columns.Add("Text");
            }
            return _characteristicDescriptions;
        }
    }

    /// <summary>
    /// Same four-column layout, with Dimension holding a culture dimension; GetCultureDescription
    /// throws when no row matches.
    /// </summary>
    public DataTable CultureDescriptions
    {
        get
        {
            if (_cultureDescriptions == null)
            {
                _cultureDescriptions = new DataTable();
                _cultureDescriptions.Columns.Add("Format");
                _cultureDescriptions.Columns.Add("Level");
                _cultureDescriptions.Columns.Add("Dimension");
                _cultureDescriptions.Columns.Add("Text");
            }
            return _cultureDescriptions;
        }
    }

    /// <summary>
    /// Has no Level column, so GetCompositionDescription matches only two keys and reads the text
    /// from position 2.
    /// </summary>
    public DataTable CompositionDescriptions
    {
        get
        {
            if (_compositionDescriptions == null)
            {
                _compositionDescriptions = new DataTable();
                _compositionDescriptions.Columns.Add("Format");
                _compositionDescriptions.Columns.Add("Composition");
                _compositionDescriptions.Columns.Add("Text");
            }
            return _compositionDescriptions;
        }
    }

    /// <summary>
    /// Matched on Format, Level and SitFactor; GetSituationFactorDescription throws when no row
    /// matches.
    /// </summary>
    public DataTable SituationFactorDescriptions
    {
        get
        {
            if (_sitFactorDescriptions == null)
            {
                _sitFactorDescriptions = new DataTable();
                _sitFactorDescriptions.Columns.Add("Format");
                _sitFactorDescriptions.Columns.Add("Level");
                _sitFactorDescriptions.Columns.Add("SitFactor");
                _sitFactorDescriptions.Columns.Add("Text");
            }
            return _sitFactorDescriptions;
        }
    }

    #region STATIC
    /// <summary>
    /// Inclusive upper bounds on the health fraction for each qualifier: up to 0.2 is LOW, up to
    /// 0.4 is MED, and up to 1.0 is HIGH.
    /// </summary>
    static Dictionary<float, RelativeDescriptionQualifiers> _healthCategoryQualifier = new Dictionary<float, RelativeDescriptionQualifiers>() { { 0.2f, RelativeDescriptionQualifiers.LOW }
                                                                                                                                                  , { 0.4f, RelativeDescriptionQualifiers.MED }
                                                                                                                                                  , { 1.0f, RelativeDescriptionQualifiers.HIGH } };

    /// <summary>
    /// Returns the qualifier of the smallest bound that is at least the given fraction. For
    /// example, 0.3 fails 0.2 and passes 0.4, giving MED, while 0.2 is LOW because the bounds are
    /// inclusive. A value that passes no bound keeps the LOW default.
    /// </summary>
    public static RelativeDescriptionQualifiers GetHealthAsQualifier(float healthPercent)
    {
        RelativeDescriptionQualifiers healthQualifier = RelativeDescriptionQualifiers.LOW;
        // Clamping means a fraction above full health, such as 1.5, still reaches the 1.0 bound
        // and gives HIGH instead of falling through to the LOW default.
        if (healthPercent > 1.0f)
            healthPercent = 1.0f;

        // Dictionary enumeration order is not guaranteed, so the bounds are sorted ascending; the
        // first one passed must be the tightest.
        foreach (var categoryItem in _healthCategoryQualifier.OrderBy(kvp => kvp.Key))
        {
            if (healthPercent <= categoryItem.Key)
            {
                healthQualifier = categoryItem.Value;
                break;
            }
        }

        return healthQualifier;
    }

    /// <summary>
    /// Index 0 holds the low chat type and index 1 the high one, for reports about the speaker;
    /// MatchSituationToChatType picks by that position.
    /// </summary>
    static Dictionary<AgentManager.SituationFactors, ChatType[]> _sitReportToChatType = new Dictionary<AgentManager.SituationFactors, ChatType[]>()
    {
        {AgentManager.SituationFactors.ISOLATION
          , new ChatType[]{ ChatType.SIT_REPORT_SELF_ISOLATION_LOW, ChatType.SIT_REPORT_SELF_ISOLATION_HIGH} },
        {AgentManager.SituationFactors.CONFINEMENT
          , new ChatType[]{ ChatType.SIT_REPORT_SELF_CONFINE_LOW, ChatType.SIT_REPORT_SELF_CONFINE_HIGH} },
        {AgentManager.SituationFactors.COLLAPSE
          , new ChatType[]{ ChatType.SIT_REPORT_SELF_DESTRUCT_LOW, ChatType.SIT_REPORT_SELF_DESTRUCT_HIGH} },
        {AgentManager.SituationFactors.COMBAT
          , new ChatType[]{ ChatType.SIT_REPORT_SELF_COMBAT_LOW, ChatType.SIT_REPORT_SELF_COMBAT_HIGH} },
        {AgentManager.SituationFactors.DEATH
          , new ChatType[]{ ChatType.SIT_REPORT_SELF_CORPSE_LOW, ChatType.SIT_REPORT_SELF_CORPSE_HIGH} },
    };

    /// <summary>
    /// Same low/high layout as the table above, for reports about someone other than the speaker.
    /// </summary>
    static Dictionary<AgentManager.SituationFactors, ChatType[]> _sitReportOnOtherToChatType = new Dictionary<AgentManager.SituationFactors, ChatType[]>()
    {
        {AgentManager.SituationFactors.ISOLATION
          , new ChatType[]{ ChatType.SIT_REPORT_OTHER_ISOLATION_LOW, ChatType.SIT_REPORT_OTHER_ISOLATION_HIGH} },
        {AgentManager.SituationFactors.CONFINEMENT
          , new ChatType[]{ ChatType.SIT_REPORT_OTHER_CONFINE_LOW, ChatType.SIT_REPORT_OTHER_CONFINE_HIGH} },
        {AgentManager.SituationFactors.COLLAPSE
          , new ChatType[]{ ChatType.SIT_REPORT_OTHER_DESTRUCT_LOW, ChatType.SIT_REPORT_OTHER_DESTRUCT_HIGH} },
        {AgentManager.SituationFactors.COMBAT
          , new ChatType[]{ ChatType.SIT_REPORT_OTHER_COMBAT_LOW, ChatType.SIT_REPORT_OTHER_COMBAT_HIGH} },
        {AgentManager.SituationFactors.DEATH
          , new ChatType[]{ ChatType.SIT_REPORT_OTHER_CORPSE_LOW, ChatType.SIT_REPORT_OTHER_CORPSE_HIGH} },
    };

    /// <summary>
    /// Chooses the table by onSelf and the entry by isHigh. A factor missing from the table throws
    /// KeyNotFoundException.
    /// </summary>
    public static ChatType? MatchSituationToChatType(AgentManager.SituationFactors sitFactor, bool isHigh, bool onSelf)
    {
        var sitMatches = onSelf ? _sitReportToChatType : _sitReportOnOtherToChatType;
        // Low-level reports on oneself about collapse or death give no chat type, so callers must
        // handle null even though the self table has LOW entries for both.
        if (onSelf && !isHigh)
        {
            if (sitFactor == AgentManager.SituationFactors.COLLAPSE || sitFactor == AgentManager.SituationFactors.DEATH)
                return null;
        }
        return sitMatches[sitFactor][isHigh ? 1 : 0];
    }

    /// <summary>
    /// Short status texts per damage critical, read by GetCritBuffText; a critical that is not
    /// listed throws on lookup.
    /// </summary>
    static Dictionary<ArtifactTemplateManager.DamageCriticals, string> _critBuffStrings = new Dictionary<ArtifactTemplateManager.DamageCriticals, string>()
    {
          { ArtifactTemplateManager.DamageCriticals.CHAIN,       "Damage effects chaining to others" }
        , { ArtifactTemplateManager.DamageCriticals.CONFUSION,   "Confused" }
        , { ArtifactTemplateManager.DamageCriticals.DISSOLVE,    "Receiving more damage" }
        , { ArtifactTemplateManager.DamageCriticals.FLAMING,     "On fire" }
        , { ArtifactTemplateManager.DamageCriticals.KNOCKBACK,   "Knocked back" }
        , { ArtifactTemplateManager.DamageCriticals.PANIC,       "Panicked" }
        , { ArtifactTemplateManager.DamageCriticals.PENETRATION, "Damage passing through" }
        , { ArtifactTemplateManager.DamageCriticals.SLOW,        "Slowed" }
        , { ArtifactTemplateManager.DamageCriticals.STUN,        "Stunned" }
    };

    /// <summary>
    /// Each %morphology% token is replaced with the enemy's morphology name by GetCritOnEnemyText;
    /// entries without the token come out unchanged.
    /// </summary>
    static Dictionary<ArtifactTemplateManager.DamageCriticals, string> _critOnEnemy = new Dictionary<ArtifactTemplateManager.DamageCriticals, string>()
    {
          { ArtifactTemplateManager.DamageCriticals.CHAIN,       "Damage chaining on that %morphology%"}
        , { ArtifactTemplateManager.DamageCriticals.CONFUSION,   "%morphology% is confused" }
        , { ArtifactTemplateManager.DamageCriticals.DISSOLVE,    "Lowered resistances on that %morphology%" }
        , { ArtifactTemplateManager.DamageCriticals.FLAMING,     "%morphology% is on fire" }
        , { ArtifactTemplateManager.DamageCriticals.KNOCKBACK,   "Knocked it back" }
        , { ArtifactTemplateManager.DamageCriticals.PANIC,       "%morphology% is fleeing" }
        , { ArtifactTemplateManager.DamageCriticals.PENETRATION, "%morphology% hit, penetrated" }
        , { ArtifactTemplateManager.DamageCriticals.SLOW,        "%morphology% slowed" }
        , { ArtifactTemplateManager.DamageCriticals.STUN,        "Stunned that %morphology%" }
    };

    public static string GetCritBuffText(ArtifactTemplateManager.DamageCriticals crit)
    {
        return _critBuffStrings[crit];
    }

    /// <summary>
    /// Looks up the enemy's template morphology in MorphologyToName, so both the critical and the
    /// morphology must be present in their maps.
    /// </summary>
    public static string GetCritOnEnemyText(ArtifactTemplateManager.DamageCriticals crit, EnemyAgentGameEntity enemy)
    {
        return _critOnEnemy[crit].Replace("%morphology%", MorphologyToName[enemy.GetGameModel<AgentGameModel>().template.Morphology]);
    }
    #endregion STATIC

    /// <summary>
    /// Matches the Format, Level and SitFactor cells by position against the enum numbers. First
    /// throws InvalidOperationException if no row matches, so every combination that is asked for
    /// needs a row.
    /// </summary>
    public string GetSituationFactorDescription(ChatFormat format, AgentManager.SituationFactors factor, RelativeDescriptionQualifiers level)
    {
        return SituationFactorDescriptions.ToEnumerable()
                                 .Where(row => Convert.ToInt32(row[0]) == (int)format &&
                                               Convert.ToInt32(row[1]) == (int)level &&
                                               Convert.ToInt32(row[2]) == (int)factor)
                                 .Select(row => (string)row[3])
                                 .First();
    }

    /// <summary>
    /// Needs one row per gender, type, perspective and group combination, and returns the Pronoun
    /// cell. A missing combination throws, because First is used.
    /// </summary>
    public string GetPronoun(AgentTemplate.Genders gender, PronounTypes type, PronounPerspectives perspective, PronounGroups grouping)
    {
        return PronounTable.ToEnumerable()
                           .Where(row => Convert.ToInt32(row[0]) == (int)gender &&
                                         Convert.ToInt32(row[1]) == (int)type &&
                                         Convert.ToInt32(row[2]) == (int)perspective &&
                                         Convert.ToInt32(row[3]) == (int)grouping)
                           .Select(row => (string)row[4])
                           .First();
    }

    /// <summary>
    /// Turns a bias and a minimum/maximum pair (minMax[0], minMax[1]) into a description level. The
    /// branches are tested in order, so the MED branch also catches LOW and ANY biases whenever min
    /// is above 2.
    /// </summary>
    private RelativeDescriptionQualifiers ConvertBiasAndAttributeToDescriptionQualifierLevel(AgentTemplate.Biases bias
                                                                                            , int[] minMax)
    {
        var min = minMax[0];
        var max = minMax[1];

        // HIGH needs bias HIGH, min at least 3, and min exceeding max by 2 or more. For example,
        // min 5 and max 3 gives 5-3=2, so HIGH. With min 4 and max 6, the difference is -2, so
        // this branch fails and the next one applies.
        if (bias == AgentTemplate.Biases.HIGH
            && min >= 3
            && (min - max) >= 2)
        {
            return RelativeDescriptionQualifiers.HIGH;
        }
        else if (min > 2
                 && (min - max) <= 3)
        {
            // Any bias with min above 2 and min-max at most 3 is MED. For example, ANY with min 4
            // and max 5 lands here, not at VARIES.
            return RelativeDescriptionQualifiers.MED;
        }
        else if (bias == AgentTemplate.Biases.LOW
                 && min <= 2)
        {
            // Reached only when min is 2 or less, or when min exceeds max by more than 3.
            return RelativeDescriptionQualifiers.LOW;
        }
        else if (bias == AgentTemplate.Biases.ANY)
        {
            // VARIES applies only to ANY biases that skipped the MED branch, such as min 1.
            return RelativeDescriptionQualifiers.VARIES;
        }
        // Fallback for the remaining cases, such as bias HIGH with min 2, or bias LOW with min 5
        // and max 1.
        return RelativeDescriptionQualifiers.MED;
    }

    /// <summary>
    /// Derives the level from the bias and range, then uses the level-based overload for the table
    /// lookup.
    /// </summary>
    public string GetAttributeDescription(ChatFormat format 
                                          , AgentTemplate.Biases bias
                                          , int[] minMax
                                          , AgentTemplate.Attributes attribute)
    {
        return GetAttributeDescription(format
                                       , ConvertBiasAndAttributeToDescriptionQualifierLevel(bias, minMax)
                                       , attribute);
    }

    /// <summary>
    /// Throws if the table has no row for this format, level and attribute.
    /// </summary>
    public string GetAttributeDescription(ChatFormat format
                                                 , RelativeDescriptionQualifiers level
                                                 , AgentTemplate.Attributes attribute)
    {
        return AttributeDescriptions.ToEnumerable()
                                    .Where(row => Convert.ToInt32(row[0]) == (int)format &&
                                                  Convert.ToInt32(row[1]) == (int)level &&
                                                  Convert.ToInt32(row[2]) == (int)attribute)
                                    .Select(row => (string)row[3])
                                    .First();
    }

    /// <summary>
    /// Throws if the table has no row for this format, level and dimension.
    /// </summary>
    public string GetCultureDescription(ChatFormat format
                                                 , RelativeDescriptionQualifiers level
                                                 , CultureManager.AgentCultureDimensions dimension)
    {
        return CultureDescriptions.ToEnumerable()
                                  .Where(row => Convert.ToInt32(row[0]) == (int)format &&
                                                Convert.ToInt32(row[1]) == (int)level &&
                                                Convert.ToInt32(row[2]) == (int)dimension)
                                  .Select(row => (string)row[3])
                                  .First();
    }

    /// <summary>
    /// Unlike the other lookups, returns null when nothing matches, so callers must handle a
    /// missing description.
    /// </summary>
    public string GetCharacteristicDescription(ChatFormat format
                                                , RelativeDescriptionQualifiers level
                                                , CharacteristicsManager.AgentCharacteristicDimensions characteristic)
    {
        return CharacteristicDescriptions.ToEnumerable()
                                         .Where(row => Convert.ToInt32(row[0]) == (int)format &&
                                                       Convert.ToInt32(row[1]) == (int)level &&
                                                       Convert.ToInt32(row[2]) == (int)characteristic)
                                         .Select(row => (string)row[3])
                                         .FirstOrDefault();
    }

    /// <summary>
    /// Throws if the table has no row for this format and composition.
    /// </summary>
    public string GetCompositionDescription(ChatFormat format
                                                     , ArtifactTemplateManager.CompositionTypes composition)
    {
        return CompositionDescriptions.ToEnumerable()
                                      .Where(row => Convert.ToInt32(row[0]) == (int)format &&
                                                    Convert.ToInt32(row[1]) == (int)composition)
                                      .Select(row => (string)row[2])
                                      .First();
    }

    /// <summary>
    /// Display names for morphologies, used by the critical texts and by chat entries that name an
    /// enemy. A morphology not listed here throws on lookup.
    /// </summary>
    public static Dictionary<AgentTemplate.Morphologies, string> MorphologyToName = new Dictionary<AgentTemplate.Morphologies, string>() { { AgentTemplate.Morphologies.TYPE_A, "Type A" }
                                                                                                                                    , { AgentTemplate.Morphologies.TYPE_B, "Type B" }
                                                                                                                                    , { AgentTemplate.Morphologies.TYPE_C, "Type C" }
                                                                                                                                    , { AgentTemplate.Morphologies.TYPE_D, "Type D" } };
    
    /// <summary>
    /// Builds a shape title from the first body-composition entry and the minimum part counts
    /// (Value[0]), then optionally lists notable parts. The pieces are joined with "." and
    /// returned. First throws if the template has no composition weights.
    /// </summary>
    public string GetBodyPartOverview(ChatFormat format, AgentTemplate template, bool forceFullPartDescription=false)
    {
        var desc = new StringBuilder("");
        var shapeTitles = new List<string>();
        if (template.bodyCompositionWeights.First().Key.type == ArtifactTemplateManager.CompositionTypes.EXOSKELETAL)
        {
            var num = 0;
            // Adds arms and legs together, so four arms and two legs count as 6.
            foreach (var bp in template.bodyPartsMinMax)
            {
                if (bp.Key.label == ArtifactTemplateManager.BodyParts.ARM
                    || bp.Key.label == ArtifactTemplateManager.BodyParts.LEG)
                {
                    num += bp.Value[0];
                }
            }

            // Six to eleven limbs in total, both ends inclusive, are called Insectoid. Any other
            // total leaves the list empty here.
            if (num >= 6 && num <= 11)
                shapeTitles.Add("Insectoid");
            
        }
        else if (template.bodyCompositionWeights.First().Key.type == ArtifactTemplateManager.CompositionTypes.ENDOSKELETAL)
        {
            var legs = 0;
            var arms = 0;
            var head = 0;
            foreach (var bp in template.bodyPartsMinMax)
            {
                var part = bp.Key.label;
                var num = bp.Value[0];
                if (part == ArtifactTemplateManager.BodyParts.ARM)
                    arms += num;
                else if (part == ArtifactTemplateManager.BodyParts.LEG)
                    legs += num;
                else if (part == ArtifactTemplateManager.BodyParts.HEAD)
                    head += num;
            }

            // Needs exactly two legs, two arms and one head in total. Extra entries for the same
            // part are summed first, so two arm entries of 1 each also qualify.
            if (legs == 2 && arms == 2 && head == 1)
                shapeTitles.Add("Humanoid");
        }

        // Any template matching neither shape, including other composition types, is called
        // "Highly unusual".
        if (!shapeTitles.Any())
            shapeTitles.Add("Highly unusual");

        // A part is listed when its minimum count is above importantIfMoreThan or below
        // importantIfLessThan, or when forceFullPartDescription is set. A count of 0 reads "no"
        // with the plural name, a count of 1 uses the singular name, and the text is lowercased
        // before title casing.
        var numBits = template.bodyPartsMinMax
                              .Where(bp => forceFullPartDescription 
                                           || bp.Value[0] > bp.Key.importantIfMoreThan 
                                           || bp.Value[0] < bp.Key.importantIfLessThan)
                              .Select(bp => new {bp, count = bp.Value[0] == 0 ? "no" : bp.Value[0].DigitToWord()})
                              .Select(a => a.count + " " + (a.bp.Value[0] == 1 ? a.bp.Key.name.ToLower() : a.bp.Key.pluralName.ToLower()));
        // The query is lazy and is run again here and in the join. No part passing the filter
        // means no part list is appended.
        if(numBits.Any())
            shapeTitles.Add(numBits.JoinAsString(",").StringToTitleCase());

        return shapeTitles.JoinAsString(".");

    }

    /// <summary>
    /// Describes movement from the first motility-weight entry only. Returns null for ground movers
    /// without wings and for any motility not tested here.
    /// </summary>
    public string GetMotilityDescription(ChatFormat format, AgentTemplate template)
    {
        string move = null;
        if (template.motilityWeights.First().Key.type == CharacteristicsManager.AgentMotilities.AERIAL)
        {
            move = "Can fly through the air";
        }
        else if (template.motilityWeights.First().Key.type == CharacteristicsManager.AgentMotilities.JUMPING)
        {
            move = "Moves along the ground but can leap long distances";
        }
        else if (template.motilityWeights.First().Key.type == CharacteristicsManager.AgentMotilities.GROUND)
        {
            // Wings count only for ground movers, and only when their minimum count is above zero.
            if (template.bodyPartsMinMax.Any(bp => bp.Key.label == ArtifactTemplateManager.BodyParts.WING
                                                   && bp.Value[0] > 0))
            {
                move = "Vestigial wings, not used for movement";
            }
        }

        return move;
    }

    #region STATIC 

    /// <summary>
    /// Candidate wound phrases per damage method; GetWoundsOnAliens picks one per call with the
    /// Random extension.
    /// </summary>
    static Dictionary<ArtifactTemplateManager.DamageMethods, string[]> _methodWounds = 
        new Dictionary<ArtifactTemplateManager.DamageMethods, string[]>()
        {
              { ArtifactTemplateManager.DamageMethods.BALLISTIC, new string[]{ "Riddled with projectiles", "Bullet wounds", "Several projectile wounds", "Open wounds" } }
            , { ArtifactTemplateManager.DamageMethods.BEAM,      new string[]{ "Intense energy effects", "Cauterised wounds", "High-energy beam", "Penetrating wounds" } }
            , { ArtifactTemplateManager.DamageMethods.BLAST,     new string[]{ "Embedded shrapnel", "Missing limbs", "Blast wave injuries", "Perforating wounds" } }
            , { ArtifactTemplateManager.DamageMethods.MELEE,     new string[]{ "Deep cuts", "Sliced up", "Torn apart", "Incised wounds", "Flayed skin", "Puncture wounds" } }
        };

    /// <summary>
    /// Phrases for secondary damage effects. BASE has no entry here, which is why GetWoundsOnAliens
    /// skips it.
    /// </summary>
    static Dictionary<ArtifactTemplateManager.DamageEffects, string[]> _effectWounds =
    new Dictionary<ArtifactTemplateManager.DamageEffects, string[]>()
        {
              { ArtifactTemplateManager.DamageEffects.CHEMICAL, new string[]{ "Chemical damage", "Chemical burns", "Toxic injuries" } }
            , { ArtifactTemplateManager.DamageEffects.COLD,     new string[]{ "Low temperature damage", "Chilblains", "Frostbite" } }
            , { ArtifactTemplateManager.DamageEffects.CYBER,    new string[]{ "Electrical burns" } }
            , { ArtifactTemplateManager.DamageEffects.HEAT,     new string[]{ "Severe burns", "Heat damage", "High temperature damage" } }
            , { ArtifactTemplateManager.DamageEffects.NEURAL,   new string[]{ "Contorted posture", "Curled in a ball", "Scratch marks on face", "Hair pulled out" } }
            , { ArtifactTemplateManager.DamageEffects.SHOCK,    new string[]{ "Electrical burns", "Seized muscles", "Contorted", "Burnt skin" } }
            , { ArtifactTemplateManager.DamageEffects.SONIC,    new string[]{ "Ears bleeding", "Shattered bones", "Ruptured organs", "Incised wounds" } }
            , { ArtifactTemplateManager.DamageEffects.SPECTRAL,   new string[]{ "Contorted posture", "Curled in a ball", "Scratch marks on face", "Hair pulled out", "Eyes missing" } }
        };

    /// <summary>
    /// Always gives one method phrase and, for a non-BASE effect, appends ". " and one effect
    /// phrase. A method or effect missing from its map throws.
    /// </summary>
    public static string GetWoundsOnAliens(ArtifactTemplateManager.DamageMethods method, ArtifactTemplateManager.DamageEffects? effect)
    {
        var wound = _methodWounds[method].Random();
        if (effect.HasValue && effect.Value != ArtifactTemplateManager.DamageEffects.BASE)
            wound += ". " + _effectWounds[effect.Value].Random();
        return wound;
    }

    /// <summary>
    /// Phrases that finish a sentence after "Shot"; the other arrays below start their own
    /// sentence.
    /// </summary>
    static string[] _ballisticShooting = new string[] { "in the head",
                                                        "through the skull",
                                                        "between the eyes",
                                                        "in the chest",
                                                        "in the abdomen",
                                                        "through the spine" };
    static string[] _beamShooting = new string[] { "Sliced in half",
                                                    "Vaporised",
                                                    "Perforated",
                                                    "Decapitated" };
    static string[] _blastShooting = new string[] { "Blown up",
                                                    "Blown apart",
                                                    "Obliterated" };
    static string[] _meleeAttack = new string[] { "Torn up",
                                                  "Torn apart",
                                                  "Shredded",
                                                  "Eviscerated",
                                                  "Cut to pieces",
                                                  "Disembowled" };
    /// <summary>
    /// Openings for deaths in a collapse, followed by " the " and the location name.
    /// </summary>
    static string[] _crushed = new string[] { "Crushed inside", "Trapped inside", "Did not make out of" };

    /// <summary>
    /// Builds up to two sentences. The location sentence needs a current location and a partition,
    /// and the cause sentence needs a method and an attacker. Returns an empty string when neither
    /// applies.
    /// </summary>
    public static string GetDeathTextOnDeadnaut(ArtifactTemplateManager.DamageMethods? method
                                                 , GameEntity attacker=null
                                                 , PartitionGameEntity partition=null)
    {
        string text = "";
        var loc = LocationGameEntity.CurrentLocation;
        if (loc != null && partition != null)
        {
            // No damage method is taken to mean the partition collapsed on the victim.
            if (!method.HasValue)
            {
                text += _crushed.Random() + " the " + loc.GetGameModel<LocationGameModel>().Name + " when "
                         + partition.GetGameModel<PartitionGameModel>().FullName + " collapsed. ";
            }
            else
            {
                text += "Killed aboard the " + loc.GetGameModel<LocationGameModel>().Name + " in "
                    + partition.GetGameModel<PartitionGameModel>().FullName + ". ";
            }
        }

        // Without an attacker, only the location sentence (if any) is returned, even when a method
        // is known.
        if (method.HasValue && attacker != null)
        {
            string attackerName = "";
            if (attacker is DeadnautAgentGameEntity)
            {
                attackerName = attacker.GetGameModel<AgentGameModel>().FullName;
            }
            else if (attacker is EnemyAgentGameEntity)
            {
                // The species name comes from the enemy template's knowledge, with "unknown
                // entity" used while the name is null, and the result then goes through AorAn.
                var enemyknow = (attacker.GetGameModel<AgentGameModel>().template.Knowledge) as EnemySpeciesMirror;
                var nameToUse = "unknown entity";
                if (enemyknow.SpeciesName != null)
                    nameToUse = enemyknow.SpeciesName;
                attackerName = nameToUse.AorAn();
            }
            else if (attacker is SentinelGameEntity)
            {
                attackerName = "a Sentinel";
            }

            // An attacker of any other entity type leaves the name empty, so the text ends in "by
            // ". For example, BALLISTIC from a Sentinel gives "Shot in the chest by a Sentinel"
            // (or another random location).
            if (method == ArtifactTemplateManager.DamageMethods.BALLISTIC)
            {
                text += "Shot " + _ballisticShooting.Random() + " by " + attackerName;
            }
            else if (method == ArtifactTemplateManager.DamageMethods.BEAM)
            {
                text += _beamShooting.Random() + " by " + attackerName;
            }
            else if (method == ArtifactTemplateManager.DamageMethods.BLAST)
            {
                text += _blastShooting.Random() + " by " + attackerName;
            }
            else
            {
                // MELEE and any method not tested above use the melee phrases.
                text += _meleeAttack.Random() + " by " + attackerName;
            }
        }

        return text;
    }
    #endregion STATIC

    /// <summary>
    /// Builds "Weapons: …. Protection: …. Special: …. ", leaving out empty sections, and returns an
    /// empty string if all three are empty. Artifact wielders are described by their equipped
    /// slots, and other agents by their active items and body parts.
    /// </summary>
    public string GetArmamentDescription(ChatFormat format, AgentGameModel model)
    {
        List<string> weapons = new List<string>();
        List<string> specials = new List<string>();
        List<string> protection = new List<string>();
        StringBuilder desc = new StringBuilder();

        // Lazy query over the primary and side-arm slots, skipping empty slots; it is re-run on
        // each use below.
        var activeItems = model.EquippedItems.Where(kvp => (kvp.Key == ArtifactTemplateManager.EquipTypes.PRIMARY
                                                                || kvp.Key == ArtifactTemplateManager.EquipTypes.SIDE_ARM) 
                                                            && kvp.Value != null);
        // For wielders, passive and suit items are reported only when at least one weapon is
        // equipped.
        if (model.template.canWieldArtifacts)
        {
            if (activeItems.Any())
            {
                // All weapon names become a single comma-joined entry, so the later ";" join
                // separates nothing for wielders.
                weapons.Add(activeItems.Select(wep => wep.Value.name).JoinAsString(","));

                // do item & suit (long form)
                if (model.EquippedItems[ArtifactTemplateManager.EquipTypes.PASSIVE] != null)
                    specials.Add(model.EquippedItems[ArtifactTemplateManager.EquipTypes.PASSIVE].name);

                if (model.EquippedItems[ArtifactTemplateManager.EquipTypes.SUIT] != null)
                    protection.Add(model.EquippedItems[ArtifactTemplateManager.EquipTypes.SUIT].name);
            }
        }
        else
        {
            // Non-wielders get one entry per active item. The plural name is used when more than
            // one body part shares the item's name.
            foreach (var active in activeItems)
            {
                if (model.bodyParts.Count(bp => bp.name == active.Value.name) > 1)
                    weapons.Add(active.Value.pluralName);
                else
                    weapons.Add(active.Value.name);
            }

            // do biological body parts
            foreach (var part in model.bodyParts)
            {
                // A body part counts as protection if it has any defensive bonus against damage
                // effects or methods, or if it has a stealth profile whose values sum below zero.
                var addit = false;
                // protection from damage
                if (part.GetDefensiveDamageEffectBonuses().Count
                    + part.GetDefensiveDamageMethodBonuses().Count > 0)
                {
                    addit = true;
                }

                // stealth
                var stealth = part.GetStealthProfile();
                if (stealth != null)
                {
                    if (stealth.Values.Sum() < 0)
                        addit = true;
                }

                if (addit)
                    protection.Add(part.name);
            }

        }

        if (weapons.Any())
        {
            desc.Append("Weapons: " + weapons.JoinAsString(";") + ". ");
        }

        if (protection.Any())
        {
            desc.Append("Protection: " + protection.JoinAsString(";") + ". ");
        }

        if (specials.Any())
        {
            desc.Append("Special: " + specials.JoinAsString(";") + ". ");
        }

        return desc.ToString();
    }

    /// <summary>
    /// Every chat type gets an empty template set and an empty history before any template is
    /// loaded.
    /// </summary>
    public ChatterBox()
    {
        ChatTemplates = new Dictionary<ChatType, HashSet<ChatTemplate>>();
        foreach (ChatType type in ChatTypePriorities)
        {
            ChatTemplates.Add(type, new HashSet<ChatTemplate>());
        }

        ClearHistory();
    }

    /// <summary>
    /// Replaces the whole history with an empty list per chat type; SetChatText depends on every
    /// type having a list.
    /// </summary>
    private void ClearHistory()
    {
        ChatTemplateHistory = new Dictionary<ChatType, List<ChatTemplate>>();
        foreach (ChatType type in ChatTypePriorities)
        {
            ChatTemplateHistory.Add(type, new List<ChatTemplate>());
        }
    }

    /// <summary>
    /// Registers the template under each of its chat types. Because the sets are HashSets, loading
    /// an equal template twice keeps only one copy.
    /// </summary>
    public void LoadChatTemplate(ChatTemplate chatTemplate)
    {
        foreach (ChatType type in chatTemplate.ChatTypes)
        {
            ChatTemplates[type].Add(chatTemplate);
        }
    }

    /// <summary>
    /// Dictionary.Add throws ArgumentException if the same variable kind is registered twice.
    /// </summary>
    public void RegisterChatVariable(ChatVariables variableType,string variable)
    {
        ChatVariableFlags.Add(variableType, variable);
    }

    /// <summary>
    /// Picks a template for the entry and writes the filled text to entry.Chatter. Templates and
    /// variables must already be loaded, and the method throws when no template suits the entry's
    /// type, counts and tone.
    /// </summary>
    public void SetChatText(ChatEntry entry)
    {
        // FREE entries keep whatever Chatter text they already have.
        if (entry.ChatType == ChatType.FREE) return;

        ChatTemplate selectedTemplate = null;

        List<ChatTemplate> suitableTemplates = FindTemplatesForEntry(entry);
        if (suitableTemplates.Count == 0)
        {
            throw new Exception("Could not find suitable template for chat entry: "
                                    + entry.ChatType
                                    + " | " + entry.ChatTone
                                    + " | items " + entry.ItemsPrimary.Count
                                    + " | others " + entry.OthersPrimary.Count
                                    + " | rooms " + entry.PartitionsPrimary.Count);
        }

        // Lazy filter, evaluated by both Count and First below before the history is changed, so
        // both see the same state.
        var unusedTemplates = suitableTemplates.Where(t => !ChatTemplateHistory[entry.ChatType].Contains(t));

        // Every suitable template has been used. The oldest suitable one in the history is reused
        // and the history restarts, so the cycle begins again.
        if (unusedTemplates.Count() == 0)
        {
            // The history holds templates from earlier entries with different counts too. Only
            // those suitable for this entry are taken here.
            selectedTemplate = ChatTemplateHistory[entry.ChatType].First(t => suitableTemplates.Contains(t));
            // Example: suitable {A, B} and history [A, B] selects A, and the history becomes [A]
            // once it is appended below. The next call with the same counts then finds B unused.
            // The First above cannot fail, because every suitable template is in the history.
            ChatTemplateHistory[entry.ChatType] = new List<ChatTemplate>();
        }
        else
        {
            // The suitable list is already shuffled, with templates matching the exact tone placed
            // first, so this is a random pick that favours the desired tone.
            selectedTemplate = unusedTemplates.First();
        }

        // Recording happens after the text is filled, so a throw during filling leaves the history
        // unchanged.
        entry.Chatter = ApplyTemplateToEntry(selectedTemplate, entry);

        ChatTemplateHistory[entry.ChatType].Add(selectedTemplate);
    }

    /// <summary>
    /// Copies the template string and replaces each placeholder kind whose count condition holds;
    /// StringBuilder.Replace changes every occurrence. FindTemplatesForEntry only admits templates
    /// whose declared variables match these same conditions, so the branches line up with the
    /// template.
    /// </summary>
    private string ApplyTemplateToEntry(ChatTemplate template, ChatEntry entry)
    {
        StringBuilder outputText = new StringBuilder(template.TemplateString);

        if (entry.OthersPrimary.Count == 1)
        {
            var soleDN = entry.OthersPrimary.First();
            var name = soleDN.FirstName;
            // An enemy among the other participants is named by its morphology's display name
            // instead of a first name.
            if (soleDN is EnemyAgentGameModel)
                name = MorphologyToName[(soleDN as EnemyAgentGameModel).template.Morphology];
            outputText.Replace(ChatVariableFlags[ChatVariables.OTHER_PRIMARY_SINGLE],name);
        }
        // This placeholder holds the second name and rank, and is filled when exactly one alien is
        // among the other participants.
        if (entry.OthersPrimaryAliens.Count == 1)
        {
            outputText.Replace(ChatVariableFlags[ChatVariables.OTHER_PRIMARY_NAME_AND_RANK], entry.OthersPrimaryAliens.First().SecondNameAndRank);
        }

        if (entry.OthersSecondary.Count == 1)
        {
            outputText.Replace(ChatVariableFlags[ChatVariables.OTHER_SECONDARY_SINGLE],entry.OthersSecondary.First().FirstName);
        }

        // For two or more names, the list is joined by the JoinAsString extension with "," and
        // "and"; the same join is used for every multiple below.
        if (entry.OthersPrimary.Count > 1)
        {
            outputText.Replace(ChatVariableFlags[ChatVariables.OTHER_PRIMARY_MULTIPLE],
                                entry.OthersPrimary.Select(dn => dn.FirstName)
                                                             .JoinAsString(",", "and",true,true)
                              );
        }

        if (entry.OthersSecondary.Count > 1)
        {
            outputText.Replace(ChatVariableFlags[ChatVariables.OTHER_SECONDARY_MULTIPLE],
                                entry.OthersSecondary.Select(dn => dn.FirstName)
                                                                .JoinAsString(",", "and", true, true)
                              );
        }

        // Items are named by their name field, and partitions below by their FullName.
        if (entry.ItemsPrimary.Count == 1)
        {
            outputText.Replace(ChatVariableFlags[ChatVariables.ITEM_PRIMARY_SINGLE],entry.ItemsPrimary.First().name);
        }

        if (entry.ItemsSecondary.Count == 1)
        {
            outputText.Replace(ChatVariableFlags[ChatVariables.ITEM_SECONDARY_SINGLE],entry.ItemsSecondary.First().name);
        }

        if (entry.ItemsPrimary.Count > 1)
        {
            outputText.Replace(ChatVariableFlags[ChatVariables.ITEM_PRIMARY_MULTIPLE],
                                entry.ItemsPrimary.Select(item => item.name)
                                                                .JoinAsString(",", "and", true, true)
                              );
        }

        if (entry.ItemsSecondary.Count > 1)
        {
            outputText.Replace(ChatVariableFlags[ChatVariables.ITEM_SECONDARY_MULTIPLE],
                                entry.ItemsSecondary.Select(item => item.name)
                                                                .JoinAsString(",", "and", true, true)
                              );
        }

        if (entry.PartitionsPrimary.Count == 1)
        {
            outputText.Replace(ChatVariableFlags[ChatVariables.PARTITION_PRIMARY_SINGLE]
                               , entry.PartitionsPrimary.First().FullName);
        }

        if (entry.PartitionsSecondary.Count == 1)
        {
            outputText.Replace(ChatVariableFlags[ChatVariables.PARTITION_SECONDARY_SINGLE]
                               , entry.PartitionsSecondary.First().FullName);
        }

        if (entry.PartitionsPrimary.Count > 1)
        {
            outputText.Replace(ChatVariableFlags[ChatVariables.PARTITION_PRIMARY_MULTIPLE],
                                entry.PartitionsPrimary.Select(item => item.FullName)
                                                                .JoinAsString(",", "and", true, true)
                              );
        }

        if (entry.PartitionsSecondary.Count > 1)
        {
            outputText.Replace(ChatVariableFlags[ChatVariables.PARTITION_SECONDARY_MULTIPLE],
                                entry.PartitionsSecondary.Select(item => item.FullName)
                                                                .JoinAsString(",", "and", true, true)
                              );
        }

        return outputText.ToString();
    }

    /// <summary>
    /// Returns the templates for the entry's chat type that fit its counts and tone, shuffled, with
    /// those matching the exact tone ahead of neutral ones.
    /// </summary>
    private List<ChatTemplate> FindTemplatesForEntry(ChatEntry entry)
    {
        // Each variable kind must be declared by the template exactly when its count condition
        // holds, so the match works both ways. For example, an entry with two primary items and
        // nothing else needs ITEM_PRIMARY_MULTIPLE and none of the other listed kinds. Because >
        // binds tighter than ==, each unbracketed test compares with Count > 1. The tone passes if
        // the template includes NEUTRAL or the entry's tone. LINQ sorting is stable, so the later
        // tone sort keeps the random order within each group.
        return ChatTemplates[entry.ChatType].Where(t => t.ChatVariables.Contains(ChatVariables.OTHER_PRIMARY_SINGLE) == (entry.OthersPrimary.Count == 1)
            && t.ChatVariables.Contains(ChatVariables.OTHER_SECONDARY_SINGLE) == (entry.OthersSecondary.Count == 1)
            && t.ChatVariables.Contains(ChatVariables.OTHER_PRIMARY_MULTIPLE) == entry.OthersPrimary.Count > 1
            && t.ChatVariables.Contains(ChatVariables.OTHER_SECONDARY_MULTIPLE) == entry.OthersSecondary.Count > 1

            && t.ChatVariables.Contains(ChatVariables.ITEM_PRIMARY_SINGLE) == (entry.ItemsPrimary.Count == 1)
            && t.ChatVariables.Contains(ChatVariables.ITEM_SECONDARY_SINGLE) == (entry.ItemsSecondary.Count == 1)
            && t.ChatVariables.Contains(ChatVariables.ITEM_PRIMARY_MULTIPLE) == entry.ItemsPrimary.Count > 1
            && t.ChatVariables.Contains(ChatVariables.ITEM_SECONDARY_MULTIPLE) == entry.ItemsSecondary.Count > 1

            && t.ChatVariables.Contains(ChatVariables.PARTITION_PRIMARY_SINGLE) == (entry.PartitionsPrimary.Count == 1)
            && t.ChatVariables.Contains(ChatVariables.PARTITION_SECONDARY_SINGLE) == (entry.PartitionsSecondary.Count == 1)
            && t.ChatVariables.Contains(ChatVariables.PARTITION_PRIMARY_MULTIPLE) == entry.PartitionsPrimary.Count > 1
            && t.ChatVariables.Contains(ChatVariables.PARTITION_SECONDARY_MULTIPLE) == entry.PartitionsSecondary.Count > 1

            && t.ChatVariables.Contains(ChatVariables.OTHER_PRIMARY_NAME_AND_RANK) == (entry.OthersPrimaryAliens.Count == 1)

            && (t.ChatTones.Contains(ChatTones.NEUTRAL) || t.ChatTones.Contains(entry.ChatTone)))
            .OrderBy(t => UnityEngine.Random.Range(0f, 100f)) // randomise
            .OrderByDescending(t => t.ChatTones.Contains(entry.ChatTone)) // weight towards desired tone
            .ToList();
    }
}
