/*
 * Holds and generates one agent's state: names, body parts, attributes, relationships, equipment,
 * stims, backstory-driven skill bonuses and situational flags. FromTemplate builds a new agent in
 * a fixed order: body first, which sets bodySize for the size modifiers, then name and gender,
 * attributes, situational preferences, auto-equip for enemies, and finally ResetAgent. Skill
 * bonuses are combined from attributes, trainer backstory options and three mod dictionaries, and
 * are cached until InvalidateSkillBonusCache is called. The static modifier tables and the
 * visibility dictionary are shared by every instance. Equipment keeps clones of inventory items,
 * with stims held apart in a two-slot belt array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JetBrains.Annotations;
using UnityEngine;
using Random = UnityEngine.Random;

public class AgentGameModel : GameModel
{
    /// <summary>
    /// When _firstName is null the getter returns SecondName, so callers always get a usable name
    /// even for a mononymous agent. Assigning null makes the agent mononymous again.
    /// </summary>
    public string FirstName
    {
        get { return _firstName == null ? SecondName : _firstName; }
        set { _firstName = value; }
    }
    
    public string SecondName { get; set; }

    public string FullName
    {
        get
        {
            // A mononymous agent's full name is just SecondName, not the surname twice, which is
            // what FirstName + SecondName would give through the fallback getter.
            if ( _firstName == null )
            {
                return SecondName;
            }
            return FirstName + " " + SecondName;
        }
    }

    /// <summary>
    /// Checks the backing field rather than FirstName, because the property never reports null
    /// while SecondName is set.
    /// </summary>
    public bool IsMononymous => _firstName == null;
    
    public bool IsDead { get; set; }

    public long dbRef = -1;

    private string _firstName;

    public AgentTemplate template { get;  set; }

    public AgentTemplate.Genders gender { get; set; }

    //During gameplay effects missions etc, is there a single modifier for this model? (Plus or Minus a bit)
    public Dictionary<AgentManager.SituationFactors, int> SituationPreference = new Dictionary<AgentManager.SituationFactors,int>(EnumComparer<AgentManager.SituationFactors>.Comparer)
    {
        {AgentManager.SituationFactors.COLLAPSE, -1},
        {AgentManager.SituationFactors.ISOLATION, -1},
        {AgentManager.SituationFactors.DEATH, -1},
        {AgentManager.SituationFactors.CONFINEMENT, -1},
        {AgentManager.SituationFactors.COMBAT, -1}
    };
    /// <summary>
    /// Flags of 0 or 1 per factor, all starting at 0. UpdateSituationalFactors overwrites them from
    /// the current location, while SituationPreference holds the agent's own 0/1 leaning once
    /// GenerateSituationalPreferences replaces its -1 placeholders.
    /// </summary>
    public Dictionary<AgentManager.SituationFactors, int> SituationEnvironment = new Dictionary<AgentManager.SituationFactors,int>(EnumComparer<AgentManager.SituationFactors>.Comparer)
    {
        {AgentManager.SituationFactors.COLLAPSE, 0},
        {AgentManager.SituationFactors.ISOLATION, 0},
        {AgentManager.SituationFactors.DEATH, 0},
        {AgentManager.SituationFactors.CONFINEMENT, 0},
        {AgentManager.SituationFactors.COMBAT, 0}
    };
    /// <summary>
    /// Neutral value is 1. ResetFlawMods sets it back to 1 and reports a reset only when it
    /// differed.
    /// </summary>
    public float SituationModifier = 1f;
    
    /// <summary>
    /// Persistent scores per other agent. SetRelationship clamps every stored value to the range 1
    /// to 5.
    /// </summary>
    public Dictionary<AgentGameModel, int> _relationships = new Dictionary<AgentGameModel, int>();
    /// <summary>
    /// Scratch buffer reused by the Relationships getter so that each read does not allocate a new
    /// dictionary.
    /// </summary>
    public Dictionary<AgentGameModel, int> _relationshipMergeResult = new Dictionary<AgentGameModel, int>();
    
    /// <summary>
    /// Temporary per-agent deltas added on top of _relationships. They are not clamped, accumulate
    /// through AddRelationshipTempMod, and are cleared by ResetFlawMods.
    /// </summary>
    public Dictionary<AgentGameModel, int> RelationshipTempChange = new Dictionary<AgentGameModel, int>();

    public Dictionary<AgentGameModel,int> Relationships
    {
        get
        {
            // The same dictionary instance is cleared and refilled on every read, so a reference
            // kept from an earlier read changes when Relationships is read again. Copy it if it
            // must be held.
            _relationshipMergeResult.Clear();
            
            _relationships.MergeAndSum(RelationshipTempChange, _relationshipMergeResult, 1);
            
            return _relationshipMergeResult;
        }
    }

    public int age { get; set; }
    
    public BodyComposition bodyComposition;
    public Motility motility;
    public BodySize bodySize;

    /// <summary>
    /// GenerateBodyParts appends to this list without clearing it, so it should run once per agent.
    /// </summary>
    public List<ArtifactGameModel> bodyParts = new List<ArtifactGameModel>();
    
    /// <summary>
    /// Each attribute starts at 1. GenerateVAWG overwrites every attribute listed in the template's
    /// MinMaxAttributes. Attributes not listed keep their current value, and that value still
    /// counts against the allocation budget.
    /// </summary>
    public Dictionary<AgentTemplate.Attributes, int> VAWGBase  = new Dictionary<AgentTemplate.Attributes, int>(EnumComparer<AgentTemplate.Attributes>.Comparer)
    {
        {AgentTemplate.Attributes.VIGOR, 1},
        {AgentTemplate.Attributes.ACUITY, 1},
        {AgentTemplate.Attributes.WITS, 1},
        {AgentTemplate.Attributes.GRIT, 1}
    };

    /// <summary>
    /// Offsets added on top of VAWGBase. A positive value makes IsStimulated true and a negative
    /// one makes IsWithdrawing true. In the skill formula each point weighs 8 times a base point.
    /// </summary>
    public Dictionary<AgentTemplate.Attributes, int> VAWGmods = new Dictionary<AgentTemplate.Attributes, int> (EnumComparer<AgentTemplate.Attributes>.Comparer)
    {
        {AgentTemplate.Attributes.VIGOR, 0},
        {AgentTemplate.Attributes.ACUITY, 0},
        {AgentTemplate.Attributes.WITS, 0},
        {AgentTemplate.Attributes.GRIT, 0}
    };

    /// <summary>
    /// Buffs currently applied. Entries are added only by TryApplyBuff after a successful Apply,
    /// and are removed by TryEndBuffs or EndBuff.
    /// </summary>
    public List<BuffData> Buffs = new List<BuffData>();

    #region MODIFIERS
    /// <summary>
    /// Static lookup tables, built on first use and then shared by every agent for the rest of the
    /// process.
    /// </summary>
    private static Dictionary<BodySize, float> _sizeHealthMods;
    private static Dictionary<BodySize, float> _sizeSpeedMods;
    private static Dictionary<AgentTemplate.AgentVariants, float> _variantHealthMods;
    private static Dictionary<AgentTemplate.AgentVariants, float> _variantSpeedMods;
    private static Dictionary<AgentTemplate.AgentVariants, float> _critVariantModifiers;

    private static Dictionary<BodySize, float> sizeHealthMods
    {
        get
        {
            // Built from the body sizes registered in RootTemplateManager. The keys are those
            // BodySize objects, so lookups must use the same instances, such as the ones
            // GenerateBodyParts picks from the template weights.
            if ( _sizeHealthMods == null )
            {
                _sizeHealthMods = new Dictionary<BodySize, float>();
                
                foreach ( var size in Singleton<RootTemplateManager>.Instance.characteristics.bodySizes )
                {
                    // Only the five listed size types get an entry. A registered size of any other
                    // type is skipped, and later indexing with it throws KeyNotFoundException.
                    switch ( size.type )
                    {
                        case CharacteristicsManager.AgentSizes.TINY:
                            _sizeHealthMods.Add( size, 0.5f );
                            break;
                        case CharacteristicsManager.AgentSizes.SMALL:
                            _sizeHealthMods.Add( size, 0.75f );
                            break;
                        case CharacteristicsManager.AgentSizes.MEDIUM:
                            _sizeHealthMods.Add( size, 1f );
                            break;
                        case CharacteristicsManager.AgentSizes.LARGE:
                            _sizeHealthMods.Add( size, 1.25f );
                            break;
                        case CharacteristicsManager.AgentSizes.HUGE:
                            _sizeHealthMods.Add( size, 1.5f );
                            break;
                    }
                }
            }
            
            return _sizeHealthMods;
        }
    }

    private static Dictionary<BodySize, float> sizeSpeedMods
    {
        get
        {
            if ( _sizeSpeedMods == null )
            {
                _sizeSpeedMods = new Dictionary<BodySize, float>();
                
                // Same key set as sizeHealthMods, but larger sizes lower the value: LARGE halves
                // speed and HUGE quarters it.
                foreach ( var size in Singleton<RootTemplateManager>.Instance.characteristics.bodySizes )
                {
                    switch ( size.type )
                    {
                        case CharacteristicsManager.AgentSizes.TINY:
                            _sizeSpeedMods.Add( size, 1.25f );
                            break;
                        case CharacteristicsManager.AgentSizes.SMALL:
                            _sizeSpeedMods.Add( size, 1.1f );
                            break;
                        case CharacteristicsManager.AgentSizes.MEDIUM:
                            _sizeSpeedMods.Add( size, 1f );
                            break;
                        case CharacteristicsManager.AgentSizes.LARGE:
                            _sizeSpeedMods.Add( size, 0.5f );
                            break;
                        case CharacteristicsManager.AgentSizes.HUGE:
                            _sizeSpeedMods.Add( size, 0.25f );
                            break;
                    }
                }
            }
            
            return _sizeSpeedMods;
        }
    }

    private static Dictionary<AgentTemplate.AgentVariants, float> variantHealthMods
    {
        get
        {
            if ( _variantHealthMods == null )
            {
                // Fixed per-variant health multipliers. A variant absent from this table throws
                // when HealthModifier is read.
                _variantHealthMods = new Dictionary<AgentTemplate.AgentVariants, float>
                {
                    {AgentTemplate.AgentVariants.CONTROLLER, 1.5f},
                    {AgentTemplate.AgentVariants.HORROR, 2f},
                    {AgentTemplate.AgentVariants.POSSESSED, 0.91f},
                    {AgentTemplate.AgentVariants.DISEASED, 3f},
                    {AgentTemplate.AgentVariants.ENHANCED, 1.5f},
                    {AgentTemplate.AgentVariants.GHOST, 1.5f},
                    {AgentTemplate.AgentVariants.CRITTER, 0.75f},
                    {AgentTemplate.AgentVariants.HUMAN, 1f}
                };
            }
            
            return _variantHealthMods;
        }
    }

    private static Dictionary<AgentTemplate.AgentVariants, float> variantSpeedMods
    {
        get
        {
            if ( _variantSpeedMods == null )
            {
                _variantSpeedMods = new Dictionary<AgentTemplate.AgentVariants, float>
                {
                    {AgentTemplate.AgentVariants.CONTROLLER, 0.55f},
                    {AgentTemplate.AgentVariants.HORROR, 0.55f},
                    {AgentTemplate.AgentVariants.POSSESSED, 0.8f},
                    {AgentTemplate.AgentVariants.DISEASED, 0.25f},
                    {AgentTemplate.AgentVariants.ENHANCED, 1f},
                    {AgentTemplate.AgentVariants.GHOST, 0.5f},
                    {AgentTemplate.AgentVariants.CRITTER, 1.15f},
                    {AgentTemplate.AgentVariants.HUMAN, 1f}
                };
            }
            
            return _variantSpeedMods;
        }
    }

    private static Dictionary<AgentTemplate.AgentVariants, float> critVariantModifiers
    {
        get
        {
            if ( _critVariantModifiers == null )
            {
                _critVariantModifiers = new Dictionary<AgentTemplate.AgentVariants, float>
                {
                    {AgentTemplate.AgentVariants.CONTROLLER, 2f},
                    {AgentTemplate.AgentVariants.HORROR, 2f},
                    {AgentTemplate.AgentVariants.POSSESSED, 1.2f},
                    {AgentTemplate.AgentVariants.DISEASED, 1.2f},
                    {AgentTemplate.AgentVariants.ENHANCED, 1.3f},
                    {AgentTemplate.AgentVariants.GHOST, 1.5f},
                    {AgentTemplate.AgentVariants.CRITTER, 1.1f},
                    {AgentTemplate.AgentVariants.HUMAN, 1f}
                };
            }
            
            return _critVariantModifiers;
        }
    }

    /// <summary>
    /// Reads the crit multiplier for the template's base variant. This needs template to be set, as
    /// it is after FromTemplate.
    /// </summary>
    public float CritModifier => critVariantModifiers[template.baseVariantType];

    /// <summary>
    /// Uses base VIGOR only, divided by 5f so the result stays fractional. Example: LARGE (1.25)
    /// with VIGOR 3 (0.6) as DISEASED (3) gives 2.25; MEDIUM, VIGOR 5, HUMAN gives exactly 1. It
    /// requires bodySize from GenerateBodyParts.
    /// </summary>
    public float HealthModifier => sizeHealthMods[bodySize] * (VAWGBase[AgentTemplate.Attributes.VIGOR] / 5f) * variantHealthMods[template.baseVariantType];

    public float SpeedModifier
    {
        get
        {
            // Raises a descriptive error when bodySize is unset, instead of the lookup failing on
            // a null key.
            if ( bodySize == null )
            {
                throw new Exception( "Body size is null" );
            }
            
            // Example: a SMALL CRITTER gives 1.1 * 1.15 = 1.265, and a HUGE DISEASED gives 0.25 *
            // 0.25 = 0.0625.
            return sizeSpeedMods[bodySize] * variantSpeedMods[template.baseVariantType];
        }
    }
    #endregion

    #region STIMS
    /// <summary>
    /// A first stim lasts 300000 ms and withdrawal 60000 ms. ActivateStim shortens the stim limit
    /// and lengthens the withdrawal limit for each later use.
    /// </summary>
    private static int startStimTimeLimitMilliseconds = 300000;
    private int currentStimTimeLimitMilliseconds = startStimTimeLimitMilliseconds;

    private static int startithdrawalLimitMilliseconds = 60000;
    private int currentWithdrawalLimitMilliseconds = startithdrawalLimitMilliseconds;

    /// <summary>
    /// Time of the last activation, taken from TimeManager.TimeInMilliseconds in ActivateStim.
    /// </summary>
    private float stimTimerInMilliseconds;
    /// <summary>
    /// Counts activations since the last reset. It is incremented before the buff is built, so the
    /// first StimBuff gets phase 1.
    /// </summary>
    private int stimPhase;

    /// <summary>
    /// Restores the per-agent stim limits and counters. ResetAgent calls this after buffs and
    /// bonuses are cleared.
    /// </summary>
    public void ResetStimVariables()
    {
        currentStimTimeLimitMilliseconds = startStimTimeLimitMilliseconds;
        currentWithdrawalLimitMilliseconds = startithdrawalLimitMilliseconds;
        stimTimerInMilliseconds = 0f;
        stimPhase = 0;
    }

    /// <summary>
    /// VAWGmods always holds four entries, so Max and Min never run on an empty set. Both flags can
    /// be true at once when one attribute is raised and another lowered.
    /// </summary>
    public bool IsStimulated => VAWGmods.Values.Max() > 0;

    public bool IsWithdrawing => VAWGmods.Values.Min() < 0;

    #endregion
    
    #region CULTURE
    public Dictionary<BackstoryPhase, List<BackstoryOption>> BackstoryOptions = new Dictionary<BackstoryPhase, List<BackstoryOption>>();

    #endregion

    #region BONUSES
    /// <summary>
    /// Holds the result of the last rebuild. It is returned directly, so editing the returned
    /// dictionary edits the cache.
    /// </summary>
    private Dictionary<BackstorySkill, int> cachedSkillBonuses = new Dictionary<BackstorySkill, int>(16);
    private bool isSkillBonusCacheStale = true;
    
    /// <summary>
    /// Must be called after anything feeding SkillBonuses changes: VAWG values, BackstoryOptions,
    /// or the flaw, relationship-event and mutation mod dictionaries. Writes to those do not mark
    /// the cache stale on their own.
    /// </summary>
    public void InvalidateSkillBonusCache() {
        //This will cause the cache to be recomputed the next time the bonuses are accessed
        isSkillBonusCacheStale = true;
    }
    
    public Dictionary<BackstorySkill,int> SkillBonuses 
    { 
        get {
            // Check if the cache is stale and recompute everything if so, otherwise just return the cached bonuses
            
            if(isSkillBonusCacheStale) {
                // Every registered skill gets an entry, starting at 0, even when no attribute
                // contributes to it.
                var _base = new Dictionary<BackstorySkill, int>();
                foreach ( var s in Singleton<RootTemplateManager>.Instance.backstory.RegisteredSkills )
                {
                    _base.Add( s, 0 );
                    foreach ( var k in s.VAWGBonuses.Keys )
                    {
                        // Each contributing attribute adds (base + mods*8) times the skill's
                        // weight. Example: VIGOR base 4, mod 1, weight 2 gives (4 + 8) * 2 = 24.
                        // Every key of VAWGBonuses must be one of the four VAWG attributes, or the
                        // lookup throws.
                        _base[s]+= ( VAWGBase[k] + VAWGmods[k] * 8 ) * s.VAWGBonuses[k];
                    }
                }
                
                // Bonuses
                
                var _bonuses = BackstoryOptions
                    .SelectMany(optionList => optionList.Value.Where(option => option.GetType() == typeof(BackstoryTrainer)))
                    .SelectMany(p => ((BackstoryTrainer)p).SkillBonuses, (p, kvp) => new { p, kvp })
                    .GroupBy(a => a.kvp.Key, a => a.kvp)
                    .Select(g => new { skill = g.Key, bonus = g.Sum(v => v.Value) * 4 })
                    .ToDictionary(kvp => kvp.skill, kvp => kvp.bonus);
            
                // Trainer bonuses come only from options whose exact runtime type is
                // BackstoryTrainer, summed per skill and times 4. For example, +1 and +2 give 12.
                // The three mod dictionaries are then folded in.
                _bonuses = _bonuses.MergeAndSum( _skillFlawMods );
                _bonuses = _bonuses.MergeAndSum( _skillRelEventMods );
                _bonuses = _bonuses.MergeAndSum( _skillMutations );
            
                // The per-attribute base and the summed bonuses are combined in one final
                // MergeAndSum call with the arguments 1 and 100. The flag is cleared only after
                // the new dictionary is in place.
                cachedSkillBonuses = _base.MergeAndSum( _bonuses, 1, 100 );
                isSkillBonusCacheStale = false;
            }
             
            return cachedSkillBonuses;
        }
    }

    /// <summary>
    /// Fills a caller-owned dictionary keyed by each skill's label, clearing it first. Two
    /// registered skills sharing a label make Add throw ArgumentException.
    /// </summary>
    public void GetSkillBonuses(Dictionary<Skills, float> skillDict)
    {
        skillDict.Clear();
        
        foreach ( var kvp in SkillBonuses )
        {
            skillDict.Add( kvp.Key.label, kvp.Value );
        }
        
    }

    /// <summary>
    /// Options are ordered by their phase's minAge, so flaws come out earliest phase first. A new
    /// list is built on every read, and the exact-type check leaves out subclasses of
    /// BackstoryFlaw.
    /// </summary>
    public List<BackstoryFlaw> Flaws
    {
        get
        {
            return BackstoryOptions
                .OrderBy(kvp => kvp.Key.minAge)
                .SelectMany(optionList => optionList.Value.Where(option => option.GetType() == typeof(BackstoryFlaw)))
                .Select(backStoryOption => (BackstoryFlaw) backStoryOption).ToList();
        }
    }
    
    /// <summary>
    /// Same ordering and exact-type filtering as Flaws, applied to BackstoryRelMod options.
    /// </summary>
    public List<BackstoryRelMod> RelationshipMods
    {
        get
        {
            return BackstoryOptions
                .OrderBy(kvp => kvp.Key.minAge)
                .SelectMany(optionList => optionList.Value.Where(option => option.GetType() == typeof(BackstoryRelMod)))
                .Select(backStoryOption => (BackstoryRelMod) backStoryOption).ToList();

        }
    }

    #endregion

    /// <summary>
    /// Effective value is base plus the current mod. For example, base 4 with a stim mod of +2
    /// gives 6.
    /// </summary>
    public int GetVAWG(AgentTemplate.Attributes attribute)
    {
        return VAWGBase[attribute] + VAWGmods[attribute];
    }

    public Dictionary<AgentTemplate.Attributes, int> GetVAWGAll()
    {
        // When the mods sum to zero, the live VAWGBase dictionary itself is returned, so writing
        // into the result changes the base values. Otherwise the merged result from MergeAndSum is
        // returned.
        return VAWGmods.Values.Sum() == 0 ? VAWGBase : VAWGBase.MergeAndSum(VAWGmods);
    }

    
    /// <summary>
    /// Both action maps are read straight from the template, so every agent built from the same
    /// template shares them.
    /// </summary>
    public Dictionary<Action,bool> activeActions => template.activeActions;
    public Dictionary<Action,bool> passiveActions => template.passiveActions;

    public Point position { get; set; }

    #region BODY_PART_EQUIP

    /// <summary>
    /// Items carried. Equipping stores a clone, so the equipped copy and the inventory entry are
    /// separate objects.
    /// </summary>
    public HashSet<ArtifactGameModel> inventory = new HashSet<ArtifactGameModel>();

    /// <summary>
    /// Has exactly four keys. STIM is not a key; stims live in EquippedStimItems, which is why
    /// every equip and unequip path branches on STIM before indexing this dictionary.
    /// </summary>
    public Dictionary<ArtifactTemplateManager.EquipTypes, ArtifactGameModel> EquippedItems = new Dictionary<ArtifactTemplateManager.EquipTypes, ArtifactGameModel>(EnumComparer<ArtifactTemplateManager.EquipTypes>.Comparer)
    {
        {ArtifactTemplateManager.EquipTypes.PRIMARY, null},
        {ArtifactTemplateManager.EquipTypes.SIDE_ARM, null},
        {ArtifactTemplateManager.EquipTypes.PASSIVE, null},
        {ArtifactTemplateManager.EquipTypes.SUIT, null}
    };

    /// <summary>
    /// Two belt positions, 0 and 1. Any other index throws IndexOutOfRangeException.
    /// </summary>
    public ArtifactGameModel[] EquippedStimItems = new ArtifactGameModel[2];

    #endregion


    /// <summary>
    /// A HIGH bias picks the high aspect and every other bias picks the low one. A dimension
    /// missing from the template's biases makes the indexer throw.
    /// </summary>
    public CultureAspect GetCultureAspect(CultureDimension dimension)
    {
        return template.cultureBiases[dimension] == AgentTemplate.Biases.HIGH ? dimension.highAspect : dimension.lowAspect;
    }
    
    public CharacteristicAspect GetCharacteristicAspect(CharacteristicDimension dimension)
    {
        return template.characteristicBiases[dimension] == AgentTemplate.Biases.HIGH ? dimension.highAspect : dimension.lowAspect;
    }

    /// <summary>
    /// Sets a score for every ordered pair in the group. The list is built once so a lazy source is
    /// not enumerated again for each agent. Because SetRelationship is bidirectional, each pair is
    /// written four times with the same clamped value.
    /// </summary>
    public static void SetGroupRelationship(IEnumerable<DeadnautAgentGameModel> agents, int score)
    {
        var agentGameModels = agents.ToList();
        
        foreach ( var Me in agentGameModels )
        {
            foreach ( var otherAgent in agentGameModels )
            {
                if ( Me == otherAgent )
                {
                    continue;
                }
                
                Me.SetRelationship( otherAgent, score );
            }
        }
    }

    /// <summary>
    /// Self-relationships are ignored. The score is clamped before storing, and the mirrored call
    /// passes bidirectional false so the two agents do not recurse into each other.
    /// </summary>
    public void SetRelationship( AgentGameModel otherAgent, int score, bool bidirectional = true )
    {
        if ( otherAgent == this )
        {
            return;
        }
        
        if ( !_relationships.ContainsKey( otherAgent ) )
        {
            _relationships.Add( otherAgent, 0 );
        }
        
        // Examples: a score of 7 is stored as 5, and 0 or a negative score is stored as 1.
        _relationships[otherAgent]  = Mathf.Clamp( score, 1, 5 );

        if ( bidirectional )
        {
            // Passes the clamped value, not the raw score, so both sides always hold the same
            // number.
            otherAgent.SetRelationship( this, _relationships[otherAgent], false );
        }
    }
    

    /// <summary>
    /// An agent not yet in _relationships counts as 0. So +2 gives 2, and -3 gives 1 after
    /// clamping. Temporary changes are not included in the current value.
    /// </summary>
    public void AdjustRelationship(AgentGameModel otherAgent, int adjustment, bool bidirectional = true)
    {
        var current = 0;
        _relationships.TryGetValue( otherAgent, out current );
        SetRelationship( otherAgent, current + adjustment, bidirectional );
    }
    
    /// <summary>
    /// Accumulates rather than replaces, with no clamping. For example, +2 then -1 leaves +1. The
    /// mirror call uses false so the change is applied once to each side.
    /// </summary>
    public void AddRelationshipTempMod( AgentGameModel otherAgent, int bonus, bool bidirectional = true )
    {
        if ( otherAgent == this )
        {
            return;
        }
        
        if ( !RelationshipTempChange.ContainsKey( otherAgent ) )
        {
            RelationshipTempChange.Add( otherAgent, 0 );
        }

        RelationshipTempChange[otherAgent] += bonus;

        if ( bidirectional )
        {
            otherAgent.AddRelationshipTempMod( this, bonus, false );
        }
    }


    /// <summary>
    /// Only age is reset here. Every other field keeps its initializer or current value.
    /// </summary>
    public void GenerateBlankSlate()
    {
        age = 0;
    }

    /// <summary>
    /// Picks composition, motility and size by template weights, then fills bodyParts with parts
    /// and augments. A second pass then adds weapon or skin components to the generated parts. It
    /// requires template to be set.
    /// </summary>
    public void GenerateBodyParts()
    {
        var rootTemplateManager = Singleton<RootTemplateManager>.Instance;
        
        var artifactTemplateManager = rootTemplateManager.artifacts;

        bodyComposition = template.bodyCompositionWeights.RandomElementByWeight( weight => weight.Value ).Key;
        motility = template.motilityWeights.RandomElementByWeight( weight => weight.Value ).Key;
        bodySize = template.bodySizeWeights.RandomElementByWeight( weight => weight.Value ).Key;
        
        var templatesForComposition = artifactTemplateManager.templatesOfBodyComposition( bodyComposition.type );
        
        foreach ( var partMinMax in template.bodyPartsMinMax )
        {
            var part = partMinMax.Key;
            // Unity's integer Random.Range excludes the upper bound, so +1 makes the template
            // maximum inclusive. Min 2 and max 4 yield 2, 3 or 4 parts.
            var numParts = Random.Range(partMinMax.Value[0], partMinMax.Value[1] + 1);
            
            if ( numParts > 100 )
            {
                throw new Exception("Too many parts needed, data error");
            }
            
            // The intersection is lazy, so it is re-evaluated by Count, by the preference filter,
            // and by each Random() pick.
            var templatesForPart = templatesForComposition
                .Intersect( artifactTemplateManager.templatesOfBodyPart( part.label ) );
            
            if ( templatesForPart.Count() == 0 )
            {
                throw new Exception( "No templates found for " + template.name + " with " + bodyComposition.name + " and " + part.name );
            }
            
            // Only templates that the agent template lists a preference for are weighted. When
            // none of them match, the loop below falls back to a uniform random pick among every
            // matching template.
            var availableWeightedParts = new Dictionary<ArtifactTemplate, int>();
            
            foreach ( var templateForPart in templatesForPart.Where(t => template.bodyPartTemplatePreferences.Keys.Contains( t )) )
            {
                availableWeightedParts.Add( templateForPart, template.bodyPartTemplatePreferences[templateForPart] );
            }

            for ( var i = 0; i < numParts; i++ )
            {
                ArtifactTemplate chosenTemplate;

                if ( availableWeightedParts.Count > 0 )
                {
                    chosenTemplate = availableWeightedParts.RandomElementByWeight( templateWeight => templateWeight.Value ).Key;
                }
                else
                {
                    chosenTemplate = templatesForPart.Random();
                }
                
                // A null pick adds nothing, so the part count for this body part can end up below
                // numParts.
                if ( chosenTemplate != null )
                {
                    var tempArtifact = new ArtifactGameModel();
                    tempArtifact.FromTemplate( chosenTemplate );

                    bodyParts.Add( tempArtifact );
                }
            }
        }

        // Each augment template is added exactly its listed count of times, with no random range.
        foreach ( var augmentMax in template.bodyAugments )
        {
            for ( var i = 0; i < augmentMax.Value; i++ )
            {
                var tempArtifact = new ArtifactGameModel();
                tempArtifact.FromTemplate( augmentMax.Key );
                bodyParts.Add( tempArtifact );
            }
        }
        
        // Runs over everything added above, augments included.
        foreach ( var bodyPart in bodyParts )
        {
            var attackFactors = (
                bodyPart.GetOffensiveDamageEffectBonuses().Values.Sum() +
                bodyPart.GetOffensiveDamageMethodBonuses().Values.Sum()
            );


            if ( attackFactors > 0 )
            {
                // Weapon component mods are added only to offensive parts that can go in the
                // PRIMARY slot. Offensive parts that cannot are skipped, and they are never
                // treated as skin either.
                if (bodyPart.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.PRIMARY))
                {
                    foreach ( var componentTemplate in template.bodyPartWeaponComponentMods )
                    {
                        var newComponent = new ComponentGameModel();
                        newComponent.FromTemplate( componentTemplate );
                        
                        bodyPart.AddComponent( newComponent, false );
                    }
                }
            }
            else if ( bodyPart.bodyPartCategory.label == ArtifactTemplateManager.BodyParts.SKIN  )
            {
                
                //Add the template's skin components to all skin parts
                foreach ( var componentTemplate in template.bodyPartSkinComponentMods )
                {
                    var newComponent = new ComponentGameModel();
                    newComponent.FromTemplate( componentTemplate );

                    bodyPart.AddComponent( newComponent, false );
                }

                //remove vulnerabilities in some parts
                foreach ( var defComp in bodyPart.ComponentsWithProperty[typeof(DefensiveProperty)].ToList() )
                {
                    // Each defensive component gets two independent coin tosses: one for the
                    // effect vulnerabilities and one for the method vulnerabilities. The list is a
                    // snapshot because components are removed while iterating, and the skin
                    // components just added can be among them.
                    if ( Coin.Toss() )
                    {
                        foreach ( var effectVulnerability in template.bodyPartSkinEffectVulnerabilities )
                        {
                            var defenseEffects = defComp.GetDefensiveDamageEffectBonuses();
                            
                            // A component is removed only when its single defensive entry is a
                            // listed vulnerability with a positive bonus. A component with two or
                            // more entries is always kept.
                            if ( defenseEffects.Count == 1 && defenseEffects.ContainsKey( effectVulnerability ) && defenseEffects[effectVulnerability] > 0 )
                            {
                                bodyPart.RemoveComponent( defComp, false );
                            }
                        }
                    }
                    
                    if ( Coin.Toss() )
                    {
                        foreach ( var methodVulnerability in template.bodyPartSkinMethodVulnerabilities )
                        {
                            var defenseMethods = defComp.GetDefensiveDamageMethodBonuses();
                            
                            if ( defenseMethods.Count == 1 && defenseMethods.ContainsKey( methodVulnerability ) && defenseMethods[methodVulnerability] > 0 )
                            {
                                bodyPart.RemoveComponent( defComp, false );
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Gender is chosen first because the first-name pool depends on it. firstNamesByGender must
    /// contain the chosen gender, or the lookup throws.
    /// </summary>
    public void GenerateNameAndGender(HashSet<AgentGameModel> othersCreated = null)
    {
        gender = template.genderWeights.RandomElementByWeight( kvp => kvp.Value).Key;


        var fNamesInUse = new HashSet<string>();
        var sNamesInUse = new HashSet<string>();

        // Reading FirstName on a mononymous agent returns its SecondName, so that surname also
        // becomes unavailable as a first name.
        if ( othersCreated != null )
        {
            foreach ( var otherModels in othersCreated )
            {
                fNamesInUse.Add( otherModels.FirstName );
                sNamesInUse.Add( otherModels.SecondName );
            }
        }

        // This query is lazy and is filtered against names already used by othersCreated. If every
        // listed name is in use, a new first name is generated below.
        var availableFirstNames = template.firstNamesByGender[gender].Where( nameWeight => !fNamesInUse.Contains( nameWeight.Key ) );

        // The fallback triggers when no listed first name for this gender is free, including when
        // the template has none at all.
        if ( !availableFirstNames.Any() )
        {
            // A generated first name is not checked against the names in use.
            if ( template.DefiningCultureAspectPrimary != null )
            {
                FirstName = StringUtilities.StringToTitleCase( template.DefiningCultureAspectPrimary.WordGenerator.GenerateWord(4, 10, true));
            }
            else
            {
                FirstName = StringUtilities.StringToTitleCase( TextGenerator.AlmostEnglish.GenerateWord(2, 3));
            }
        }
        else
        {
            FirstName = availableFirstNames.RandomElementByWeight( kvp => kvp.Value ).Key;
        }

        // Filtered against surnames in use across othersCreated, with weights kept for the
        // weighted pick.
        var availableSecondiNames = template.secondNames.Where( nameWeight => !sNamesInUse.Contains( nameWeight.Key ) );

        // Here, as with first names, a new surname is generated when all listed ones are taken.
        // This keeps surnames unique within othersCreated.
        if ( availableSecondiNames.Count() == 0 )
        {
            //No second names left - generate one
            if ( template.DefiningCultureAspectPrimary != null )
            {
                SecondName = StringUtilities.StringToTitleCase( template.DefiningCultureAspectPrimary.WordGenerator.GenerateWord(4, 10, true));
            }
            else
            {
                SecondName = StringUtilities.StringToTitleCase( TextGenerator.AlmostEnglish.GenerateWord(3, 3));
            }
        }
        else
        {
            SecondName = availableSecondiNames.RandomElementByWeight( kvp => kvp.Value ).Key;
        }
    }

    /// <summary>
    /// Resets each template attribute to its minimum and then spends the remaining allocation
    /// budget in random weighted passes until it runs out or every attribute is maxed. It throws if
    /// 100 passes are used up.
    /// </summary>
    public void GenerateVAWG(AgentTemplate.Attributes? preference = null)
    {
        //Start each at its minimum
        foreach ( var vawg in template.MinMaxAttributes )
        {
            // Index 0 of each MinMaxAttributes entry is the minimum and index 1 is the maximum.
            VAWGBase[vawg.Key] = vawg.Value[0];
        }
        
        var attributeBiases = template.AttributeBiases.ToDictionary( kvp => kvp.Key, kvp => kvp.Value );
        
        //Give passed preference the highest bias if not null
        if ( preference.HasValue )
        {
            // This writes into a copy of the template's biases, so only this agent sees the HIGH
            // bias.
            attributeBiases[preference.Value] = AgentTemplate.Biases.HIGH;
        }
        

        // Budget is the template total minus the current sum of all four base values. For example,
        // a maximum of 14 with all four at 2 leaves 6 points to spend.
        var allocationCount = template.maxVAWGAllocation - VAWGBase.Values.Sum();

        //List of attributes that can have more added: not maxed
        var notMaxedAttributes = template.MinMaxAttributes.Keys.Where(att => VAWGBase[att] < template.MinMaxAttributes[att][1]).ToHashSet();

        // Points still to spend. If every attribute reaches its maximum first, the leftover points
        // are simply not used.
        var guard = allocationCount;
        
        //Continue allocating while their are attributes available and we have not allocated them all
        var infLoopguard = 100;
        // Each pass costs one of 100 iterations even when LOW adds 0, so a run of LOW picks uses
        // up iterations without spending points.
        while (guard > 0 && (notMaxedAttributes.Count() > 0 && infLoopguard > 0))
        {
            infLoopguard--;
            
            //Get a VAWG, modified by it's bias
            var VAWGtoIncrease = notMaxedAttributes.RandomElementByWeight(vawg => (int) attributeBiases[vawg]);
            
            //Start this pass at 0
            var thisPassAllocation = 0;

            //Free space available for the current attribute
            var attributeSpace = template.MinMaxAttributes[VAWGtoIncrease][1] - VAWGBase[VAWGtoIncrease];
            
            //Increase depending on bias: ANY adds 1, HIGH is at least half the free space, LOW is 0 or 1
            switch ( attributeBiases[VAWGtoIncrease] )
            {
                case AgentTemplate.Biases.ANY:
                    thisPassAllocation += 1;
                    break;
                case AgentTemplate.Biases.HIGH:
                    // A bias of HIGH picks between half the free space, rounded up, and all of it.
                    // With 5 free this is 3 to 5, and the Mathf.Min below then caps it by the
                    // remaining budget.
                    var suggestedAmountToAdd = Random.Range(Mathf.CeilToInt(attributeSpace / 2f), attributeSpace + 1);
                    
                    thisPassAllocation += suggestedAmountToAdd;
                    break;
                case AgentTemplate.Biases.LOW:
                    thisPassAllocation += Random.Range(0, 2);
                    break;
            }
            
            //Make sure not to exceed space available
            thisPassAllocation = Mathf.Min(guard, thisPassAllocation, attributeSpace);
            
            //Add the chosen amount of points
            VAWGBase[VAWGtoIncrease] += thisPassAllocation;
            
            //Subtract from available points
            guard -= thisPassAllocation;

            //Remove from pool if maxed
            if ( VAWGBase[VAWGtoIncrease] >= template.MinMaxAttributes[VAWGtoIncrease][1] )
            {
                // Once removed, an attribute can never be picked again in this run.
                notMaxedAttributes.Remove( VAWGtoIncrease );                    
            }
        }
        
        // The exception text lists the template's own biases, not the copy that includes the
        // preference override.
        if (infLoopguard < 1)
        {
            Debug.Log( "Failed to create: " +
                       VAWGBase.Select(kvp => kvp.Key.ToString()+": " + kvp.Value).JoinAsString( "," ) );
            
            throw new Exception( "Sanity check went mad while generating VAWG stats for " + template.name + ": " +
                                 template.AttributeBiases.Select(s => s.Key.ToString()+": " + s.Value.ToString()).JoinAsString( "," ) );
            
        }
    }

    /// <summary>
    /// Only factors still at the -1 placeholder are set, each to 0 or 1. A value that has already
    /// been set is kept on later calls.
    /// </summary>
    public void GenerateSituationalPreferences()
    {
        foreach ( AgentManager.SituationFactors item in Enum.GetValues( typeof( AgentManager.SituationFactors ) ) )
        {
            if ( SituationPreference[item] == -1 )
            {
                SituationPreference[item] = Random.Range( 0, 2 );
            }    
        }
    }

    /// <summary>
    /// Order matters: the template must be set before anything reads it, body generation sets
    /// bodySize for the modifiers, and ResetAgent runs last to clear buffs, bonuses and caches. The
    /// exact-type check means subclasses of EnemyAgentGameModel are not auto-equipped.
    /// </summary>
    public void FromTemplate(AgentTemplate template, HashSet<AgentGameModel> othersCreated = null)
    {
        this.template = template;
        
        //Blank slate values
        GenerateBlankSlate();
        
        //Body
        GenerateBodyParts();
        
        //Name
        GenerateNameAndGender( othersCreated );

        //Stats
        GenerateVAWG();

        GenerateSituationalPreferences();

        //If it's not a player, guarantee equip
        if ( GetType() == typeof(EnemyAgentGameModel) )
        {
            ((EnemyAgentGameModel)this).AutoEquip();
        }

        ResetAgent();
    }

    /// <summary>
    /// Belt overload: it accepts only STIM and does not check the item's EquippableTypes. The slot
    /// is cleared and then given a clone, so the inventory item stays separate.
    /// </summary>
    public bool EquipItem( ArtifactTemplateManager.EquipTypes equipType, ArtifactGameModel item, int position, bool checkFreeSlot = true )
    {
        if (equipType != ArtifactTemplateManager.EquipTypes.STIM)
        {
            return false;
        }
        
        if (checkFreeSlot && !IsSlotFree(equipType, position))
        {
            return false;
        }

        //unequip whatever is in that slot
        UnEquipItem(ArtifactTemplateManager.EquipTypes.STIM, position);

        //Clone to remove site reference to inventory
        var newEquip = item.Clone(false);

        EquippedStimItems[position] = newEquip;
        
        return true;
    }

    /// <summary>
    /// Checks run in this order: the type must be allowed, attach points must suffice, STIM throws
    /// because it needs a belt position, and then the slot must be free. A stim item offered for a
    /// type it does not list therefore returns false before reaching the throw.
    /// </summary>
    public bool EquipItem(ArtifactTemplateManager.EquipTypes equipType, ArtifactGameModel item, bool checkFreeSlot = true)
    {
        if ( !item.EquippableTypes.Contains( equipType ) )
        {
            return false;
        }
        
        if ( !AttachPointsAvailableForItem( item ) )
        {
            return false;
        }

        if (equipType == ArtifactTemplateManager.EquipTypes.STIM)
        {
            throw new Exception("Must supply belt slot position to equip stim item. ") ;
        }

        
        if (checkFreeSlot && !IsSlotFree(equipType))
        {
            return false;
        }
        
        //unequip whatever is in that slot
        UnEquipItem( equipType, item );
        
        // A new suit clears every other non-stim slot, since their attach points came from the old
        // suit. This also removes the old suit.
        if ( equipType == ArtifactTemplateManager.EquipTypes.SUIT )
        {
            UnEquipAllItems( true );            
        }
        
        //Clone to remove site reference to inventory
        var newEquip = item.Clone(false);

        EquippedItems[equipType] = newEquip;

        
        return true;
    }

    /// <summary>
    /// Tries each equip type in enum order and stops at the first that succeeds. Belt matches are
    /// by reference while slot matches are by name, so a stim must be passed as the equipped clone.
    /// </summary>
    public bool UnEquipItem(ArtifactGameModel item)
    {
        foreach ( ArtifactTemplateManager.EquipTypes item2 in Enum.GetValues( typeof( ArtifactTemplateManager.EquipTypes ) ) )
        {
            if ( UnEquipItem( item2, item ) )
            {
                return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// Clears the belt position whatever it held and always returns true for STIM. Other types
    /// return false without changing anything.
    /// </summary>
    public bool UnEquipItem(ArtifactTemplateManager.EquipTypes equipType, int position)
    {
        if ( equipType != ArtifactTemplateManager.EquipTypes.STIM )
        {
            return false;
        }
        
        EquippedStimItems[position] = null;

        return true;
    }
    
    /// <summary>
    /// Returns false for a null item or one that cannot go in this type, before looking at any
    /// slot.
    /// </summary>
    public bool UnEquipItem(ArtifactTemplateManager.EquipTypes equipType, ArtifactGameModel item)
    {
        if (item == null || !item.EquippableTypes.Contains(equipType))
        {
            return false;
        }

        if (equipType == ArtifactTemplateManager.EquipTypes.STIM)
        {
            for ( var i = 0; i < EquippedStimItems.Length; i++ )
            {
                // Compares references. Items equipped through EquipItem are clones, so the
                // original inventory item never matches here.
                if ( EquippedStimItems[i] == item )
                {
                    EquippedStimItems[i] = null;
                    return true;
                }
            }

            return false;
        }
            
        // Slot items match by name, so any item with the same name as the equipped one can unequip
        // it.
        if (EquippedItems[equipType] != null && EquippedItems[equipType].name == item.name)
        {
            // The slot is nulled before UnEquipAllItems runs. That nested call then finds the suit
            // slot empty and returns, which ends the recursion.
            EquippedItems[equipType] = null;
            
            if ( equipType == ArtifactTemplateManager.EquipTypes.SUIT )
            {
                UnEquipAllItems( true );            
            }
            
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// For STIM every belt slot is cleared. success ends as the last slot's result, which is always
    /// true. For other types the current occupant is removed through the item-based overload.
    /// </summary>
    public bool UnEquipItem(ArtifactTemplateManager.EquipTypes equipType)
    {
        if (equipType == ArtifactTemplateManager.EquipTypes.STIM)
        {
            var success = true;
            for ( var i = 0; i < EquippedStimItems.Length; i++ )
            {
                success = UnEquipItem(ArtifactTemplateManager.EquipTypes.STIM, i);
            }

            return success;
        }
        
        
        var toUnEquip = EquippedItems[equipType];

        if (toUnEquip == null)
        {
            return false;
        }
        

        return UnEquipItem(toUnEquip);
    }

    /// <summary>
    /// Goes through every equip type. By default the belt is left alone, so stims survive changes
    /// of suit.
    /// </summary>
    public void UnEquipAllItems(bool skipStims = true)
    {
        foreach ( ArtifactTemplateManager.EquipTypes item in Enum.GetValues( typeof( ArtifactTemplateManager.EquipTypes ) ) )
        {
            if ( skipStims && item == ArtifactTemplateManager.EquipTypes.STIM )
            {
                continue;
            }

            UnEquipItem( item );
        }
    }

    /// <summary>
    /// Returns null when no suit is worn. Otherwise it starts from the suit's provided points and
    /// subtracts what the non-suit, non-stim equipped items require. For example, a suit giving 3
    /// of a type and a primary needing 2 leaves 1.
    /// </summary>
    public Dictionary<ArtifactTemplateManager.AttachmentTypes, int> AttachmentPointsRemaining()
    {
        //Check suit for attach points, and check all other equipped items for attach point reqs
        var suit = EquippedItems[ArtifactTemplateManager.EquipTypes.SUIT];

        if ( suit == null )
        {
            return null;
        }
        
        var suitPoints = suit.GetAttachPointsProvided();
        var equipped = EquippedItems.Where(kvp => kvp.Key != ArtifactTemplateManager.EquipTypes.SUIT && kvp.Key != ArtifactTemplateManager.EquipTypes.STIM ).Select(kvp => kvp.Value);

        foreach ( var equip in equipped )
        {
            if ( equip != null )
            {
                foreach ( var pointreq in equip.GetAttachPointsRequired() )
                {
                    // Each required attachment type must be a key in the suit's points, or this
                    // indexer throws.
                    suitPoints[pointreq.Key] -= pointreq.Value;
                }
            }
        }

        return suitPoints;
    }

    /// <summary>
    /// For STIM it returns false only when both belt positions are filled. For other types only the
    /// item's EquippableTypes is checked, and occupancy is not.
    /// </summary>
    public bool CanEquipItemInEquipSlot(ArtifactTemplateManager.EquipTypes equipType, ArtifactGameModel item)
    {
        if (equipType == ArtifactTemplateManager.EquipTypes.STIM && item.EquippableTypes.Contains(equipType))
        {
            if ( EquippedStimItems.Count( el => el != null ) == EquippedStimItems.Length )
            {
                return false;
            }

            return true;
        }
        else 
        if (item.EquippableTypes.Contains(equipType))
        {
            return true;
        }
        
        
        return false;
    }
    
    /// <summary>
    /// Without a position the belt cannot be checked, so STIM throws here. Callers must use the
    /// positional overload for it.
    /// </summary>
    public bool IsSlotFree(ArtifactTemplateManager.EquipTypes equipType)
    {
        if (equipType == ArtifactTemplateManager.EquipTypes.STIM)
        {
            throw new Exception("Specify position to check belt slot.");
        }
        
        // The suit slot always counts as free because equipping a suit replaces everything;
        // EquipItem unequips the old suit itself.
        if (equipType == ArtifactTemplateManager.EquipTypes.SUIT)
        {
            return true;
        }

        return EquippedItems[equipType] == null;
    }

    public bool IsSlotFree( ArtifactTemplateManager.EquipTypes equipType, int position )
    {
        if ( equipType != ArtifactTemplateManager.EquipTypes.STIM )
        {
            return IsSlotFree( equipType );
        }
        else
        {
            return EquippedStimItems[position] == null;
        }
    }

    /// <summary>
    /// Suits and stims skip attach-point accounting and use CanEquipItemInEquipSlot instead. Any
    /// other item fits only if every required attachment type exists in the remaining points with
    /// enough count.
    /// </summary>
    public bool AttachPointsAvailableForItem(ArtifactGameModel item)
    {
        
        if (item.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.SUIT))
        {
            return CanEquipItemInEquipSlot(ArtifactTemplateManager.EquipTypes.SUIT, item);
        }
        
        if (item.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.STIM))
        {
            return CanEquipItemInEquipSlot(ArtifactTemplateManager.EquipTypes.STIM, item);
        }
        

        Dictionary<ArtifactTemplateManager.AttachmentTypes, int> reqsPoints = item.GetAttachPointsRequired();

        var attachmentPoints = AttachmentPointsRemaining();
        
        foreach ( var pointreq in reqsPoints )
        {
            // With no suit, any requirement fails. An item with no requirements still returns
            // true.
            if ( attachmentPoints == null || !attachmentPoints.ContainsKey( pointreq.Key ) )
            {
                return false;
            }
            
            if ( attachmentPoints[pointreq.Key] < pointreq.Value )
            {
                return false;
            }

        }

        return true;
    }
    
    /// <summary>
    /// Only one StimBuff may be active at a time. The new buff uses the limits as they stand now,
    /// and the limits are adjusted only afterwards, so the change applies to the next activation.
    /// </summary>
    public bool ActivateStim(ArtifactGameModel stim)
    {
        if ( Buffs.Any( b => b is StimBuff ) )
        {
            return false;
        }
        
        // Read by the StimBuff constructor below.
        stimPhase++;

        var stimulantBonuses = new Dictionary<AgentTemplate.Attributes, int>();
        
        foreach ( var bonus in stim.GetStimulantBonuses() )
        {
             stimulantBonuses.Add(bonus.Key, bonus.Value);
        }

        string fluffName;
        
        //Add buff
        fluffName = "Stimulated: " + stimulantBonuses.Keys.Select( k => k.ToString().ToLower() )
            .JoinAsString( "," );
        
        // The buff name lists the lower-cased attribute names from the stim's bonuses.
        var newBuff = new StimBuff(this, fluffName, 1, currentStimTimeLimitMilliseconds, true, stimulantBonuses, stimPhase, currentWithdrawalLimitMilliseconds);
        
        // The result of TryApplyBuff is not checked. The timer and limits still advance, and true
        // is returned, even if Apply fails.
        TryApplyBuff(newBuff);

        stimTimerInMilliseconds = TimeManager.TimeInMilliseconds;
        // Each use takes 60000 ms off the stim limit, down to a floor of 60000. Starting from
        // 300000 this gives 240000, 180000, 120000 and then 60000 on every later use. Withdrawal
        // grows by 60000 each time with no cap.
        currentStimTimeLimitMilliseconds = Mathf.Max(1000 * 60, currentStimTimeLimitMilliseconds - (1000 * 60));
        
        currentWithdrawalLimitMilliseconds += (1000 * 60);
        
        return true;
    }
    
    /// <summary>
    /// Throws when the belt slot is empty. The stim item stays in its slot after activation.
    /// </summary>
    public bool ActivateStim(int stimSlot)
    {
        var item = EquippedStimItems[stimSlot];

        if ( item == null )
        {
            throw new Exception( "Cannot find stim in slot" );
        }

        return ActivateStim( item );
    }

    #region FLAWS
    /// <summary>
    /// Per-skill offsets folded into SkillBonuses. Flaw and relationship-event mods are cleared by
    /// the reset methods, while mutations are never cleared in this class.
    /// </summary>
    private Dictionary<BackstorySkill, int> _skillFlawMods = new Dictionary<BackstorySkill, int>();
    private Dictionary<BackstorySkill, int> _skillRelEventMods = new Dictionary<BackstorySkill, int>();
    
    private Dictionary<BackstorySkill, int> _skillMutations = new Dictionary<BackstorySkill, int>();

    /// <summary>
    /// Returns null without changing anything when oneActiveCurseOnly is set and the flaw mods sum
    /// above 0. A negative net sum does not block. Otherwise it picks a skill weighted by its
    /// current bonus and records the change as a flaw mod.
    /// </summary>
    [CanBeNull]
    public BackstorySkill ApplyFlawSkillBonusOrCurse(float multiplier, bool oneActiveCurseOnly = true)
    {
        if ( oneActiveCurseOnly && _skillFlawMods.Values.Sum() > 0 )
        {
            return null;
        }
        
        var kvp = SkillBonuses.RandomElementByWeight( skillWeight => skillWeight.Value );
        
        // The change is ceil(bonus * multiplier - bonus). A bonus of 20 at 1.25 gives +5, and a
        // bonus of 7 at 0.5 gives ceil(-3.5) = -3.
        var modTo = SkillBonuses[kvp.Key] * multiplier;
        
        //Get change in value
        var mod = Mathf.CeilToInt(modTo - SkillBonuses[kvp.Key]);

        if ( !_skillFlawMods.ContainsKey( kvp.Key ) )
        {
            _skillFlawMods.Add( kvp.Key, 0 );
        }
        
        _skillFlawMods[kvp.Key] += mod;
        
        return kvp.Key;
    }

    /// <summary>
    /// Higher-bonus skills are more likely to be picked.
    /// </summary>
    public BackstorySkill GetSkillToReduce()
    {
        var kvp = SkillBonuses.RandomElementByWeight( skillWeight => skillWeight.Value );
        return kvp.Key;
    }
    
    /// <summary>
    /// Same change formula as the flaw case, stored in _skillRelEventMods. The skill must be a key
    /// of SkillBonuses or the indexer throws. It always returns true.
    /// </summary>
    public bool ApplyRelationshipSkillBonusOrCurse(BackstorySkill skill, float multiplier)
    {
        var modTo = SkillBonuses[skill] * multiplier;
        
        //Get change in value
        var mod = Mathf.CeilToInt(modTo - SkillBonuses[skill]);
        
        if ( !_skillRelEventMods.ContainsKey( skill ) )
        {
            _skillRelEventMods.Add( skill, 0 );
        }
        
        _skillRelEventMods[skill] += mod;

        return true;
    }
    
    public void ApplySkillMutation(BackstorySkill skill, float multiplier)
    {
        // Clears flaw and relationship-event mods, the temporary relationship deltas and
        // SituationModifier, but not earlier mutations, which keep accumulating. SkillBonuses
        // below is read from the cache as last built.
        RemoveAllBonuses();
        
        var modTo = SkillBonuses[skill] * multiplier;
        var mod = Mathf.CeilToInt(modTo - SkillBonuses[skill]);
        
        if ( !_skillMutations.ContainsKey( skill ) )
        {
            _skillMutations.Add( skill, 0 );
        }
        
        _skillMutations[skill] += mod;
    }
    
    /// <summary>
    /// Returns true only if at least one of the three groups actually held something to clear.
    /// </summary>
    public bool ResetFlawMods()
    {
        var resetMade = false;
        
        if ( RelationshipTempChange.Count > 0 )
        {
            RelationshipTempChange.Clear();
            resetMade = true;
        }
        
        if ( SituationModifier != 1f )
        {
            SituationModifier = 1f;
            resetMade = true;
        }
        
        if ( _skillFlawMods.Count > 0 )
        {
            _skillFlawMods.Clear();
            resetMade = true;
        }
        
        return resetMade;
    }
    
    public bool ResetRelEventMods()
    {
        var resetMade = false;
        
        if ( _skillRelEventMods.Count > 0 )
        {
            _skillRelEventMods.Clear();
            resetMade = true;
        }

        return resetMade;
    }

    public void RemoveSkillBuffFromRelEvent( Skills skill )
    {
        // Matches skills by label. The keys are copied first because removing from a dictionary
        // while enumerating its Keys throws InvalidOperationException.
        foreach ( var fucked in _skillRelEventMods.Keys.ToList() )
        {
            if ( fucked.label == skill )
            {
                _skillRelEventMods.Remove( fucked );
            }
        }
    }
    
    public void RemoveSkillBuffFromFlawEvent( Skills skill )
    {
        foreach ( var fucked in _skillFlawMods.Keys.ToList() )
        {
            if ( fucked.label == skill )
            {
                _skillFlawMods.Remove( fucked );
            }
        }
    }
    
    /// <summary>
    /// Both resets always run. Their return values are discarded.
    /// </summary>
    public void RemoveAllBonuses()
    {
        ResetFlawMods();
        ResetRelEventMods();
    }

    /// <summary>
    /// Does nothing when no entity exists for this model, for example before it is spawned.
    /// </summary>
    public void FlushEntityCache()
    {
        var entity = EntityManager.ModelToEntity<AgentGameEntity>( this );
        if ( entity != null )
        {
            entity.FlushBonusCache();
        }
    }

    
    /// <summary>
    /// A single static buffer shared by every agent and refilled on each UpdateSituationalFactors
    /// call, so its contents are valid only straight after that call.
    /// </summary>
    private static Dictionary<DeadnautAgentGameEntity,HashSet<DeadnautAgentGameEntity>> sharedVisDict = new Dictionary<DeadnautAgentGameEntity, HashSet<DeadnautAgentGameEntity>>();
    /// <summary>
    /// Sets the five SituationEnvironment flags from the current location. Each early return leaves
    /// the flags not yet reached at their previous values, so a missing partition leaves DEATH and
    /// COLLAPSE unchanged.
    /// </summary>
    public void UpdateSituationalFactors()
    {
        var currentLocation = LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>();
        
        Point position = Point.Empty;
        
        // Fills position from the location's agent map instead of using the position property.
        if ( !currentLocation.Agents.TryGetValue( this, out position ) )
        {
            Debug.LogWarning("Can't update situational factors, agent not found in location model.");
            return;
        }

        var entity = EntityManager.ModelToEntity<DeadnautAgentGameEntity>( this );
        if ( entity.IsNullOrDestroyed() || entity.IsDead )
        {
            Debug.LogWarning("Can't update situational factors, entity is destroyed or dead.");
            return;
        }

        LocationGameEntity.CurrentLocation.GetDeadnautVisibilityGroups(sharedVisDict, false);

        // The entity must be a key in the refilled dictionary or the indexer throws. ISOLATION
        // becomes 1 when its set is empty.
        var hasSharedVisibility = sharedVisDict[entity].Any();

        SituationEnvironment[AgentManager.SituationFactors.ISOLATION] = hasSharedVisibility ? 0 : 1;
        
        var maxEncumbrance = 4;

        var encumberedNeighboursCount = 0;
        // The pooled collection is disposed at the end of the block. Only its count is kept.
        using ( var occupiedNeighbours = currentLocation.GetFreeNeighboursAroundPoint(position) )
        {
            encumberedNeighboursCount = occupiedNeighbours.Count;
        }
        
        // CONFINEMENT is 0 above 4 and 1 otherwise, so a count of 5 gives 0 and a count of 4 gives
        // 1.
        SituationEnvironment[AgentManager.SituationFactors.CONFINEMENT] = encumberedNeighboursCount > maxEncumbrance ? 0 : 1;
        
        var isInCombatOrSkirmish = 0;
        // Counts encounter records where this entity is attacker or target and whose
        // GetTimeSpanSinceStart is under 30 seconds. Any such record sets COMBAT to 1.
        foreach ( var r in Combat.Encounter.Log.Records )
        {
            if ( r.TargetAsAgent == entity || r.AttackerAsAgent == entity )
            {
                if ( r.GetTimeSpanSinceStart().TotalSeconds < 30 )
                {
                    isInCombatOrSkirmish++;
                }
            }
        }
        
        SituationEnvironment[AgentManager.SituationFactors.COMBAT] = isInCombatOrSkirmish == 0 ? 0 : 1;
        
        var currentPartition = (PartitionGameModel)null;

        if ( !currentLocation.PointsToPartitions.TryGetValue( position, out currentPartition ) )
        {
            Debug.LogWarning("Can't find partition that " + FullName + " is in");
            return;
        }
        
        var numBodiesInPartition = 0;
        // Every point of the agent's partition is checked for an artifact with a CorpseProperty
        // component. One corpse is enough to set DEATH.
        foreach ( var partitionPoint in currentLocation.PartitionPoints[currentPartition] )
        {
            ArtifactGameModel artifact;
            if ( currentLocation.ArtifactPositions.TryGetValue( partitionPoint, out artifact ) )
            {
                if ( artifact.HasComponentProperty( typeof(CorpseProperty) ) )
                {
                    numBodiesInPartition++;
                }
            }
        }

        SituationEnvironment[AgentManager.SituationFactors.DEATH] = numBodiesInPartition == 0 ? 0 : 1;
        
        // COLLAPSE is 1 at an integrity of 20 or below. For example, 21 gives 0 and 20 gives 1.
        SituationEnvironment[AgentManager.SituationFactors.COLLAPSE] = currentPartition.StructuralIntegrity > 20 ? 0 : 1;
        
    }
    
    #endregion

    public override string ToString()
    {
        return FullName;
    }

    #region BUFFS

    /// <summary>
    /// A buff is recorded only when Apply succeeds. On failure EndBuff still calls Remove(false),
    /// and its list removal does nothing because the buff was never added.
    /// </summary>
    public bool TryApplyBuff(BuffData buff)
    {
        var success = false;

        if ( buff.Apply() )
        {
            success = true;
            
            Buffs.Add(buff);
        }
        else
        {
            EndBuff( buff );
        }

        return success;
    }

    /// <summary>
    /// With force set, every buff ends regardless of duration. Otherwise only those whose duration
    /// has passed end.
    /// </summary>
    public void TryEndBuffs( bool force = false )
    {
        using ( var removeFromRunning = PooledList<BuffData>.GetFreeCollection(32) )
        {
            // Iterates a copy so that Remove callbacks that change Buffs cannot break the loop.
            // Removal from the list is deferred until every buff has been checked.
            foreach ( var buff in Buffs.ToList() )
            {
                if ( force || buff.DurationPassed() )
                {
                    //end it
                    removeFromRunning.Add(buff);

                    buff.Remove( force );
                }
            }

            foreach ( var toRemove in removeFromRunning )
            {
                Buffs.Remove( toRemove );
            }
        }
    }
    
    /// <summary>
    /// Calls Remove without force, then drops the buff from the list whether or not it was present.
    /// </summary>
    public void EndBuff( BuffData b )
    {
        b.Remove( false );
        Buffs.Remove( b );
    }

    /// <summary>
    /// Order matters: buffs are force-ended first, then bonus mods are cleared, then the entity and
    /// skill caches are invalidated so the next reads see the cleared state, and the stim limits
    /// are restored last.
    /// </summary>
    public void ResetAgent()
    {
        TryEndBuffs( true );
        RemoveAllBonuses();
        FlushEntityCache();
        InvalidateSkillBonusCache();
        ResetStimVariables();
    }

    #endregion

    #region DEBUG

    /// <summary>
    /// Debug text of the stim timer, base and current limits, and phase, with one line per value.
    /// </summary>
    public string GetStimStats()
    {
        var sb = new StringBuilder();

        sb.AppendLine( "Stim variables: " + FullName );
        
        sb.AppendLine( "Timer: " + stimTimerInMilliseconds);
        sb.AppendLine( "Base start: " + startStimTimeLimitMilliseconds);
        sb.AppendLine( "Base w/d: " + startithdrawalLimitMilliseconds);
        
        sb.AppendLine( "Current start: " + currentStimTimeLimitMilliseconds);
        sb.AppendLine( "Current w/d: " + currentWithdrawalLimitMilliseconds);
        
        sb.AppendLine( "Stim phase: " + stimPhase);
        return sb.ToString();
    }
    #endregion
}
