/*
 * Holds the stat block for one component kind as plain settable data, with no logic. Scalar
 * properties cover storage, range, power, furniture size and special behaviour, and dictionaries
 * map other template objects to per-key values. Every collection is created empty at construction,
 * so readers can enumerate it without a null check, though each is a public field that can be
 * replaced. Keys of the shown template classes compare by reference, so a lookup needs the same
 * instance that was stored.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ComponentTemplate
{
	public int id { get; set; }
	public int package_id { get; set; }
	public string name { get; set; }
	public string desc { get; set; }
	public int storageNeeded { get; set; }
	public int storageProvided { get; set; }
	public int magStorageProvided { get; set; } 
	/// <summary>
	/// Range and power limits come as separate Min and Max properties, and nothing here checks that
	/// Min does not exceed Max.
	/// </summary>
	public int activeRangeMin { get; set; }
	public int activeRangeMax { get; set; }
	public int passiveRangeMin { get; set; }
	public int passiveRangeMax { get; set; }
	public int activePowerUseMin { get; set; }
	public int activePowerUseMax { get; set; }
	public int passivePowerUseMin { get; set; }
	public int passivePowerUseMax { get; set; }
	public int powerGenerationMin { get; set; }
	public int powerGenerationMax { get; set; }
	public int powerRegenerationRate { get; set; }
	public int furnitureHeight { get; set; }
	public int furnitureWidth { get; set; }
	public int furnitureLength { get; set; }
	public ArtifactTemplateManager.FurnitureProfiles furnitureProfile { get; set; }
	public int spawnPower { get; set; }
	public int controllerPower { get; set; }
	public bool isCorpse { get; set; }
	public bool isTrinket { get; set; }
	public bool isStartMarker { get; set; }
	public bool isCrewLog { get; set; }
	public int travelBonus { get; set; }
	public int firewallBonus { get; set; }
	public int scrambleBonus { get; set; }
	public int trojanBonus { get; set; }
	public int lurePower { get; set; }
	public int trapTimer { get; set; }
	public int repulsionStrength { get; set; }
	
	/// <summary>
	/// Nothing here sets or checks the length of these int arrays.
	/// </summary>
	public Dictionary<Action, int[]> actionMinMax = new Dictionary<Action, int[]>();
    public Dictionary<AttachmentType, int[]> attachmentPointsRequiredMinMax = new Dictionary<AttachmentType, int[]>();
	public Dictionary<AttachmentType, int[]> attachmentPointsProvidedMinMax = new Dictionary<AttachmentType, int[]>();
	public Dictionary<ConsumableTemplate, int[]> activeConsumableUseMinMax = new Dictionary<ConsumableTemplate, int[]>();
	public Dictionary<ConsumableTemplate, int[]> passiveConsumableUseMinMax = new Dictionary<ConsumableTemplate, int[]>();
	public Dictionary<ConsumableTemplate, int[]> consumableGroupSizeMinMax = new Dictionary<ConsumableTemplate, int[]>();
	/// <summary>
	/// Nothing ties defaultHackableState to membership in hackableOptions, so the set may be empty
	/// while a default is still held.
	/// </summary>
	public HashSet<HackableStates> hackableOptions = new HashSet<HackableStates>();
	public HackableStates defaultHackableState;
	/// <summary>
	/// Unlike the MinMax maps, stimulants and manipulations store a single int per key.
	/// </summary>
	public Dictionary<AgentTemplate.Attributes, int> stimulants = new Dictionary<AgentTemplate.Attributes, int>();
	public Dictionary<Action, int> manipulations = new Dictionary<Action, int>();
    /// <summary>
    /// Offensive and defensive damage are split by effect and by method, keyed by DamageEffect and
    /// DamageMethod instances.
    /// </summary>
    public Dictionary<DamageEffect, int[]> offensiveDamageEffectMinMax = new Dictionary<DamageEffect, int[]>();
    public Dictionary<DamageMethod, int[]> offensiveDamageMethodMinMax = new Dictionary<DamageMethod, int[]>();
    public Dictionary<DamageMethod, int[]> rateOfFireMinMax = new Dictionary<DamageMethod, int[]>();
    public Dictionary<DamageMethod, int[]> scatterMinMax = new Dictionary<DamageMethod, int[]>();
    public Dictionary<DamageEffect, int[]> defensiveDamageEffectMinMax = new Dictionary<DamageEffect, int[]>();
    public Dictionary<DamageMethod, int[]> defensiveDamageMethodMinMax = new Dictionary<DamageMethod, int[]>();
    public Dictionary<DetectionType, int[]> detectionTypeMinMax = new Dictionary<DetectionType, int[]>();
    public Dictionary<DetectionType, int[]> stealthTypeMinMax = new Dictionary<DetectionType, int[]>();
}
