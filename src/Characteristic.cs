/*
 * Data model for agent characteristics. Aspects carry an id, enum type, name and description, and
 * dimensions pair a low aspect with a high one. CharacteristicsManager holds the dimensions, body
 * sizes and motilities in sets, plus an id-to-aspect lookup, and can log a text summary of them.
 * The nested enums name the dimension, aspect, motility and size kinds.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class CharacteristicAspect
{
    public int id;
    public CharacteristicsManager.AgentCharacteristics aspectType;
    public string name;
    public string desc;
}

/// <summary>
/// A scale running between lowAspect and highAspect.
/// </summary>
public class CharacteristicDimension
{
    public int id;
    public CharacteristicsManager.AgentCharacteristicDimensions dimensionType;
    public string name;
    public CharacteristicAspect lowAspect { get; set; }
    public CharacteristicAspect highAspect { get; set; }
}

public class CharacteristicsManager
{
    public HashSet<CharacteristicDimension> dimensions = new HashSet<CharacteristicDimension>();
    public Dictionary<int, CharacteristicAspect> aspectIDLookup = new Dictionary<int, CharacteristicAspect>();
    public HashSet<BodySize> bodySizes = new HashSet<BodySize>();
    public HashSet<Motility> motilities = new HashSet<Motility>();

    public enum AgentCharacteristicDimensions
    {
        HOSTILITY,
        BRUTALITY,
        COORDINATION,
        CONTROL,
        VULNERABILITY,
        PATTERN,
        MYSTERY,
        HORROR,
        DRAGGING,
        REGENERATION,
        RESURRECTION
    }

    public enum AgentCharacteristics
    {
        SLOW,
        FAST,
        GENTLE,
        VICIOUS,
        LOOSE,
        TIGHT,
        INDEPENDENT,
        CONTROLLED,
        PHYSICAL,
        ARTIFACT,
        PREDICTABLE,
        UNPREDICTABLE,
        COMPREHENSIBLE,
        INCOMPREHENSIBLE,
        MESMERISING,
        TERRIFYING,
        DRAG_AWAY,
        NO_DRAG,
        REGENERATE,
        NO_REGENERATE,
        RESURRECT,
        NO_RESURRECT
    }

    public enum AgentMotilities
    {
        GROUND,
        AERIAL,
        JUMPING,
        INSTANT,
        FLAT,
        SUBAQUATIC
    }

    public enum AgentSizes
    {
        TINY,
        SMALL,
        MEDIUM,
        LARGE,
        HUGE
    }
    


    /// <summary>
    /// Only fills the id lookup, not the dimension set. Dictionary.Add throws on a duplicate id.
    /// </summary>
    public void RegisterAspect(CharacteristicAspect aspect)
    {
        aspectIDLookup.Add(aspect.id, aspect);
    }

    /// <summary>
    /// Logs one line per dimension, body size and motility through Debug.Log. Every dimension needs
    /// both aspects set, or building its line throws. Because these are HashSets, the order of the
    /// lines is not fixed.
    /// </summary>
    public void OutputStatus()
    {
        StringBuilder sb  = new StringBuilder();
        sb.AppendLine("== Characteristic dimensions ==");
        foreach (var dimension in dimensions)
        {
            sb.AppendLine(dimension.name + ": " + dimension.lowAspect.name + " vs " + dimension.highAspect.name);
        }
        sb.AppendLine("== Characteristic body sizes ==");
        foreach (var dimension in bodySizes)
        {
            sb.AppendLine(dimension.name + ": " + dimension.rank);
        }
        sb.AppendLine("== Characteristic motilities ==");
        foreach (var dimension in motilities)
        {
            sb.AppendLine(dimension.name);
        }
        
        Debug.Log(sb);
    }
}
