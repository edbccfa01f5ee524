/*
 * Turns an agent's game model, its equipped items and body parts into combat, stealth, detection,
 * power and movement values, and runs the agent's activities, health, hit tests and critical
 * effects. Most derived values are computed lazily into private dictionaries or fields and reused
 * until FlushBonusCache clears them; that flush runs on equip and unequip, on a successful stim
 * and when a field is received or removed. Stability has its own cache, which the
 * UpdateAgentGameModel coroutine marks stale every 0.25 s; action bonuses, crit chances and attack
 * delays all read it. CreateAttackForAgent builds one Combat.Attack per weapon model, with
 * closures that read live stats on each use. Hit, damage and crit helpers compare an attacker's
 * penetrations and effects with a defender's resistances, and subclasses extend the lifecycle
 * through OnAgentStart, OnAgentGameTick and OnAgentDeath.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AgentGameEntity : GameEntity
{
    /// <summary>
    /// Pushes this agent's grid point into a location model, using the current location when none
    /// is passed. It does nothing if the entity has no agent model, but with a null argument it
    /// needs a current location, because the result is dereferenced without a check.
    /// </summary>
    public void UpdateModelPosition(Point point, LocationGameEntity locGameEntity = null)
    {
        var model = GetGameModel<AgentGameModel>();
        if (model == null) return;

        if (locGameEntity == null)
        {
            locGameEntity = LocationGameEntity.CurrentLocation;
        }

        var locationModel = locGameEntity.GetGameModel<LocationGameModel>();

        locationModel.UpdateAgentPosition(model, point);
    }

    /// <summary>
    /// Falls back to the current location only when one is loaded, so it can run while no location
    /// exists and then skips the location step. The kill flag is applied even when no location was
    /// found.
    /// </summary>
    public void RemoveFromModel(LocationGameEntity locGameEntity = null, bool killIfAlive = false)
    {
        if (locGameEntity == null && LocationGameEntity.IsLocationLoaded)
        {
            locGameEntity = LocationGameEntity.CurrentLocation;
        }

        if (locGameEntity != null)
        {
            locGameEntity.GetGameModel<LocationGameModel>().RemoveAgentFromLocation(GetGameModel<AgentGameModel>());
        }

        if (killIfAlive) GetGameModel<AgentGameModel>().IsDead = true;
    }



    #region Combat AI

    /// <summary>
    /// Result of the last GetBestMeleeWeapon evaluation; null means neither primary nor sidearm has
    /// any MELEE penetration.
    /// </summary>
    private ArtifactGameModel bestMeleeWeapon = null;
    /// <summary>
    /// Set through ForceMelee. While true, the ratio, effect and crit methods read the melee
    /// penetration and effect dictionaries and the separate melee crit cache instead of the default
    /// weapon's.
    /// </summary>
    private bool forceMelee = false;

    #endregion

    #region Skills

    #region CritSkills

    /// <summary>
    /// Null means not yet computed; GetCritChance fills critChance for normal attacks and
    /// meleeCritChance when forceMelee is set, and FlushBonusCache resets both to null.
    /// </summary>
    private Dictionary<ArtifactTemplateManager.DamageCriticals, float> critChance = null;
    private Dictionary<ArtifactTemplateManager.DamageCriticals, float> meleeCritChance = null;

    #endregion

    #region Combat Skills

    /// <summary>
    /// Power currently held; RechargePowerIncrement fills it and TryAndUseActivePower, UsePower and
    /// UsePowerForItem spend it.
    /// </summary>
    public float CurrentReserve { get; set; }
    /// <summary>
    /// Headroom left under the cap of 100 that RechargePowerIncrement also enforces. Example:
    /// passive 20 and current 50 leave 30.
    /// </summary>
    public float TotalReserve { get { return 100f - CurrentReserve - PassivePower; } }
    /// <summary>
    /// Written by RefreshPowerState from the passive draw of primary and passive items, clamped to
    /// 0..45, and it permanently occupies part of the 100 cap.
    /// </summary>
    public float PassivePower { get; set; }
    /// <summary>
    /// Set by RefreshPowerState to the summed power generation of the passive item and suit;
    /// RechargePowerIncrement multiplies it by the elapsed delta.
    /// </summary>
    public float RechargeRate { get; set; }
    /// <summary>
    /// Written by RefreshPowerState from the primary's active use, clamped to 0..50;
    /// TryAndUseActivePower spends exactly this much.
    /// </summary>
    public float ActivePower { get; set; }

    /// <summary>
    /// Null until GetCritResist builds it; FlushBonusCache resets it so the next call rebuilds from
    /// current resistances.
    /// </summary>
    private Dictionary<ArtifactTemplateManager.DamageCriticals, float> critResists = null;

    #endregion

    #region Cohesion Skills

    /// <summary>
    /// GetStability recomputes only while this is true and clears it after computing; the
    /// UpdateAgentGameModel coroutine sets it back to true every 0.25 s.
    /// </summary>
    private bool isStabilityCacheStale = true;
    /// <summary>
    /// Last value produced by GetStability; returned without recomputation while the stale flag is
    /// false.
    /// </summary>
    private float cachedStability = 1f;

    /// <summary>
    /// Static scratch dictionary shared by all agents; each GetDeadnautVisibilityGroups call
    /// refills it, so its contents belong only to the most recent caller.
    /// </summary>
    private static Dictionary<DeadnautAgentGameEntity, HashSet<DeadnautAgentGameEntity>> sharedVisDict = new Dictionary<DeadnautAgentGameEntity, HashSet<DeadnautAgentGameEntity>>();
    /// <summary>
    /// Static scratch for GetStabilityEffects, which clears it before refilling, so it carries
    /// nothing between calls.
    /// </summary>
    private static Dictionary<AgentManager.SituationFactors, int> sharedSitFactorsDict = new Dictionary<AgentManager.SituationFactors, int>(EnumComparer<AgentManager.SituationFactors>.Comparer);

    /// <summary>
    /// Finds all other agents within your visual range and calculates the average relationship with them
    /// </summary>
    /// <returns></returns>
    public float GetAverageRelationshipsInRange()
    {
        
        // Outside the normal cases the method returns 1 during the mid-mission game state, 0.5
        // when no visible group includes this agent, and otherwise the average relationship scaled
        // down by 5.
        if (GameStateManager.IsGameStateActive<MidMissionGameState>()) return 1f;
        if (OccupiedPartitionIdentifier == -1) return 1f; // Deadnauts can spawn in wall tiles between partitions

        // The cast yields null for agent types other than deadnauts, and such an agent is not
        // expected to appear in any visibility group.
        var myDeadnaut = (this as DeadnautAgentGameEntity);
        // Visibility sets are copied into a pooled list and merged by MergeSetsAndUnion into
        // combined groups; the first group with more than one member that holds this deadnaut is
        // the one used.
        LocationGameEntity.CurrentLocation.GetDeadnautVisibilityGroups(sharedVisDict, true);
        var visibilitySets = PooledList<HashSet<DeadnautAgentGameEntity>>.GetFreeCollection(sharedVisDict.Values);
        var deadnautGroup = visibilitySets.MergeSetsAndUnion().FirstOrDefault(
            g => g.Count > 1 && g.Contains(myDeadnaut));
        // The pooled list is returned here; FirstOrDefault has already pulled the group out of it,
        // so the group is still usable afterwards.
        visibilitySets.Dispose();

        // No other deadnaut shares a visible group with this one, so a neutral midpoint is
        // returned instead of an average.
        if (deadnautGroup == null)
            return 0.5f;

        // Reads how each other member rates this deadnaut, not the reverse; the Relationships
        // indexer throws if a member has no entry for this agent.
        var average = deadnautGroup
            .Where(dn => dn != myDeadnaut)
            .Average(otherDn => (float)otherDn.GetGameModel<AgentGameModel>().Relationships[myDeadnaut.GetGameModel<AgentGameModel>()]);

        // Example: relationship scores of 3 and 4 average 3.5, giving 0.7.
        return average / 5f; // Convert to percentage
    }

    /// <summary>
    /// Adds up integer values without LINQ; an empty collection returns 0, which matches what the
    /// loop would give.
    /// </summary>
    private int Sum<TKey>(Dictionary<TKey, int>.ValueCollection source)
    {
        if (source.Count == 0)
        {
            return 0;
        }

        int total = 0;
        foreach (int value in source)
        {
            total += value;
        }

        return total;
    }

    /// <summary>
    /// Returns a multiplier in which 1 is the neutral result for non-deadnauts, destroyed or dead
    /// agents, unloaded locations and wall tiles. Otherwise it is environmentStability times
    /// SituationModifier times (1 + visible cohesion), where environmentStability is (5 minus the
    /// summed preference mismatches) / 5 and floors at 0. Example: mismatches summing to 2 give
    /// 0.6; a modifier of 1 and cohesion of 0.2 give 0.72.
    /// </summary>
    public float GetStability()
    {
        if (!(this is DeadnautAgentGameEntity))
        {
            return 1f;
        }

        if (MonoBehaviourBase.IsNullOrDestroyed(this))
        {
            return 1f;
        }

        if (IsDead)
        {
            return 1f;
        }

        // The cache is checked after the destroyed and dead checks, so a dead agent gets 1 even if
        // a value was cached while it was alive.
        if (!isStabilityCacheStale)
        {
            return cachedStability;
        }

        if (!LocationGameEntity.IsLocationLoaded)
        {
            return 1f;
        }

        // An agent outside every partition (-1) gets neutral stability, as in
        // GetAverageRelationshipsInRange.
        if (OccupiedPartitionIdentifier == -1) return 1f;

        // Five is the largest mismatch total this formula absorbs; a total of five or more drives
        // environment stability to zero.
        int maxFactors = 5;

        var myModel = GetGameModel<AgentGameModel>();

        var preferredSituation = myModel.SituationPreference;
        // Its main job is the UpdateSituationalFactors call, which refreshes
        // model.SituationEnvironment before GetStabilityEffects compares it with the preference.
        var environmentSituation = GetEnvironmentStabilityForDeadnaut();
        GetStabilityEffects(true, sharedSitFactorsDict);

        // Example: per-factor mismatches of 1, 0, 2, 0 and 0 sum to 3, so wrongness is 2 and
        // environmentStability is 0.4.
        var wrongness = maxFactors - Sum(sharedSitFactorsDict.Values);
        float environmentStability = 0;
        if (wrongness > 0)
        {
            environmentStability = (float)wrongness / maxFactors;
        }

        // The visibility groups are refilled here because the shared dictionary may hold another
        // agent's data; CalculateVisibleCohesion indexes it by this deadnaut, so this deadnaut
        // must have an entry.
        LocationGameEntity.CurrentLocation.GetDeadnautVisibilityGroups(sharedVisDict, true);
        var cohesionBonus = 1f + CalculateVisibleCohesion(this as DeadnautAgentGameEntity, sharedVisDict);
        // Example: environment 0.4, SituationModifier 1.25 and cohesion bonus 1.3 give 0.65.
        cachedStability = environmentStability * myModel.SituationModifier * cohesionBonus;

        isStabilityCacheStale = false;

        return cachedStability;
    }

    /// <summary>
    /// Calls UpdateSituationalFactors so the environment dictionary on the model is current, then
    /// returns that model-owned dictionary.
    /// </summary>
    private Dictionary<AgentManager.SituationFactors, int> GetEnvironmentStabilityForDeadnaut()
    {
        var model = GetGameModel<AgentGameModel>();
        model.UpdateSituationalFactors();
        return model.SituationEnvironment;
    }

    /// <summary>
    /// Clears the caller's dictionary and fills it with MergeAndDiff of the model's preference
    /// against its environment, passing the abs flag through.
    /// </summary>
    private void GetStabilityEffects(bool abs, Dictionary<AgentManager.SituationFactors, int> results)
    {
        var model = GetGameModel<AgentGameModel>();
        results.Clear();

        model.SituationPreference.MergeAndDiff(model.SituationEnvironment, results, abs);
    }

    /// <summary>
    /// Adds the COHESION skill value of every deadnaut in this agent's visibility set and divides
    /// by 100; an agent without that skill adds 0. Example: visible values of 15 and 25 give 0.4, a
    /// 1.4 multiplier in GetStability. The dictionary indexer throws if the deadnaut has no entry.
    /// </summary>
    private float CalculateVisibleCohesion(DeadnautAgentGameEntity deadnaut, Dictionary<DeadnautAgentGameEntity, HashSet<DeadnautAgentGameEntity>> visDict)
    {
        var skillsSum = 0f;

        foreach (var dn in visDict[deadnaut])
        {
            var deadnautBackstories = dn.GetGameModel<AgentGameModel>().SkillBonuses;

            float skillValue = 0;
            foreach (var kv in deadnautBackstories)
            {
                if (kv.Key.label == Skills.COHESION)
                {
                    skillValue = kv.Value;
                    break;
                }
            }

            skillsSum += skillValue;
        }
        return skillsSum / 100f;
    }

    #endregion

    #region Stims
    /// <summary>
    /// Caches are flushed only when the model accepts the stim, so a failed activation keeps the
    /// current bonuses.
    /// </summary>
    public bool ActivateStim(int stimSlot, DateTime currentTime)
    {
        var model = GetGameModel<AgentGameModel>();
        bool result = model.ActivateStim(stimSlot);
        if (result)
        {
            FlushBonusCache();
        }

        return result;
    }

    #endregion

    #region Actions

    /// <summary>
    /// Holds the cached base bonus per action, before stability scaling; GetActionBonus fills it
    /// and FlushBonusCache empties it.
    /// </summary>
    private Dictionary<ActionManager.ACTIONS, int> actionBonuses = new Dictionary<ActionManager.ACTIONS, int>(EnumComparer<ActionManager.ACTIONS>.Comparer);
    /// <summary>
    /// The final bonus value for an action - VAWG, inventory, skill
    /// </summary>
    /// <param name="action"></param>
    /// <returns></returns>
    public int GetActionBonus(ActionManager.ACTIONS action)
    {
        // Returns 2 when no agent model exists. On a cache miss it combines VAWG attributes
        // weighted by the action's VAWGbonus table, ten times the active and passive item bonuses,
        // body-part bonuses and the values of skills whose ActionBoosts include the action.
        // Stability is applied on every call and never cached, because it changes over time.
        if (GetGameModel<AgentGameModel>() == null) return 2;
        var deadnautModel = GetGameModel<AgentGameModel>();

        if (!actionBonuses.ContainsKey(action))
        {
            // start bonus is the VAWG
            var attributeBonus = deadnautModel.VAWGBase.Keys.Select(
                (attribute) => deadnautModel.GetVAWG(attribute) * Singleton<RootTemplateManager>.Instance.actions.GetAction(action).VAWGbonus[attribute]).Sum();

            // ActiveItemAndBonusForAction supplies 0 when the primary or sidearm gives no positive
            // bonus for this action.
            var activeBonus = 0;
            activeBonus += ActiveItemAndBonusForAction(action).Second;
            
            // Passive items contribute to a value of the "passive" section in the overall bonus
            var passiveBonus = 0;
            passiveBonus += PassiveItemAndBonusUsedForAction(action).Second;
            
            // equipment could be in action bonus
            var itemsBonus = deadnautModel.bodyParts.Select(artifact => artifact.GetActionBonus(action)).Sum();

            // skills could be in the action bonus
            var skillsBonus = deadnautModel.SkillBonuses.Where(
                skill => skill.Key.ActionBoosts.Contains(action)).Select(skill => skill.Value).Sum();

            

            // Example: attributes 20, active 2, passive 1, body parts 3 and skills 5 give 20 + 10
            // * 3 + 3 + 5 = 58.
            int actionBonus = attributeBonus + 10 * (activeBonus + passiveBonus) + itemsBonus + skillsBonus;
            
            // special rule for fieldless throw on an field shield carrier (stops a field wielding unit just throwing their shield and hiding behind it)
            if (action == ActionManager.ACTIONS.MOVE)
            {
                if (fieldThrownBy != null)
                {
                    // Example: 58 becomes ceil(43.5) = 44 while another agent's field is on this
                    // one.
                    actionBonus = Mathf.CeilToInt(actionBonus * 0.75f);
                }

                // The model's speed modifier applies after the field penalty; both steps round up.
                actionBonus = Mathf.CeilToInt(actionBonus * deadnautModel.SpeedModifier);
            }

            // Safe to Add because the ContainsKey check above guarded this branch.
            actionBonuses.Add(action, actionBonus);
        }

        // Example: a cached 44 with stability 0.5 returns ceil(66) = 66.
        return Mathf.CeilToInt(actionBonuses[action] * (1f + GetStability()));
    }

    #endregion

    #region Equipment

    #region Offense

    /// <summary>
    /// Per-action cache of the active item and its bonus; an entry may hold null, which
    /// ActiveItemAndBonusForAction reports as (null, 0).
    /// </summary>
    private Dictionary<ActionManager.ACTIONS, Tuple<ArtifactGameModel, int>> activeItemsForAction = new Dictionary<ActionManager.ACTIONS, Tuple<ArtifactGameModel, int>>(EnumComparer<ActionManager.ACTIONS>.Comparer);
    /// <summary>
    /// Returns null when neither primary nor sidearm gives a positive bonus for the action.
    /// </summary>
    public ArtifactGameModel GetActiveItemUsedForAction(ActionManager.ACTIONS action)
    {
        return ActiveItemAndBonusForAction(action).First;
    }

    /// <summary>
    /// Per-action cache for the passive slot, with the same null convention as
    /// activeItemsForAction.
    /// </summary>
    private Dictionary<ActionManager.ACTIONS, Tuple<ArtifactGameModel, int>> passiveItemsForAction = new Dictionary<ActionManager.ACTIONS, Tuple<ArtifactGameModel, int>>(EnumComparer<ActionManager.ACTIONS>.Comparer);
    /// <summary>
    /// Returns null when the passive slot is empty or gives no positive bonus for the action; the
    /// damage methods use this with ATTACK to add passive offense.
    /// </summary>
    public ArtifactGameModel GetPassiveItemUsedForAction(ActionManager.ACTIONS action)
    {
        return PassiveItemAndBonusUsedForAction(action).First;
    }

    public int GetAccuracyForAttack()
    {
        return GetActionBonus(ActionManager.ACTIONS.ATTACK);
    }

    /// <summary>
    /// Cache for the default weapon only; an empty dictionary counts as uncomputed, so a weapon
    /// with no rates of fire is re-read on each call.
    /// </summary>
    private Dictionary<ArtifactTemplateManager.DamageMethods, int> ratesOfFireForAttackingWeapon = new Dictionary<ArtifactTemplateManager.DamageMethods, int>();
    /// <summary>
    /// Chooses the best melee weapon, the sidearm or the default weapon (primary, or sidearm when
    /// the primary gives no attack bonus). It returns the artifact's rates, or an empty dictionary
    /// when no weapon is found.
    /// </summary>
    public Dictionary<ArtifactTemplateManager.DamageMethods, int> GetRatesOfFireForAttackingWeapon(bool sideArm = false, bool meleeOnly = false)
    {
        // if rates of fire is already calculated (and side arm bool is not true) return
        if (ratesOfFireForAttackingWeapon.Any() && !sideArm && !meleeOnly)
        {
            return ratesOfFireForAttackingWeapon;
        }

        var result = new Dictionary<ArtifactTemplateManager.DamageMethods, int>();

        ArtifactGameModel artifactForAttack;
        if (meleeOnly) artifactForAttack = GetBestMeleeWeapon();
        else artifactForAttack = sideArm ? GetEquippedSidearm() : GetEquippedWeapon();

        if (artifactForAttack != null)
            result = artifactForAttack.GetRatesOfFire();

        // Sidearm and melee results are returned without being stored, so they never overwrite the
        // default-weapon cache.
        if (sideArm || meleeOnly)
            return result;


        ratesOfFireForAttackingWeapon = result;
        return ratesOfFireForAttackingWeapon;
    }

    /// <summary>
    /// Cache for the default weapon's penetrations; a forced sidearm call neither reads nor writes
    /// it.
    /// </summary>
    private Dictionary<ArtifactTemplateManager.DamageMethods, int> damagePenetrations = new Dictionary<ArtifactTemplateManager.DamageMethods, int>();
    /// <summary>
    /// Combines the offensive damage-method bonuses of the chosen weapon with those of the passive
    /// item used for ATTACK through MergeAndSum. Either side may be empty, and with no weapon and
    /// no qualifying passive the result stays empty and is rebuilt next call.
    /// </summary>
    public Dictionary<ArtifactTemplateManager.DamageMethods, int> GetDamagePenetrationsForAttack(bool forceSideArm = false)
    {
        if (damagePenetrations.Any() && !forceSideArm)
        {
            return damagePenetrations;
        }

        Dictionary<ArtifactTemplateManager.DamageMethods, int> activePenetrations = new Dictionary<ArtifactTemplateManager.DamageMethods, int>();
        Dictionary<ArtifactTemplateManager.DamageMethods, int> passivePenetrations = new Dictionary<ArtifactTemplateManager.DamageMethods, int>();

        ArtifactGameModel activeArtifact = forceSideArm ? GetEquippedSidearm() : GetEquippedWeapon();
        var model = GetGameModel<AgentGameModel>();

        if (activeArtifact != null)
        {
            activePenetrations = activeArtifact.GetOffensiveDamageMethodBonuses();
        }

        ArtifactGameModel passiveArtifact = GetPassiveItemUsedForAction(ActionManager.ACTIONS.ATTACK);
        if (passiveArtifact != null)
        {
            passivePenetrations = passiveArtifact.GetOffensiveDamageMethodBonuses();
        }

        // The forced sidearm result bypasses the cache for the same reason as in
        // GetRatesOfFireForAttackingWeapon.
        if (forceSideArm)
            return activePenetrations.MergeAndSum(passivePenetrations);

        damagePenetrations = activePenetrations.MergeAndSum(passivePenetrations);

        return damagePenetrations;

    }

    /// <summary>
    /// Cache of the default weapon's offensive effects, with the same empty-means-uncomputed rule.
    /// </summary>
    private Dictionary<ArtifactTemplateManager.DamageEffects, int> damageEffects = new Dictionary<ArtifactTemplateManager.DamageEffects, int>();
    /// <summary>
    /// Mirrors GetDamagePenetrationsForAttack for damage effects: weapon effects are merged with
    /// those of the passive ATTACK item, and forced sidearm results stay uncached.
    /// </summary>
    public Dictionary<ArtifactTemplateManager.DamageEffects, int> GetDamageEffectsForAttack(bool forceSideArm = false)
    {
        if (damageEffects.Any() && !forceSideArm)
        {
            return damageEffects;
        }

        ArtifactGameModel activeArtifact;

        if (forceSideArm)
        {
            activeArtifact = GetEquippedSidearm();
        }
        else
        {
            activeArtifact = GetEquippedWeapon();
        }

        Dictionary<ArtifactTemplateManager.DamageEffects, int> activeEffects = new Dictionary<ArtifactTemplateManager.DamageEffects, int>();
        if (activeArtifact != null)
        {
            activeEffects = activeArtifact.GetOffensiveDamageEffectBonuses();
        }

        ArtifactGameModel passiveArtifact = GetPassiveItemUsedForAction(ActionManager.ACTIONS.ATTACK);
        Dictionary<ArtifactTemplateManager.DamageEffects, int> passiveEffects = new Dictionary<ArtifactTemplateManager.DamageEffects, int>();
        if (passiveArtifact != null)
        {
            passiveEffects = passiveArtifact.GetOffensiveDamageEffectBonuses();
        }

        if (forceSideArm)
            return activeEffects.MergeAndSum(passiveEffects);

        damageEffects = activeEffects.MergeAndSum(passiveEffects);

        return damageEffects;
    }

    /// <summary>
    /// Cache for melee effects; after the first call it is never empty, because the unarmed
    /// fallback adds an entry.
    /// </summary>
    private Dictionary<ArtifactTemplateManager.DamageEffects, int> meleeDamageEffects = new Dictionary<ArtifactTemplateManager.DamageEffects, int>();
    /// <summary>
    /// Uses the best melee weapon's effects, or BASE 1 when no weapon has melee penetration, merged
    /// with the passive ATTACK item.
    /// </summary>
    public Dictionary<ArtifactTemplateManager.DamageEffects, int> GetDamageEffectsForMeleeAttack()
    {
        if (meleeDamageEffects.Any())
        {
            return meleeDamageEffects;
        }
        ArtifactGameModel meleeArtifact = GetBestMeleeWeapon();

        Dictionary<ArtifactTemplateManager.DamageEffects, int> activeEffects = new Dictionary<ArtifactTemplateManager.DamageEffects, int>();
        if (meleeArtifact != null)
        {
            activeEffects = meleeArtifact.GetOffensiveDamageEffectBonuses();
        }
        else
        {
            // Unarmed fallback, so a melee attack always carries at least one effect entry.
            activeEffects.Add(ArtifactTemplateManager.DamageEffects.BASE, 1);
        }

        ArtifactGameModel passiveArtifact = GetPassiveItemUsedForAction(ActionManager.ACTIONS.ATTACK);
        Dictionary<ArtifactTemplateManager.DamageEffects, int> passiveEffects = new Dictionary<ArtifactTemplateManager.DamageEffects, int>();
        if (passiveArtifact != null)
        {
            passiveEffects = passiveArtifact.GetOffensiveDamageEffectBonuses();
        }

        meleeDamageEffects = activeEffects.MergeAndSum(passiveEffects);

        return meleeDamageEffects;
    }

    /// <summary>
    /// Cache for melee penetrations; like meleeDamageEffects it cannot stay empty after the first
    /// call, so it holds until FlushBonusCache.
    /// </summary>
    private Dictionary<ArtifactTemplateManager.DamageMethods, int> meleeDamagePenetrations = new Dictionary<ArtifactTemplateManager.DamageMethods, int>();
    /// <summary>
    /// Uses the best melee weapon's penetrations, or MELEE 1 when there is none, merged with the
    /// passive ATTACK item.
    /// </summary>
    public Dictionary<ArtifactTemplateManager.DamageMethods, int> GetDamagePenetrationsForMeleeAttack()
    {
        if (meleeDamagePenetrations.Any())
        {
            return meleeDamagePenetrations;
        }

        Dictionary<ArtifactTemplateManager.DamageMethods, int> passivePenetrations = new Dictionary<ArtifactTemplateManager.DamageMethods, int>();
        Dictionary<ArtifactTemplateManager.DamageMethods, int> activePenetrations = new Dictionary<ArtifactTemplateManager.DamageMethods, int>();
        ArtifactGameModel activeArtifact = GetBestMeleeWeapon();
        var model = GetGameModel<AgentGameModel>();

        if (activeArtifact != null)
        {
            activePenetrations = activeArtifact.GetOffensiveDamageMethodBonuses();
        }
        else
        {
            // The fallback keeps MELEE as a key, so CreateAttackForAgent finds a primary method
            // even with no melee weapon.
            activePenetrations.Add(ArtifactTemplateManager.DamageMethods.MELEE, 1);
        }

        ArtifactGameModel passiveArtifact = GetPassiveItemUsedForAction(ActionManager.ACTIONS.ATTACK);

        if (passiveArtifact != null)
        {
            passivePenetrations = passiveArtifact.GetOffensiveDamageMethodBonuses();
        }

        this.meleeDamagePenetrations = activePenetrations.MergeAndSum(passivePenetrations);
        return meleeDamagePenetrations;
    }

    #endregion

    #region Defense

    /// <summary>
    /// Dodge is the DODGE action bonus, stability included; CreateDefenceForAgent passes it on, and
    /// DoHitCheckOnAgent shrinks the hit radius with it.
    /// </summary>
    public int GetDodgeForDefense()
    {
        return GetActionBonus(ActionManager.ACTIONS.DODGE);
    }

    /// <summary>
    /// Gathers items with defensive penetration bonuses: the primary (the sidearm only when the
    /// primary slot is empty), the passive item and the suit. Without a suit, every SKIN body part
    /// is used and an exception is thrown if there is none. Every slot key must exist in
    /// EquippedItems because the indexer is used.
    /// </summary>
    public HashSet<ArtifactGameModel> GetArtifactsWithPenetrationResistancesForDefense()
    {
        var defenseArtifacts = new HashSet<ArtifactGameModel>();

        var model = GetGameModel<AgentGameModel>();

        ArtifactGameModel primary = model.EquippedItems[ArtifactTemplateManager.EquipTypes.PRIMARY];
        ArtifactGameModel sidearm = model.EquippedItems[ArtifactTemplateManager.EquipTypes.SIDE_ARM];
        if (primary == null)
        {
            primary = sidearm;
        }

        if (primary != null && primary.GetDefensiveDamageMethodBonuses().Count > 0)
        {
            defenseArtifacts.Add(primary);
        }

        ArtifactGameModel passive = model.EquippedItems[ArtifactTemplateManager.EquipTypes.PASSIVE];
        if (passive != null && passive.GetDefensiveDamageMethodBonuses().Count > 0)
        {
            defenseArtifacts.Add(passive);
        }

        ArtifactGameModel suit = model.EquippedItems[ArtifactTemplateManager.EquipTypes.SUIT];
        if (suit == null)
        {
            var skin = model.bodyParts.Where((bp) => bp.bodyPartCategory.label == ArtifactTemplateManager.BodyParts.SKIN);
            if (skin.Any() == false)
            {
                throw new Exception("Cannot find skin part on " + GetGameModel<AgentGameModel>().template.Morphology + " : " + model.bodyParts.Select((bp) => bp.name).JoinAsString(",", true));
            }

            // Concat and ToHashSet build a new set, so each skin part is added at most once
            // alongside the items.
            defenseArtifacts = defenseArtifacts.Concat(skin).ToHashSet();
        }
        else
        {
            defenseArtifacts.Add(suit);
        }

        return defenseArtifacts;
    }

    /// <summary>
    /// Same selection as the penetration version, but it tests defensive damage-effect bonuses; the
    /// exception message also includes the template name.
    /// </summary>
    public HashSet<ArtifactGameModel> GetArtifactsWithDamageResistancesForDefense()
    {
        var defenseArtifacts = new HashSet<ArtifactGameModel>();
        var model = GetGameModel<AgentGameModel>();

        ArtifactGameModel primary = model.EquippedItems[ArtifactTemplateManager.EquipTypes.PRIMARY];
        ArtifactGameModel sidearm = model.EquippedItems[ArtifactTemplateManager.EquipTypes.SIDE_ARM];
        if (primary == null) primary = sidearm;
        if (primary != null && primary.GetDefensiveDamageEffectBonuses().Count > 0)
        {
            defenseArtifacts.Add(primary);
        }

        ArtifactGameModel passive = model.EquippedItems[ArtifactTemplateManager.EquipTypes.PASSIVE];
        if (passive != null && passive.GetDefensiveDamageEffectBonuses().Count > 0)
        {
            defenseArtifacts.Add(passive);
        }

        ArtifactGameModel suit = model.EquippedItems[ArtifactTemplateManager.EquipTypes.SUIT];
        if (suit == null)
        {
            var skin = model.bodyParts.Where((bp) => bp.bodyPartCategory.label == ArtifactTemplateManager.BodyParts.SKIN);
            if (skin.Any() == false)
            {
                throw new Exception("Cannot find skin part on " + GetGameModel<AgentGameModel>().template.name + " " + GetGameModel<AgentGameModel>().template.Morphology + " : " + model.bodyParts.Select((bp) => bp.name).JoinAsString(",", true));
            }
            defenseArtifacts = defenseArtifacts.Concat(skin).ToHashSet();
        }
        else
        {
            defenseArtifacts.Add(suit);
        }

        return defenseArtifacts;
    }

    #region Guard

    /// <summary>
    /// Cache of summed penetration resistances, including any field bonus; it is empty until first
    /// computed and after a flush.
    /// </summary>
    private Dictionary<ArtifactTemplateManager.DamageMethods, int> penetrationDefense = new Dictionary<ArtifactTemplateManager.DamageMethods, int>();
    /// <summary>
    /// Starts from the field contribution and merges in each defense artifact's method bonuses. A
    /// deadnaut under a field gains ceil(value * (1 + thrower PROTECT / 100)), while an enemy under
    /// one takes -ceil(value / 3 * (1 + bonus / 100)). Example: a field value of 20 and a PROTECT
    /// bonus of 50 give +30 to a deadnaut and -10 to an enemy.
    /// </summary>
    public Dictionary<ArtifactTemplateManager.DamageMethods, int> GetPenetrationResistances()
    {
        if (penetrationDefense.Any())
        {
            return penetrationDefense;
        }

        var artifacts = GetArtifactsWithPenetrationResistancesForDefense().ToHashSet();

        Dictionary<ArtifactTemplateManager.DamageMethods, int> fieldScore = null;

        if (fieldThrownBy != null)
        {
            // A dead thrower is dropped and its field ignored; ordinary getters do not flush, but
            // this computation already excludes it.
            if (fieldThrownBy.IsDead)
            {
                fieldThrownBy = null;
            }
            else
            {
                // The thrower's PROTECT bonus includes the thrower's own stability scaling.
                int fieldThrowerBonus = fieldThrownBy.GetActionBonus(ActionManager.ACTIONS.PROTECT);

                ArtifactGameModel field = fieldThrownBy.GetActiveItemUsedForAction(ActionManager.ACTIONS.PROTECT);

                // The thrower's PROTECT item is preferred, then its equipped field; having neither
                // is treated as an error.
                if (field == null)
                {
                    field = fieldThrownBy.GetEquippedField();
                    if (field == null)
                    {
                        throw new Exception("Field being thrown on " + FullName + " but field thrower - " + fieldThrownBy.fullName + " doesn't have a field. ");
                    }
                }

                if (this is DeadnautAgentGameEntity)
                {
                    fieldScore = field.GetDefensiveDamageMethodBonuses().ToDictionary(kvp => kvp.Key, kvp => Mathf.CeilToInt(kvp.Value * (1f + (fieldThrowerBonus / 100f))));
                }
                else if (this is EnemyAgentGameEntity)
                {
                    fieldScore = field.GetDefensiveDamageMethodBonuses().ToDictionary(kvp => kvp.Key, kvp => -1 * Mathf.CeilToInt((kvp.Value / 3f) * (1f + (fieldThrowerBonus / 100f))));
                }
            }
        }

        var initial = new Dictionary<ArtifactTemplateManager.DamageMethods, int>();
        if (fieldScore != null)
        {
            initial = fieldScore;
        }

        foreach (var a in artifacts)
        {
            // Each item adds its defensive bonuses onto the running total; the extra 0 argument
            // goes to MergeAndSum.
            initial = initial.MergeAndSum(a.GetDefensiveDamageMethodBonuses(), 0);
        }

        penetrationDefense = initial;

        return penetrationDefense;
    }

    /// <summary>
    /// Cache of summed damage-effect resistances, field included, with the same
    /// empty-means-uncomputed rule.
    /// </summary>
    private Dictionary<ArtifactTemplateManager.DamageEffects, int> resistances = new Dictionary<ArtifactTemplateManager.DamageEffects, int>();
    /// <summary>
    /// Mirrors GetPenetrationResistances for damage effects, with the same field scaling and sign
    /// rules, the same dead-thrower handling and the same exception when the thrower has no field.
    /// </summary>
    public Dictionary<ArtifactTemplateManager.DamageEffects, int> GetDamageResistances()
    {
        if (resistances.Any())
        {
            return resistances;
        }

        var artifacts = GetArtifactsWithDamageResistancesForDefense().ToHashSet();

        Dictionary<ArtifactTemplateManager.DamageEffects, int> fieldScore = null;
        if (fieldThrownBy != null)
        {
            if (fieldThrownBy.IsDead)
            {
                fieldThrownBy = null;
            }
            else
            {
                var fieldThrowerBonus = fieldThrownBy.GetActionBonus(ActionManager.ACTIONS.PROTECT);
                var field = fieldThrownBy.GetActiveItemUsedForAction(ActionManager.ACTIONS.PROTECT);
                if (field == null)
                {
                    field = fieldThrownBy.GetEquippedField();
                    if (field == null)
                    {
                        throw new Exception("Field being thrown on " + FullName + " but field thrower - " + fieldThrownBy.fullName + " doesn't have a field. ");
                    }
                }

                if (this is DeadnautAgentGameEntity)
                {
                    fieldScore = field.GetDefensiveDamageEffectBonuses().ToDictionary(kvp => kvp.Key, kvp => Mathf.CeilToInt(kvp.Value * (1f + (fieldThrowerBonus / 100f))));
                }
                else if (this is EnemyAgentGameEntity)
                {
                    fieldScore = field.GetDefensiveDamageEffectBonuses().ToDictionary(kvp => kvp.Key, kvp => -1 * Mathf.CeilToInt((kvp.Value / 3f) * (1f + (fieldThrowerBonus / 100f))));
                }

            }
        }

        var initial = new Dictionary<ArtifactTemplateManager.DamageEffects, int>();
        if (fieldScore != null)
        {
            initial = fieldScore;
        }

        foreach (var a in artifacts)
        {
            initial = initial.MergeAndSum(a.GetDefensiveDamageEffectBonuses(), 0);
        }

        resistances = initial;

        return resistances;
    }

    #endregion

    #endregion

    #region Consistent Artifacts

    /// <summary>
    /// Returns the primary unless it is missing or gives no ATTACK bonus, in which case the sidearm
    /// is returned, which may itself be null.
    /// </summary>
    public ArtifactGameModel GetEquippedWeapon()
    {
        var model = GetGameModel<AgentGameModel>();
        var weapon = model.EquippedItems[ArtifactTemplateManager.EquipTypes.PRIMARY];
        if (weapon == null || weapon.GetActionBonus(ActionManager.ACTIONS.ATTACK) == 0)
        {
            weapon = model.EquippedItems[ArtifactTemplateManager.EquipTypes.SIDE_ARM];
        }

        return weapon;
    }

    public ArtifactGameModel GetEquippedSidearm()
    {
        var model = GetGameModel<AgentGameModel>();
        return model.EquippedItems[ArtifactTemplateManager.EquipTypes.SIDE_ARM];
    }

    /// <summary>
    /// Set true by FlushBonusCache; GetBestMeleeWeapon rebuilds bestMeleeWeapon while it is true.
    /// </summary>
    private bool refreshMelee = true;
    /// <summary>
    /// Weapon chosen by the previous CreateAttackForAgent call; comparing against it sets
    /// AttackHasChanged.
    /// </summary>
    private ArtifactGameModel lastWeaponModel = null;
    /// <summary>
    /// Compares MELEE penetration on the primary and the sidearm: a tie goes to the primary, and a
    /// combined zero gives null. Example: primary 0 and sidearm 3 choose the sidearm; 4 and 4
    /// choose the primary.
    /// </summary>
    public ArtifactGameModel GetBestMeleeWeapon()
    {
        if (refreshMelee)
        {
            var model = GetGameModel<AgentGameModel>();
            var primary = model.EquippedItems[ArtifactTemplateManager.EquipTypes.PRIMARY];
            var primaryDamage = 0;
            if (primary != null && primary.GetOffensiveDamageMethodBonuses().ContainsKey(ArtifactTemplateManager.DamageMethods.MELEE))
            {
                primaryDamage = primary.GetOffensiveDamageMethodBonuses()[ArtifactTemplateManager.DamageMethods.MELEE];
            }

            var sidearm = model.EquippedItems[ArtifactTemplateManager.EquipTypes.SIDE_ARM];
            var sidearmDamage = 0;
            if (sidearm != null)
            {
                var penetrations = sidearm.GetOffensiveDamageMethodBonuses();
                if (penetrations.ContainsKey(ArtifactTemplateManager.DamageMethods.MELEE))
                {
                    sidearmDamage = penetrations[ArtifactTemplateManager.DamageMethods.MELEE];
                }
            }

            if (primaryDamage + sidearmDamage == 0) bestMeleeWeapon = null;
            else if (primaryDamage >= sidearmDamage) bestMeleeWeapon = primary;
            else bestMeleeWeapon = sidearm;
        }

        return bestMeleeWeapon;
    }

    /// <summary>
    /// A passive item with any defensive bonus counts as the shield; otherwise the equipped field,
    /// if any, is returned.
    /// </summary>
    public ArtifactGameModel GetEquippedShield()
    {
        var passive = GetGameModel<AgentGameModel>().EquippedItems[ArtifactTemplateManager.EquipTypes.PASSIVE];
        if (passive != null && (passive.GetDefensiveDamageEffectBonuses().Count + passive.GetDefensiveDamageMethodBonuses().Count > 0))
        {
            return passive;
        }

        return GetEquippedField();
    }

    /// <summary>
    /// A field is a primary item with defensive bonuses whose GetRange(true) exceeds 1; any other
    /// primary gives null.
    /// </summary>
    public ArtifactGameModel GetEquippedField()
    {
        var primary = GetGameModel<AgentGameModel>().EquippedItems[ArtifactTemplateManager.EquipTypes.PRIMARY];
        if (primary != null && (primary.GetDefensiveDamageEffectBonuses().Count + primary.GetDefensiveDamageMethodBonuses().Count > 0) && primary.GetRange(true) > 1)
        {
            return primary;
        }

        return null;
    }
    #endregion

    #endregion

    #region Stealth Skills
    /// <summary>
    /// A dictionary of detection types and their scores to bring together an agent stealth profile,
    /// used to define visibility levels for all detection types
    /// </summary>
    /// <returns></returns>
    public Dictionary<ArtifactTemplateManager.DetectionTypes, int> GetStealthProfileLOS()
    {
        // Keeps only the OPTICAL entry of the full stealth profile, and caches it until a flush.
        GetGameModel<AgentGameModel>();

        if (stealthProfileLOS.Any()) return stealthProfileLOS;

        stealthProfileLOS = GetStealthProfile(true).Where(kvp => kvp.Key == ArtifactTemplateManager.DetectionTypes.OPTICAL).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

        return stealthProfileLOS;
    }

    /// <summary>
    /// Keeps only the OPTICAL entry of the detection threshold; because GetDetectionThreshold adds
    /// every detection type, this subset is non-empty once built.
    /// </summary>
    public Dictionary<ArtifactTemplateManager.DetectionTypes, int> GetDetectionThresholdLOS()
    {
        if (detectionThresholdLOS.Any()) return detectionThresholdLOS;

        detectionThresholdLOS = GetDetectionThreshold().Where(kvp => kvp.Key == ArtifactTemplateManager.DetectionTypes.OPTICAL).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

        return detectionThresholdLOS;
    }

    /// <summary>
    /// Keeps every entry except OPTICAL, for detection methods that do not need line of sight.
    /// </summary>
    public Dictionary<ArtifactTemplateManager.DetectionTypes, int> GetStealthProfileNonLOS()
    {
        GetGameModel<AgentGameModel>();

        if (stealthProfileNonLOS.Any()) return stealthProfileNonLOS;

        stealthProfileNonLOS = GetStealthProfile(true).Where(kvp => kvp.Key != ArtifactTemplateManager.DetectionTypes.OPTICAL).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

        return stealthProfileNonLOS;
    }

    /// <summary>
    /// Non-OPTICAL part of the detection threshold, cached separately from the line-of-sight part.
    /// </summary>
    public Dictionary<ArtifactTemplateManager.DetectionTypes, int> GetDetectionThresholdNonLOS()
    {
        if (detectionThresholdNonLOS.Any()) return detectionThresholdNonLOS;

        detectionThresholdNonLOS = GetDetectionThreshold().Where(kvp => kvp.Key != ArtifactTemplateManager.DetectionTypes.OPTICAL).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

        return detectionThresholdNonLOS;
    }

    /// <summary>
    /// Collects equipped non-body-part items, plus every body part when there is no suit. Items are
    /// grouped by name: the first item of each name is scaled by its count, and its name is then
    /// removed so duplicates are skipped. Results are merged and multiplied by 2 and by a skill
    /// modifier, with a floor of 1. A cached profile is returned unchanged whatever scale is
    /// passed.
    /// </summary>
    public Dictionary<ArtifactTemplateManager.DetectionTypes, int> GetStealthProfile(bool scale = true)
    {
        if (this.stealthProfile.Any()) return this.stealthProfile;

        var model = GetGameModel<AgentGameModel>();
        // A null bodyPartCategory separates carried equipment from body parts, which are added
        // below only when no suit is worn.
        var artifacts = model.EquippedItems.Values.ToList().Where(e => e != null && e.bodyPartCategory == null).ToList();

        if (model.EquippedItems.ContainsKey(ArtifactTemplateManager.EquipTypes.SUIT) == false || model.EquippedItems[ArtifactTemplateManager.EquipTypes.SUIT] == null)
        {
            artifacts = artifacts.Concat(model.bodyParts).ToList();
        }

        Dictionary<ArtifactTemplateManager.DetectionTypes, int> stealthProfile = new Dictionary<ArtifactTemplateManager.DetectionTypes, int>();

        // Counts how many artifacts share each name; this count is the scale_amount used below.
        Dictionary<String, int> scaledResults = artifacts.Where(a => a != null).GroupBy(a => a.name).Select((g) => new { Name = g.Key, Count = g.Count() }).ToDictionary(entry => entry.Name, entry => entry.Count);

        foreach (var a in artifacts)
        {
            if (a != null)
            {
                // Profile values are rewritten inside the dictionary that the artifact's
                // GetStealthProfile returned.
                var profile = a.GetStealthProfile();
                if (profile != null)
                {
                    if (scaledResults.ContainsKey(a.name))
                    {

                        int scale_amount = scaledResults[a.name];

                        foreach (var key in profile.Keys.ToList())
                        {

                            bool negative_flag = profile[key] < 0;

                            // With scaling on, duplicates grow sub-linearly through ceil(sqrt(8 *
                            // v * n / 4 + 1) - 1). Example: two items of value 4 give top 2 and
                            // ceil(4.123 - 1) = 4 instead of 8. A single item, or scale false,
                            // gives v * n.
                            if (scale && scale_amount > 1)
                            {
                                if (negative_flag)
                                {
                                    // The sign is stripped before the square root and restored
                                    // after, so negative stealth values scale the same way as
                                    // positive ones.
                                    profile[key] = profile[key] * -1;
                                }

                                float top = (profile[key] * (float)scale_amount) / 4;
                                int final = Mathf.CeilToInt(((Mathf.Sqrt(8f * top + 1f) - 1f) / 2f) * 2);

                                if (negative_flag)
                                {
                                    final = final * -1;
                                }

                                profile[key] = final;
                            }

                            else
                            {
                                profile[key] = profile[key] * scale_amount;
                            }
                        }

                        // Removing the name makes later items with that name fail ContainsKey, so
                        // each name contributes once.
                        scaledResults.Remove(a.name);
                        stealthProfile = stealthProfile.MergeAndSum(profile);
                    }
                }
            }
        }

        // Non-deadnauts use 0.5, which the final step's doubling turns into their raw values.
        var modifier = 0.5f;
        if (this is DeadnautAgentGameEntity)
        {
            // A STEALTH skill above 30 lowers the profile through the reciprocal; below 30 it
            // raises it through 2 - m. Example: skill 60 gives 0.5 and skill 15 gives 1.5. First
            // throws if the model has no STEALTH skill entry.
            modifier = model.SkillBonuses.First(b => b.Key.label == Skills.STEALTH).Value / 30f;
            if (modifier > 1f)
            {
                modifier = 1f / modifier;
            }
            else
            {
                modifier = 1f + (1 - modifier);
            }
        }

        foreach (var k in stealthProfile.Keys.ToList())
        {
            // Example: a merged value of 4 with modifier 0.5 gives ceil(4) = 4, and any entry that
            // rounds to zero or below becomes 1.
            stealthProfile[k] = Mathf.Max(1, Mathf.CeilToInt(stealthProfile[k] * modifier * 2));
        }

        this.stealthProfile = stealthProfile;
        return this.stealthProfile;
    }
    #endregion

    #region Detection Skills
    /// <summary>
    /// Cache of the full detection threshold; it also feeds the LOS and non-LOS subsets below.
    /// </summary>
    private Dictionary<ArtifactTemplateManager.DetectionTypes, int> detectionThreshold = new Dictionary<ArtifactTemplateManager.DetectionTypes, int>();

    private Dictionary<ArtifactTemplateManager.DetectionTypes, int> detectionThresholdLOS = new Dictionary<ArtifactTemplateManager.DetectionTypes, int>();
    private Dictionary<ArtifactTemplateManager.DetectionTypes, int> detectionThresholdNonLOS = new Dictionary<ArtifactTemplateManager.DetectionTypes, int>();

    
    /// <summary>
    /// -1 means not computed; SetDetectionRanges replaces both with values of 0 or more, and
    /// FlushBonusCache resets them to -1.
    /// </summary>
    private int detectionRangeLOS = -1;
    private int detectionRangeNonLOS = -1;

    /// <summary>
    /// Full stealth profile cache plus its LOS and non-LOS subsets; all three are cleared together
    /// on flush.
    /// </summary>
    private Dictionary<ArtifactTemplateManager.DetectionTypes, int> stealthProfile = new Dictionary<ArtifactTemplateManager.DetectionTypes, int>();
    private Dictionary<ArtifactTemplateManager.DetectionTypes, int> stealthProfileLOS = new Dictionary<ArtifactTemplateManager.DetectionTypes, int>();
    private Dictionary<ArtifactTemplateManager.DetectionTypes, int> stealthProfileNonLOS = new Dictionary<ArtifactTemplateManager.DetectionTypes, int>();
    /// <summary>
    /// A dictionary of detection types and their scores to bring together an agents detection profile,
    /// used to define the the level of stealth they can defend against
    /// </summary>
    /// <returns></returns>
    public Dictionary<ArtifactTemplateManager.DetectionTypes, int> GetDetectionThreshold()
    {
        // Sums detection thresholds from every equipped item and body part, then applies a
        // deadnaut DETECTION multiplier of 1 + skill / 100. Every detection type is filled in, so
        // the cache is non-empty after the first call. Example: 10 with skill 25 gives ceil(12.5)
        // = 13.
        if (this.detectionThreshold.Any())
        {
            return this.detectionThreshold;
        }

        var model = GetGameModel<AgentGameModel>();
        var artifacts = model.EquippedItems.Values.ToList().Concat(model.bodyParts).ToList();
        Dictionary<ArtifactTemplateManager.DetectionTypes, int> detectionThreshold = new Dictionary<ArtifactTemplateManager.DetectionTypes, int>();
        foreach (var a in artifacts)
        {
            if (a != null)
            {
                var thresholds = a.GetDetectionThresholds();
                if (thresholds.Any())
                {
                    detectionThreshold = detectionThreshold.MergeAndSum(thresholds);
                }
            }
        }

        var modifier = 1f;
        if (this is DeadnautAgentGameEntity)
        {
            // First throws if a deadnaut model lacks a DETECTION skill entry.
            modifier = 1f + (model.SkillBonuses.First(b => b.Key.label == Skills.DETECTION).Value / 100f);
        }

        // Types no item supplies get 0, meaning no detection; supplied types are scaled and
        // floored at 1, so even a zero or negative sum becomes 1.
        foreach (var k in Enum.GetValues(typeof(ArtifactTemplateManager.DetectionTypes)))
        {
            if (!detectionThreshold.ContainsKey((ArtifactTemplateManager.DetectionTypes)k))
            {
                detectionThreshold.Add((ArtifactTemplateManager.DetectionTypes)k, 0);
            }
            else
            {
                detectionThreshold[(ArtifactTemplateManager.DetectionTypes)k] = Mathf.Max(1, Mathf.CeilToInt(detectionThreshold[(ArtifactTemplateManager.DetectionTypes)k] * modifier));
            }
        }

        this.detectionThreshold = detectionThreshold;
        
        return detectionThreshold;
    }

    /// <summary>
    /// Computes both ranges on first use, because SetDetectionRanges sets the LOS and non-LOS
    /// values together.
    /// </summary>
    public int GetDetectionRangeNonLOS()
    {
        if (detectionRangeNonLOS < 0)
        {
            SetDetectionRanges();
        }
        return detectionRangeNonLOS;
    }

    public int GetDetectionRangeLOS()
    {
        if (detectionRangeLOS < 0)
        {
            SetDetectionRanges();
        }
        return detectionRangeLOS;
    }

    /// <summary>
    /// Each range is the largest GetRange(false) among items with a threshold of that kind: OPTICAL
    /// sets the line-of-sight range and every other type sets the non-LOS range. Both start at 0,
    /// so an agent without detection items gets 0 rather than -1 and is not recomputed.
    /// </summary>
    private void SetDetectionRanges()
    {
        var model = GetGameModel<AgentGameModel>();
        var artifacts = model.EquippedItems.Values.ToList().Concat(model.bodyParts).ToList();
        
        detectionRangeLOS = 0;
        detectionRangeNonLOS = 0;

        foreach (var a in artifacts)
        {
            if (a != null)
            {

                foreach (var t in a.GetDetectionThresholds())
                {
                    if (t.Key == ArtifactTemplateManager.DetectionTypes.OPTICAL)
                    {

                        detectionRangeLOS = Mathf.Max(detectionRangeLOS, a.GetRange(false));
                    }

                    else
                    {
                        detectionRangeNonLOS = Mathf.Max(detectionRangeNonLOS, a.GetRange(false));
                    }

                }


            }
        }

    }

    /// <summary>
    /// Adds, for each stealth profile entry of at least 1 that the observer also has a threshold of
    /// at least 1 for, threshold / 100 times profile / 100 times a skill factor, with each fraction
    /// clamped to 0..1. For deadnaut targets the factor is (100 - STEALTH) / 100 clamped to
    /// 0.1..0.9, and 1 for others. Example: threshold 50, profile 40 and stealth 30 give 0.5 * 0.4
    /// * 0.7 = 0.14.
    /// </summary>
    public static float GetDetectionRate(Dictionary<ArtifactTemplateManager.DetectionTypes, int> observerThresholds, AgentGameEntity target)
    {
        var t = 0f;
        var profile = target.GetStealthProfile();
        if (observerThresholds == null || profile == null) return t;

        float skillFactor = 1f;
        if (target is DeadnautAgentGameEntity)
        {
            skillFactor = Mathf.Clamp((100f - target.GetGameModel<AgentGameModel>().SkillBonuses.First(s => s.Key.label == Skills.STEALTH).Value) / 100f, 0.1f, 0.9f);
        }

        foreach (var e in profile)
        {
            if (e.Value >= 1)
            {
                var profileScore = Mathf.Clamp(e.Value / 100f, 0f, 1f);
                int thresholdScore;
                if (observerThresholds.TryGetValue(e.Key, out thresholdScore) && thresholdScore >= 1)
                {
                    var thresholdScoreF = Mathf.Clamp(thresholdScore / 100f, 0f, 1f);
                    t += Mathf.Max(0f, thresholdScoreF * profileScore * skillFactor);
                }
            }
        }
        return t;
    }
    #endregion

    #endregion

    #region Loadout

    /// <summary>
    /// Delegates to the model; the entity's caches are not flushed here.
    /// </summary>
    public void ResetAgent()
    {
        var deadnautModel = GetGameModel<AgentGameModel>();
        deadnautModel.ResetAgent();
    }

    /// <summary>
    /// Empties every equipment-derived cache so the next getter rebuilds from current equipment,
    /// field and stims. Dictionaries are cleared in place and crit caches set to null, while
    /// detection ranges go back to -1 and refreshMelee is set. The stability cache is not touched;
    /// it is refreshed by the coroutine.
    /// </summary>
    public void FlushBonusCache()
    {
        actionBonuses.Clear();
        activeItemsForAction.Clear();
        passiveItemsForAction.Clear();
        ratesOfFireForAttackingWeapon.Clear();
        damagePenetrations.Clear();
        damageEffects.Clear();
        penetrationDefense.Clear();
        resistances.Clear();
        refreshMelee = true;
        meleeDamagePenetrations.Clear();
        meleeDamageEffects.Clear();

        critChance = null;
        meleeCritChance = null;
        critResists = null;

        detectionThreshold.Clear();

        detectionThresholdLOS.Clear();
        detectionThresholdNonLOS.Clear();

        stealthProfile.Clear();
        stealthProfileLOS.Clear();
        stealthProfileNonLOS.Clear();
        detectionRangeLOS = -1;
        detectionRangeNonLOS = -1;

        combatAIDimensions.Clear();
    }

    /// <summary>
    /// The flush comes first, so nothing cached from the old loadout survives the model change.
    /// </summary>
    public bool EquipItem(ArtifactTemplateManager.EquipTypes equipType, ArtifactGameModel item)
    {
        FlushBonusCache();
        var equipped = this.GetGameModel<AgentGameModel>().EquipItem(equipType, item, true);
        // Power is recalculated after the model changes, so the new item is counted.
        RefreshPowerState();
        return equipped;
    }

    /// <summary>
    /// Same as the two-argument EquipItem, but forwards a position to the model's overload.
    /// </summary>
    public bool EquipItem(ArtifactTemplateManager.EquipTypes equipType, ArtifactGameModel item, int position)
    {
        FlushBonusCache();
        var equipped = GetGameModel<AgentGameModel>().EquipItem(equipType, item, position, true);
        RefreshPowerState();
        return equipped;
    }

    /// <summary>
    /// Flushes, unequips on the model, then recalculates power so the removed item stops counting.
    /// </summary>
    public bool UnEquipItem(ArtifactGameModel item)
    {
        FlushBonusCache();
        var unequipped = this.GetGameModel<AgentGameModel>().UnEquipItem(item);
        RefreshPowerState();
        return unequipped;
    }
    #endregion

    #region Relationships

    /// <summary>
    /// Sets the score on this agent's model toward the other agent's model, passing true as the
    /// model's extra flag.
    /// </summary>
    public void SetRelationship(AgentGameEntity otherAgent, int score)
    {
        var deadnautModel = GetGameModel<AgentGameModel>();

        deadnautModel.SetRelationship(otherAgent.GetGameModel<AgentGameModel>(), score, true);
    }

    /// <summary>
    /// Adjusts the existing score by a delta through the model, with the same extra flag as
    /// SetRelationship.
    /// </summary>
    public void AdjustRelationship(AgentGameEntity otherAgent, int adjustment)
    {
        var deadnautModel = GetGameModel<AgentGameModel>();

        deadnautModel.AdjustRelationship(otherAgent.GetGameModel<AgentGameModel>(), adjustment, true);
    }

    /// <summary>
    /// Uses the primary, or the sidearm only when the primary slot is empty. The pair is stored
    /// only when the bonus is positive; otherwise null is stored, or (null, 0) when both slots are
    /// empty. Either way a stored entry counts as cached, and callers always receive a non-null
    /// tuple.
    /// </summary>
    private Tuple<ArtifactGameModel, int> ActiveItemAndBonusForAction(ActionManager.ACTIONS action)
    {
        Tuple<ArtifactGameModel, int> result;
        if (!activeItemsForAction.TryGetValue(action, out result))
        {
            var model = GetGameModel<AgentGameModel>();
            var artifact = model.EquippedItems[ArtifactTemplateManager.EquipTypes.PRIMARY];

            if (artifact == null)
            {
                artifact = model.EquippedItems[ArtifactTemplateManager.EquipTypes.SIDE_ARM];
            }

            if (artifact != null)
            {
                int activeBonus = artifact.GetActionBonus(action);
                if (activeBonus > 0)
                {
                    result = Tuple.New(artifact, activeBonus);
                }
            }
            else
            {
                result = Tuple.New<ArtifactGameModel, int>(null, 0);
            }
            if (!activeItemsForAction.ContainsKey(action))
            {
                activeItemsForAction.Add(action, null);
            }
            activeItemsForAction[action] = result;
        }

        if (result == null)
        {
            result = new Tuple<ArtifactGameModel, int>(null, 0);
        }

        return result;
    }

    /// <summary>
    /// Same caching and null rules as the active version, but reads only the PASSIVE slot.
    /// </summary>
    private Tuple<ArtifactGameModel, int> PassiveItemAndBonusUsedForAction(ActionManager.ACTIONS action)
    {
        Tuple<ArtifactGameModel, int> result;
        if (!passiveItemsForAction.TryGetValue(action, out result))
        {
            var model = GetGameModel<AgentGameModel>();
            var artifact = model.EquippedItems[ArtifactTemplateManager.EquipTypes.PASSIVE];
            if (artifact != null)
            {
                int passiveBonus = artifact.GetActionBonus(action);
                if (passiveBonus > 0)
                {
                    result = Tuple.New(artifact, passiveBonus);
                }
            }
            else
            {
                result = Tuple.New<ArtifactGameModel, int>(null, 0);
            }
            if (!passiveItemsForAction.ContainsKey(action))
            {
                passiveItemsForAction.Add(action, null);
            }
            passiveItemsForAction[action] = result;
        }

        if (result == null)
        {
            result = new Tuple<ArtifactGameModel, int>(null, 0);
        }

        return result;
    }

    /// <summary>
    /// Draw is summed from the primary's passive and active use and the passive item's passive use,
    /// and generation from the passive item and suit. Example: primary 10 passive and 30 active
    /// plus passive item 40 gives PassivePower 45 after clamping and ActivePower 30. With
    /// withMaxPower the reserve is refilled immediately.
    /// </summary>
    public void RefreshPowerState(bool withMaxPower = false)
    {
        int passiveCost = 0;
        int activeCost = 0;
        int generation = 0;
        ArtifactGameModel weapon;
        if (GetGameModel<AgentGameModel>().EquippedItems.TryGetValue(ArtifactTemplateManager.EquipTypes.PRIMARY, out weapon) && weapon != null)
        {
            passiveCost += weapon.GetPowerUsePassive();
            activeCost += weapon.GetPowerUseActive();
        }
        ArtifactGameModel passive;
        if (GetGameModel<AgentGameModel>().EquippedItems.TryGetValue(ArtifactTemplateManager.EquipTypes.PASSIVE, out passive) && passive != null)
        {
            passiveCost += passive.GetPowerUsePassive();
            generation += passive.GetPowerGeneration();
        }
        ArtifactGameModel suit;
        if (GetGameModel<AgentGameModel>().EquippedItems.TryGetValue(ArtifactTemplateManager.EquipTypes.SUIT, out suit) && suit != null)
        {
            generation += suit.GetPowerGeneration();
        }

        PassivePower = Mathf.Clamp(passiveCost, 0, 45);
        RechargeRate = generation;
        ActivePower = Mathf.Clamp(activeCost, 0, 50);

        if (withMaxPower)
        {
            RechargePowerIncrement(0f, 1f, true);
        }
    }

    /// <summary>
    /// toMax sets the reserve to 100 - PassivePower; otherwise (rate + boost) * delta is added and
    /// capped at that level. Example: rate 5 and delta 2 add 10. There is no lower bound, so a
    /// negative boost can drain the reserve.
    /// </summary>
    public void RechargePowerIncrement(float boost, float delta, bool toMax = false)
    {
        if (toMax)
        {
            CurrentReserve = 100f - PassivePower;
        }
        else
        {
            CurrentReserve += (RechargeRate + boost) * delta;

            if (CurrentReserve + PassivePower > 100f)
            {
                CurrentReserve = 100f - PassivePower;
            }
        }
    }

    /// <summary>
    /// All-or-nothing: when the reserve is below ActivePower nothing is spent and false is
    /// returned.
    /// </summary>
    public bool TryAndUseActivePower()
    {
        if (CurrentReserve >= ActivePower)
        {
            CurrentReserve -= ActivePower;
            return true;
        }

        return false;
    }

    /// <summary>
    /// With checkOnly the reserve is tested but never reduced, so callers can query affordability
    /// before committing.
    /// </summary>
    public bool UsePower(float power, bool checkOnly)
    {
        if (CurrentReserve >= power)
        {
            if (!checkOnly)
            {
                CurrentReserve -= power;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// checkOnly defaults to true, so a call with only the item never spends power.
    /// </summary>
    public bool UsePowerForItem(ArtifactGameModel item, bool checkOnly = true)
    {
        int power = item.GetPowerUseActive();
        if (CurrentReserve >= power)
        {
            if (!checkOnly)
            {
                CurrentReserve -= power;
            }

            return true;
        }

        return false;
    }

    #endregion

    /// <summary>
    /// Returns all other agents and their relationship scores with this agent
    /// </summary>
    public Dictionary<AgentGameEntity, int> GetRelationships()
    {
        // Skips dead agents and models with no live entity, then keys the result by entity;
        // ModelToEntity runs twice for each kept entry.
        return GetGameModel<AgentGameModel>()
            .Relationships
            .Where(relScore => !relScore.Key.IsDead && EntityManager.ModelToEntity<AgentGameEntity>(relScore.Key) != null)
            .ToDictionary(kvp => EntityManager.ModelToEntity<AgentGameEntity>(kvp.Key), kvp => kvp.Value);
    }

    #region Attacks

    /// <summary>
    /// Uses melee penetrations when forceMelee is set, otherwise the default or forced-sidearm set.
    /// On a d6 roll of 6, if the formation bonus applies within the last 1000 ms, the ratio
    /// doubles; the roll is checked first, so the log search runs only on a 6.
    /// </summary>
    public float GetPenetrationVersusArmourRatio(AgentGameEntity defender)
    {
        float result = 0f;

        if (forceMelee)
        {
            result = GetPenetrationVersusArmourRatio(GetDamagePenetrationsForMeleeAttack(), defender);
        }
        else
        {
            // HasBlastWeapon decides whether the sidearm penetrations replace the default ones.
            bool sidearm = HasBlastWeapon();
            result = GetPenetrationVersusArmourRatio(GetDamagePenetrationsForAttack(sidearm), defender);
        }

        if (Dice.RollD6() == 6 && ApplyFormationAttackBonus(defender, 1000f))
        {
            result *= 2f;
        }

        return result;
    }

    /// <summary>
    /// Same weapon selection as the agent overload, with no formation bonus, for use against
    /// artifacts.
    /// </summary>
    public float GetPenetrationVersusArmourRatio(GameEntity artifact)
    {
        if (forceMelee)
        {
            return GetPenetrationVersusArmourRatio(GetDamagePenetrationsForMeleeAttack(), artifact);
        }
        else
        {
            bool sidearm = HasBlastWeapon();
            return GetPenetrationVersusArmourRatio(GetDamagePenetrationsForAttack(sidearm), artifact);
        }
    }

    /// <summary>
    /// Multiplies every value from MergeAndRatio against the defender's penetration resistances,
    /// starting at 1, so an empty merge gives 1. Null arguments throw immediately.
    /// </summary>
    public static float GetPenetrationVersusArmourRatio(Dictionary<ArtifactTemplateManager.DamageMethods, int> penetrations, AgentGameEntity defender)
    {
        if (penetrations == null)
        {
            throw new Exception("Penetrations null");
        }
        if (defender == null)
        {
            throw new Exception("Defender is null");
        }
       return  penetrations
                    .MergeAndRatio(defender.GetPenetrationResistances())
                    .Values
                    .Aggregate(1.0f, (x, y) => x * y);
    }

    /// <summary>
    /// Same product, but against the defensive method bonuses of the entity's ArtifactGameModel.
    /// </summary>
    public static float GetPenetrationVersusArmourRatio(Dictionary<ArtifactTemplateManager.DamageMethods, int> penetrations, GameEntity artifact)
    {
        return penetrations
                      .MergeAndRatio(artifact.GetGameModel<ArtifactGameModel>().GetDefensiveDamageMethodBonuses())
                      .Values
                      .Aggregate(1.0f, (x, y) => x * y);
    }

    /// <summary>
    /// Selects melee or default/sidearm effects the same way as the penetration ratio, then
    /// compares them with the defender's resistances.
    /// </summary>
    public float GetEffectVersusResistance(AgentGameEntity defender)
    {
        if (forceMelee)
        {
            return GetEffectVersusResistance(GetDamageEffectsForMeleeAttack(), defender);
        }
        else
        {
            bool sidearm = HasBlastWeapon();
            return GetEffectVersusResistance(GetDamageEffectsForAttack(sidearm), defender);
        }
    }

    public float GetEffectVersusResistance(GameEntity artifact)
    {
        if (forceMelee)
        {
            return GetEffectVersusResistance(GetDamageEffectsForMeleeAttack(), artifact);
        }
        else
        {
            bool sidearm = HasBlastWeapon();
            return GetEffectVersusResistance(GetDamageEffectsForAttack(sidearm), artifact);
        }
    }

    /// <summary>
    /// Only positive entries of the MergeAndDiff result are summed, so an effect the defender
    /// out-resists adds nothing rather than subtracting.
    /// </summary>
    public static float GetEffectVersusResistance(Dictionary<ArtifactTemplateManager.DamageEffects, int> effects, AgentGameEntity defender)
    {
        return effects.MergeAndDiff(defender.GetDamageResistances(), false)
                .Values
                .Where(score => score > 0)
                .Sum();
    }

    /// <summary>
    /// Same positive-only sum, using the artifact's defensive effect bonuses as resistances.
    /// </summary>
    public static float GetEffectVersusResistance(Dictionary<ArtifactTemplateManager.DamageEffects, int> effects, GameEntity artifact)
    {
        return effects.MergeAndDiff(artifact.GetGameModel<ArtifactGameModel>().GetDefensiveDamageEffectBonuses(), false)
            .Values
            .Where(score => score > 0)
            .Sum();
    }

    /// <summary>
    /// Penetration ratio times net effect times, for enemy defenders, their life-support modifier,
    /// floored at min. Example: ratio 0.5 and effect 6 give 3; ratio 0.1 and effect 5 give 0.5,
    /// raised to 1.
    /// </summary>
    public float GetDamageDealtModifiedByPenetration(AgentGameEntity defender, float min = 1f)
    {
        var enemyModifier = 1f;
        if (defender is EnemyAgentGameEntity)
        {
            enemyModifier = (defender as EnemyAgentGameEntity).GetDamageModifierFromLifeSupport();
        }

        return Mathf.Max(min, GetPenetrationVersusArmourRatio(defender) * GetEffectVersusResistance(defender) * enemyModifier);
    }

    /// <summary>
    /// Same formula against an artifact, with no enemy modifier.
    /// </summary>
    public float GetDamageDealtModifiedByPenetrationOnArtifact(GameEntity sentinel, float min = 1f)
    {
        return Mathf.Max(min, GetPenetrationVersusArmourRatio(sentinel) * GetEffectVersusResistance(sentinel));
    }

    /// <summary>
    /// Static convenience form with the minimum fixed at 1.
    /// </summary>
    public static float GetDamageDealtModifiedByPenetrationForAgentOnAgent(AgentGameEntity attacker, AgentGameEntity target)
    {
        return attacker.GetDamageDealtModifiedByPenetration(target, 1f);
    }

    /// <summary>
    /// Static convenience form for artifacts, with the minimum fixed at 1.
    /// </summary>
    public static float GetDamageDealtModifiedByPenetrationForAgentOnArtifact(AgentGameEntity attacker, GameEntity target)
    {
        return attacker.GetDamageDealtModifiedByPenetrationOnArtifact(target, 1f);
    }

    /// <summary>
    /// Takes explicit attacker dictionaries instead of reading this agent's equipment; there is no
    /// enemy life-support modifier.
    /// </summary>
    public static float GetDamageDealtModifiedByPenetration(Dictionary<ArtifactTemplateManager.DamageMethods, int> attackerPenetrations, Dictionary<ArtifactTemplateManager.DamageEffects, int> attackerEffects, AgentGameEntity defender, float min = 1f)
    {
        return Mathf.Max(min, GetPenetrationVersusArmourRatio(attackerPenetrations, defender) * GetEffectVersusResistance(attackerEffects, defender));
    }

    /// <summary>
    /// Artifact counterpart of the explicit-dictionary overload.
    /// </summary>
    public static float GetDamageDealtModifiedByPenetrationOnArtifact(Dictionary<ArtifactTemplateManager.DamageMethods, int> attackerPenetrations, Dictionary<ArtifactTemplateManager.DamageEffects, int> attackerEffects, GameEntity sentinel, float min = 1f)
    {
        return Mathf.Max(min, GetPenetrationVersusArmourRatio(attackerPenetrations, sentinel) * GetEffectVersusResistance(attackerEffects, sentinel));
    }

    /// <summary>
    /// Does not flush; melee and ranged values have separate caches, so switching just changes
    /// which ones are read.
    /// </summary>
    public void ForceMelee(bool on)
    {
        forceMelee = on;
    }

    /// <summary>
    /// Each damage method or effect value adds value * 0.05 to every critical type that its
    /// template lists in criticalChance. Each total is then multiplied by 0.1 * CritModifier, by (1
    /// + stability) and by (1 + COMBAT / 100 clamped to 0.01..0.99), or by 1 without that skill.
    /// Example: BALLISTIC 4 listing KNOCKBACK gives 0.2, then 0.02, 0.03 at stability 0.5, and
    /// 0.036 at COMBAT 20. An unknown key makes the template indexer throw.
    /// </summary>
    public static Dictionary<ArtifactTemplateManager.DamageCriticals, float> GetCritChance(AgentGameEntity attacker, Dictionary<ArtifactTemplateManager.DamageMethods, int> damageMethods, Dictionary<ArtifactTemplateManager.DamageEffects, int> damageEffects)
    {
        Dictionary<ArtifactTemplateManager.DamageCriticals, float> crit = new Dictionary<ArtifactTemplateManager.DamageCriticals, float>();

        var agentDeadnaut = attacker.GetGameModel<AgentGameModel>();

        float baseCrit = 0.1f * agentDeadnaut.CritModifier;
        float skillMod = agentDeadnaut.SkillBonuses.FirstOrDefault(s => s.Key.label == Skills.COMBAT).Key == null ? 0f : Mathf.Clamp(agentDeadnaut.SkillBonuses.FirstOrDefault(s => s.Key.label == Skills.COMBAT).Value / 100f, 0.01f, 0.99f);
        var dm = Singleton<RootTemplateManager>.Instance.artifacts.damageMethods;
        var de = Singleton<RootTemplateManager>.Instance.artifacts.damageEffects;

        foreach (var p in damageMethods)
        {
            foreach (var c in dm[p.Key].criticalChance)
            {
                if (!crit.ContainsKey(c.Key.label))
                {
                    crit.Add(c.Key.label, 0f);
                }

                crit[c.Key.label] += p.Value * 0.05f;
            }
        }

        foreach (var p in damageEffects)
        {
            foreach (var c in de[p.Key].criticalChance)
            {
                if (!crit.ContainsKey(c.Key.label))
                {
                    crit.Add(c.Key.label, 0f);
                }

                crit[c.Key.label] += p.Value * 0.05f;
            }
        }

        foreach (var c in crit.Keys.ToList())
        {
            crit[c] = crit[c] * baseCrit * (1f + attacker.GetStability()) * (1f + (skillMod));
        }

        return crit;
    }

    /// <summary>
    /// Instance form of the crit formula using this agent's own penetrations and effects, cached in
    /// critChance or meleeCritChance depending on forceMelee.
    /// </summary>
    public Dictionary<ArtifactTemplateManager.DamageCriticals, float> GetCritChance(bool sidearm = false)
    {
        Dictionary<ArtifactTemplateManager.DamageCriticals, float> crit;
        if (forceMelee)
        {
            crit = meleeCritChance;
        }
        else
        {
            crit = critChance;
        }

        if (crit != null)
        {
            return crit;
        }

        crit = new Dictionary<ArtifactTemplateManager.DamageCriticals, float>();
        var agentDeadnaut = GetGameModel<AgentGameModel>();

        float baseCrit = 0.1f * agentDeadnaut.CritModifier;
        float skillMod = agentDeadnaut.SkillBonuses.FirstOrDefault(s => s.Key.label == Skills.COMBAT).Key == null ? 0f : Mathf.Clamp(agentDeadnaut.SkillBonuses.FirstOrDefault(s => s.Key.label == Skills.COMBAT).Value / 100f, 0.01f, 0.99f);
        var dm = Singleton<RootTemplateManager>.Instance.artifacts.damageMethods;
        var de = Singleton<RootTemplateManager>.Instance.artifacts.damageEffects;

        // The default penetrations are read before the melee check, so the default cache is filled
        // even when the melee set replaces them.
        Dictionary<ArtifactTemplateManager.DamageMethods, int> penetrations = GetDamagePenetrationsForAttack(sidearm);

        if (forceMelee)
        {
            penetrations = GetDamagePenetrationsForMeleeAttack();
        }

        foreach (var p in penetrations)
        {
            foreach (var c in dm[p.Key].criticalChance)
            {
                if (!crit.ContainsKey(c.Key.label))
                {
                    crit.Add(c.Key.label, 0f);
                }

                crit[c.Key.label] += p.Value * 0.05f;
            }
        }

        Dictionary<ArtifactTemplateManager.DamageEffects, int> physical = GetDamageEffectsForAttack(sidearm);
        if (forceMelee)
        {
            physical = GetDamageEffectsForMeleeAttack();
        }

        foreach (var p in physical)
        {
            foreach (var c in de[p.Key].criticalChance)
            {
                if (!crit.ContainsKey(c.Key.label))
                {
                    crit.Add(c.Key.label, 0f);
                }

                crit[c.Key.label] += p.Value * 0.05f;
            }
        }

        foreach (var c in crit.Keys.ToList())
        {
            crit[c] = crit[c] * baseCrit * (1f + GetStability()) * (1f + (skillMod));
        }

        if (forceMelee)
        {
            meleeCritChance = crit;
        }
        else
        {
            critChance = crit;
        }

        return crit;
    }

    /// <summary>
    /// Converts this agent's penetration resistances and damage resistances to per-critical values
    /// at 0.05 per point, clamps each to 0..1 and multiplies by 0.25, so no resist exceeds 0.25.
    /// Example: guard 10 in a method listing STUN gives 0.5, then 0.125. Negative field values on
    /// enemies can lower the sum, but the clamp keeps it at 0 or more.
    /// </summary>
    public Dictionary<ArtifactTemplateManager.DamageCriticals, float> GetCritResist()
    {
        if (critResists != null) return critResists;

        critResists = new Dictionary<ArtifactTemplateManager.DamageCriticals, float>();

        var baseResist = 0.25f;

        var skillBonus = GetGameModel<AgentGameModel>().SkillBonuses.FirstOrDefault(s => s.Key.label == Skills.COMBAT);
        if (skillBonus.Key != null)
        {
            var score = skillBonus.Value;
        }

        var dm = Singleton<RootTemplateManager>.Instance.artifacts.damageMethods;
        var de = Singleton<RootTemplateManager>.Instance.artifacts.damageEffects;

        var defenses = GetPenetrationResistances();

        foreach (var p in defenses)
        {
            foreach (var c in dm[p.Key].criticalChance)
            {
                if (!critResists.ContainsKey(c.Key.label))
                {
                    critResists.Add(c.Key.label, 0f);
                }

                critResists[c.Key.label] += p.Value * 0.05f;
            }
        }

        var resistances = GetDamageResistances();

        foreach (var p in resistances)
        {
            foreach (var c in de[p.Key].criticalChance)
            {
                if (!critResists.ContainsKey(c.Key.label))
                {
                    critResists.Add(c.Key.label, 0f);
                }

                critResists[c.Key.label] += p.Value * 0.05f;
            }
        }

        foreach (var c in critResists.Keys.ToList())
        {
            critResists[c] = Mathf.Clamp(critResists[c], 0f, 1f) * baseResist;
        }

        return critResists;
    }

    /// <summary>
    /// Example: chance 0.036 against resist 0.125 gives 0.0315; results are held between 0.01 and
    /// 0.25.
    /// </summary>
    public static float GetCritChanceVersusResist(float chance, float resist, float min = 0.01f, float max = 0.25f)
    {
        return Mathf.Clamp(chance * (1f - resist), min, max);
    }

    #endregion

    #region Chaining Mechanics

    // Not serialized
    private float agentHitBounds = -1f;
    /// <summary>
    /// The agent whose field currently protects this one; it changes resistances and the MOVE
    /// penalty, and is cleared once that agent dies.
    /// </summary>
    private AgentGameEntity fieldThrownBy = null;

    /// <summary>
    /// Null or the same thrower is ignored, so caches are flushed only when the field source
    /// actually changes.
    /// </summary>
    public void ReceiveField(AgentGameEntity thrower)
    {
        if (thrower != null && fieldThrownBy != thrower)
        {
            fieldThrownBy = thrower;

            FlushBonusCache();
        }
    }

    /// <summary>
    /// Flushes only when a field was present, which keeps repeated removals cheap.
    /// </summary>
    public void RemoveField()
    {
        if (fieldThrownBy != null)
        {
            fieldThrownBy = null;
            FlushBonusCache();
        }
    }

    /// <summary>
    /// True for an incoming field or for this agent's own shield or field item.
    /// </summary>
    public bool IsFieldedOrShielded()
    {
        if (fieldThrownBy != null || GetEquippedShield() != null || GetEquippedField() != null)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Only deadnauts in formation qualify; the encounter log must hold a damaging hit on the same
    /// enemy by a different attacker within the given milliseconds.
    /// </summary>
    public bool ApplyFormationAttackBonus(AgentGameEntity enemy, float withinMillisecondsAgo)
    {
        if (this is DeadnautAgentGameEntity)
        {
            var dnEntity = this as DeadnautAgentGameEntity;

            if (!dnEntity.InFormation())
            {
                return false;
            }

            return Combat.Encounter.Log.Records.Any(r =>
                r.AttackerAsAgent != dnEntity
                && r.Damage > 0
                && r.TargetAsAgent == enemy
                && r.GetTimeSpanSinceStart().TotalMilliseconds < withinMillisecondsAgo);
        }

        return false;
    }

    #endregion

    // Not serialized
    private Dictionary<ArtifactGameModel, Combat.Attack> weapons = new Dictionary<ArtifactGameModel, Combat.Attack>();

    /// <summary>
    /// One countdown per equip slot, indexed by the slot enum value, so every slot value used by
    /// weapons must stay below 8. OnGameTick counts these down, and CreateAttackForAgent's delay
    /// getter restarts them.
    /// </summary>
    private float[] weaponDelays = new float[8];

    #region Logic

    protected override void OnGameLogicTick()
    {

    }

    #endregion

    #region Alertness

    /// <summary>
    /// Cleared on every OnStart, so a restarted agent reports no last known position until
    /// SetLastKnownPosition runs.
    /// </summary>
    private bool lastKnownPositionSet = false;
    private Vector3 lastKnownPosition = Vector3.zero;

    /// <summary>
    /// Returns false with Vector3.zero when no position has been set.
    /// </summary>
    public bool GetLastKnownPosition(out Vector3 position)
    {
        if (lastKnownPositionSet)
        {
            position = lastKnownPosition;
            return true;
        }
        else
        {
            position = Vector3.zero;
            return false;
        }
    }

    public void SetLastKnownPosition(Vector3 position)
    {
        lastKnownPositionSet = true;
        lastKnownPosition = position;
    }
    #endregion

    #region Health


    /// <summary>
    /// Field initialisers use 50, but OnStart overwrites both current and maximum health with 75.
    /// </summary>
    protected const float startingHealth = 50f;
    protected float currentHealth = startingHealth;
    protected float maximumHealth = startingHealth;

    /// <summary>
    /// maximumHealth is 50 or 75 from the code here, so the division has a non-zero divisor.
    /// </summary>
    public float HealthAsPercentage { get { return currentHealth / maximumHealth; } }
    public float Health { get { return currentHealth; } }
    public float MaximumHealth { get { return maximumHealth; } }

    /// <summary>
    /// Zero or less counts as dead; the health setters clamp at 0.
    /// </summary>
    public bool IsDead { get { return currentHealth <= 0.0f; } }

    /// <summary>
    /// Clamps at zero and calls OnAgentDeath whenever the result is zero, including when the agent
    /// was already dead.
    /// </summary>
    public void SetHealth(float health)
    {
        currentHealth = Mathf.Max(0.0f, health);
        if (currentHealth == 0.0f)
        {
            OnAgentDeath();
        }
    }

    /// <summary>
    /// On survival, an active drag is dropped with probability equal to the damage fraction of
    /// maximum health, and a move-speed debuff replaces any existing one. Example: 15 damage of 75
    /// maximum gives a 20% chance to drop the drag.
    /// </summary>
    protected void DoAgentTakeDamage(float damage)
    {
        currentHealth = Mathf.Max(0.0f, currentHealth - damage);
        if (currentHealth == 0.0f)
        {
            OnAgentDeath();
        }
        else
        {
            if (Activities.GetPerformingActivity<DragTargetActivity>() != null)
            {
                float damagePercent = Mathf.Clamp01(damage / maximumHealth);
                if (UnityEngine.Random.Range(0f, 1f) <= damagePercent)
                {
                    activities.RemoveAllActivitiesOfType<DragTargetActivity>();
                }
            }

            // Apply debuff
            var debuff = new MoveSpeedDebuffActivity(0.35f, 0.55f);
            Activities.Add(debuff, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);
        }
    }

    /// <summary>
    /// Empty hook for subclasses; Kill and both health setters call it when health reaches zero.
    /// </summary>
    protected virtual void OnAgentDeath()
    {

    }

    #endregion

    #region Activity Information

    /// <summary>
    /// Point.Empty when no location is current or this object has been destroyed, which the Unity
    /// bool conversion on this detects.
    /// </summary>
    public Point ModelPosition
    {
        get
        {
            if (LocationGameEntity.CurrentLocation != null && this)
            {
                bool ignore;
                return LocationGameEntity.CurrentLocation.WorldToModelPosition(this.transform.position, out ignore, true);
            }

            return Point.Empty;
        }
    }

    /// <summary>
    /// Null outside a location or when the identifier is not in the location's partition table,
    /// including the -1 case.
    /// </summary>
    public PartitionGameEntity OccupiedPartition
    {
        get
        {
            if (LocationGameEntity.CurrentLocation != null && this)
            {
                PartitionGameEntity g = null;
                if (LocationGameEntity.CurrentLocation.Partitions.TryGetValue(OccupiedPartitionIdentifier, out g))
                {
                    return g;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// The last partition this agent was found in, returned while it stands on a tile belonging to
    /// no partition.
    /// </summary>
    private int previousPartitionID = -1;

    /// <summary>
    /// Stays -1 until the agent has been in some partition, and whenever no location is current;
    /// the stability methods treat -1 as neutral.
    /// </summary>
    public int OccupiedPartitionIdentifier
    {
        get
        {
            if (LocationGameEntity.CurrentLocation != null && this)
            {
                var partition = LocationGameEntity.CurrentLocation.GetPartitionForModelPoint(ModelPosition);

                if (partition == null)
                {
                    return previousPartitionID;
                }

                previousPartitionID = partition.PartitionIdentifier;

                return partition.PartitionIdentifier;
            }

            return -1;
        }
    }

    /// <summary>
    /// Written at the end of each OnGameTick, so during OnAgentGameTick it still holds the previous
    /// tick's position.
    /// </summary>
    private Vector3 previousPosition;
    public Vector3 PreviousPosition
    {
        get { return previousPosition; }
    }

    /// <summary>
    /// Created on first OnStart and reused afterwards; it is null before then, which IsMoving and
    /// GetCurrentCombatTarget check.
    /// </summary>
    private ActivityList<AgentGameEntity> activities = null;

    public ActivityList<AgentGameEntity> Activities
    {
        get { return activities; }
    }

    /// <summary>
    /// One-shot callbacks keyed by their condition delegate; adding the same delegate twice throws.
    /// </summary>
    private Dictionary<Func<Activity<AgentGameEntity>, bool>, System.Action> onActivityEndActions = new Dictionary<Func<Activity<AgentGameEntity>, bool>, System.Action>(16);

    /// <summary>
    /// Sealed so every agent starts in the same order: reset the last known position, create or
    /// clear the activity list, set health to 75, start the model update coroutine, then run the
    /// subclass hook. The end-of-activity handler is subscribed only when the list is first
    /// created, so restarts do not subscribe it twice.
    /// </summary>
    protected sealed override void OnStart()
    {
        lastKnownPositionSet = false;

        if (activities == null)
        {
            activities = new ActivityList<AgentGameEntity>(this, Singleton<TimeManager>.Instance, 3);
            activities.OnActivityEnd += Activities_OnActivityEnd;
        }
        else
        {
            Activities.Clear();
        }

        currentHealth = 75f;
        maximumHealth = currentHealth;

        this.StartEntityLifetimeCoroutine(UpdateAgentGameModel());

        OnAgentStart();
    }

    /// <summary>
    /// Registers an action that runs once, the first time an ending activity satisfies the
    /// condition.
    /// </summary>
    public void SetOnActivityEndAction(Func<Activity<AgentGameEntity>, bool> condition, System.Action action)
    {
        onActivityEndActions.Add(condition, action);
    }

    /// <summary>
    /// The entries are copied before looping, so matched callbacks can be removed during iteration;
    /// each match runs once and is then removed.
    /// </summary>
    private void Activities_OnActivityEnd(Activity<AgentGameEntity> activity)
    {
        if (onActivityEndActions.Count > 0)
        {
            foreach (var kvp in onActivityEndActions.ToArray())
            {
                if (kvp.Key(activity))
                {
                    kvp.Value();
                    onActivityEndActions.Remove(kvp.Key);
                }
            }
        }
    }

    /// <summary>
    /// Runs for the entity's lifetime, every 0.25 s: it pushes the grid position to the model,
    /// marks stability stale and invalidates the model's skill bonus cache.
    /// </summary>
    private IEnumerator UpdateAgentGameModel()
    {
        WaitForSeconds wfs = new WaitForSeconds(0.25f);

        while (true)
        {
            UpdateModelPosition(ModelPosition);

            this.isStabilityCacheStale = true;

            var model = GetGameModel<AgentGameModel>();
            if (model != null)
            {
                model.InvalidateSkillBonusCache();
            }

            yield return wfs;
        }
    }

    /// <summary>
    /// False until OnStart has created the activity list.
    /// </summary>
    public bool IsMoving
    {
        get
        {
            if (Activities == null)
            {
                return false;
            }

            return Activities.IsPerformingActivity<MoveActivity>(-1);
        }
    }

    /// <summary>
    /// Sealed tick order: update activities, count weapon delays down by TimeManager.DeltaTime with
    /// a floor of 0, run the subclass hook, and only then record the position.
    /// </summary>
    protected sealed override void OnGameTick()
    {
        if (activities != null)
        {
            activities.UpdateActivities();
        }

        for (int i = 0; i < weaponDelays.Length; i++)
        {
            weaponDelays[i] = Mathf.Max(0f, weaponDelays[i] - TimeManager.DeltaTime);
        }

        OnAgentGameTick();

        previousPosition = this.transform.position;
    }

    protected virtual void OnAgentStart()
    {

    }

    protected virtual void OnAgentGameTick()
    {

    }

    #endregion

    #region Movement

    /// <summary>
    /// Virtual, so subclasses can replace it; by default it is the MOVE action bonus, which already
    /// includes the field penalty, speed modifier and stability.
    /// </summary>
    public virtual float BaseMovementSpeed
    {
        get
        {
            return GetActionBonus(ActionManager.ACTIONS.MOVE);
        }
    }

    /// <summary>
    /// Converts the MOVE bonus into a speed; example: 60 gives 1.8.
    /// </summary>
    private const float movementSpeedModifier = 0.03f;

    /// <summary>
    /// Base speed times 0.03, halved when Cautious and times 1.5 when Fast, then times any dynamic
    /// modifier. Example: MOVE 60 gives 1.8, 0.9 when cautious and 2.7 when fast.
    /// </summary>
    public float MovementSpeed
    {
        get
        {
            var val = BaseMovementSpeed * movementSpeedModifier;
            switch (activityStance)
            {
                case AI.ActivityStances.Cautious: val *= 0.5f; break;
                case AI.ActivityStances.Fast: val *= 1.5f; break;
                default: break;
            }

            if (dynamicSpeedModifier != null)
            {
                val *= dynamicSpeedModifier.Invoke();
            }

            return val;
        }
    }

    /// <summary>
    /// Invoked on every MovementSpeed read; null means no extra scaling.
    /// </summary>
    private Func<float> dynamicSpeedModifier = null;

    public void SetDynamicSpeedModifier(Func<float> modifier)
    {
        this.dynamicSpeedModifier = modifier;
    }

    #endregion

    /// <summary>
    /// These display properties return "&lt;null&gt;" when no game model is attached, and the
    /// equipment ones return "Empty" when the slot is empty.
    /// </summary>
    public string FirstName
    {
        get
        {
            if (GameModel != null)
            {
                return this.GetGameModel<AgentGameModel>().FirstName;
            }

            return "<null>";
        }
    }

    public string Surname
    {
        get
        {
            if (GameModel != null)
            {
                return this.GetGameModel<AgentGameModel>().SecondName;
            }

            return "<null>";
        }
    }

    public string SuitType
    {
        get
        {
            if (GameModel != null)
            {
                var suitModel = this.GetGameModel<AgentGameModel>().EquippedItems[ArtifactTemplateManager.EquipTypes.SUIT];
                if (suitModel == null)
                {
                    return "Empty";
                }

                return suitModel.name;
            }

            return "<null>";
        }
    }

    public string Age
    {
        get
        {
            if (GameModel != null)
            {
                return this.GetGameModel<AgentGameModel>().age.ToString();
            }

            return "<null>";
        }
    }

    public string Gender
    {
        get
        {
            if (GameModel != null)
            {
                return this.GetGameModel<AgentGameModel>().gender.ToString();
            }

            return "<null>";
        }
    }

    /// <summary>
    /// Joins all VAWG values from the model into one display string.
    /// </summary>
    public string VAWG
    {
        get
        {
            if (GameModel != null)
            {
                return this.GetGameModel<AgentGameModel>().GetVAWGAll().Values.JoinAsString(" /", true);
            }

            return "<null>";
        }
    }

    public string PrimaryItemName
    {
        get
        {
            if (GameModel != null)
            {
                var itemModel = this.GetGameModel<AgentGameModel>().EquippedItems[ArtifactTemplateManager.EquipTypes.PRIMARY];
                if (itemModel == null)
                {
                    return "Empty";
                }

                return itemModel.name;
            }

            return "<null>";
        }
    }

    public string PassiveItemName
    {
        get
        {
            if (GameModel != null)
            {
                var itemModel = this.GetGameModel<AgentGameModel>().EquippedItems[ArtifactTemplateManager.EquipTypes.PASSIVE];
                if (itemModel == null)
                {
                    return "Empty";
                }

                return itemModel.name;
            }

            return "<null>";
        }
    }

    public string SideArmItemName
    {
        get
        {
            if (GameModel != null)
            {
                var itemModel = this.GetGameModel<AgentGameModel>().EquippedItems[ArtifactTemplateManager.EquipTypes.SIDE_ARM];
                if (itemModel == null)
                {
                    return "Empty";
                }

                return itemModel.name;
            }

            return "<null>";
        }
    }

    /// <summary>
    /// Filled from the model on first access and kept afterwards, so later name changes on the
    /// model are not shown.
    /// </summary>
    private string fullName = null;
    public string FullName
    {
        get
        {
            if (GameModel != null)
            {
                if (fullName == null)
                {
                    fullName = this.GetGameModel<AgentGameModel>().FullName;
                }

                return fullName;
            }

            return "<null>";
        }
    }

    /// <summary>
    /// Reverse lookup in the weapons cache; it returns null when the attack was not built by
    /// CreateAttackForAgent.
    /// </summary>
    public ArtifactGameModel GetWeaponForAttack(Combat.Attack attack)
    {
        return weapons.Where(x => x.Value == attack).FirstOrDefault().Key;
    }

    #region Combat

    /// <summary>
    /// Only set to true in this class, when CreateAttackForAgent picks a different weapon from the
    /// previous call.
    /// </summary>
    protected bool AttackHasChanged { get; set; }

    /// <summary>
    /// Builds an attack from an artifact alone, with no agent stats, caching or power use. Accuracy
    /// is a constant 1 and the delay provider returns 0. The first offensive method picks the
    /// attack type, and First throws if the artifact has none.
    /// </summary>
    public static Combat.Attack CreateAttackFromArtifact(ArtifactGameModel model)
    {
        ArtifactGameModel currentWeaponModel = model;

        if (currentWeaponModel == null)
        {
            return null;
        }

        var penetrations = currentWeaponModel.GetOffensiveDamageMethodBonuses();
        Combat.Attack attack;
        ArtifactTemplateManager.DamageMethods primaryMethod = penetrations.First().Key;
        var physical = currentWeaponModel.GetOffensiveDamageEffectBonuses();
        float range = 1.0f;
        // The flat attack figure is the sum of all penetration values, not only the primary
        // method's.
        int attackFlatRange = penetrations.Sum(x => x.Value);

        bool melee = false;

        // If equipment has the "scatter" damage method category we are doing multiple projectiles
        int projectiles = 1;
        // A scatter entry sets the projectile count, and the delay multiplier grows with it.
        var scatter = currentWeaponModel.GetScatter();
        if (scatter.Count > 0)
        {
            projectiles = scatter.First().Value;
        }

        Func<float> accuracyProvider = () => 1f;
        // Example: an artifact range of 5 gives a provided range of 2.0.
        Func<float> rangeProvider = () => 1.5f + currentWeaponModel.GetRange(true) * 0.1f;
        Func<float> delayProvider = () => { return 0f; };
        var delayModifier = 1f;

        if (primaryMethod == ArtifactTemplateManager.DamageMethods.BEAM)
        {
            var at = new Combat.BeamAttack();
            at.BeamLifetime = 0.075f;
            range = 2048f;
            attack = at;
        }
        else if (primaryMethod == ArtifactTemplateManager.DamageMethods.BALLISTIC)
        {
            attack = new Combat.BallisticAttack();

            (attack as Combat.BallisticAttack).IsSidearm = model.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.SIDE_ARM);
            range = 4.25f;
        }
        else if (primaryMethod == ArtifactTemplateManager.DamageMethods.MELEE)
        {
            attack = new Combat.MeleeAttack();
            range = 2048f;
            melee = true;
        }
        else if (primaryMethod == ArtifactTemplateManager.DamageMethods.BLAST)
        {
            attack = new Combat.BlastAttack();

            range = 0.5f;
            // Blast attacks get ten times the delay multiplier.
            delayModifier = 10f;
        }
        else
        {
            // Any method other than beam, ballistic, melee or blast cannot be turned into an
            // attack.
            throw new Exception("Attack method not supported:" + primaryMethod.ToString());
        }

        // Example: 5 projectiles on a blast weapon give a delay multiplier of 50.
        Func<float> delayMod = () => 1f * projectiles * delayModifier;
        attack.SetAttackName(currentWeaponModel.name);
        attack.SetAttackParameters(accuracyProvider, rangeProvider, range, delayMod, delayProvider, attackFlatRange, melee, projectiles);

        foreach (var p in physical)
        {
            attack.AddDamageProfile(p.Key, p.Value);
        }

        return attack;
    }

    /// <summary>
    /// The first key of the equipped weapon's penetrations decides it; with no weapon or no
    /// penetrations the answer is false.
    /// </summary>
    public bool HasBlastWeapon()
    {
        var weapon = GetEquippedWeapon();
        if (weapon != null)
        {
            var penetrations = weapon.GetOffensiveDamageMethodBonuses();
            if (penetrations != null && penetrations.Count > 0)
            {
                return penetrations.First().Key == ArtifactTemplateManager.DamageMethods.BLAST;
            }
        }

        return false;
    }

    /// <summary>
    /// Picks the best melee weapon, the sidearm or the default weapon, then builds its attack once
    /// and reuses it from the weapons cache. Accuracy, range and delay are closures, so later stat
    /// changes reach an attack that was built earlier. Returns null with no weapon.
    /// </summary>
    public Combat.Attack CreateAttackForAgent(bool sidearm = false, bool meleeOnly = false)
    {
        ArtifactGameModel currentWeaponModel;

        if (meleeOnly) currentWeaponModel = GetBestMeleeWeapon();
        else currentWeaponModel = sidearm ? GetEquippedSidearm() : GetEquippedWeapon();

        if (currentWeaponModel == null)
        {
            return null;
        }

        Combat.Attack result;
        if (!weapons.TryGetValue(currentWeaponModel, out result))
        {
            // The primary method comes from the merged penetrations (weapon plus passive ATTACK
            // item), so a passive item can affect the attack type chosen below.
            var penetrations = meleeOnly ? GetDamagePenetrationsForMeleeAttack() : GetDamagePenetrationsForAttack(sidearm);
            ArtifactTemplateManager.DamageMethods primaryMethod = penetrations.First().Key;
            var physical = meleeOnly ? GetDamageEffectsForMeleeAttack() : GetDamageEffectsForAttack(sidearm);
            float range = 1.0f;
            var attackFlatRange = penetrations.Sum(x => x.Value);

            bool melee = false;

            // If equipment has the "scatter" damage method category we are doing multiple projectiles
            int projectiles = 1;
            var scatter = currentWeaponModel.GetScatter();
            if (scatter.Count > 0)
            {
                projectiles = scatter.First().Value;
            }

            // The rate of fire for the primary method is the base delay, defaulting to 1, or 50
            // for blast.
            int baseDelay = 0;
            if (!GetRatesOfFireForAttackingWeapon(sidearm, meleeOnly).TryGetValue(primaryMethod, out baseDelay))
            {
                baseDelay = 1;
                if (primaryMethod == ArtifactTemplateManager.DamageMethods.BLAST)
                {
                    baseDelay = 50;
                }
            }

            Func<float> accuracyProvider = () => GetAccuracyForAttack() / 100f;

            // Example: base 4 with one projectile gives 1.0; a deadnaut with ATTACK 60 multiplies
            // by Lerp(1.5, 0.75, 0.6) = 1.05 and at stability 0.5 by 1.0; a slow of magnitude 0.5
            // makes it 1.575. Blast has a floor of 6.5 and everything a floor of 0.35.
            Func<float> delayProvider = () =>
            {
                // Increase delay if combat is low
                float delay = (baseDelay * 0.25f) * projectiles;

                if (this is DeadnautAgentGameEntity)
                {
                    float combatLevel = GetActionBonus(ActionManager.ACTIONS.ATTACK) / 100f;

                    delay *= Mathf.Lerp(1.5f, 0.75f, combatLevel);
                    delay *= Mathf.Lerp(1.25f, 0.75f, GetStability());
                }

                if (primaryMethod == ArtifactTemplateManager.DamageMethods.BLAST)
                {
                    delay = Mathf.Max(6.5f, delay);
                }

                if (!MonoBehaviourBase.IsNullOrDestroyed(this) && Activities != null)
                {          
                    var slow = Activities.GetPerformingActivity<CriticalEffectSlowActivity>();
                    if (slow != null)
                    {
                        delay *= Mathf.Lerp(1f, 2f, slow.Magnitude);
                    }
                }
                
                return Mathf.Max(0.35f, delay);
            };

            // Range follows the current visual range, which changes with DETECT and partition
            // lighting.
            Func<float> rangeProvider = () => GetVisualRange() + 0.25f;

            // Reads the countdown for the weapon's first equip slot. When it has reached 0 it
            // starts a new countdown from delayProvider but still returns 0 for this call, so 0
            // means ready to fire.
            Func<float> delayGetter = () =>
            {
                var slot = currentWeaponModel.EquippableTypes.First();
                float delay = weaponDelays[(int)slot];
                if (delay == 0f)
                {
                    weaponDelays[(int)slot] = delayProvider();
                }

                return delay;
            };

            // The beam, ballistic, melee and blast branches set the attack type and its base
            // range, matching CreateAttackFromArtifact.
            if (primaryMethod == ArtifactTemplateManager.DamageMethods.BEAM)
            {
                var beam = new Combat.BeamAttack();
                beam.BeamLifetime = 0.075f;
                range = 2048f;
                result = beam;
            }
            else if (primaryMethod == ArtifactTemplateManager.DamageMethods.BALLISTIC)
            {
                result = new Combat.BallisticAttack();
                (result as Combat.BallisticAttack).IsSidearm = currentWeaponModel.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.SIDE_ARM);

                range = 4.25f;
            }
            else if (primaryMethod == ArtifactTemplateManager.DamageMethods.MELEE)
            {
                result = new Combat.MeleeAttack();
                range = 2048f;
                melee = true;
            }
            else if (primaryMethod == ArtifactTemplateManager.DamageMethods.BLAST)
            {
                result = new Combat.BlastAttack();
                // The horror variant of an enemy gets a special blast with one projectile and base
                // delay 40; the closures capture these variables, so the new values reach
                // delayProvider even though it was created earlier.
                if (this is EnemyAgentGameEntity && this.GetGameModel<AgentGameModel>().template.baseVariantType == AgentTemplate.AgentVariants.HORROR)
                {
                    (result as Combat.BlastAttack).IsHorrorBlastAttack = true;

                    result.SetAttackPenetrationAndDamage(penetrations, physical);
                    projectiles = 1;
                    baseDelay = 40;
                }
                range = 0.5f;
            }
            else
            {
                throw new Exception("Attack method not supported:" + primaryMethod.ToString());
            }

            result.SetAttackName(currentWeaponModel.name);
            result.SetAttackParameters(accuracyProvider, rangeProvider, range, delayProvider, delayGetter, attackFlatRange, melee, projectiles);

            // Melee attacks also receive the full penetration and effect sets, as horror blasts do
            // above.
            if (primaryMethod == ArtifactTemplateManager.DamageMethods.MELEE)
            {
                result.SetAttackPenetrationAndDamage(penetrations, physical);
            }

            foreach (var p in physical)
            {
                result.AddDamageProfile(p.Key, p.Value);
            }

            // Cached per weapon model, so the next call for the same weapon returns this instance.
            weapons.Add(currentWeaponModel, result);
        }

        // Compared only when a previous weapon exists, so the first attack ever built does not
        // count as a change.
        if (lastWeaponModel != null && lastWeaponModel != currentWeaponModel)
        {
            AttackHasChanged = true;
        }

        lastWeaponModel = currentWeaponModel;
        return result;
    }

    /// <summary>
    /// Sets health straight to zero and fires the death hook without going through SetHealth.
    /// </summary>
    public void Kill()
    {
        currentHealth = 0f;
        OnAgentDeath();
    }

    /// <summary>
    /// Cached for 0.5 s of TimeManager.Time. Range is Lerp(1.25, 3, min(1, DETECT / 100) * light /
    /// 100), where light is the partition's LIGHTS power and 0.5 is used outside any partition.
    /// Example: DETECT 80 and light 50 give 1.95.
    /// </summary>
    public float GetVisualRange()
    {
        if (cacheUpdateTime >= TimeManager.Time) return cachedVisualRange;

        float skillLevelDecimal = Mathf.Min(1f, GetActionBonus(ActionManager.ACTIONS.DETECT) / 100f);
        float maxLight = 0.5f;

        var partition = OccupiedPartition;
        if (partition != null)
        {
            maxLight = LocationGameEntity.CurrentLocation.GetPowerDistributionForPartition(partition)[PlacesTemplateManager.PowerFactors.LIGHTS];
        }

        cachedVisualRange = Mathf.Lerp(1.25f, 3f, skillLevelDecimal * (maxLight / 100f));

        cacheUpdateTime = TimeManager.Time + 0.5f;
        return cachedVisualRange;
    }

    /// <summary>
    /// Expiry time and value for GetVisualRange; a time of 0 makes the first call compute.
    /// </summary>
    private float cacheUpdateTime = 0f;
    private float cachedVisualRange = 0f;

    /// <summary>
    /// Guard is the sum of all penetration resistances, field included, and dodge is the DODGE
    /// bonus; each damage resistance becomes one resistance profile entry.
    /// </summary>
    protected Combat.Defence CreateDefenceForAgent()
    {
        Combat.DefaultDefence defence = new Combat.DefaultDefence();
        var guard = GetPenetrationResistances().Sum(x => x.Value);
        var dodge = GetDodgeForDefense();
        defence.SetDefenceParameters(guard, dodge);

        var physical = GetDamageResistances();
        foreach (var p in physical)
        {
            defence.AddResistanceProfile(p.Key, p.Value);
        }

        return defence;
    }

    /// <summary>
    /// Rejects hits without a sphere collider, melee aimed at another target, deadnaut fire on
    /// lures, enemy-on-enemy fire, and deadnaut-on-deadnaut fire unless the attacker is confused.
    /// It then tests a radius shrunk by dodge, and falls back to a raycast along the projectile's
    /// last movement to catch hits between frames.
    /// </summary>
    protected bool DoHitCheckOnAgent(Combat.Projectile projectile)
    {
        SphereCollider coll = GetComponent<SphereCollider>();

        if (coll == null)
        {
            return false;
        }

        if (projectile.SourceAttack.IsMelee && projectile.IntendedTarget != this)
        {
            return false;
        }

        if (this is LureAgentGameEntity && projectile.Attacker is DeadnautAgentGameEntity)
        {
            return false;
        }

        if (this is EnemyAgentGameEntity && projectile.Attacker is EnemyAgentGameEntity)
        {
            return false;
        }

        if (this is DeadnautAgentGameEntity && projectile.Attacker is DeadnautAgentGameEntity && projectile.Attacker.IsValidAttacker)
        {
            if ((projectile.Attacker as DeadnautAgentGameEntity).Activities.IsPerformingActivity<CriticalEffectConfusionActivity>() == false)
            {
                return false;
            }
        }

        var defence = (this as Combat.ICombatTarget).GetDefence();

        // The collider's radius is read once, before any shrink is written back below, so repeated
        // checks do not compound the reduction.
        if (agentHitBounds < 0)
        {
            agentHitBounds = coll.radius;
        }

        // Example: radius 0.5 with dodge 4 gives 0.3; dodge 10 reaches the floor of half the
        // radius, 0.25.
        float deltaHitBounds = Mathf.Max(agentHitBounds * 0.5f, agentHitBounds - defence.Dodge * 0.05f);

        Vector3 v = projectile.Position + projectile.Direction * projectile.CollisionPositionOffset;

        if (Vector3.Distance(this.transform.position, v) <= deltaHitBounds)
        {
            return true;
        }

        var diff = Vector3.Distance(projectile.PreviousPosition, v);
        if (diff > 0f && projectile.ReverseDirection != Vector3.zero)
        {
            // The shrunk radius is written to the collider so its Raycast uses the same bounds as
            // the distance test.
            coll.radius = deltaHitBounds;

            Ray ray = new Ray(v, projectile.ReverseDirection);

            RaycastHit hit;
            return coll.Raycast(ray, out hit, diff);
        }

        return false;
    }

    #region Attack Effects

    /// <summary>
    /// Applies criticals with no attack or projectile, which sends FLAMING to its fixed-damage path
    /// and makes PENETRATION do nothing.
    /// </summary>
    public void ApplyDebugCrit(params ArtifactTemplateManager.DamageCriticals[] effects)
    {
        DoAgentApplyAttackEffects(null, effects, null);
    }
    /// <summary>
    /// Used for critical surge
    /// </summary>
    /// <param name="effects"></param>
    /// <param name="durationModifier"></param>
    /// <param name="potencyModifier"></param>
    public void ApplyCritsWithModifiedDuration(IList<ArtifactTemplateManager.DamageCriticals> effects, float durationModifier = 1f, float potencyModifier = 1f)
    {
        // Passes duration and potency multipliers through with no attack or projectile, so the
        // campaign damage modifiers are not applied.
        DoAgentApplyAttackEffects(null, effects, null, durationModifier, potencyModifier);
    }

    /// <summary>
    /// When a projectile is present, campaign modifiers scale potency by attacker and target type,
    /// and a scanning activity is made aware of the attacker. Each critical is then applied, and
    /// any positive duration triggers a reaction on the deadnaut side.
    /// </summary>
    protected void DoAgentApplyAttackEffects(Combat.Attack attack, IList<ArtifactTemplateManager.DamageCriticals> effects, Combat.Projectile projectile, float durationModifier = 1f, float potencyModifier = 1f)
    {
        if (projectile != null)
        {
            if (this is DeadnautAgentGameEntity && projectile.Attacker is SentinelGameEntity)
                CampaignConfigurationUI.ApplySentinelDamageModifer(ref potencyModifier);
            
            if (this is DeadnautAgentGameEntity && !(projectile.Attacker is SentinelGameEntity))
                CampaignConfigurationUI.ApplyEnemyDamageModifer(ref potencyModifier);
            else if (!(this is DeadnautAgentGameEntity) && projectile.Attacker is DeadnautAgentGameEntity)
                CampaignConfigurationUI.ApplyDeadnautDamageModifer(ref potencyModifier);
        }
        
        // Some critical effects are triggered instead of being continuous

        if (projectile != null && Activities != null)
        {
            // Being hit makes a scanning agent partly aware of an agent attacker.
            var scanner = Activities.GetPerformingActivity<ScanForGameEntitiesActivity>();
            AgentGameEntity entity = projectile.Attacker as AgentGameEntity;

            if (scanner != null && entity != null)
            {
                scanner.MakeAwareOfEntity(entity, 0.15f);
            }
        }

        // Sentinel projectiles never cause PENETRATION, so that entry is removed from the list
        // passed in.
        if (projectile != null && projectile.Attacker is SentinelGameEntity)
        {
            effects.Remove(ArtifactTemplateManager.DamageCriticals.PENETRATION);
        }

        if (effects.Count > 0)
        {
            for (int i = 0; i < effects.Count; i++)
            {
                var eff = effects[i];
                // Stays -1 unless a case applies an effect; only a positive value triggers a
                // deadnaut reaction below.
                float triggerResponse = -1;

                switch (eff)
                {
                    case ArtifactTemplateManager.DamageCriticals.CHAIN:
                        // Every other effect is applied to deadnauts and enemies within two grid
                        // cells, with CHAIN removed from the list so chaining does not repeat.
                        var set = EntityManager.GetEntitiesOfType<AgentGameEntity>();
                        var newList = effects.Where(x => x != ArtifactTemplateManager.DamageCriticals.CHAIN).ToList();
                        // Chain reach is two grid increments, measured in world space.
                        var chainRange = LocationGameEntity.GetWorldGridIncrement() * 2f;
                        foreach (var a in set)
                        {
                            if (Vector3.Distance(this.transform.position, a.transform.position) > chainRange)
                            {
                                continue;
                            }

                            // Chains can't break peace
                            if (a is EnemyAgentGameEntity && projectile != null && !MonoBehaviourBase.IsNullOrDestroyed(projectile.Attacker) && projectile.Attacker is EnemyAgentGameEntity)
                            {
                                continue;
                            }

                            // Only deadnauts and enemies receive chained effects; other agent
                            // types are skipped.
                            if (a is DeadnautAgentGameEntity || a is EnemyAgentGameEntity)
                            {
                                a.DoAgentApplyAttackEffects(attack, newList, projectile);
                            }
                        }

                        break;

                    case ArtifactTemplateManager.DamageCriticals.CONFUSION:

                        // Skipped while dragging. Attacks are cancelled only when confusion starts
                        // fresh, and the new target filter makes the agent pick targets from its
                        // own side for 5 s times the duration modifier.
                        if (Activities.IsPerformingActivity<DragTargetActivity>() == false)
                        {
                            float duration = 5f;

                            var existingConfusion = Activities.GetPerformingActivity<CriticalEffectConfusionActivity>();

                            if (existingConfusion == null)
                            {
                                Activities.RemoveAllActivitiesOfType<AttackActivity>();
                            }

                            Func<Combat.ICombatTarget, bool> targetFilter = (x) => true;

                            if (this is DeadnautAgentGameEntity)
                            {
                                targetFilter = (x) => x is DeadnautAgentGameEntity;
                            }
                            else if (this is EnemyAgentGameEntity)
                            {
                                targetFilter = (x) => x is EnemyAgentGameEntity;
                            }

                            existingConfusion = new CriticalEffectConfusionActivity(duration * durationModifier, targetFilter);
                            triggerResponse = existingConfusion.Duration;
                            Activities.Add(existingConfusion, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);
                        }
                        break;

                    case ArtifactTemplateManager.DamageCriticals.DISSOLVE:
                        {
                            // 4 s of dissolve at 2.5 potency, both scaled by the modifiers.
                            var dd = new CriticalEffectDissolveActivity(4f * durationModifier, 2.5f * potencyModifier);
                            triggerResponse = dd.Duration;
                            Activities.Add(dd, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);
                        }

                        break;

                    case ArtifactTemplateManager.DamageCriticals.FLAMING:
                        // Without an attack and projectile, a fixed 10 times potency is used for 5
                        // s times the duration modifier.
                        if (attack == null || projectile == null)
                        {
                            var df = new CriticalEffectFlamingActivity(5f * durationModifier, 10f * potencyModifier, 0.5f);
                            triggerResponse = df.Duration;
                            Activities.Add(df, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);
                        }
                        else
                        {
                            Combat.Attack.DamageProfile damageProfile;
                            int resistance;
                            if (attack.GetDamageProfiles().TryGetValue(typeof(Combat.HeatDamageType), out damageProfile) &&
                                GetDamageResistances().TryGetValue(ArtifactTemplateManager.DamageEffects.HEAT, out resistance))
                            {
                                // Example: heat base damage 30 against resistance 10 gives 5 per
                                // second for 5 s; it needs both a heat profile and a heat
                                // resistance entry, and the modifiers are not applied on this
                                // path.
                                float dps = Mathf.Max(1f, (damageProfile.BaseDamage - resistance) * 0.25f);
                                var df = new CriticalEffectFlamingActivity(5f, dps, 0.5f);
                                triggerResponse = df.Duration;
                                Activities.Add(df, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);
                            }
                        }

                        break;

                    case ArtifactTemplateManager.DamageCriticals.KNOCKBACK:
                        // Skipped while dragging; the push follows the projectile direction, or
                        // zero without one, and a 0.25 s movement lock sets the reaction duration.
                        if (Activities.IsPerformingActivity<DragTargetActivity>() == false)
                        {
                            var direction = Vector3.zero;
                            if (projectile != null)
                            {
                                direction = projectile.Direction;
                            }
                            var knockback = new KnockbackEffectActivity(direction, 1f, false);
                            Activities.Add(knockback, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 0);

                            var prevent = new PreventMovementActivity(0.25f);
                            triggerResponse = 0.25f;
                            Activities.Add(prevent, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);
                        }

                        break;

                    case ArtifactTemplateManager.DamageCriticals.PANIC:

                        // Skipped while dragging; the agent flees to the free cell in its
                        // partition farthest from the projectile origin, or from the world origin
                        // with no projectile.
                        if (Activities.IsPerformingActivity<DragTargetActivity>() == false)
                        {
                            var origin = Vector3.zero;
                            if (projectile != null)
                            {
                                origin = projectile.Origin;
                            }
                            var locations = LocationGameEntity.CurrentLocation.GetAvailableCellsInPartition(OccupiedPartition, false).Select(x => LocationGameEntity.CurrentLocation.ModelToWorldPosition(x)).OrderByDescending(x => Vector3.Distance(origin, x));

                            if (locations.Count() > 0)
                            {
                                var dp = new CriticalEffectFleeActivity(locations.First(), 5f * durationModifier);
                                triggerResponse = dp.Duration;
                                Activities.Add(dp, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);
                            }
                        }

                        break;

                    case ArtifactTemplateManager.DamageCriticals.PENETRATION:
                        // Fires a follow-on projectile from this agent along the same direction.
                        // The end point lies half a cell beyond the last grid cell the model
                        // raycast reports, or 1 unit ahead when the raycast reports none.
                        if (attack != null && projectile != null)
                        {
                            Vector3 end = this.transform.position + projectile.Direction * 1f;
                            using (var hits = PooledList<Point>.GetFreeCollection(32))
                            {
                                LocationGameEntity.CurrentLocation.Raycast(hits, LocationGameEntity.CurrentLocation.WorldToModelPosition(this.transform.position), LocationGameEntity.CurrentLocation.WorldToModelPosition(this.transform.position + (projectile.Direction * 1024f)), false);

                                if (hits.Count > 0)
                                {
                                    end = LocationGameEntity.CurrentLocation.ModelToWorldPosition(hits.Last());
                                    float distance = Vector3.Distance(this.transform.position, end);
                                    end = this.transform.position + (projectile.Direction * (distance + (LocationGameEntity.GetWorldGridIncrement() * 0.5f)));
                                }

                                Combat.ICombatTarget target = this as Combat.ICombatTarget;

                                // Beams retarget to the nearest other agent along the ray,
                                // excluding this agent and the attacker, and stop at the first
                                // collider without a game entity.
                                if (attack is Combat.BeamAttack)
                                {
                                    var mask = 1 << LayerMask.NameToLayer("Agents");
                                    // Sorted far to near and walked from the end, so the nearest
                                    // hits are checked first.
                                    var hit3Ds = Physics.RaycastAll(new Ray(transform.position, projectile.Direction), 32f, mask).OrderByDescending(x => x.distance).ToArray();
                                    for (int j = hit3Ds.Length - 1; j >= 0; j--)
                                    {
                                        var item = hit3Ds[j];
                                        var raycastTarget = item.collider.gameObject.GetComponent<GameEntity>() as Combat.ICombatTarget;
                                        if (raycastTarget == null)
                                        {
                                            break;
                                        }

                                        if (raycastTarget != this && raycastTarget != projectile.Attacker)
                                        {
                                            target = raycastTarget;
                                            end = item.point;
                                            break;
                                        }
                                    }
                                }

                                var penetrate = new Combat.Projectile(attack, projectile.Attacker, target, this.transform.position, end);
                                // With no other target found, the projectile is pinned to this
                                // agent.
                                if (target == this)
                                {
                                    penetrate.UseFixedTarget = true;
                                }

                                Combat.Projectile.RegisterProjectile(penetrate);
                            }
                        }

                        break;

                    case ArtifactTemplateManager.DamageCriticals.SLOW:
                        {
                            var du = new CriticalEffectSlowActivity((2f) * durationModifier, 0.4f);
                            triggerResponse = du.Duration;
                            Activities.Add(du, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);
                        }

                        break;

                    case ArtifactTemplateManager.DamageCriticals.STUN:
                        if (Activities.IsPerformingActivity<DragTargetActivity>() == false)
                        {
                            var ed = new CriticalEffectStunActivity(4f * durationModifier);
                            triggerResponse = ed.Duration;
                            Activities.Add(ed, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);
                        }

                        break;
                }

                // Deadnauts react to criticals on themselves; for enemies, the deadnaut who fired
                // reacts to the critical it caused.
                if (triggerResponse > 0)
                {
                    if (this is DeadnautAgentGameEntity)
                    {
                        GameEntity attacker = projectile == null ? null : projectile.Attacker as GameEntity;
                        (this as DeadnautAgentGameEntity).TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.CRIT_ON_DN, eff, attacker, triggerResponse);
                    }
                    else if (this is EnemyAgentGameEntity)
                    {
                        var threat = projectile == null ? null : projectile.Attacker as DeadnautAgentGameEntity;
                        if (threat != null)
                        {
                            threat.TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.CRIT_FROM_DN_ON_THREAT, eff, this, triggerResponse);
                        }
                    }
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// Resets the low-pass and pitch modifiers to defaults, then plays scatter, ballistic, beam or
    /// melee sounds when the emitter allows. Scatter applies when an attack has more than one
    /// projectile; sidearms get a higher random pitch, and melee opens the cutoff to 700.
    /// </summary>
    public static void PlaySoundEffectForAttack(GameEntity source, Combat.Attack attack)
    {
        var entity = source.GetComponent<SoundEmitter>();
        if (entity == null)
        {
            return;
        }

        var  effectModifier = entity.GetSoundEffectModifier<SoundEmitter.LowPassSoundEffectModifier>();
             effectModifier.CutOff = 400f;
             effectModifier.Resonance = 1f;

        var pitchModifier = entity.GetSoundEffectModifier<SoundEmitter.PitchSoundEffectModifier>();
            pitchModifier.Pitch = 1f;

        if (attack is Combat.BallisticAttack)
        {
            if (attack.ProjectileCount > 1 && entity.CanPlaySound("FireBallisticsScatterGun")) 
            {
                    pitchModifier.Pitch = UnityEngine.Random.Range(0.8f, 1.2f);
                    entity.PlaySound<SoundEmitter.LowPassSoundEffectModifier, SoundEmitter.PitchSoundEffectModifier>("FireBallisticsScatterGun", 0f, 1f);
            }
            else if (entity.CanPlaySound("FireBallisticsGun"))
            {
                if ((attack as Combat.BallisticAttack).IsSidearm)
                    pitchModifier.Pitch = UnityEngine.Random.Range(1.25f, 1.65f);
                else
                    pitchModifier.Pitch = 1.0f;

                entity.PlaySound<SoundEmitter.LowPassSoundEffectModifier, SoundEmitter.PitchSoundEffectModifier>("FireBallisticsGun", 0f, 1f);
            }
        }
        else if (attack is Combat.BeamAttack)
        {
            if (entity.CanPlaySound("FireBeamGun"))
            {
                entity.PlaySound<SoundEmitter.LowPassSoundEffectModifier>("FireBeamGun", 0f, 1f, false);
            }
        }
        else if (attack is Combat.MeleeAttack)
        {
            if (entity.CanPlaySound("FireMelee"))
            {
                    effectModifier.CutOff = 700f;
                    effectModifier.Resonance = 1f;

                    pitchModifier.Pitch = UnityEngine.Random.Range(0.8f, 1.2f);
                    entity.PlaySound<SoundEmitter.LowPassSoundEffectModifier, SoundEmitter.PitchSoundEffectModifier>("FireMelee", 0f, 0.7f);
            }
        }
    }

    /// <summary>
    /// Null-safe wrapper around CanSeeGameEntity.
    /// </summary>
    protected bool CanAgentSeeEntity(GameEntity entity)
    {
        if (entity == null)
        {
            return false;
        }

        return CanSeeGameEntity(entity);
    }

    /// <summary>
    /// Within 1.25 grid cells the close-combat attack is used, otherwise the main attack. With no
    /// attack, distance is NaN and the check passes; melee reaches one cell plus 0.01, and other
    /// attacks reach their BaseRange.
    /// </summary>
    protected bool DoAgentAttackRangeCheck(Combat.ICombatTarget target, out float distance)
    {
        Combat.ICombatAttacker attackerEntity = this as Combat.ICombatAttacker;

        var myPos = attackerEntity.Position;
        var trPos = target.Position;

        distance = Vector3.Distance(myPos, trPos);

        Combat.Attack currentAttack = null;

        //Let DNs know what they're attacking for formation bonus purposes
        var dn = this as DeadnautAgentGameEntity;
        // The target is set only while the attack is chosen and cleared right after.
        if (dn != null)
        {
            dn.CurrentAttackTarget = target as GameEntity;
        }

        if (distance <= LocationGameEntity.GetWorldGridIncrement() * 1.25f)
        {
            currentAttack = attackerEntity.GetCloseCombatAttack();
        }
        else
        {
            currentAttack = attackerEntity.GetAttack();
        }

        if (dn != null)
        {
            dn.CurrentAttackTarget = null;
        }

        if (currentAttack == null)
        {
            distance = float.NaN;
            return true;
        }

        if (currentAttack.IsMelee)
        {
            return distance <= LocationGameEntity.GetWorldGridIncrement() + 0.01f;
        }

        return distance <= currentAttack.BaseRange;
    }

    /// <summary>
    /// A confused agent or a melee attack counts as having a clear line. Otherwise agents-layer
    /// hits along the attack's range are walked nearest first: the first collider without a T stops
    /// the search, and any T other than this agent counts as blocking.
    /// </summary>
    protected bool AreFriendliesInWayOfTarget<T>(Combat.ICombatTarget target) where T : GameEntity
    {
        if (Activities.GetPerformingActivity<CriticalEffectConfusionActivity>() != null)
        {
            return true;
        }

        Combat.ICombatAttacker attackerEntity = this as Combat.ICombatAttacker;
        Combat.Attack currentAttack = attackerEntity.GetAttack();

        if (currentAttack.IsMelee)
        {
            return true;
        }

        var mask = 1 << LayerMask.NameToLayer("Agents");

        var myPos = attackerEntity.Position;
        var dir = (target.Position - myPos).normalized;
        var range = currentAttack.BaseRange;

        var hits = Physics.RaycastAll(new Ray(myPos, dir), range, mask).OrderByDescending(x => x.distance).ToArray();

        for (int i = hits.Length - 1; i >= 0; i--)
        {
            var item = hits[i];
            var t = item.collider.gameObject.GetComponent<T>();

            if (t == null)
            {
                // stop looking when we hit a collier that isn't a game entity
                break;
            }

            if (t != null && t != this)
            {
                // We found a friendly in our way
                return false;
            }
        }

        // We didn't find any friendlies in our way
        return true;
    }

    /// <summary>
    /// Maps the current reaction rule to 0, 1 or 2, and -1 for any other rule.
    /// </summary>
    public int GetAttackReactionAsInteger()
    {
        var enemy = this as Combat.ICombatAttacker;
        int value = -1;

        switch (enemy.CurrentAttackReactionRule)
        {
            case Combat.AttackerReactionRules.Ignore: value = 0; break;
            case Combat.AttackerReactionRules.ReturnFire: value = 1; break;
            case Combat.AttackerReactionRules.ShootFirst: value = 2; break;
        }

        return value;
    }

    /// <summary>
    /// Maps Cautious, Normal and Fast to 0, 1 and 2, the same values SetActivityStance accepts.
    /// </summary>
    public int GetActivityStanceAsInteger()
    {
        int value = -1;

        switch (activityStance)
        {
            case AI.ActivityStances.Cautious: value = 0; break;
            case AI.ActivityStances.Normal: value = 1; break;
            case AI.ActivityStances.Fast: value = 2; break;
        }

        return value;
    }
    #endregion

    /// <summary>
    /// Values outside 0..2 leave the stance unchanged.
    /// </summary>
    public void SetActivityStance(int stance)
    {
        switch (stance)
        {
            case 0: activityStance = AI.ActivityStances.Cautious; break;
            case 1: activityStance = AI.ActivityStances.Normal; break;
            case 2: activityStance = AI.ActivityStances.Fast; break;
            default: break;
        }
    }

    /// <summary>
    /// Defaults to Normal; MovementSpeed scales only for Cautious and Fast.
    /// </summary>
    private AI.ActivityStances activityStance = AI.ActivityStances.Normal;

    public AI.ActivityStances ActivityStance
    {
        get
        {
            return activityStance;
        }
    }

    /// <summary>
    /// Cleared by FlushBonusCache; filled with one bias per characteristic dimension template.
    /// </summary>
    private Dictionary<CharacteristicsManager.AgentCharacteristicDimensions, AgentTemplate.Biases> combatAIDimensions = new Dictionary<CharacteristicsManager.AgentCharacteristicDimensions, AgentTemplate.Biases>();
    /// <summary>
    /// For each dimension, matching the high aspect gives HIGH, matching the low aspect gives LOW,
    /// and anything else gives NONE.
    /// </summary>
    public Dictionary<CharacteristicsManager.AgentCharacteristicDimensions, AgentTemplate.Biases> GetCombatAIProfile()
    {
        if (combatAIDimensions.Any())
        {
            return combatAIDimensions;
        }

        var gm = GetGameModel<AgentGameModel>();
        foreach (var d in Singleton<RootTemplateManager>.Instance.characteristics.dimensions)
        {
            if (!combatAIDimensions.ContainsKey(d.dimensionType))
            {
                combatAIDimensions.Add(d.dimensionType, AgentTemplate.Biases.NONE);
            }

            var agentAspect = gm.GetCharacteristicAspect(d);
            if (d.highAspect == agentAspect)
            {
                combatAIDimensions[d.dimensionType] = AgentTemplate.Biases.HIGH;
            }
            else if (d.lowAspect == agentAspect)
            {
                combatAIDimensions[d.dimensionType] = AgentTemplate.Biases.LOW;
            }
        }

        return combatAIDimensions;
    }

    /// <summary>
    /// A close-on-enemy target takes precedence over an attack target. The activity references are
    /// re-queried only when missing or finished, and false is returned before OnStart or with no
    /// target.
    /// </summary>
    protected bool GetCurrentCombatTarget(out Combat.ICombatTarget target)
    {
        target = null;

        if (Activities == null)
        {
            return false;
        }

        if (cachedCloseActivity == null || cachedCloseActivity.HasFinished)
        {
            cachedCloseActivity = Activities.GetPerformingActivity<CloseOnEnemyActivity>();
        }

        if (cachedCloseActivity != null && cachedCloseActivity.Target != null)
        {
            target = cachedCloseActivity.Target;
            return true;
        }

        if (cachedAttackActivity == null || cachedAttackActivity.HasFinished)
        {
            cachedAttackActivity = Activities.GetPerformingActivity<AttackActivity>();
        }

        if (cachedAttackActivity != null && cachedAttackActivity.Target != null)
        {
            target = cachedAttackActivity.Target;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Cached activity references for GetCurrentCombatTarget, replaced once their activity has
    /// finished.
    /// </summary>
    private CloseOnEnemyActivity cachedCloseActivity = null;
    private AttackActivity cachedAttackActivity = null;
}
