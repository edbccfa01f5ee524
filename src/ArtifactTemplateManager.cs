/*
 * Keeps registries of artifact, component and consumable templates and of category records, each
 * reachable by enum label or integer id, and answers queries over the registered artifact
 * templates. The Register methods fill the sets and id maps. Most query methods flatten each
 * artifact into its components, and each component into one of its slot or bonus maps. They keep
 * entries whose first array value (index 0) is above zero, then collect the owning artifacts into
 * a HashSet, so an artifact with several matching components is returned once. The Narrow methods
 * draw weighted random picks without repeats.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Text;

/// <summary>
/// Creates structures for each template type.
/// This allows much faster lookups of templates for generation.
/// </summary>
public class ArtifactTemplateManager {

    public enum CompositionTypes {ENDOSKELETAL, EXOSKELETAL, HYDRASTATIC, INVISIBLE, ETHEREAL}
    public enum AttachmentTypes {WEAPONS, DEFENSE, SENSORS, TECH}
    public enum EquipTypes {PRIMARY, SIDE_ARM, PASSIVE, SUIT, STIM}
    public enum FurnitureProfiles {FULL, HALF_CENTRE, QUARTER_CENTRE, HALF_SIDE, QUARTER_SIDE, DOOR, NONE, UNASSIGNED}
    public enum DamageMethods {BALLISTIC, BLAST, BEAM, MELEE}
    public enum DamageEffects {BASE, COLD, HEAT, CYBER, NEURAL, SHOCK, CHEMICAL, SONIC, SPECTRAL}
    public enum DamageCriticals {SLOW, FLAMING, CONFUSION, STUN, CHAIN, PANIC, PENETRATION, DISSOLVE, KNOCKBACK}
    public enum DetectionTypes {OPTICAL, THERMAL, SOUND, SCENT, RADIO, SPECTRAL}
    public enum BodyParts {BODY, ARM, LEG, HAND, FOOT, HEAD, EYE, EAR, WING, SKIN, NOSE, AUGMENT}

    /// <summary>
    /// Maps each DamageMethods label to its DamageMethod record; the method-filtered queries use it
    /// to turn an enum into the key stored in component bonus maps. Unlike the other label
    /// dictionaries here, it is built with EnumComparer rather than the default comparer.
    /// </summary>
    public Dictionary<DamageMethods, DamageMethod > damageMethods = 
        new Dictionary<DamageMethods, DamageMethod>(EnumComparer<DamageMethods>.Comparer);

    public Dictionary<DamageEffects, DamageEffect> damageEffects = 
        new Dictionary<DamageEffects, DamageEffect>();

    public Dictionary<DamageCriticals, DamageCritical> damageCriticals = 
        new Dictionary<DamageCriticals, DamageCritical>();

    public Dictionary<DetectionTypes, DetectionType> detectionTypes = 
        new Dictionary<DetectionTypes, DetectionType>();

    /// <summary>
    /// Looked up by templatesWithSlotProvision and templatesWithSlotRequirement, whose lambdas
    /// index it with the requested slot when they test an entry; a slot with no record here then
    /// throws KeyNotFoundException. templatesOrderedBySlotProvision compares AttachmentType.label
    /// instead and does not read this dictionary.
    /// </summary>
    public Dictionary<AttachmentTypes, AttachmentType> slotTypes = 
        new Dictionary<AttachmentTypes, AttachmentType>();

    /// <summary>
    /// Filled only through RegisterBodyPartType, alongside the id lookup below.
    /// </summary>
    public Dictionary<BodyParts, BodyPart> bodyPartTypes = 
        new Dictionary<BodyParts, BodyPart>();
    /// <summary>
    /// The readonly modifier only stops the field being reassigned; the property returns this same
    /// instance, so callers can still add or remove entries.
    /// </summary>
    private readonly Dictionary<int, BodyPart> _bodyPartIDLookup = 
        new Dictionary<int, BodyPart>();
    public Dictionary<int, BodyPart> BodyPartIDLookup
    {
        get { return _bodyPartIDLookup; }
    }

    public Dictionary<CompositionTypes, BodyComposition> bodyCompositionTypes =
        new Dictionary<CompositionTypes, BodyComposition>();
    private readonly Dictionary<int, BodyComposition> _bodyCompositionIDLookup =
        new Dictionary<int, BodyComposition>();
    public Dictionary<int, BodyComposition> BodyCompositionIDLookup
    {
        get { return _bodyCompositionIDLookup; }
    }

    /// <summary>
    /// Source set for every instance query below except templatesSplitByEquipType. Entries are
    /// added by RegisterArtifactTemplate and are never removed by this class.
    /// </summary>
    private readonly HashSet<ArtifactTemplate> _artifactTemplates =
        new HashSet<ArtifactTemplate>();
    public HashSet<ArtifactTemplate> ArtifactTemplates
    {
        get { return _artifactTemplates; }
    }

    private readonly Dictionary<int, ArtifactTemplate> _artifactTemplateIDLookup =
        new Dictionary<int, ArtifactTemplate>();
    public Dictionary<int, ArtifactTemplate> ArtifactTemplateIDLookup
    {
        get { return _artifactTemplateIDLookup; }
    }

    private readonly HashSet<ComponentTemplate> _componentTemplates =
        new HashSet<ComponentTemplate>();
    public HashSet<ComponentTemplate> ComponentTemplates
    {
        get { return _componentTemplates; }
    }

    private readonly Dictionary<int, ComponentTemplate> _componentTemplateIDLookup =
        new Dictionary<int, ComponentTemplate>();
    public Dictionary<int, ComponentTemplate> ComponentTemplateIDLookup
    {
        get { return _componentTemplateIDLookup; }
    }

    private readonly HashSet<ConsumableTemplate> _consumableTemplates =
        new HashSet<ConsumableTemplate>();
    public HashSet<ConsumableTemplate> ConsumableTemplates
    {
        get { return _consumableTemplates; }
    }

    private readonly Dictionary<int, ConsumableTemplate> _consumableTemplateIDLookup =
        new Dictionary<int, ConsumableTemplate>();
    public Dictionary<int, ConsumableTemplate> ConsumableTemplatesIDLookup
    {
        get { return _consumableTemplateIDLookup; }
    }

    /// <summary>
    /// Registers by id; a later template with the same id replaces the earlier one in the id
    /// lookup, but the earlier object is not taken out of the set.
    /// </summary>
    public void RegisterComponentTemplate(ComponentTemplate template)
    {
        if (!_componentTemplateIDLookup.ContainsKey(template.id))
        {
            _componentTemplateIDLookup.Add(template.id, null);
        }
        // The indexer assignment overwrites, so for a repeated id the last registration is the one
        // the lookup returns.
        _componentTemplateIDLookup[template.id] = template;
        _componentTemplates.Add(template);
    }

    public void RegisterArtifactTemplate(ArtifactTemplate template)
    {
        if (!_artifactTemplateIDLookup.ContainsKey(template.id))
        {
            _artifactTemplateIDLookup.Add(template.id, null);
        }
        _artifactTemplateIDLookup[template.id] = template;
        _artifactTemplates.Add(template);
    }

    public void RegisterConsumableType(ConsumableTemplate consumableTemplate)
    {
        if (!_consumableTemplateIDLookup.ContainsKey(consumableTemplate.id))
        {
            _consumableTemplateIDLookup.Add(consumableTemplate.id, null);
        }
        _consumableTemplateIDLookup[consumableTemplate.id] = consumableTemplate;
        _consumableTemplates.Add(consumableTemplate);
    }

    /// <summary>
    /// Uses Add for both maps, so a repeated label or id throws ArgumentException. If the label is
    /// new but the id is taken, the label entry has already been added when the second Add throws.
    /// </summary>
    public void RegisterBodyPartType(BodyPart bodyPart)
    {
        bodyPartTypes.Add(bodyPart.label, bodyPart);
        BodyPartIDLookup.Add(bodyPart.id, bodyPart);
    }

    /// <summary>
    /// Same rule as body parts: a duplicate composition type or id throws, and the first map may
    /// already hold the new entry.
    /// </summary>
    public void RegisterBodyCompositionType(BodyComposition composition)
    {
        bodyCompositionTypes.Add(composition.type, composition);
        BodyCompositionIDLookup.Add(composition.id, composition);
    }

    /// <summary>
    /// Pairs each artifact with each of its components, then each component with its provided
    /// attachment entries. It keeps pairs whose key is the AttachmentType registered for the slot
    /// and whose first value is above zero. For example, a component providing {2, 4} WEAPONS
    /// points qualifies for WEAPONS, while {0, 4} does not.
    /// </summary>
    public HashSet<ArtifactTemplate> templatesWithSlotProvision(AttachmentTypes slot)
    {
        return ArtifactTemplates
            .SelectMany(a => a.components, (a, c) => new { a, c })
            .SelectMany(a => a.c.attachmentPointsProvidedMinMax, (a, s) => new { a, s })
            .Where(a => a.s.Key == slotTypes[slot] && a.s.Value[0] > 0)
            .Select(a => a.a.a).ToHashSet();
    }

    /// <summary>
    /// Same walk as the provision query, but over the component's required attachment map.
    /// </summary>
    public HashSet<ArtifactTemplate> templatesWithSlotRequirement(AttachmentTypes slot)
    {
        return ArtifactTemplates
            .SelectMany(a => a.components, (a, c) => new { a, c })
            .SelectMany(a => a.c.attachmentPointsRequiredMinMax, (a, s) => new { a, s })
            .Where(a => a.s.Key == slotTypes[slot] && a.s.Value[0] > 0)
            .Select(a => a.a.a).ToHashSet();
    }

    /// <summary>
    /// Instance form: ranks every registered artifact template using the static overload below.
    /// </summary>
    public List<ArtifactTemplate> templatesOrderedBySlotProvision(AttachmentTypes slot)
    {
        return templatesOrderedBySlotProvision(ArtifactTemplates, slot);
    }
    /// <summary>
    /// Totals, per template, the first value of every provided entry whose AttachmentType label
    /// equals the slot, across all components. Templates are then ranked by that total, highest
    /// first. Example: components giving 2 and 1 WEAPONS total 3, which ranks below another
    /// template's 4; ties keep the order in which the dictionary yields them.
    /// </summary>
    public static List<ArtifactTemplate> templatesOrderedBySlotProvision(
        IEnumerable<ArtifactTemplate> templates, AttachmentTypes slot)
    {
        Dictionary<ArtifactTemplate, int> tempSlots = 
            new Dictionary<ArtifactTemplate, int>();
        foreach (ArtifactTemplate template in templates)
        {
            int slotCount = 0;
            foreach (ComponentTemplate component in template.components)
            {
                foreach (KeyValuePair<AttachmentType, int[]> s in component.attachmentPointsProvidedMinMax)
                {
                    if (s.Key.label == slot)
                    {
                        slotCount += s.Value[0];
                    }
                }
            }
            // Templates with a total of zero or below are left out of the result entirely.
            if (slotCount > 0)
            {
                tempSlots.Add(template, slotCount);
            }
        }

        return tempSlots
            .OrderByDescending(kvp => kvp.Value)
            .Select(kvp => kvp.Key).ToList();
    }


    /// <summary>
    /// Membership test on each template's own equipTypes collection.
    /// </summary>
    public HashSet<ArtifactTemplate> templatesWithEquipType(EquipTypes eType)
    {
        return ArtifactTemplates.Where(a => a.equipTypes.Contains(eType)).ToHashSet();
    }

    /// <summary>
    /// Reads the artifact manager held by Singleton&lt;RootTemplateManager&gt;.Instance, not this
    /// instance's set. Each template is grouped under every equip type it lists, so one with
    /// PRIMARY and SIDE_ARM appears in both sets. Equip types that no template lists are absent
    /// from the dictionary rather than mapped to empty sets.
    /// </summary>
    public Dictionary<EquipTypes, HashSet<ArtifactTemplate>> templatesSplitByEquipType()
    {
        return Singleton<RootTemplateManager>.Instance.artifacts.ArtifactTemplates
            .Where(t => t.equipTypes.Count > 0)
            .SelectMany(t => t.equipTypes, (t, equipType) => new { t, equipType })
            .Select(a => new { a.equipType, a.t })
            .GroupBy(g => g.equipType, g => g.t, (equipType, t) => new { equipType, t})
            .ToDictionary(g => g.equipType, g => g.t.ToHashSet());
    }

    // offensive bonus
    public HashSet<ArtifactTemplate> templatesWithOffensiveDamageBonus()
    {
        // Concat followed by ToHashSet drops templates that qualify through both an effect and a
        // method, so each appears once.
        return templatesWithOffensiveDamageEffect()
            .Concat(templatesWithOffensiveDamageMethod()).ToHashSet();
    }

    /// <summary>
    /// Matches an artifact if any component has any offensive effect entry with a first value above
    /// zero.
    /// </summary>
    public HashSet<ArtifactTemplate> templatesWithOffensiveDamageEffect()
    {
        return ArtifactTemplates
            .SelectMany(a => a.components, (a, c) => new { a, c })
            .SelectMany(a => a.c.offensiveDamageEffectMinMax, (a, bonus) => new { a, bonus })
            .Where(a => a.bonus.Value[0] > 0)
            .Select(a => a.a.a).ToHashSet();
    }

    /// <summary>
    /// The lambda indexes damageEffects with dEffect; when an unregistered effect reaches that
    /// test, it throws KeyNotFoundException. Keys are compared with == against the registered
    /// DamageEffect record.
    /// </summary>
    public HashSet<ArtifactTemplate> templatesWithOffensiveDamageEffect(DamageEffects dEffect)
    {
        return ArtifactTemplates
            .SelectMany(a => a.components, (a, c) => new { a, c })
            .SelectMany(a => a.c.offensiveDamageEffectMinMax, (a, bonus) => new { a, bonus })
            .Where(a => a.bonus.Key == damageEffects[dEffect] && a.bonus.Value[0] > 0)
            .Select(a => a.a.a).ToHashSet();
    }


    /// <summary>
    /// Like the effect query above, but over the offensive method map.
    /// </summary>
    public HashSet<ArtifactTemplate> templatesWithOffensiveDamageMethod()
    {
        return ArtifactTemplates
            .SelectMany(a => a.components, (a, c) => new { a, c })
            .SelectMany(a => a.c.offensiveDamageMethodMinMax, (a, bonus) => new { a, bonus })
            .Where(a => a.bonus.Value[0] > 0)
            .Select(a => a.a.a).ToHashSet();
    }

    /// <summary>
    /// Matches only entries keyed by the DamageMethod record registered for dMethod.
    /// </summary>
    public HashSet<ArtifactTemplate> templatesWithOffensiveDamageMethod(DamageMethods dMethod)
    {
        return ArtifactTemplates
            .SelectMany(a => a.components, (a, c) => new { a, c })
            .SelectMany(a => a.c.offensiveDamageMethodMinMax, (a, bonus) => new { a, bonus })
            .Where(a => a.bonus.Key == damageMethods[dMethod] && a.bonus.Value[0] > 0)
            .Select(a => a.a.a).ToHashSet();
    }
    // defensive bonus

    public HashSet<ArtifactTemplate> templatesWithDefensiveDamageBonus()
    {
        // Union of the defensive effect and method queries, with duplicates removed by the
        // HashSet.
        return templatesWithDefensiveDamageEffect()
            .Concat(templatesWithDefensiveDamageMethod()).ToHashSet();
    }

    /// <summary>
    /// Any component with a positive first value in its defensive effect map.
    /// </summary>
    public HashSet<ArtifactTemplate> templatesWithDefensiveDamageEffect()
    {
        return ArtifactTemplates
            .SelectMany(a => a.components, (a, c) => new { a, c })
            .SelectMany(a => a.c.defensiveDamageEffectMinMax, (a, bonus) => new { a, bonus })
            .Where(a => a.bonus.Value[0] > 0)
            .Select(a => a.a.a).ToHashSet();
    }

    /// <summary>
    /// Indexes damageEffects with dEffect when an entry is tested, so an unregistered effect throws
    /// there.
    /// </summary>
    public HashSet<ArtifactTemplate> templatesWithDefensiveDamageEffect(DamageEffects dEffect)
    {
        return ArtifactTemplates
            .SelectMany(a => a.components, (a, c) => new { a, c })
            .SelectMany(a => a.c.defensiveDamageEffectMinMax, (a, bonus) => new { a, bonus })
            .Where(a => a.bonus.Key == damageEffects[dEffect] && a.bonus.Value[0] > 0)
            .Select(a => a.a.a).ToHashSet();
    }

    /// <summary>
    /// Any component with a positive first value in its defensive method map.
    /// </summary>
    public HashSet<ArtifactTemplate> templatesWithDefensiveDamageMethod()
    {
        return ArtifactTemplates
            .SelectMany(a => a.components, (a, c) => new { a, c })
            .SelectMany(a => a.c.defensiveDamageMethodMinMax, (a, bonus) => new { a, bonus })
            .Where(a => a.bonus.Value[0] > 0)
            .Select(a => a.a.a).ToHashSet();
    }

    /// <summary>
    /// Filtered to the DamageMethod record registered for dMethod.
    /// </summary>
    public HashSet<ArtifactTemplate> templatesWithDefensiveDamageMethod(DamageMethods dMethod)
    {
        return ArtifactTemplates
            .SelectMany(a => a.components, (a, c) => new { a, c })
            .SelectMany(a => a.c.defensiveDamageMethodMinMax, (a, bonus) => new { a, bonus })
            .Where(a => a.bonus.Key == damageMethods[dMethod] && a.bonus.Value[0] > 0)
            .Select(a => a.a.a).ToHashSet();
    }

    /// <summary>
    /// Any component with a positive first value in its detection map.
    /// </summary>
    public HashSet<ArtifactTemplate> templatesWithDetectionBonus()
    {
        return ArtifactTemplates
            .SelectMany(a => a.components, (a, c) => new { a, c })
            .SelectMany(a => a.c.detectionTypeMinMax, (a, bonus) => new { a, bonus })
            .Where(a => a.bonus.Value[0] > 0)
            .Select(a => a.a.a).ToHashSet();
    }

    /// <summary>
    /// Looks up the requested detection record in detectionTypes before comparing keys.
    /// </summary>
    public HashSet<ArtifactTemplate> templatesWithDetectionBonus(DetectionTypes dType)
    {
        return ArtifactTemplates
            .SelectMany(a => a.components, (a, c) => new { a, c })
            .SelectMany(a => a.c.detectionTypeMinMax, (a, bonus) => new { a, bonus })
            .Where(a => a.bonus.Key == detectionTypes[dType] && a.bonus.Value[0] > 0)
            .Select(a => a.a.a).ToHashSet();
    }

    /// <summary>
    /// Any component with a positive first value in its stealth map.
    /// </summary>
    public HashSet<ArtifactTemplate> templatesWithStealthBonus()
    {
        return ArtifactTemplates
            .SelectMany(a => a.components, (a, c) => new { a, c })
            .SelectMany(a => a.c.stealthTypeMinMax, (a, bonus) => new { a, bonus })
            .Where(a => a.bonus.Value[0] > 0)
            .Select(a => a.a.a).ToHashSet();
    }

    /// <summary>
    /// Stealth entries are keyed by the same DetectionType records, so this query also resolves
    /// through detectionTypes.
    /// </summary>
    public HashSet<ArtifactTemplate> templatesWithStealthBonus(DetectionTypes dType)
    {
        return ArtifactTemplates
            .SelectMany(a => a.components, (a, c) => new { a, c })
            .SelectMany(a => a.c.stealthTypeMinMax, (a, bonus) => new { a, bonus })
            .Where(a => a.bonus.Key == detectionTypes[dType] && a.bonus.Value[0] > 0)
            .Select(a => a.a.a).ToHashSet();
    }




    /// <summary>
    /// Only one SelectMany is used here, so the owning artifact is a.a rather than a.a.a. A
    /// template counts as furniture when any component has a height above zero.
    /// </summary>
    public HashSet<ArtifactTemplate> templatesWithFurnitureProperties()
    {
        return ArtifactTemplates
            .SelectMany(a => a.components, (a, c) => new { a, c })
            .Where(a => a.c.furnitureHeight > 0)
            .Select(a => a.a).ToHashSet();
    }
    /// <summary>
    /// Matches when any component sets isStartMarker.
    /// </summary>
    public HashSet<ArtifactTemplate> templatesWithStartMarkerProperties()
    {
        return ArtifactTemplates
            .SelectMany(a => a.components, (a, c) => new { a, c })
            .Where(a => a.c.isStartMarker)
            .Select(a => a.a).ToHashSet();
    }
    /// <summary>
    /// Keeps furniture templates that also carry an offensive damage method; offensive effects
    /// alone do not qualify.
    /// </summary>
    public HashSet<ArtifactTemplate> templatesWithFurnitureAndCombatProperties()
    {
        return templatesWithFurnitureProperties().Intersect(templatesWithOffensiveDamageMethod()).ToHashSet();
    }

    /// <summary>
    /// Matches when any component has the DOOR furniture profile.
    /// </summary>
    public HashSet<ArtifactTemplate> templatesWithDoorProperties()
    {
        return ArtifactTemplates
            .SelectMany(a => a.components, (a, c) => new { a, c })
            .Where(a => a.c.furnitureProfile == FurnitureProfiles.DOOR)
            .Select(a => a.a).ToHashSet();
    }

    /// <summary>
    /// Starts from the furniture set, then scans the components again. The component offering
    /// BOOST_POWER need not be the one with a furniture height.
    /// </summary>
    public HashSet<ArtifactTemplate> templatesWithPowerControlProperties()
    {
        return templatesWithFurnitureProperties()
            .SelectMany(a => a.components, (a, c) => new { a, c })
            .Where(a => a.c.hackableOptions.Contains(HackableStates.BOOST_POWER))
            .Select(a => a.a).ToHashSet();
    }

    /// <summary>
    /// Furniture templates with any component whose controllerPower is above zero.
    /// </summary>
    public HashSet<ArtifactTemplate> templatesWithControllerProperties()
    {
        return templatesWithFurnitureProperties()
            .SelectMany(a => a.components, (a, c) => new { a, c })
            .Where(a => a.c.controllerPower > 0)
            .Select(a => a.a).ToHashSet();
    }

    /// <summary>
    /// Furniture templates with any component whose spawnPower is above zero.
    /// </summary>
    public HashSet<ArtifactTemplate> templatesWithSpawnerProperties()
    {
        return templatesWithFurnitureProperties()
            .SelectMany(a => a.components, (a, c) => new { a, c })
            .Where(a => a.c.spawnPower > 0)
            .Select(a => a.a).ToHashSet();
    }

    /// <summary>
    /// Furniture templates that list at least one zone of the requested type.
    /// </summary>
    public HashSet<ArtifactTemplate> templatesWithLayoutZone(PlacesTemplateManager.PartitionZones zone)
    {
        return templatesWithFurnitureProperties()
            .Where(t => t.zones.Any(z => zone == z.zoneType)).ToHashSet();
    }

    /// <summary>
    /// Templates with any component whose storageProvided is above zero.
    /// </summary>
    public HashSet<ArtifactTemplate> templatesWithContainerProperties()
    {
        return ArtifactTemplates
            .SelectMany(a => a.components, (a, c) => new { a, c })
            .Where(a => a.c.storageProvided > 0)
            .Select(a => a.a).ToHashSet();
    }

    /// <summary>
    /// Templates with any component listing at least one stimulant.
    /// </summary>
    public HashSet<ArtifactTemplate> templatesWithStimulantProperties()
    {
        return ArtifactTemplates
            .SelectMany(a => a.components, (a, c) => new { a, c })
            .Where(a => a.c.stimulants.Count > 0)
            .Select(a => a.a).ToHashSet();
    }

    /// <summary>
    /// Keys in each component's action map are compared with == against the requested action, and
    /// the first value must be above zero.
    /// </summary>
    public HashSet<ArtifactTemplate> templatesWithActionBonus(Action action)
    {
        return ArtifactTemplates
            .SelectMany(a => a.components, (a, c) => new { a, c })
            .SelectMany(a => a.c.actionMinMax, (a, bonus) => new { a, bonus })
            .Where(a => a.bonus.Key == action && a.bonus.Value[0] > 0)
            .Select(a => a.a.a).ToHashSet();
    }

    /// <summary>
    /// Templates without a body part category are skipped before the label is read.
    /// </summary>
    public HashSet<ArtifactTemplate> templatesOfBodyPart(BodyParts part)
    {
        return ArtifactTemplates.Where(a => a.bodyPartCategory != null && a.bodyPartCategory.label == part).ToHashSet();
    }

    /// <summary>
    /// bodyCompositionCategory is a collection, so one template can be returned for several
    /// composition types.
    /// </summary>
    public HashSet<ArtifactTemplate> templatesOfBodyComposition(CompositionTypes composition)
    {
        return ArtifactTemplates
            .SelectMany(a => a.bodyCompositionCategory, (a, c) => new { a, c })
            .Where(a => a.c.type == composition)
            .Select(a => a.a).ToHashSet();
    }

    public HashSet<ArtifactTemplate> templatesOfAllBodyParts()
    {
        return ArtifactTemplates.Where(a => a.bodyPartCategory != null).ToHashSet();
    }

    /// <summary>
    /// Counting above zero means any one component flagged as a corpse is enough.
    /// </summary>
    public HashSet<ArtifactTemplate> templatesOfCorpses()
    {
        return ArtifactTemplates.Where(a => a.components.Count(c => c.isCorpse) > 0).ToHashSet();
    }

    /// <summary>
    /// Same test with the crew-log flag.
    /// </summary>
    public HashSet<ArtifactTemplate> templatesOfCrewLogs()
    {
        return ArtifactTemplates.Where(a => a.components.Count(c => c.isCrewLog) > 0).ToHashSet();
    }

    /// <summary>
    /// For each template that provides the slot, sums provided first values per attachment type
    /// across components and takes the type with the largest total. The template is kept only if
    /// that top type is the requested slot and its total lies within minSlots to maxSlots
    /// inclusive. Example: WEAPONS 3 and SENSORS 1 with range 2 to 4 keeps the template at 3;
    /// SENSORS 5 would drop it.
    /// </summary>
    public List<ArtifactTemplate> templatesSortedByMaxSlot(AttachmentTypes slotType, int minSlots, int maxSlots)
    {
        List<Tuple<ArtifactTemplate, int>> tempMatchingTemplates 
            = new List<Tuple<ArtifactTemplate, int>>();
        // The final sort is stable, so templates with equal totals keep the order this Shuffle
        // sequence yields.
        foreach (ArtifactTemplate template in templatesWithSlotProvision(slotType).Shuffle())
        {
            // Grouping is by AttachmentType object but the dictionary is keyed by its label; two
            // distinct objects sharing a label would make ToDictionary throw ArgumentException.
            KeyValuePair<AttachmentTypes, int> maxSlotKVP = template.components
                .SelectMany(c => c.attachmentPointsProvidedMinMax, (c, kvp) => kvp)
                .GroupBy(kvp => kvp.Key, kvp => kvp)
                .Select(g => new {slot = g.Key.label, slots = g.Sum(v => v.Value[0]) })
                .ToDictionary(kvp => kvp.slot, kvp => kvp.slots)
                .OrderByDescending(kvp => kvp.Value)
                .ToList().First();

            if (maxSlotKVP.Key == slotType
                && maxSlotKVP.Value >= minSlots
                && maxSlotKVP.Value <= maxSlots)
            {
                tempMatchingTemplates.Add(Tuple.New(template, maxSlotKVP.Value));
            }
        }
        // Tuple here exposes First and Second; results are ordered by the top-slot total, highest
        // first.
        return tempMatchingTemplates.OrderByDescending(s => s.Second).Select(s => s.First).ToList();
    }

    /// <summary>
    /// Builds one multi-line message, one line per template in the form "name id (equip types) :
    /// component +component", and sends it to Unity's log in a single call.
    /// </summary>
    public void OutputStatus()
    {
        StringBuilder tempString = new StringBuilder();
        tempString.AppendLine("== ArtifactTemplateManager ==");
        foreach (ArtifactTemplate template in ArtifactTemplates)
        {
            tempString.AppendLine(template.name + " " +
                                  template.id + " (" +
                                  template.equipTypes.JoinAsString(", ") + ") : " +
                                  template.components.Select(c => c.name).JoinAsString(" +"));
        }
        Debug.Log(tempString.ToString());
    }

    #region narrowing options (pick one)
    /// <summary>
    /// Runs up to max rounds, drawing one weighted pick per round from entries not yet chosen. It
    /// stops early once every entry is taken, so three entries with max 5 return all three; a max
    /// of zero or less returns an empty dictionary.
    /// </summary>
    public Dictionary<ArtifactTemplate, int> NarrowArtifactTemplates(Dictionary<ArtifactTemplate, int> artifactsAndWeights, int max = 1)
    {
        Dictionary<ArtifactTemplate, int> narrowedArtifacts = new Dictionary<ArtifactTemplate, int>();
        for(int i = 0; i < max; ++i)
        {
            // The query is lazy, so Count and the weighted draw both see the picks made in earlier
            // rounds.
            var uniqueArtifacts = artifactsAndWeights.Where(
                kvp => !narrowedArtifacts.ContainsKey(kvp.Key));
            if (uniqueArtifacts.Count() == 0)
            {
                break;
            }
            KeyValuePair<ArtifactTemplate, int> artifact =
                NumericUtilities.RandomElementByWeight<KeyValuePair<ArtifactTemplate, int>>(
                    uniqueArtifacts, kvp => kvp.Value);
            narrowedArtifacts[artifact.Key] = artifact.Value;
        }
        return narrowedArtifacts;
    }

    /// <summary>
    /// Keeps entries whose bodyPartCategory equals bodyPart under ==, then narrows that subset with
    /// the overload above.
    /// </summary>
    public Dictionary<ArtifactTemplate, int> NarrowArtifactTemplates(
        Dictionary<ArtifactTemplate, int> artifactsAndWeights,
        BodyPart bodyPart,
        int maxPerCategory = 1)
    {
        return NarrowArtifactTemplates(
            artifactsAndWeights.Where(kvp => kvp.Key.bodyPartCategory == bodyPart)
            .ToDictionary(key => key.Key, val => val.Value),
            maxPerCategory);
    }

    /// <summary>
    /// Same draw-without-repeats loop as NarrowArtifactTemplates, for preference maps of any key
    /// type; a toCount of zero or less returns an empty dictionary.
    /// </summary>
    public Dictionary<T, int> NarrowPreferences<T>(Dictionary<T, int> preferences, int toCount = 1)
    {
        Dictionary<T, int> narrowedPrefs = new Dictionary<T, int>();
        for (int i = 0; i < toCount; ++i)
        {
            var uniquePrefs = preferences.Where(kvp => !narrowedPrefs.ContainsKey(kvp.Key));
            if (uniquePrefs.Count() == 0)
            {
                break;
            }
            KeyValuePair<T, int> pref =
                NumericUtilities.RandomElementByWeight(uniquePrefs, kvp => kvp.Value);
            narrowedPrefs[pref.Key] = pref.Value;
        }
        return narrowedPrefs;
    }
    #endregion
}
