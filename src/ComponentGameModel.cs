/*
 * Builds a game component from a template and answers aggregate bonus queries over its properties.
 * FromTemplate offers the template to one new instance of each property type in a fixed order. It
 * keeps those whose own FromTemplate returns true, then caches them grouped by type. The offensive
 * and defensive getters read that cache, while GetComponentActionBonus scans the list directly.
 * Properties added to the list after the cache is built are not seen by the type-based getters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ComponentGameModel : GameModel
{
    //complex datatypes
    public ComponentTemplate template { get; set; }
    public string name { get; set; }
    public string desc { get; set; }
    public List<ComponentProperty> properties = new List<ComponentProperty>();

    //properties
    private Dictionary<Type, List<ComponentProperty>> _propertiesOfType;
    /// <summary>
    /// The grouping is built here only if FromTemplate has not already set it. The empty-result
    /// exception can therefore fire only on this lazy path, since FromTemplate stores its grouping
    /// as is.
    /// </summary>
    public Dictionary<Type, List<ComponentProperty>> PropertiesOfType
    {
        get
        {
            if (_propertiesOfType == null)
            {
                _propertiesOfType = new Dictionary<Type, List<ComponentProperty>>();
                _propertiesOfType = properties.SplitByType();
                if (_propertiesOfType.Count == 0)
                {
                    throw new Exception("Component has no properties of any type!");
                }
            }
            return _propertiesOfType;
        }
    }

    //getters
    public int GetComponentActionBonus(ActionManager.ACTIONS action)
    {
        // Sums this action's bonus over every ActionProperty in the list. DefaultIfEmpty(0) makes
        // a component without one return 0, and two properties giving 2 and 3 return 5.
        return properties
                .OfType<ActionProperty>()
                .Select(bonusComponent => bonusComponent.GetPropertyActionBonus(action))
                .DefaultIfEmpty(0)
                .Sum();
    }


    /// <summary>
    /// Flattens every OffensiveProperty's method table, groups entries by key and sums their
    /// values, then keys the result by that key's label. A method worth 2 on one property and 3 on
    /// another comes out as 5. Two distinct keys with the same label would make ToDictionary throw.
    /// With no OffensiveProperty the result is an empty dictionary.
    /// </summary>
    public Dictionary<ArtifactTemplateManager.DamageMethods, int> GetOffensiveDamageMethodBonuses()
    {
        if (!PropertiesOfType.ContainsKey(typeof(OffensiveProperty)))
        {
            return new Dictionary<ArtifactTemplateManager.DamageMethods, int>();
        }

        //collapse list of dicts into a single dictionary with summed values
        return PropertiesOfType[typeof(OffensiveProperty)]
                .SelectMany(p => ((OffensiveProperty)p).offensiveMethodBonuses, (p, kvp) => new { p, kvp })
                .GroupBy(a => a.kvp.Key, a => a.kvp)
                .Select(g => new { DamageMethod = g.Key.label, Bonus = g.Sum(v => v.Value) }).ToDictionary(kvp => kvp.DamageMethod, kvp => kvp.Bonus);
    }

    /// <summary>
    /// Same aggregation as the method version, applied to the offensive effect tables.
    /// </summary>
    public Dictionary<ArtifactTemplateManager.DamageEffects, int> GetOffensiveDamageEffectBonuses()
    {
        if (!PropertiesOfType.ContainsKey(typeof(OffensiveProperty)))
        {
            return new Dictionary<ArtifactTemplateManager.DamageEffects, int>();
        }

        //collapse list of dicts into a single dictionary with summed values
        return PropertiesOfType[typeof(OffensiveProperty)]
                .SelectMany(p => ((OffensiveProperty)p).offensiveEffectBonuses, (p, kvp) => new { p, kvp })
                .GroupBy(a => a.kvp.Key, a => a.kvp)
                .Select(g => new { DamageEffect = g.Key.label, Bonus = g.Sum(v => v.Value) }).ToDictionary(kvp => kvp.DamageEffect, kvp => kvp.Bonus);
    }

    /// <summary>
    /// Same aggregation over the DefensiveProperty method tables, each entry cast from the cached
    /// list for that type.
    /// </summary>
    public Dictionary<ArtifactTemplateManager.DamageMethods, int> GetDefensiveDamageMethodBonuses()
    {
        if (!PropertiesOfType.ContainsKey(typeof(DefensiveProperty)))
        {
            return new Dictionary<ArtifactTemplateManager.DamageMethods, int>();
        }

        //collapse list of dicts into a single dictionary with summed values
        return PropertiesOfType[typeof(DefensiveProperty)]
                .SelectMany(p => ((DefensiveProperty)p).defensiveMethodBonuses, (p, kvp) => new { p, kvp })
                .GroupBy(a => a.kvp.Key, a => a.kvp)
                .Select(g => new { DamageMethod = g.Key.label, Bonus = g.Sum(v => v.Value) }).ToDictionary(kvp => kvp.DamageMethod, kvp => kvp.Bonus);
    }

    /// <summary>
    /// Same aggregation for the defensive effect tables; the result is empty when the component has
    /// no DefensiveProperty.
    /// </summary>
    public Dictionary<ArtifactTemplateManager.DamageEffects, int> GetDefensiveDamageEffectBonuses()
    {
        if (!PropertiesOfType.ContainsKey(typeof(DefensiveProperty)))
        {
            return new Dictionary<ArtifactTemplateManager.DamageEffects, int>();
        }

        //collapse list of dicts into a single dictionary with summed values
        return PropertiesOfType[typeof(DefensiveProperty)]
                .SelectMany(p => ((DefensiveProperty)p).defensiveEffectBonuses, (p, kvp) => new { p, kvp })
                .GroupBy(a => a.kvp.Key, a => a.kvp)
                .Select(g => new { DamageEffect = g.Key.label, Bonus = g.Sum(v => v.Value) }).ToDictionary(kvp => kvp.DamageEffect, kvp => kvp.Bonus);
    }

    //methods
    public void FromTemplate(ComponentTemplate template)
    {
        // These fields are overwritten, but properties is not cleared, so a second call appends
        // another full set of properties.
        this.template = template;
        this.name = template.name;
        this.desc = template.desc;

        // Each property type gets a fresh instance and decides from the template whether it
        // applies. The order of these blocks is the order of the properties list.
        PowerProperty powerProperty = new PowerProperty();
        if (powerProperty.FromTemplate(template))
        {
            this.properties.Add(powerProperty);
        }

        StorageProperty storageProperty = new StorageProperty();
        if (storageProperty.FromTemplate(template))
        {
            this.properties.Add(storageProperty);
        }

        RangeProperty rangeProperty = new RangeProperty();
        if (rangeProperty.FromTemplate(template))
        {
            this.properties.Add(rangeProperty);
        }

        FurnitureProperty furnitureProperty = new FurnitureProperty();
        if (furnitureProperty.FromTemplate(template))
        {
            this.properties.Add(furnitureProperty);
        }

        SlotProperty slotProperty = new SlotProperty();
        if (slotProperty.FromTemplate(template))
        {
            this.properties.Add(slotProperty);
        }

        ConsumableUseProperty consumableUseProperty = new ConsumableUseProperty();
        if (consumableUseProperty.FromTemplate(template))
        {
            this.properties.Add(consumableUseProperty);
        }

        ActionProperty actionBonusesProperty = new ActionProperty();
        if (actionBonusesProperty.FromTemplate(template))
        {
            this.properties.Add(actionBonusesProperty);
        }

        OffensiveProperty offensiveProperty = new OffensiveProperty();
        if (offensiveProperty.FromTemplate(template))
        {
            this.properties.Add(offensiveProperty);
        }

        DefensiveProperty defensiveProperty = new DefensiveProperty();
        if (defensiveProperty.FromTemplate(template))
        {
            this.properties.Add(defensiveProperty);
        }

        DetectionProperty detectionProperty = new DetectionProperty();
        if (detectionProperty.FromTemplate(template))
        {
            this.properties.Add(detectionProperty);
        }

        StealthProperty stealthProperty = new StealthProperty();
        if (stealthProperty.FromTemplate(template))
        {
            this.properties.Add(stealthProperty);
        }

        CorpseProperty corpseProperty = new CorpseProperty();
        if (corpseProperty.FromTemplate(template))
        {
            this.properties.Add(corpseProperty);
        }

        StartMarkerProperty startMarkerProperty = new StartMarkerProperty();
        if (startMarkerProperty.FromTemplate(template))
        {
            this.properties.Add(startMarkerProperty);
        }

        // Crew logs are recognised by the template name rather than by a dedicated template field.
        CrewLogProperty crewLogProperty = new CrewLogProperty();
        if (crewLogProperty.FromTemplate(template))
        {
            this.properties.Add(crewLogProperty);
        }

        StimulantProperty stimulantProperty = new StimulantProperty();
        if (stimulantProperty.FromTemplate(template))
        {
            this.properties.Add(stimulantProperty);
        }

        SpawnProperty spawnProperty = new SpawnProperty();
        if (spawnProperty.FromTemplate(template))
        {
            this.properties.Add(spawnProperty);
        }

        ControllerProperty controllerProperty = new ControllerProperty();
        if (controllerProperty.FromTemplate(template))
        {
            this.properties.Add(controllerProperty);
        }

        HackEffectProperty hackEffectProperty = new HackEffectProperty();
        if (hackEffectProperty.FromTemplate(template))
        {
            this.properties.Add(hackEffectProperty);
        }

        // LureProperty accepts every template, so each component built here has at least this one
        // property.
        LureProperty lureProperty = new LureProperty();
        if (lureProperty.FromTemplate(template))
        {
            this.properties.Add(lureProperty);
        }

        TrapProperty trapProperty = new TrapProperty();
        if (trapProperty.FromTemplate(template))
        {
            this.properties.Add(trapProperty);
        }

        RepulsionProperty repelProperty = new RepulsionProperty();
        if (repelProperty.FromTemplate(template))
        {
            this.properties.Add(repelProperty);
        }

        // Rebuilds the cache after all additions so the type-based getters see the finished list;
        // otherwise a grouping built earlier through PropertiesOfType would stay in place.
        _propertiesOfType = properties.SplitByType();
    }
}
