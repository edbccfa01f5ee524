/*
 * builds a player-facing knowledge record of an enemy species from its AgentTemplate, where every
 * public getter returns null until its own PropertyInfo is in knownProps. Text about name,
 * characteristics, body and motility is assembled from the template on first permitted read and
 * then cached. Combat tables, equipment text and the attribute summary are all computed once in
 * the constructor. For that, it measures an existing enemy entity, or a temporary one it creates
 * and recycles before returning. The constructor also registers every readable public property as
 * a knowable, so knowledge can be unlocked one property at a time.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

/// <summary>
/// knowledge mirror of an enemy species, built from its agent template.
/// each property is only returned once it is known; descriptions are built lazily, combat profiles are measured from an example enemy on construction.
/// </summary>
public class EnemySpeciesMirror : Mirror, IKnowledgeMirror
{
    // MIRROR AGENT ------------------------------

    AgentTemplate referenceModel;


    /// <summary>
    /// cache for the built name; null means it has not been built yet.
    /// </summary>
    private string _speciesName;

    /// <summary>
    /// what the agent is called by others who know its species; identical for all of the same species / model.
    /// </summary>
    public string SpeciesName
    {
        get
        {
            // the gate looks up this property by its name string on every read, so the string must
            // match the property name for the lookup to find it.
            if (knownProps.Contains(typeof(EnemySpeciesMirror).GetProperty("SpeciesName")))
            {
                if (_speciesName == null)
                {
                    // joins the template's display name with the name ChatterBox.MorphologyToName
                    // gives for its morphology.
                    _speciesName = referenceModel.DisplayName + " " + ChatterBox.MorphologyToName[referenceModel.Morphology];
                }

                // once built, the cached name is returned on later reads without consulting the
                // template again.
                return _speciesName;
            }
            else { return null; }
        }
    }



    private string _characteristicDescription;
    public string CharacteristicDescription
    {
        get
        {
            // the same name-string gate as SpeciesName; until it is known, the description is
            // neither built nor returned.
            if (knownProps.Contains(typeof(EnemySpeciesMirror).GetProperty("CharacteristicDescription")))
            {
                if (_characteristicDescription == null)
                {
                    ChatterBox cb = Singleton<RootTemplateManager>.Instance.agents.ChatterBox;
                    var charDesc = new System.Text.StringBuilder();





                    // at most one variant sentence leads the text; a variant type not listed here
                    // contributes nothing.
                    if (referenceModel.baseVariantType == AgentTemplate.AgentVariants.ENHANCED)
                    {
                        charDesc.Append("Modified, violent variant of the host species. ");
                    }
                    else if (referenceModel.baseVariantType == AgentTemplate.AgentVariants.DISEASED)
                    {
                        charDesc.Append("Infected variants of the host species. Biologically unstable. Atmospheric contagion heals wounds. ");
                    }
                    else if (referenceModel.baseVariantType == AgentTemplate.AgentVariants.GHOST)
                    {
                        charDesc.Append("Unknown properties. Can move through objects. ");
                    }
                    else if (referenceModel.baseVariantType == AgentTemplate.AgentVariants.POSSESSED)
                    {
                        charDesc.Append("Psychologically unstable members of the host species. ");
                    }





                    // walks every characteristic bias of the template; biases set to NONE are
                    // skipped entirely.
                    foreach (KeyValuePair<CharacteristicDimension, AgentTemplate.Biases> b in referenceModel.characteristicBiases)
                    {
                        if (b.Value != AgentTemplate.Biases.NONE)
                        {
                            // VARIES stays as the qualifier for any bias that is neither HIGH nor
                            // LOW.
                            RelativeDescriptionQualifiers biasAsDescription = RelativeDescriptionQualifiers.VARIES;

                            if (b.Value == AgentTemplate.Biases.HIGH)
                            {
                                biasAsDescription = RelativeDescriptionQualifiers.HIGH;
                            }
                            else if (b.Value == AgentTemplate.Biases.LOW)
                            {
                                biasAsDescription = RelativeDescriptionQualifiers.LOW;
                            }

                            // brutality, regeneration, dragging and mystery are mentioned only
                            // when HIGH, while coordination, pattern and vulnerability are
                            // mentioned at any qualifier; for example LOW brutality is left out
                            // but LOW coordination is included, and dimensions not listed are
                            // never included.
                            bool include = false;

                            if (b.Key.dimensionType == CharacteristicsManager.AgentCharacteristicDimensions.BRUTALITY && biasAsDescription == RelativeDescriptionQualifiers.HIGH)
                            {
                                include = true;
                            }
                            else if (b.Key.dimensionType == CharacteristicsManager.AgentCharacteristicDimensions.COORDINATION)
                            {
                                include = true;
                            }
                            else if (b.Key.dimensionType == CharacteristicsManager.AgentCharacteristicDimensions.PATTERN)
                            {
                                include = true;
                            }
                            else if (b.Key.dimensionType == CharacteristicsManager.AgentCharacteristicDimensions.REGENERATION && biasAsDescription == RelativeDescriptionQualifiers.HIGH)
                            {
                                include = true;
                            }
                            else if (b.Key.dimensionType == CharacteristicsManager.AgentCharacteristicDimensions.DRAGGING && biasAsDescription == RelativeDescriptionQualifiers.HIGH)
                            {
                                include = true;
                            }
                            else if (b.Key.dimensionType == CharacteristicsManager.AgentCharacteristicDimensions.MYSTERY && biasAsDescription == RelativeDescriptionQualifiers.HIGH)
                            {
                                include = true;
                            }
                            else if (b.Key.dimensionType == CharacteristicsManager.AgentCharacteristicDimensions.VULNERABILITY)
                            {
                                include = true;
                            }


                            if (include)
                            {
                                string descriptor = cb.GetCharacteristicDescription(ChatFormat.LIBRARY, biasAsDescription, b.Key.dimensionType);
                                // null or empty descriptors are skipped so no bare ". " is
                                // appended.
                                if (!string.IsNullOrEmpty(descriptor))
                                {
                                    charDesc.Append(descriptor + ". ");
                                }
                            }

                        }
                    }






                    // an empty result is still a non-null string, so a species with nothing to say
                    // is not rebuilt on the next read.
                    _characteristicDescription = charDesc.ToString();
                }

                return _characteristicDescription;
            }
            else { return null; }
        }
    }



    private string _bodyComposition;
    public string BodyComposition
    {
        get
        {
            if (knownProps.Contains(typeof(EnemySpeciesMirror).GetProperty("BodyComposition")))
            {
                if (_bodyComposition == null)
                {
                    // one sentence per composition entry; the int weights are ignored, only the
                    // keys' types matter.
                    var comps = referenceModel.bodyCompositionWeights;

                    StringBuilder desc = new StringBuilder();

                    ChatterBox cb = Singleton<RootTemplateManager>.Instance.agents.ChatterBox;

                    foreach (KeyValuePair<BodyComposition, int> b in comps)
                    {
                        desc.Append(cb.GetCompositionDescription(ChatFormat.LIBRARY, b.Key.type) + ". ");
                    }


                    // cached like the other descriptions; later reads skip the ChatterBox lookups.
                    _bodyComposition = desc.ToString();
                }

                return _bodyComposition;
            }
            else { return null; }
        }
    }


    private string _bodySize;
    public string BodySize
    {
        get
        {
            if (knownProps.Contains(typeof(EnemySpeciesMirror).GetProperty("BodySize")))
            {
                if (_bodySize == null)
                {
                    var sizes = referenceModel.bodySizeWeights;

                    StringBuilder desc = new StringBuilder();

                    // lists the name of every size in the template's weight table, again ignoring
                    // the weights.
                    foreach (KeyValuePair<BodySize, int> b in sizes)
                    {
                        desc.Append(b.Key.name + ". ");
                    }


                    _bodySize = desc.ToString();
                }

                return _bodySize;
            }
            else { return null; }
        }
    }




    private string _bodyParts;

    /// <summary>
    /// description of what body parts the species has.
    /// </summary>
    public string BodyParts
    {
        get
        {
            if (knownProps.Contains(typeof(EnemySpeciesMirror).GetProperty("BodyParts")))
            {
                if (_bodyParts == null)
                {
                    // the overview is requested with false as its last argument and gets a
                    // trailing ". " appended.
                    _bodyParts = Singleton<RootTemplateManager>.Instance.agents.ChatterBox.GetBodyPartOverview(ChatFormat.LIBRARY, referenceModel, false) + ". ";
                }

                return _bodyParts;
            }
            else { return null; }
        }
    }


    private string _motility;

    /// <summary>
    /// how the species moves around.
    /// </summary>
    public string Motility
    {
        get
        {
            if (knownProps.Contains(typeof(EnemySpeciesMirror).GetProperty("Motility")))
            {
                if (_motility == null)
                {
                    // a null motility description is cached as an empty string, so a read after
                    // the property becomes known never returns null.
                    string motility = Singleton<RootTemplateManager>.Instance.agents.ChatterBox.GetMotilityDescription(ChatFormat.LIBRARY, referenceModel);

                    if (motility != null)
                    {
                        _motility = motility + ". ";
                    }
                    else
                    {
                        _motility = "";
                    }
                }

                return _motility;
            }
            else { return null; }
        }
    }



    private string _attributesDescription;

    /// <summary>
    /// how fast, alert, resilient it is etc.
    /// </summary>
    public string AttributesDescription
    {
        get
        {
            // the text itself is filled by the constructor; this getter only applies the knowledge
            // gate.
            if (knownProps.Contains(typeof(EnemySpeciesMirror).GetProperty("AttributesDescription")))
            {
                return _attributesDescription;
            }
            else { return null; }
        }
    }


    // ARMAMENTS ---------------------------------

    private string _equipment;
    /// <summary>
    /// these tables are assigned once in the constructor, and the getters hand out the stored
    /// dictionary itself, so a caller that edits one changes what this mirror reports afterwards.
    /// </summary>
    private Dictionary<ArtifactTemplateManager.DamageMethods, int> _penetration;
    private Dictionary<ArtifactTemplateManager.DamageEffects, int> _effects;
    private Dictionary<ArtifactTemplateManager.DamageMethods, int> _armour;
    private Dictionary<ArtifactTemplateManager.DamageEffects, int> _resistances;
    private Dictionary<ArtifactTemplateManager.DetectionTypes, int> _stealth;
    private Dictionary<ArtifactTemplateManager.DetectionTypes, int> _detection;

    /// <summary>
    /// a tabulation of the penetration the species' attacks achieve for each damage method.
    /// </summary>
    public Dictionary<ArtifactTemplateManager.DamageMethods, int> Penetration
    {
        get
        {
            // each table getter applies the same name-string gate and returns null until its
            // property is known.
            if (knownProps.Contains(typeof(EnemySpeciesMirror).GetProperty("Penetration")))
            {
                return _penetration;
            }
            else { return null; }
        }
    }

    /// <summary>
    /// a tabulation for each of the damage effects that can be inflicted: harm, knock-back.
    /// </summary>
    public Dictionary<ArtifactTemplateManager.DamageEffects, int> Effects
    {
        get
        {
            if (knownProps.Contains(typeof(EnemySpeciesMirror).GetProperty("Effects")))
            {
                return _effects;
            }
            else { return null; }
        }
    }


    /// <summary>
    /// a tabulation of the species' resistance to penetration for each damage method.
    /// </summary>
    public Dictionary<ArtifactTemplateManager.DamageMethods, int> Armour
    {
        get
        {
            if (knownProps.Contains(typeof(EnemySpeciesMirror).GetProperty("Armour")))
            {
                return _armour;
            }
            else { return null; }
        }
    }


    /// <summary>
    /// a tabulation of the species' resistance to each of the damage effects.
    /// </summary>
    public Dictionary<ArtifactTemplateManager.DamageEffects, int> Resistances
    {
        get
        {
            if (knownProps.Contains(typeof(EnemySpeciesMirror).GetProperty("Resistances")))
            {
                return _resistances;
            }
            else { return null; }
        }
    }

    /// <summary>
    /// a tabulation of the species' stealth for each detection type.
    /// </summary>
    public Dictionary<ArtifactTemplateManager.DetectionTypes, int> Stealth
    {
        get
        {
            if (knownProps.Contains(typeof(EnemySpeciesMirror).GetProperty("Stealth")))
            {
                return _stealth;
            }
            else { return null; }
        }
    }

    /// <summary>
    /// a tabulation of the species' detection threshold for each detection type.
    /// </summary>
    public Dictionary<ArtifactTemplateManager.DetectionTypes, int> Detection
    {
        get
        {
            if (knownProps.Contains(typeof(EnemySpeciesMirror).GetProperty("Detection")))
            {
                return _detection;
            }
            else { return null; }
        }
    }





    /// <summary>
    /// a string describing the agent's weapons, armour etc.
    /// </summary>
    public string Equipment
    {
        get
        {
            // the equipment text was built in the constructor from the example enemy's model.
            if (knownProps.Contains(typeof(EnemySpeciesMirror).GetProperty("Equipment")))
            {
                return _equipment;
            }
            else { return null; }
        }
    }


    /// <summary>
    /// needs a template and a knowledge manager; throws if no example entity can be obtained, and
    /// on success every measured field is set.
    /// </summary>
    public EnemySpeciesMirror(AgentTemplate model, KnowledgeManager km)
    {
        // every readable public property the type exposes is registered with the value 100, in the
        // order Shuffle yields.
        foreach (PropertyInfo p in typeof(EnemySpeciesMirror).GetProperties().Where(p => p.CanRead).Shuffle())
        {
            knowables.Add(p, 100);
        }

        referenceModel = model;
        // KnowledgeManager must be set before the threat lookup below uses it.
        KnowledgeManager = km;



        // the first known individual of this species serves as the example, and temp records
        // whether the entity had to be created here.
        EnemyAgentGameModel enemy = KnowledgeManager.GetIndividualThreats(referenceModel).FirstOrDefault();

        EnemyAgentGameEntity example = null;

        bool temp = false;

        // three cases: with no individual, a fresh model and entity are made; with an individual
        // but no entity, an entity is made for that model; otherwise the existing entity is reused
        // and is not recycled later.
        if (enemy == null)
        {
            enemy = new EnemyAgentGameModel(model);
            example = EntityManager.GetNewGameEntityForWorld<EnemyAgentGameEntity>(null, Vector3.zero, enemy);
            temp = true;
        }
        else
        {
            example = EntityManager.ModelToEntity<EnemyAgentGameEntity>(enemy);

            if (example == null)
            {
                example = EntityManager.GetNewGameEntityForWorld<EnemyAgentGameEntity>(null, Vector3.zero, enemy);
                temp = true;
            }
        }

        // reached only if entity creation returned null in either creating branch.
        if (example == null)
        {
            throw new System.Exception("Could not create example enemy for enemy species mirror: " + model.baseAgentType + " " + model.Morphology);
        }


        // equipment text comes from the model, while the six tables below are read from the
        // entity, all before any recycling.
        _equipment = Singleton<RootTemplateManager>.Instance.agents.ChatterBox.GetArmamentDescription(ChatFormat.LIBRARY, enemy);
        _detection = example.GetDetectionThreshold();
        _stealth = example.GetStealthProfile(true);
        _resistances = example.GetDamageResistances();
        _armour = example.GetPenetrationResistances();
        // both attack measurements are taken with the argument false.
        _effects = example.GetDamageEffectsForAttack(false);
        _penetration = example.GetDamagePenetrationsForAttack(false);


        var attributes = new StringBuilder();


        {
            // bands are below 0.5, below 0.75, below 1.25 and below 2; for example 1.0 gives
            // "Moderately fast. ", 0.6 gives "Moves slowly. " and 2.0 gives "Very fast. ".
            var speedDescriptors = enemy.SpeedModifier;

            if (speedDescriptors < 0.5f)
            {
                attributes.Append("Very slow. ");
            }
            else if (speedDescriptors < 0.75f)
            {
                attributes.Append("Moves slowly. ");
            }
            else if (speedDescriptors < 1.25f)
            {
                attributes.Append("Moderately fast. ");
            }
            else if (speedDescriptors < 2f)
            {
                attributes.Append("Moves fast. ");
            }
            else
            {
                attributes.Append("Very fast. ");
            }
        }

        {
            // uses the same band edges as speed, so a HealthModifier of 1.5 gives "Strong and
            // hardy. ".
            var healthDescriptors = enemy.HealthModifier;

            if (healthDescriptors < 0.5f)
            {
                attributes.Append("Very weak. ");
            }
            else if (healthDescriptors < 0.75f)
            {
                attributes.Append("Somewhat weak. ");
            }
            else if (healthDescriptors < 1.25f)
            {
                attributes.Append("Average vitality. ");
            }
            else if (healthDescriptors < 2f)
            {
                attributes.Append("Strong and hardy. ");
            }
            else
            {
                attributes.Append("Very strong. ");
            }
        }


        // counts detection types whose threshold is above 1; types at 0 or 1 count as not
        // perceived.
        var numberOfMainDetection = _detection.Values.Count(v => v > 1);


        // divides by the number of DetectionTypes enum values rather than by the dictionary's
        // entry count, so types absent from the table pull the average down; for example,
        // thresholds 12 and 8 with four enum values give 20 / 4 = 5.
        var avgDetection = (float)_detection.Values.Sum() / System.Enum.GetValues(typeof(ArtifactTemplateManager.DetectionTypes)).Length;


        // zero perceived types gives the near-blind sentence, one or two give the blindspot
        // sentence, and three or more give the broad one.
        if (numberOfMainDetection == 0)
        {
            attributes.Append("Very slow to react, almost blind");
        }
        else if (numberOfMainDetection < 3)
        {
            attributes.Append("Perceptive in some situations, but may have blindspots. ");
        }
        else
        {
            attributes.Append("Broad perceptive powers. ");
        }


        // reaction speed is described only when something is perceived; the earlier example
        // average of 5 falls in the "Moderate reaction speed. " band, since below 5 is slow and 10
        // or more is quick.
        if (numberOfMainDetection > 0)
        {
            if (avgDetection < 5f)
            {
                attributes.Append("Generally slow to react. ");
            }
            else if (avgDetection < 10f)
            {
                attributes.Append("Moderate reaction speed. ");
            }
            else
            {
                attributes.Append("Quick to react. ");
            }
        }


        _attributesDescription = attributes.ToString();


        // only an entity created here is recycled, and only after every measurement above has been
        // read from it.
        if (temp)
        {
            example.Recycle(true);
        }
    }



    /// <summary>
    /// gives callers the template this mirror was built from, regardless of which properties are
    /// known.
    /// </summary>
    public AgentTemplate GetReferenceTemplate()
    {
        return referenceModel;
    }
}
