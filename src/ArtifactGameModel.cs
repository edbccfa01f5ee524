/*
 * Models one game item as a list of components, each carrying typed properties, and answers
 * questions about the item by merging those properties. ComponentsWithProperty indexes the
 * components by property type, and most queries start from it, taking the sum, the maximum or the
 * first match across every property of the requested type. Height, Width, Profile and the four
 * damage bonus dictionaries are cached; Flush resets them whenever the component list changes or
 * an offensive bonus is adjusted. An instance is filled by FromTemplate, FromDB or Clone before
 * use, and those methods also set EquippableTypes, which the power and slot queries read.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Data;
using System.Linq;

/// <summary>
/// Setters for hack states, action bonuses, spawn weights and attached agents write into the
/// component property objects themselves, so that state lives in the components and not in fields
/// of this class.
/// </summary>
public class ArtifactGameModel : GameModel {

    /// <summary>
    /// Set by FromDB or copied by Clone. Cost multiplies it by costModifier.
    /// </summary>
    public float baseCost;

    public ArtifactTemplate template {
        get;
        set;
    }
    public string name {
        get;
        set;
    }
    public string pluralName {
        get;
        set;
    }
    public string desc {
        get;
        set;
    }
    /// <summary>
    /// Rounds the product with Mathf.RoundToInt. For example, a baseCost of 10 and a costModifier
    /// of 1.26 give 12.6, which is returned as 13.
    /// </summary>
    public int Cost {
        get {
            return Mathf.RoundToInt(baseCost * costModifier);
        }
    }
    /// <summary>
    /// A value of -1 marks "not computed". Any value of zero or more is a cached result until Flush
    /// sets it back to -1.
    /// </summary>
    private int _height = -1;
    /// <summary>
    /// Sums the height of every furniture property across all components, so stacked pieces add up:
    /// heights 2 and 3 give 5. An artifact with no furniture property caches 0.
    /// </summary>
    public int Height {
        get {
            if (_height < 0) {
                if (!ComponentsWithProperty.ContainsKey(typeof(FurnitureProperty))) {
                    _height = 0;
                }
                else {
                    _height = ComponentsWithProperty[typeof(FurnitureProperty)].SelectMany(c => c.PropertiesOfType[typeof(FurnitureProperty)]).Select(c => ((FurnitureProperty)c).height).Sum();
                }
            }

            return _height;
        }
    }
    private int _width = -1;
    /// <summary>
    /// Takes the widest furniture property instead of summing, so widths 1 and 4 give 4. The
    /// ContainsKey check keeps Max away from the no-furniture case, where an empty sequence would
    /// make it throw.
    /// </summary>
    public int Width {
        get {
            if (_width < 0) {
                if (!ComponentsWithProperty.ContainsKey(typeof(FurnitureProperty))) {
                    _width = 0;
                }
                else {
                    _width = ComponentsWithProperty[typeof(FurnitureProperty)].SelectMany(c => c.PropertiesOfType[typeof(FurnitureProperty)]).Select(c => ((FurnitureProperty)c).width).Max();
                }
            }

            return _width;
        }
    }

    public EquipmentLabels EquipmentLabel {
        get;
        set;
    }
    /// <summary>
    /// UNASSIGNED is the not-yet-computed marker, and Flush restores it.
    /// </summary>
    private ArtifactTemplateManager.FurnitureProfiles _profile = ArtifactTemplateManager.FurnitureProfiles.UNASSIGNED;
    /// <summary>
    /// Uses the profile of the first furniture property found, in component order. An artifact
    /// without one is cached as NONE, so the lookup is not repeated.
    /// </summary>
    public ArtifactTemplateManager.FurnitureProfiles Profile {
        get {
            if (_profile == ArtifactTemplateManager.FurnitureProfiles.UNASSIGNED) {
                if (this.HasComponentProperty(typeof(FurnitureProperty))) {
                    _profile = ComponentsWithProperty[typeof(FurnitureProperty)].SelectMany(p => p.PropertiesOfType[typeof(FurnitureProperty)]).Select(fp => ((FurnitureProperty)fp).profile).First();
                }
                else {
                    //Default to none (non-furniture) if no profile
                    _profile = ArtifactTemplateManager.FurnitureProfiles.NONE;
                }
            }

            return _profile;
        }
    }
    /// <summary>
    /// Holds the database row id read from column 0 in FromDB. It stays -1 for instances built from
    /// templates or by Clone.
    /// </summary>
    public long dbRef = -1;
    /// <summary>
    /// Order matters here: Profile, GetHackState and the First-based attach methods all pick the
    /// earliest matching component.
    /// </summary>
    private List<ComponentGameModel> components = new List<ComponentGameModel>();
    
    /// <summary>
    /// Multiplier on baseCost. Clone resets it to 1 unless asked to copy it.
    /// </summary>
    public float costModifier = 1f;

    /// <summary>
    /// Because this is a HashSet, attaching the same clue twice keeps a single entry.
    /// </summary>
    private HashSet<IClue> clues = new HashSet<IClue>();

    public HashSet<ArtifactTemplateManager.EquipTypes> EquippableTypes {
        get;
        set;
    }


    /// <summary>
    /// ToList returns a fresh copy on each call, so adding to or removing from the result does not
    /// change the artifact. Use AddComponent and RemoveComponent instead, so that Flush runs.
    /// </summary>
    public List<ComponentGameModel> Components {
        get {
            return components.ToList();
        }
    }

    private Dictionary<Type, List<ComponentGameModel>> _componentsWithProperty;
    /// <summary>
    /// Maps each property type to the components that carry it, in component order. The index is
    /// rebuilt lazily whenever it is null or empty, and that is how Flush invalidates it: Flush
    /// clears the dictionary rather than dropping it. For an artifact with no components the map
    /// stays empty and is rebuilt on every access.
    /// </summary>
    public Dictionary<Type, List<ComponentGameModel>> ComponentsWithProperty {
        get {
            if (_componentsWithProperty == null || _componentsWithProperty.Count == 0) {
                _componentsWithProperty = new Dictionary<Type, List<ComponentGameModel>>(ReflectionUtilities.TypeComparer.Comparer);

                // A component is listed once for each property-type key it exposes. Callers then
                // reach every property of that type through SelectMany over PropertiesOfType.
                foreach (ComponentGameModel component in components) {
                    foreach (KeyValuePair<Type, List<ComponentProperty>> kvp in component.PropertiesOfType) {
                        if (!_componentsWithProperty.ContainsKey(kvp.Key)) {
                            _componentsWithProperty.Add(kvp.Key, new List<ComponentGameModel>());
                        }

                        _componentsWithProperty[kvp.Key].Add(component);
                    }
                }
            }

            return _componentsWithProperty;
        }
    }

    public BodyPart bodyPartCategory {
        get;
        set;
    }
    public BodyComposition bodyComposition {
        get;
        set;
    }

    /// <summary>
    /// Cached sums built by the four damage bonus getters. Null means "recompute", and Flush sets
    /// all four back to null.
    /// </summary>
    private Dictionary<ArtifactTemplateManager.DamageMethods, int> _damageMethodDefensiveBonuses;
    private Dictionary<ArtifactTemplateManager.DamageEffects, int> _damageEffectDefensiveBonuses;
    private Dictionary<ArtifactTemplateManager.DamageMethods, int> _damageMethodOffensiveBonuses;
    private Dictionary<ArtifactTemplateManager.DamageEffects, int> _damageEffectOffensiveBonuses;
    /// <summary>
    /// Filled once by GetCachingHackableStates. Flush does not reset it.
    /// </summary>
    private HashSet<HackableStates> cachedHackStates;

    /// <summary>
    /// Resets every derived cache so the next read recomputes from the current components. It must
    /// run after any change to the component list or to property values that the caches sum;
    /// AddComponent, RemoveComponent and SetOffensiveDamageMethodBonus call it. Skipping it would
    /// leave Height, Width, Profile and the bonus dictionaries describing the old components.
    /// </summary>
    void Flush() {
        if (_componentsWithProperty != null) {
            _componentsWithProperty.Clear();
        }
        _damageMethodDefensiveBonuses = null;
        _damageMethodOffensiveBonuses = null;
        _damageEffectDefensiveBonuses = null;
        _damageEffectOffensiveBonuses = null;
        _height = -1;
        _width = -1;
        _profile = ArtifactTemplateManager.FurnitureProfiles.UNASSIGNED;
    }

    /// <summary>
    /// Sets the clue's back-reference to this artifact before storing it. A clue that is already
    /// present is not added twice, but its AttachedTo is still set again.
    /// </summary>
    public void AttachClue(IClue clue) {
        clue.AttachedTo = this;
        clues.Add(clue);
    }

    public void AttachClue(CrewClue clue, AgentGameModel referenceAgent) {
        // A crew clue needs a corpse property. The reference agent is set on the first one before
        // the clue is attached; only the components that hold one are searched, as in
        // GetCorpseReference.
        ComponentProperty corpseProp = ComponentsWithProperty.ContainsKey(typeof(CorpseProperty)) ? ComponentsWithProperty[typeof(CorpseProperty)].SelectMany(c => c.PropertiesOfType[typeof(CorpseProperty)]).FirstOrDefault() : null;
        // Throws before the clue or the agent is touched, so a failed call leaves the artifact
        // unchanged.
        if (corpseProp == null) {
            throw new Exception("Cannot attach crew clue to artifact without corpse property: " + name);
        }
        ((CorpseProperty)corpseProp).referenceAgent = referenceAgent;
        AttachClue(clue);
    }
    public HashSet<IClue> GetClues() {
        return clues;
    }
    /// <summary>
    /// Only removes the clue from the set. The clue's AttachedTo still points at this artifact
    /// afterwards.
    /// </summary>
    public void RemoveClue(IClue clue) {
        if (clues.Contains(clue)) {
            clues.Remove(clue);
        }
    }

    /// <summary>
    /// Builds a component from a template and adds it to the artifact model
    /// </summary>
    public void AddComponent(ComponentTemplate componentTemplate, bool restrictDuplicates = false) {
        // Each call creates a new component model, so calling twice with the same template adds
        // two independent components.
        ComponentGameModel component = new ComponentGameModel();
        component.FromTemplate(componentTemplate);

        AddComponent(component);
    }

    /// <summary>
    /// Adds the component to this artifact model
    /// </summary>
    public void AddComponent(ComponentGameModel componentModel, bool restrictDuplicates = false) {
        // With restrictDuplicates, a component whose template equals one already present is
        // dropped silently. Without it, the same template can appear many times, and its
        // properties are counted once per copy in every sum.
        if (restrictDuplicates && components.Any(c => c.template == componentModel.template)) {
            return;
        }

        components.Add(componentModel);

        // Runs Flush after the add so the cached height, width, profile and bonuses include the
        // new component.
        Flush();
    }

    /// <summary>
    /// When all is true, removes every component whose name matches, including other instances
    /// built from the same template. Otherwise removes only this instance, and First throws
    /// InvalidOperationException if it is not present.
    /// </summary>
    public void RemoveComponent(ComponentGameModel componentModel, bool all) {
        if (all) {
            // ToList copies the matches first, so components is not modified while Where is still
            // enumerating it.
            components.Where(c => c.name == componentModel.name).ToList().ForEach(c => components.Remove(c));
        }
        else {
            var toRemove = components.First(c => c == componentModel);
            components.Remove(toRemove);
        }

        Flush();
    }

    /// <summary>
    /// Instantiates its components from an ArtifactTemplate
    /// </summary>
    public void FromTemplate(ArtifactTemplate artifactTemplate) {
        this.template = artifactTemplate;
        this.name = artifactTemplate.name;
        this.pluralName = artifactTemplate.pluralName;
        this.desc = artifactTemplate.desc;
        this.EquipmentLabel = artifactTemplate.equipmentLabel;

        // Each AddComponent call runs Flush, so the caches are cleared once per component while
        // the artifact is being built.
        foreach (ComponentTemplate component in artifactTemplate.components) {
            AddComponent(component);
        }

        this.bodyPartCategory = artifactTemplate.bodyPartCategory;
        // ToHashSet gives this artifact its own set of equip types.
        this.EquippableTypes = artifactTemplate.equipTypes.ToHashSet();

        // Reading Height and Width here fills their caches once all components are in place. The
        // returned values themselves are discarded.
        var h = this.Height;
        var w = this.Width;
    }

    /// <summary>
    /// Instantiates its components from the database
    /// </summary>
    public void FromDB(DataRow data, List<ComponentTemplate> componentsToAdd = null) {
        // Columns are read by position: 0 row id, 1 template id, 2 name, 3 plural name, 4 base
        // cost, 5 cost modifier, 6 equipment label text, 7 body part id, 8 body composition id. An
        // unknown template, body part or composition id makes the dictionary lookup throw
        // KeyNotFoundException.
        this.dbRef = Convert.ToInt32(data[0]);
        this.template = Singleton<RootTemplateManager>.Instance.artifacts.ArtifactTemplateIDLookup[Convert.ToInt32(data[1])];
        this.name = (string)data[2];
        this.pluralName = (string)data[3];
        this.baseCost = (float)Convert.ToDouble(data[4]);
        this.costModifier = (float)Convert.ToDouble(data[5]);
        // Parses the label case-insensitively. An unrecognised name makes Enum.Parse throw
        // ArgumentException.
        this.EquipmentLabel = (EquipmentLabels)Enum.Parse(typeof(EquipmentLabels), (string)data[6], true);

        int bpCategoryID = Convert.ToInt32(data[7]);
        // An id of zero or below means "no category" and leaves the property unset. The same rule
        // applies to the composition id below.
        if (bpCategoryID > 0) {
            this.bodyPartCategory = Singleton<RootTemplateManager>.Instance.artifacts.BodyPartIDLookup[bpCategoryID];
        }

        int compCategoryID = Convert.ToInt32(data[8]);
        if (compCategoryID > 0) {
            this.bodyComposition = Singleton<RootTemplateManager>.Instance.artifacts.BodyCompositionIDLookup[compCategoryID];
        }

        // Components are not stored in the row and come only from componentsToAdd. Passing null
        // yields an artifact with no components, and therefore zero height and width.
        if (componentsToAdd != null) {
            foreach (ComponentTemplate component in componentsToAdd) {
                AddComponent(component);
            }
        }

        this.EquippableTypes = template.equipTypes;

        var h = this.Height;
        var w = this.Width;
    }

    /// <summary>
    /// Clones all fields and scalars, and rebuilds the components from their templates.
    /// </summary>
    public ArtifactGameModel Clone(bool cloneCostModifier = false) {
        // The copy keeps dbRef at -1. It shares the template, names and cost, but not the clues or
        // bodyComposition.
        ArtifactGameModel newArtifactGameModel = new ArtifactGameModel();

        newArtifactGameModel.template = this.template;
        newArtifactGameModel.name = this.name;
        newArtifactGameModel.pluralName = this.pluralName;
        newArtifactGameModel.desc = this.desc;
        newArtifactGameModel.baseCost = this.baseCost;
        newArtifactGameModel.costModifier = cloneCostModifier ? this.costModifier : 1;
        newArtifactGameModel.EquipmentLabel = this.EquipmentLabel;

        // Components are rebuilt from their templates, so runtime changes made through this
        // artifact are not carried over. That includes hack states, adjusted bonuses, spawn
        // weights and attached agents or enemies.
        foreach (ComponentGameModel component in this.components) {
            ComponentTemplate componentTemplate = component.template;
            ComponentGameModel newComponentGameModel = new ComponentGameModel();
            newComponentGameModel.FromTemplate(componentTemplate);
            newArtifactGameModel.AddComponent(newComponentGameModel);
        }

        // Body part and equip types come from the template, not from this instance.
        newArtifactGameModel.bodyPartCategory = newArtifactGameModel.template.bodyPartCategory;
        newArtifactGameModel.EquippableTypes = newArtifactGameModel.template.equipTypes.ToHashSet();

        var h = this.Height;
        var w = this.Width;

        return newArtifactGameModel;
    }

    /// <summary>
    /// If multiple components provide the value, the sum is taken.
    /// </summary>
    public int GetActionBonus(ActionManager.ACTIONS action) {
        // Sums each component's own bonus for the action. DefaultIfEmpty(0) makes an artifact with
        // no components return 0.
        return components.Select(component => component.GetComponentActionBonus(action)).DefaultIfEmpty(0).Sum();
    }

    /// <summary>
    /// Flattens every offensive property's method-bonus map, groups the entries by damage-method
    /// object, sums each group and keys the result by that method's label. For example, bonuses of
    /// 2 and 3 for the same method in two components give 5. ToDictionary requires each method
    /// object to carry a distinct label. The result is cached and returned by reference until
    /// Flush, so callers that modify it change the cache.
    /// </summary>
    public Dictionary<ArtifactTemplateManager.DamageMethods, int> GetOffensiveDamageMethodBonuses() {
        if (_damageMethodOffensiveBonuses == null) {
            if (!ComponentsWithProperty.ContainsKey(typeof(OffensiveProperty))) {
                _damageMethodOffensiveBonuses = new Dictionary<ArtifactTemplateManager.DamageMethods, int>();
            }
            else {
                _damageMethodOffensiveBonuses = ComponentsWithProperty[typeof(OffensiveProperty)].SelectMany(c => c.PropertiesOfType[typeof(OffensiveProperty)]).SelectMany(p => ((OffensiveProperty)p).offensiveMethodBonuses, (p, kvp) => new { p, kvp }).GroupBy(a => a.kvp.Key, a => a.kvp).Select(g => new { DamageMethod = g.Key.label, Bonus = g.Sum(v => v.Value) }).ToDictionary(kvp => kvp.DamageMethod, kvp => kvp.Bonus);
            }
        }
        return _damageMethodOffensiveBonuses;
    }

    /// <summary>
    /// Sets or adjusts the offensive bonus
    /// </summary>
    public void SetOffensiveDamageMethodBonus(ArtifactTemplateManager.DamageMethods method, int strengthAdjustment) {
        // Without offensive properties, the call returns without doing anything.
        if (!ComponentsWithProperty.ContainsKey(typeof(OffensiveProperty))) {
            return;
        }
        // Looks up the method object that the property maps are keyed on. An unknown method throws
        // KeyNotFoundException.
        DamageMethod methodObj = Singleton<RootTemplateManager>.Instance.artifacts.damageMethods[method];

        // Only properties that already list this method are adjusted, and the adjustment is added
        // rather than assigned: a bonus of 2 with an adjustment of -3 becomes -1. ToList
        // materialises the matches before the loop writes into the same dictionaries that the
        // query enumerates.
        foreach (ComponentProperty prop in ComponentsWithProperty[typeof(OffensiveProperty)].SelectMany(c => c.PropertiesOfType[typeof(OffensiveProperty)]).SelectMany(p => ((OffensiveProperty)p).offensiveMethodBonuses, (p, kvp) => new { p, kvp }).Where(a => a.kvp.Key == methodObj).Select(a => a.p).ToList()) {
            ((OffensiveProperty)prop).offensiveMethodBonuses[methodObj] += strengthAdjustment;
        }

        // Flush makes GetOffensiveDamageMethodBonuses recompute; it also clears every other cache.
        Flush();
    }

    /// <summary>
    /// Sums activeRange when active is true and passiveRange otherwise, across all range
    /// properties. Returns 0 when there are none.
    /// </summary>
    public int GetRange(bool active = true) {
        if (!ComponentsWithProperty.ContainsKey(typeof(RangeProperty))) {
            return 0;
        }
        return ComponentsWithProperty[typeof(RangeProperty)].SelectMany(c => c.PropertiesOfType[typeof(RangeProperty)]).Select(p => active ? ((RangeProperty)p).activeRange : ((RangeProperty)p).passiveRange).Sum();
    }

    /// <summary>
    /// Uses the summed active range.
    /// </summary>
    public int GetAOE() {
        return GetRange(true);
    }

    /// <summary>
    /// Hack duration doesn't exist, so this is just a placeholder using the summed active range.
    /// </summary>
    public int GetDuration() {
        return GetRange(true);
    }

    /// <summary>
    /// Same grouping as the method bonuses, but over effect bonuses, keyed by effect label and
    /// cached until Flush.
    /// </summary>
    public Dictionary<ArtifactTemplateManager.DamageEffects, int> GetOffensiveDamageEffectBonuses() {
        if (_damageEffectOffensiveBonuses == null) {
            if (!ComponentsWithProperty.ContainsKey(typeof(OffensiveProperty))) {
                _damageEffectOffensiveBonuses = new Dictionary<ArtifactTemplateManager.DamageEffects, int>();
            }
            else {
                _damageEffectOffensiveBonuses = ComponentsWithProperty[typeof(OffensiveProperty)].SelectMany(c => c.PropertiesOfType[typeof(OffensiveProperty)]).SelectMany(p => ((OffensiveProperty)p).offensiveEffectBonuses, (p, kvp) => new { p, kvp }).GroupBy(a => a.kvp.Key, a => a.kvp).Select(g => new { DamageEffect = g.Key.label, Bonus = g.Sum(v => v.Value) }).ToDictionary(kvp => kvp.DamageEffect, kvp => kvp.Bonus);
            }
        }
        return _damageEffectOffensiveBonuses;
    }

    /// <summary>
    /// Defensive counterpart of the offensive method bonuses, summed per method label and cached
    /// until Flush.
    /// </summary>
    public Dictionary<ArtifactTemplateManager.DamageMethods, int> GetDefensiveDamageMethodBonuses() {
        if (_damageMethodDefensiveBonuses == null) {
            if (!ComponentsWithProperty.ContainsKey(typeof(DefensiveProperty))) {
                _damageMethodDefensiveBonuses = new Dictionary<ArtifactTemplateManager.DamageMethods, int>();
            }
            else {
                _damageMethodDefensiveBonuses = ComponentsWithProperty[typeof(DefensiveProperty)].SelectMany(c => c.PropertiesOfType[typeof(DefensiveProperty)]).SelectMany(p => ((DefensiveProperty)p).defensiveMethodBonuses, (p, kvp) => new { p, kvp }).GroupBy(a => a.kvp.Key, a => a.kvp).Select(g => new { DamageMethod = g.Key.label, Bonus = g.Sum(v => v.Value) }).ToDictionary(kvp => kvp.DamageMethod, kvp => kvp.Bonus);
            }
        }
        return _damageMethodDefensiveBonuses;
    }

    /// <summary>
    /// Sums defensive effect bonuses per effect label, cached until Flush like the other three
    /// bonus maps.
    /// </summary>
    public Dictionary<ArtifactTemplateManager.DamageEffects, int> GetDefensiveDamageEffectBonuses() {
        if (_damageEffectDefensiveBonuses == null) {
            if (!ComponentsWithProperty.ContainsKey(typeof(DefensiveProperty))) {
                _damageEffectDefensiveBonuses = new Dictionary<ArtifactTemplateManager.DamageEffects, int>();
            }
            else {
                _damageEffectDefensiveBonuses = ComponentsWithProperty[typeof(DefensiveProperty)].SelectMany(c => c.PropertiesOfType[typeof(DefensiveProperty)]).SelectMany(p => ((DefensiveProperty)p).defensiveEffectBonuses, (p, kvp) => new { p, kvp }).GroupBy(a => a.kvp.Key, a => a.kvp).Select(g => new { DamageEffect = g.Key.label, Bonus = g.Sum(v => v.Value) }).ToDictionary(kvp => kvp.DamageEffect, kvp => kvp.Bonus);
            }
        }
        return _damageEffectDefensiveBonuses;
    }

    /// <summary>
    /// Same grouping and summing as the offensive bonuses, over each property's rate of fire, but
    /// recomputed on every call instead of cached.
    /// </summary>
    public Dictionary<ArtifactTemplateManager.DamageMethods, int> GetRatesOfFire() {
        if (!ComponentsWithProperty.ContainsKey(typeof(OffensiveProperty))) {
            return new Dictionary<ArtifactTemplateManager.DamageMethods, int>();
        }
        return ComponentsWithProperty[typeof(OffensiveProperty)].SelectMany(c => c.PropertiesOfType[typeof(OffensiveProperty)]).SelectMany(p => ((OffensiveProperty)p).rateOfFire, (p, kvp) => new { p, kvp }).GroupBy(a => a.kvp.Key, a => a.kvp).Select(g => new { DamageMethod = g.Key.label, Bonus = g.Sum(v => v.Value) }).ToDictionary(kvp => kvp.DamageMethod, kvp => kvp.Bonus);
    }

    /// <summary>
    /// Sums scatter per method label. Like GetRatesOfFire, it is rebuilt on each call.
    /// </summary>
    public Dictionary<ArtifactTemplateManager.DamageMethods, int> GetScatter() {
        if (!ComponentsWithProperty.ContainsKey(typeof(OffensiveProperty))) {
            return new Dictionary<ArtifactTemplateManager.DamageMethods, int>();
        }
        return ComponentsWithProperty[typeof(OffensiveProperty)].SelectMany(c => c.PropertiesOfType[typeof(OffensiveProperty)]).SelectMany(p => ((OffensiveProperty)p).scatter, (p, kvp) => new { p, kvp }).GroupBy(a => a.kvp.Key, a => a.kvp).Select(g => new { DamageMethod = g.Key.label, Bonus = g.Sum(v => v.Value) }).ToDictionary(kvp => kvp.DamageMethod, kvp => kvp.Bonus);
    }

    /// <summary>
    /// Groups manipulations by the key's type field rather than by the key object, so entries for
    /// the same action from different components merge: difficulties 4 and 2 give 6.
    /// </summary>
    public Dictionary<ActionManager.ACTIONS, int> GetManipulations() {
        if (!ComponentsWithProperty.ContainsKey(typeof(ActionProperty))) {
            return new Dictionary<ActionManager.ACTIONS, int>();
        }
        return ComponentsWithProperty[typeof(ActionProperty)].SelectMany(c => c.PropertiesOfType[typeof(ActionProperty)]).SelectMany(p => ((ActionProperty)p).manipulations, (p, kvp) => new { p, kvp }).GroupBy(a => a.kvp.Key.type, a => a.kvp).Select(g => new { Action = g.Key, Difficulty = g.Sum(v => v.Value) }).ToDictionary(kvp => kvp.Action, kvp => kvp.Difficulty);
    }

    /// <summary>
    /// Question: Unknown how to resolve multiple interfaces - they could be mixed hacking and all hacking - 3/17/15
    /// </summary>
    public HackableStates GetHackState() {
        if (!ComponentsWithProperty.ContainsKey(typeof(ActionProperty))) {
            return HackableStates.NOT_HACKABLE;
        }
        // This returns the current state of the first property whose default is hackable. When no
        // such property exists, FirstOrDefault returns the enum's default value, NOT_HACKABLE.
        return ComponentsWithProperty[typeof(ActionProperty)].SelectMany(c => c.PropertiesOfType[typeof(ActionProperty)]).Where(p => ((ActionProperty)p).defaultHackState != HackableStates.NOT_HACKABLE).Select(p => ((ActionProperty)p).currentHackState).FirstOrDefault();
    }

    /// <summary>
    /// Question: Unknown how to resolve multiple interfaces - they could be mixed hacking and all hacking - 3/17/15
    /// </summary>
    public HackableStates GetDefaultHackState() {
        if (!ComponentsWithProperty.ContainsKey(typeof(ActionProperty))) {
            return HackableStates.NOT_HACKABLE;
        }
        // Mirrors GetHackState but reports the default state of that first hackable property
        // instead of its current state.
        return ComponentsWithProperty[typeof(ActionProperty)].SelectMany(c => c.PropertiesOfType[typeof(ActionProperty)]).Where(p => ((ActionProperty)p).defaultHackState != HackableStates.NOT_HACKABLE).Select(p => ((ActionProperty)p).defaultHackState).FirstOrDefault();
    }

    /// <summary>
    /// Builds a new set on each call from the union of every property's hack state options. Options
    /// repeated across components collapse into one entry.
    /// </summary>
    public HashSet<HackableStates> GetHackableStates() {
        if (!ComponentsWithProperty.ContainsKey(typeof(ActionProperty))) {
            return new HashSet<HackableStates>();
        }
        return ComponentsWithProperty[typeof(ActionProperty)].SelectMany(c => c.PropertiesOfType[typeof(ActionProperty)]).SelectMany(p => ((ActionProperty)p).hackStateOptions, (p, state) => state).ToHashSet();
    }

    /// <summary>
    /// Like GetHackableStates, but computed once with EnumComparer and kept for the life of the
    /// instance. Flush does not reset it, so components added later are not reflected.
    /// </summary>
    public HashSet<HackableStates> GetCachingHackableStates() {
        if (cachedHackStates == null) {
            if (!ComponentsWithProperty.ContainsKey(typeof(ActionProperty))) {
                cachedHackStates = new HashSet<HackableStates>(EnumComparer<HackableStates>.Comparer);
            }
            else {
                cachedHackStates = new HashSet<HackableStates>(ComponentsWithProperty[typeof(ActionProperty)].SelectMany(c => c.PropertiesOfType[typeof(ActionProperty)]).SelectMany(p => ((ActionProperty)p).hackStateOptions, (p, state) => state), EnumComparer<HackableStates>.Comparer);
            }
        }

        return cachedHackStates;
    }

    /// <summary>
    /// Sets the state only on properties that list it among their options; the others keep their
    /// current state. With asDefault, the default changes too, so GetDefaultHackState then reports
    /// it. An artifact with no action property is left untouched.
    /// </summary>
    public void SetHackState(HackableStates hackState, bool asDefault = false) {
        if (!ComponentsWithProperty.ContainsKey(typeof(ActionProperty))) {
            return;
        }

        foreach (ActionProperty p in ComponentsWithProperty[typeof(ActionProperty)].SelectMany(c => c.PropertiesOfType[typeof(ActionProperty)])) {
            if (p.hackStateOptions.Contains(hackState)) {
                p.currentHackState = hackState;
                if (asDefault) {
                    p.defaultHackState = hackState;
                }
            }
        }
    }

    /// <summary>
    /// Expects each action property to have exactly one option other than its current state, and
    /// switches to that option: options {A, B} with current A become B. Unlike SetHackState, an
    /// artifact without action properties throws KeyNotFoundException from the index lookup. A
    /// property with zero or several alternatives throws after any earlier properties have already
    /// been flipped.
    /// </summary>
    public void FlipHackState() {
        foreach (ActionProperty prop in ComponentsWithProperty[typeof(ActionProperty)].SelectMany(c => c.PropertiesOfType[typeof(ActionProperty)])) {
            // The filter is lazy: Count() and First() each re-run it, and both see the unchanged
            // current state.
            IEnumerable<HackableStates> options = prop.hackStateOptions.Where(option => option != prop.currentHackState);
            if (options.Count() == 1) {
                prop.currentHackState = options.First();
            }
            else {
                throw new Exception("Cannot flip hack state");
            }
        }
    }

    /// <summary>
    /// Sets or adjusts the action bonus
    /// </summary>
    public void SetActionBonus(ActionManager.ACTIONS action, int bonusAdjustment) {
        if (!ComponentsWithProperty.ContainsKey(typeof(ActionProperty))) {
            return;
        }
        // Only properties that already give a positive bonus for the action receive the
        // adjustment. Those at zero or below are skipped, so this cannot introduce a bonus on a
        // property that has none.
        foreach (ActionProperty p in ComponentsWithProperty[typeof(ActionProperty)].SelectMany(c => c.PropertiesOfType[typeof(ActionProperty)])) {
            if (p.GetPropertyActionBonus(action) > 0) {
                p.SetActionBonus(action, bonusAdjustment);
            }
        }
    }

    public void SetManipulationChallenge(ActionManager.ACTIONS action, int adjustment) {
        if (!ComponentsWithProperty.ContainsKey(typeof(ActionProperty))) {
            return;
        }
        // Same rule as SetActionBonus: only properties with a positive challenge for the action
        // are adjusted.
        foreach (ActionProperty p in ComponentsWithProperty[typeof(ActionProperty)].SelectMany(c => c.PropertiesOfType[typeof(ActionProperty)])) {
            if (p.GetPropertyManipulationChallenge(action) > 0) {
                p.AdjustManipulationChallenge(action, adjustment);
            }
        }
    }

    /// <summary>
    /// Sums active power use and clamps the total to 0..50. For example, 30 and 35 give 50, and a
    /// net -5 gives 0.
    /// </summary>
    public int GetPowerUseActive() {
        if (!ComponentsWithProperty.ContainsKey(typeof(PowerProperty))) {
            return 0;
        }
        return Mathf.Clamp(ComponentsWithProperty[typeof(PowerProperty)].SelectMany(c => c.PropertiesOfType[typeof(PowerProperty)]).Select(p => ((PowerProperty)p).activePowerUse).Sum(), 0, 50);
    }

    /// <summary>
    /// If multiple components provide the value, the sum is taken.
    /// There is a cap at 50 for both passives and actives.
    /// </summary>
    public int GetPowerUsePassive() {
        // Suits report zero passive draw regardless of their components. EquippableTypes must
        // already be set by FromTemplate, FromDB or Clone, or this throws NullReferenceException.
        if (EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.SUIT)) {
            return 0;
        }

        if (!ComponentsWithProperty.ContainsKey(typeof(PowerProperty))) {
            return 0;
        }
        return Mathf.Clamp(ComponentsWithProperty[typeof(PowerProperty)].SelectMany(c => c.PropertiesOfType[typeof(PowerProperty)]).Select(p => ((PowerProperty)p).passivePowerUse).Sum(), 0, 50);
    }

    /// <summary>
    /// Unlike the two power-use methods, the generated total is not clamped.
    /// </summary>
    public int GetPowerGeneration() {
        if (!ComponentsWithProperty.ContainsKey(typeof(PowerProperty))) {
            return 0;
        }
        return ComponentsWithProperty[typeof(PowerProperty)].SelectMany(c => c.PropertiesOfType[typeof(PowerProperty)]).Select(p => ((PowerProperty)p).powerRegenerationRate).Sum();
    }

    /// <summary>
    /// Returns null, not an empty map, when no stealth property exists, so callers must check for
    /// null. Otherwise it sums values per detection type.
    /// </summary>
    public Dictionary<ArtifactTemplateManager.DetectionTypes, int> GetStealthProfile() {
        if (!ComponentsWithProperty.ContainsKey(typeof(StealthProperty))) {
            return null;
        }
        return ComponentsWithProperty[typeof(StealthProperty)].SelectMany(c => c.PropertiesOfType[typeof(StealthProperty)]).SelectMany(p => ((StealthProperty)p).GetStealthProfile(), (p, kvp) => new { p, kvp }).GroupBy(a => a.kvp.Key, a => a.kvp).Select(g => new { StealthType = g.Key, Bonus = g.Sum(v => v.Value) }).ToDictionary(kvp => kvp.StealthType, kvp => kvp.Bonus);
    }

    /// <summary>
    /// Sums per detection type and floors each total at 0, so thresholds 3 and -5 give 0. With no
    /// detection property, it returns an empty map rather than null.
    /// </summary>
    public Dictionary<ArtifactTemplateManager.DetectionTypes, int> GetDetectionThresholds() {
        if (!ComponentsWithProperty.ContainsKey(typeof(DetectionProperty))) {
            return new Dictionary<ArtifactTemplateManager.DetectionTypes, int>(EnumComparer<ArtifactTemplateManager.DetectionTypes>.Comparer);
        }
        return ComponentsWithProperty[typeof(DetectionProperty)].SelectMany(c => c.PropertiesOfType[typeof(DetectionProperty)]).SelectMany(p => ((DetectionProperty)p).GetDetectionThreshold(), (p, kvp) => new { p, kvp }).GroupBy(a => a.kvp.Key, a => a.kvp).Select(g => new { StealthType = g.Key, Bonus = Mathf.Max(0, g.Sum(v => v.Value)) }).ToDictionary(kvp => kvp.StealthType, kvp => kvp.Bonus, EnumComparer<ArtifactTemplateManager.DetectionTypes>.Comparer);
    }

    /// <summary>
    /// Returns the referenceAgent of the first corpse property. The result is null when there is no
    /// such property or its agent was never set.
    /// </summary>
    public AgentGameModel GetCorpseReference() {
        if (!ComponentsWithProperty.ContainsKey(typeof(CorpseProperty))) {
            return null;
        }
        return ComponentsWithProperty[typeof(CorpseProperty)].SelectMany(c => c.PropertiesOfType[typeof(CorpseProperty)]).Select(p => ((CorpseProperty)p).referenceAgent).FirstOrDefault();
    }

    /// <summary>
    /// Returns true only when every listed type is carried by at least one component. Passing no
    /// types returns true.
    /// </summary>
    public bool HasComponentProperty(params Type[] properties) {
        bool hasProperties = true;
        foreach (Type propType in properties) {
            List<ComponentGameModel> propertyComponents;
            if (!ComponentsWithProperty.TryGetValue(propType, out propertyComponents) || propertyComponents.Count == 0) {
                hasProperties = false;
            }
        }
        return hasProperties;
    }

    /// <summary>
    /// Scans the component properties directly instead of the cached index, and matches exact
    /// runtime types, so a subclass of an included type does not count. Any excluded type returns
    /// false at once; otherwise every inclusion must be found. For example, inclusions {A, B} with
    /// properties A and C give false because B is missing.
    /// </summary>
    public bool HasComponentProperty(HashSet<Type> inclusions, HashSet<Type> exclusions) {
        HashSet<Type> hasTypes = new HashSet<Type>();

        foreach (ComponentProperty prop in components.SelectMany(c => c.properties).ToArray()) {
            Type propType = prop.GetType();
            if (inclusions.Contains(propType)) {
                hasTypes.Add(propType);
            }
            if (exclusions.Contains(propType)) {
                return false;
            }
        }

        return inclusions.SetEquals(hasTypes);
    }

    /// <summary>
    /// Sums boosts per attribute across all stimulant properties.
    /// </summary>
    public Dictionary<AgentTemplate.Attributes, int> GetStimulantBonuses() {
        if (!ComponentsWithProperty.ContainsKey(typeof(StimulantProperty))) {
            return new Dictionary<AgentTemplate.Attributes, int>();
        }
        return ComponentsWithProperty[typeof(StimulantProperty)].SelectMany(c => c.PropertiesOfType[typeof(StimulantProperty)]).SelectMany(p => ((StimulantProperty)p).vawgBoosts, (p, kvp) => new { p, kvp }).GroupBy(a => a.kvp.Key, a => a.kvp).Select(g => new { VAWG = g.Key, boost = g.Sum(v => v.Value) }).ToDictionary(kvp => kvp.VAWG, kvp => kvp.boost);
    }

    /// <summary>
    /// This method and the three below each sum one field of every hack effect property, returning
    /// 0 when there is none.
    /// </summary>
    public int GetHackingTravelSpeed() {
        int hackBonus = 0;
        if (!ComponentsWithProperty.ContainsKey(typeof(HackEffectProperty))) {
            return hackBonus;
        }
        return ComponentsWithProperty[typeof(HackEffectProperty)].SelectMany(c => c.PropertiesOfType[typeof(HackEffectProperty)]).Select(p => ((HackEffectProperty)p).TravelBonus).Sum();
    }

    public int GetFirewallBonus() {
        int hackBonus = 0;
        if (!ComponentsWithProperty.ContainsKey(typeof(HackEffectProperty))) {
            return hackBonus;
        }
        return ComponentsWithProperty[typeof(HackEffectProperty)].SelectMany(c => c.PropertiesOfType[typeof(HackEffectProperty)]).Select(p => ((HackEffectProperty)p).FirewallBonus).Sum();
    }

    public int GetScrambleBonus() {
        int hackBonus = 0;
        if (!ComponentsWithProperty.ContainsKey(typeof(HackEffectProperty))) {
            return hackBonus;
        }
        return ComponentsWithProperty[typeof(HackEffectProperty)].SelectMany(c => c.PropertiesOfType[typeof(HackEffectProperty)]).Select(p => ((HackEffectProperty)p).ScrambleBonus).Sum();
    }

    public int GetTrojanBonus() {
        int hackBonus = 0;
        if (!ComponentsWithProperty.ContainsKey(typeof(HackEffectProperty))) {
            return hackBonus;
        }
        return ComponentsWithProperty[typeof(HackEffectProperty)].SelectMany(c => c.PropertiesOfType[typeof(HackEffectProperty)]).Select(p => ((HackEffectProperty)p).TrojanBonus).Sum();
    }

    /// <summary>
    /// Sums lure power. GetTrapBonus and GetRepulsionBonus follow the same pattern for trap timers
    /// and repulsion strength.
    /// </summary>
    public int GetProjectionBonus() {
        int bonus = 0;
        if (!ComponentsWithProperty.ContainsKey(typeof(LureProperty))) {
            return bonus;
        }
        return ComponentsWithProperty[typeof(LureProperty)].SelectMany(c => c.PropertiesOfType[typeof(LureProperty)]).Select(p => ((LureProperty)p).lurePower).Sum();
    }

    public int GetTrapBonus() {
        int bonus = 0;
        if (!ComponentsWithProperty.ContainsKey(typeof(TrapProperty))) {
            return bonus;
        }
        return ComponentsWithProperty[typeof(TrapProperty)].SelectMany(c => c.PropertiesOfType[typeof(TrapProperty)]).Select(p => ((TrapProperty)p).trapTimer).Sum();
    }

    public int GetRepulsionBonus() {
        int bonus = 0;
        if (!ComponentsWithProperty.ContainsKey(typeof(RepulsionProperty))) {
            return bonus;
        }
        return ComponentsWithProperty[typeof(RepulsionProperty)].SelectMany(c => c.PropertiesOfType[typeof(RepulsionProperty)]).Select(p => ((RepulsionProperty)p).repulsionStrength).Sum();
    }

    /// <summary>
    /// Returns null when the artifact is not a controller. Otherwise returns the union of the
    /// enemies attached to every controller property.
    /// </summary>
    public HashSet<EnemyAgentGameModel> GetControlledEnemies() {
        if (!ComponentsWithProperty.ContainsKey(typeof(ControllerProperty))) {
            return null;
        }
        return ComponentsWithProperty[typeof(ControllerProperty)].SelectMany(c => c.PropertiesOfType[typeof(ControllerProperty)]).SelectMany(p => ((ControllerProperty)p).GetAttachedEnemies(), (p, e) => e).ToHashSet();
    }

    /// <summary>
    /// Only the first controller property receives the enemy. Artifacts without one ignore the
    /// call.
    /// </summary>
    public void AttachEnemyForControl(EnemyAgentGameModel enemy) {
        if (!ComponentsWithProperty.ContainsKey(typeof(ControllerProperty))) {
            return;
        }
        ((ControllerProperty)ComponentsWithProperty[typeof(ControllerProperty)].SelectMany(c => c.PropertiesOfType[typeof(ControllerProperty)]).First()).AttachEnemy(enemy);
    }

    /// <summary>
    /// Attaches the agent to the first start marker property only, and the call is ignored when
    /// there is none. GetAgentOnStartMarker reads that same first marker.
    /// </summary>
    public void AttachAgentToStartMarker(AgentGameModel agent) {
        if (!ComponentsWithProperty.ContainsKey(typeof(StartMarkerProperty))) {
            return;
        }
        ((StartMarkerProperty)ComponentsWithProperty[typeof(StartMarkerProperty)].SelectMany(c => c.PropertiesOfType[typeof(StartMarkerProperty)]).First()).AttachAgent(agent);
    }

    public AgentGameModel GetAgentOnStartMarker() {
        if (!ComponentsWithProperty.ContainsKey(typeof(StartMarkerProperty))) {
            return null;
        }
        return ((StartMarkerProperty)ComponentsWithProperty[typeof(StartMarkerProperty)].SelectMany(c => c.PropertiesOfType[typeof(StartMarkerProperty)]).First()).referenceAgent;
    }

    /// <summary>
    /// Agents in spawners and normal rooms
    /// </summary>
    public Dictionary<AgentTemplate, int> GetSpawnedAgentTemplates() {
        // Merges spawn weights across spawn properties by adding them: weight 100 for a template
        // in one component and 50 in another give 150. A new dictionary is built on each call.
        Dictionary<AgentTemplate, int> spawnWeightsOfAllComponents = new Dictionary<AgentTemplate, int>();
        if (!ComponentsWithProperty.ContainsKey(typeof(SpawnProperty))) {
            return spawnWeightsOfAllComponents;
        }

        foreach (ComponentProperty prop in ComponentsWithProperty[typeof(SpawnProperty)].SelectMany(c => c.PropertiesOfType[typeof(SpawnProperty)])) {

            foreach (var kvp in ((SpawnProperty)prop).agentSpawnWeights) {
                if (!spawnWeightsOfAllComponents.ContainsKey(kvp.Key)) {
                    spawnWeightsOfAllComponents.Add(kvp.Key, 0);
                }
                spawnWeightsOfAllComponents[kvp.Key] += kvp.Value;
            }
        }

        return spawnWeightsOfAllComponents;
    }

    /// <summary>
    /// Throws when the artifact is not a spawner. Otherwise adds the template only to the first
    /// spawn property, with a weight of 100 by default.
    /// </summary>
    public void AddSpawnedAgentTemplate(AgentTemplate agentTemplate, int weight = 100) {
        if (!ComponentsWithProperty.ContainsKey(typeof(SpawnProperty))) {
            throw new Exception("Cannot add spawned agent template to artifact because it's not a spawner. ");
        }
        ((SpawnProperty)ComponentsWithProperty[typeof(SpawnProperty)].SelectMany(c => c.PropertiesOfType[typeof(SpawnProperty)]).First()).AddAgentTemplate(agentTemplate, weight);
    }

    /// <summary>
    /// Sums provided slots per attachment type, keyed by the type object's label.
    /// </summary>
    public Dictionary<ArtifactTemplateManager.AttachmentTypes, int> GetAttachPointsProvided() {
        if (!ComponentsWithProperty.ContainsKey(typeof(SlotProperty))) {
            return new Dictionary<ArtifactTemplateManager.AttachmentTypes, int>();
        }
        return ComponentsWithProperty[typeof(SlotProperty)].SelectMany(c => c.PropertiesOfType[typeof(SlotProperty)]).SelectMany(p => ((SlotProperty)p).slotsProvided, (p, kvp) => new { p, kvp }).GroupBy(a => a.kvp.Key, a => a.kvp).Select(g => new { slot = g.Key.label, number = g.Sum(v => v.Value) }).ToDictionary(kvp => kvp.slot, kvp => kvp.number);
    }

    public Dictionary<ArtifactTemplateManager.AttachmentTypes, int> GetAttachPointsRequired() {
        // Suits report no required slots, and that check shares the early return with the no-slot
        // case.
        if (!ComponentsWithProperty.ContainsKey(typeof(SlotProperty)) || EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.SUIT)) {
            return new Dictionary<ArtifactTemplateManager.AttachmentTypes, int>();
        }
        return ComponentsWithProperty[typeof(SlotProperty)].SelectMany(c => c.PropertiesOfType[typeof(SlotProperty)]).SelectMany(p => ((SlotProperty)p).slotsRequired, (p, kvp) => new { p, kvp }).GroupBy(a => a.kvp.Key, a => a.kvp).Select(g => new { slot = g.Key.label, number = g.Sum(v => v.Value) }).ToDictionary(kvp => kvp.slot, kvp => kvp.number);
    }

    /// <summary>
    /// Picks the attachment type with the largest provided count, so {X: 2, Y: 3} gives Y. The
    /// strict comparison keeps the first of tied types in dictionary enumeration order, and counts
    /// of zero or below never win, so all-zero counts give null.
    /// </summary>
    public ArtifactTemplateManager.AttachmentTypes? GetDominantPointProvision() {
        if (!ComponentsWithProperty.ContainsKey(typeof(SlotProperty))) {
            return null;
        }
        ArtifactTemplateManager.AttachmentTypes? dominantProvision = null;
        int maxProvision = 0;

        foreach (KeyValuePair<ArtifactTemplateManager.AttachmentTypes, int> kvp in GetAttachPointsProvided()) {
            if (kvp.Value > maxProvision) {
                maxProvision = kvp.Value;
                dominantProvision = kvp.Key;
            }
        }

        return dominantProvision;
    }

    /// <summary>
    /// Same selection over required slots. Suits always yield null here, because
    /// GetAttachPointsRequired returns an empty map for them.
    /// </summary>
    public ArtifactTemplateManager.AttachmentTypes? GetDominantPointRequirement() {
        if (!ComponentsWithProperty.ContainsKey(typeof(SlotProperty))) {
            return null;
        }
        ArtifactTemplateManager.AttachmentTypes? dominantRequirement = null;
        int maxProvision = 0;

        foreach (KeyValuePair<ArtifactTemplateManager.AttachmentTypes, int> kvp in GetAttachPointsRequired()) {
            if (kvp.Value > maxProvision) {
                maxProvision = kvp.Value;
                dominantRequirement = kvp.Key;
            }
        }

        return dominantRequirement;
    }
    /// <summary>
    /// Sets the flag on every action property. Artifacts without one ignore the call.
    /// </summary>
    public void SetSystemFunctional(bool isFunctional) {
        if (!ComponentsWithProperty.ContainsKey(typeof(ActionProperty))) {
            return;
        }
        foreach (ComponentProperty prop in ComponentsWithProperty[typeof(ActionProperty)].SelectMany(c => c.PropertiesOfType[typeof(ActionProperty)])) {
            ((ActionProperty)prop).SystemFunctional = isFunctional;
        }
    }

    /// <summary>
    /// Throws when there is no action property. Otherwise the result is false as soon as any action
    /// property is not functional.
    /// </summary>
    public bool IsSystemFunctional() {
        if (!ComponentsWithProperty.ContainsKey(typeof(ActionProperty))) {
            throw new Exception("Artifact is not hackable");
        }

        bool isFunctional = true;

        foreach (ActionProperty prop in ComponentsWithProperty[typeof(ActionProperty)].SelectMany(c => c.PropertiesOfType[typeof(ActionProperty)])) {
            if (isFunctional && !prop.SystemFunctional) {
                isFunctional = false;
                break;
            }
        }
        return isFunctional;
    }

    /// <summary>
    /// Returns null when the artifact is not furniture or no location is current. Otherwise it
    /// finds the grid point mapped to this exact instance in the location's ArtifactPositions, then
    /// translates that point through PointsToPartitions, throwing if the point has no partition.
    /// </summary>
    public PartitionGameModel GetOccupiedPartition() {
        if (!ComponentsWithProperty.ContainsKey(typeof(FurnitureProperty))) {
            return null;
        }

        if (LocationGameEntity.CurrentLocation == null) {
            return null;
        }

        LocationGameModel location = LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>();
        // This reverse lookup scans every placed artifact, so its cost grows with the number of
        // positions in the location.
        Point? position = location.ArtifactPositions.FirstOrDefault(kvp => kvp.Value == this).Key;

        if (position == null) {
            throw new Exception("Can't find partition for furniture: " + name);
        }

        PartitionGameModel partition = null;
        if (!location.PointsToPartitions.TryGetValue(position.Value, out partition)) {
            throw new Exception("Point not associated with partition");
        }

        return partition;
    }
    public override string ToString() {
        return name;
    }
}
