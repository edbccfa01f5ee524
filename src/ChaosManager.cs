/*
 * Runs the random chaos events of a mission, reading and changing the current location's
 * LocationGameModel. The events are deadnaut flaws, mission trap triggers and relationship events
 * between deadnauts who can see each other. Callers poll TryTrigger, for every chaos type or for
 * one, or call TryTriggerRelationshipEvent. All state is static and tied to the cached location,
 * and a change of location re-runs Initialise, which clears flaw history and resets the timers.
 * Flaws are picked by ChooseNextFlaw, rate-limited in TriggerFlaw and dispatched to one Try method
 * per flaw, each of which applies buffs and has a deadnaut speak. The flaw methods and the group
 * search refill sharedVisDict before they read it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public static class ChaosManager
{
    /// <summary>
    /// Location that the static state belongs to; the LocEntity getter and the trigger methods
    /// compare it with LocationGameEntity.CurrentLocation.
    /// </summary>
    private static LocationGameEntity _locEntity;

    /// <summary>
    /// The first read, or any read after the current location has changed, calls Initialise before
    /// returning. Merely touching locModel after a location change therefore also wipes flawHistory
    /// and restarts every timer.
    /// </summary>
    private static LocationGameEntity LocEntity
    {
        get
        {
            if (_locEntity == null ||
                LocationGameEntity.CurrentLocation != _locEntity)
            {
                Initialise();
            }

            return _locEntity;
        }
    }

    /// <summary>
    /// Resolved through LocEntity on every access, so each use may trigger the reinitialisation
    /// described above.
    /// </summary>
    private static LocationGameModel locModel => LocEntity.GetGameModel<LocationGameModel>();

    private static Dictionary<FLAWS, BackstoryFlaw> flawData;

    /// <summary>
    /// Count of successful triggers per flaw type. ChooseNextFlaw adds and prunes keys to match the
    /// flaws of the present deadnauts, and TriggerFlaw increments the counts.
    /// </summary>
    private static Dictionary<FLAWS, int> flawHistory;

    private static float lastFlawInSecondsSinceStart;

    private static float lastFlawCheckInSecondsSinceStart;
    private static int flawDelay = 5; // don't have a flaw triggering too often
    /// <summary>
    /// TryTriggerFlaw compares this against (TimeManager.Time - lastFlawCheckInSecondsSinceStart) *
    /// 60 to decide when to call ResetFlaws.
    /// </summary>
    private static int resetFlawsEveryMinutes = 1;
    private static float lastRelEventInSecondsSinceStart;
    private static float lastRelCheckInSecondsSinceStart;
    private static int relEventDelay = 5;
    private static int resetRelEventsEveryMinutes = 1;


    /// <summary>
    /// Reusable buffer that GetDeadnautVisibilityGroups fills with each deadnaut's set of visible
    /// deadnauts. It is shared between calls, so every reader refills it immediately before
    /// indexing it.
    /// </summary>
    static Dictionary<DeadnautAgentGameEntity, HashSet<DeadnautAgentGameEntity>> sharedVisDict = new();

    /// <summary>
    /// The elapsed TimeManager.Time difference is multiplied by 60 before the comparison. With
    /// flawDelay 5, the window opens once the raw difference exceeds 5 / 60, about 0.083.
    /// </summary>
    private static bool FlawWindowOpen => (TimeManager.Time - lastFlawInSecondsSinceStart) * 60 > flawDelay;
    private static bool RelWindowOpen => (TimeManager.Time - lastRelEventInSecondsSinceStart) * 60 > relEventDelay;

    /// <summary>
    /// Reloads flaw data, starts an empty flaw history and stamps all four timestamps with the
    /// current time. As a result, no flaw can fire until the window has elapsed again.
    /// </summary>
    public static void Initialise()
    {
        flawData = Singleton<RootTemplateManager>.Instance.backstory.FlawData;
        flawHistory = new Dictionary<FLAWS, int>();
        _locEntity = LocationGameEntity.CurrentLocation;
        lastFlawInSecondsSinceStart = TimeManager.Time;
        lastFlawCheckInSecondsSinceStart = TimeManager.Time;
        lastRelEventInSecondsSinceStart = TimeManager.Time;
        lastRelCheckInSecondsSinceStart = TimeManager.Time;
    }

    /// <summary>
    /// Tries each CHAOS_TYPES value in declaration order. Each call goes through the empty-deadnaut
    /// guard separately.
    /// </summary>
    public static void TryTrigger()
    {
        foreach (CHAOS_TYPES chaosType in Enum.GetValues(typeof(CHAOS_TYPES)))
        {
            TryTrigger(chaosType);
        }
    }

    public static void TryTrigger(CHAOS_TYPES chaosType)
    {
        // With no deadnauts there is nobody to carry a flaw or trip a trap, so no chaos type does
        // anything.
        if (locModel.Deadnauts.Count == 0)
        {
            return;
        }

        switch (chaosType)
        {
            case CHAOS_TYPES.FLAW:
                TryTriggerFlaw();
                break;
            case CHAOS_TYPES.TRAP:
                TryTriggerTrap();
                break;
            case CHAOS_TYPES.REL_EVENT:
                break;
        }
    }

    /// <summary>
    /// Returns a flaw type carried by a present deadnaut, or null when none carries a flaw. The
    /// pick is weighted so that flaws triggered less often than the most frequent one are favoured.
    /// </summary>
    private static FLAWS? ChooseNextFlaw()
    {
        // This is a deferred LINQ query, so the Any, the foreach and each Contains call below
        // re-enumerate the deadnauts. A flaw shared by several deadnauts appears once per carrier,
        // and the ContainsKey check stops the duplicate Add from throwing.
        var dnFlaws = locModel.Deadnauts.SelectMany(dn => dn.Key.Flaws.Select(f => f.flawType));

        if (!dnFlaws.Any())
        {
            return null;
        }

        foreach (var dnFlaw in dnFlaws)
        {
            if (!flawHistory.ContainsKey(dnFlaw))
            {
                flawHistory.Add(dnFlaw, 0);
            }
        }

        // Keys are copied to a list so entries can be removed from flawHistory while looping. This
        // drops flaws whose carriers have left.
        var removeOldFlaws = flawHistory.Keys.ToList();
        foreach (var historicFlaw in removeOldFlaws)
        {
            if (!dnFlaws.Contains(historicFlaw))
            {
                flawHistory.Remove(historicFlaw);
            }
        }

        // Safe because dnFlaws is non-empty here, so flawHistory holds at least one key.
        var max = flawHistory.Values.Max();

        // Each weight is max - count, floored at 1. Example: with {A:3, B:0}, max is 3, so A
        // weighs 1 and B weighs 3, and B is picked three times as often. If every count is equal,
        // all weights are 1 and the pick is uniform.
        return flawHistory.RandomElementByWeight(kvp => Mathf.Max(1, max - kvp.Value)).Key;
    }

    /// <summary>
    /// Fires mission trap triggers whose time condition holds and removes them from the mission so
    /// they are not checked again.
    /// </summary>
    private static void TryTriggerTrap()
    {
        if (!locModel.CampaignMission.TrapTriggers.Any())
        {
            return;
        }

        // get a copy
        var TrapTriggers = new List<TrapTrigger>();

        foreach (var trapTrigger in locModel.CampaignMission.TrapTriggers)
        {
            // Since && binds tighter than ||, this reads as negative OR (positive AND past the
            // time). Example: -1 fires at once, 2 fires once TimeManager.Time * 60 exceeds 2, and
            // 0 satisfies neither branch, so it never fires.
            if (trapTrigger.MinutesFromStart < 0 ||
                trapTrigger.MinutesFromStart > 0 &&
                TimeManager.Time * 60f > trapTrigger.MinutesFromStart)
            {
                // A trigger with no partitions fires as soon as its time condition holds.
                if (!trapTrigger.Partitions.Any())
                {
                    TrapTriggers.Add(trapTrigger);
                    TriggerTrap(trapTrigger.TrapType);
                    continue;
                }

                // With partitions, the trap fires for each listed partition whose entity has
                // SeenState Full. A trigger with no fully seen partition stays in the mission list
                // and is checked again on the next call.
                foreach (var triggerPartition in trapTrigger.Partitions)
                {
                    var partitionEntity = triggerPartition.ModelToEntity<PartitionGameEntity>();

                    if (partitionEntity.SeenState == GameEntity.SeenStates.Full)
                    {
                        TriggerTrap(trapTrigger.TrapType);
                        TrapTriggers.Add(trapTrigger);
                    }
                }
            }
        }

        // Removal happens after the loop so that the collection being enumerated above is not
        // modified during enumeration.
        foreach (var trapTrigger in TrapTriggers)
        {
            locModel.CampaignMission.TrapTriggers.Remove(trapTrigger);
        }
    }

    /// <summary>
    /// Applies one trap's effect to the current location. The cases that jump to DARKNESS end the
    /// switch there, because DARKNESS only breaks.
    /// </summary>
    public static void TriggerTrap(TRAPS t)
    {
        switch (t)
        {
            case TRAPS.SUBSPACE: //double the spawn rate
                LocEntity.maxSpawnRate *= 2;
                return;
            case TRAPS.ALARM:
                // Picks the room with the most deadnauts. On an empty lookup, FirstOrDefault gives
                // a default pair whose Key is null, and the check throws.
                if (locModel.DNRoomLookup
                        .OrderByDescending(p => p.Value.Count)
                        .FirstOrDefault().Key is null)
                {
                    throw new Exception("Can't find a room with deadnauts in it. ");
                }

                goto case TRAPS.DARKNESS;
            case TRAPS.AMBUSH:
                // The pattern binds the non-null key of the most populated room to dnRoom and
                // throws otherwise.
                if (locModel.DNRoomLookup
                        .OrderByDescending(p => p.Value.Count)
                        .FirstOrDefault().Key is not { } dnRoom)
                {
                    throw new Exception("Can't find a room with deadnauts in it. ");
                }

                var destinationRooms = locModel.PartitionsAccessibleRoomsAndCorridors
                    .SelectMany(r => locModel.GetPathsBetweenPartitions(r, dnRoom, false),
                        (r, path) => new { r, path })
                    .Where(a => a.path.Count is 3 or 4)
                    .Select(a => a.r)
                    .ToList();
                return;

            // Doubles every rate-of-fire entry on each offensive property of every sentinel.
            case TRAPS.SECURITY_OVERDRIVE:
                var sentinels = LocEntity.GetSentinelsAtPoints();
                foreach (var sentinel in sentinels)
                {
                    foreach (var component in sentinel.Value.ComponentsWithProperty[typeof(OffensiveProperty)])
                    {
                        foreach (var property in component.PropertiesOfType[typeof(OffensiveProperty)])
                        {
                            var weaponRateOfFire = ((OffensiveProperty)property).rateOfFire;

                            // The keys are copied first so that values can be written without
                            // changing the dictionary while its key collection is being
                            // enumerated.
                            foreach (var roF in weaponRateOfFire.Keys.ToList())
                            {
                                weaponRateOfFire[roF] *= 2;
                            }
                        }
                    }
                }

                goto case TRAPS.DARKNESS;
            // Sets a hack challenge of 10 on every door and puts each door into the CLOSED hack
            // state.
            case TRAPS.LOCKDOWN:
                var doors = LocEntity.GetDoorsAtPoints();
                foreach (var door in doors.Values)
                {
                    door.SetManipulationChallenge(ActionManager.ACTIONS.HACK, 10);
                    door.SetHackState(HackableStates.CLOSED, false);
                }

                goto case TRAPS.DARKNESS;
            case TRAPS.POWER_DRAIN:
                MissionBuilder.AdjustPower(locModel, PlacesTemplateManager.PowerFactors.RESERVE, 0.01f);
                return;
            case TRAPS.SELF_DESTRUCT:
                // Halves the integrity of each knowable, accessible room, rounding up, with a
                // floor of 5. Example: 30 becomes 15; 7 becomes ceil(3.5) = 4, which is then
                // raised to 5; 3 becomes 2, which is then raised to 5.
                foreach (var partition in locModel.PartitionsKnowableAccessibleRoomsOnly)
                {
                    partition.StructuralIntegrity = Mathf.CeilToInt(partition.StructuralIntegrity * 0.5f);
                    if (partition.StructuralIntegrity < 5)
                    {
                        partition.StructuralIntegrity = 5;
                    }
                }

                goto case TRAPS.DARKNESS;
            case TRAPS.DARKNESS:
                break;
        }
    }

    /// <summary>
    /// Returns false without effect while the flaw window is closed. When force is true, any
    /// deadnaut may act out the flaw, not only one who carries it, and PORCELAIN also skips its
    /// recent-attack check.
    /// </summary>
    public static bool TriggerFlaw(FLAWS flaw, bool force = false)
    {
        if (!FlawWindowOpen)
        {
            return false;
        }

        var dn = force
            ? locModel.Deadnauts.Keys.Random()
            : locModel.Deadnauts.Keys.Where(d => d.Flaws.Any(f => f.flawType == flaw)).Random();

        // Throws rather than returning false when no deadnaut could be picked.
        if (dn == null)
        {
            throw new Exception(
                "Tried to trigger flaw but could not find a DN with that flaw, which should not possible. ");
        }

        var success = false;
        switch (flaw)
        {
            case FLAWS.SHORT_CIRCUIT:
                success = TryShortCircuit(dn);
                break;
            case FLAWS.SIPHON:
                success = TrySiphon(dn);
                break;
            case FLAWS.SUSPICION:
                success = TrySuspicion(dn);
                break;
            case FLAWS.BAD_VIBES:
                success = TryBadVibes(dn);
                break;
            case FLAWS.PORCELAIN:
                success = TryPorcelain(dn, force);
                break;
            case FLAWS.STIMULATED:
                success = TryStimulated(dn);
                break;
            case FLAWS.ATTENTION_SEEKER:
                success = TryAttentionSeek(dn);
                break;
            case FLAWS.SIGNAL_TO_NOISE:
                success = TrySignalToNoise(dn);
                break;
            case FLAWS.SELECTIVE_DEAFNESS:
                success = TrySelectiveDeafness(dn);
                break;
            case FLAWS.MEMORY_LAPSE:
                success = TryMemoryLapse(dn);
                break;
        }

        // Only a success counts toward the history weights and closes the flaw window again.
        if (success)
        {
            flawHistory[flaw] = flawHistory.GetValueOrDefault(flaw) + 1;
            lastFlawInSecondsSinceStart = TimeManager.Time;
        }

        return success;
    }

    /// <summary>
    /// This is the polling path for flaws. It reinitialises on a location change, then may reset
    /// the flaw modifiers, and then tries one weighted flaw.
    /// </summary>
    private static void TryTriggerFlaw()
    {
        if (_locEntity != LocationGameEntity.CurrentLocation)
        {
            Initialise();
        }

        // The check timestamp is refreshed on every call, so the reset depends on the gap since
        // the previous call, not since the last reset.
        if ((TimeManager.Time - lastFlawCheckInSecondsSinceStart) * 60 > resetFlawsEveryMinutes)
        {
            ResetFlaws();
        }

        lastFlawCheckInSecondsSinceStart = TimeManager.Time;

        var flaw = ChooseNextFlaw();
        if (!flaw.HasValue)
        {
            return;
        }

        TriggerFlaw(flaw.Value);
    }

    /// <summary>
    /// Reinitialises on a location change and may clear the relationship event modifiers. It then
    /// picks a struggling group, weighted by size, and runs an event for it based on the group's
    /// relationship status.
    /// </summary>
    public static void TryTriggerRelationshipEvent()
    {
        if (_locEntity != LocationGameEntity.CurrentLocation)
        {
            Initialise();
        }

        if ((TimeManager.Time - lastRelCheckInSecondsSinceStart) * 60 > resetRelEventsEveryMinutes)
        {
            ResetRelEvents();
        }

        lastRelCheckInSecondsSinceStart = TimeManager.Time;

        // Group size is the weight. Example: groups of 2 and 4 are picked one time and two times
        // in three respectively. A null result ends the call.
        var grp = GetUnstableOrVulnerableGroups(0.5f, 0.5f).RandomElementByWeight(g => g.Count);

        if (grp is null)
        {
            return;
        }

        var relStatus = DeadnautAgentGameEntity.GetRelationshipStatus(grp);

        if (!DoRelEvent(grp, relStatus))
        {
            return;
        }

        // After a successful event, bonus caches are flushed so that the new modifiers are read by
        // each member.
        foreach (var d in grp)
        {
            d.FlushBonusCache();
        }
    }

    /// <summary>
    /// Returns visibility groups of two or more deadnauts whose average stability or average health
    /// is below its ceiling. An average of 0.8 passes at the 1.1 ceilings but fails at the 0.5
    /// defaults.
    /// </summary>
    private static List<HashSet<DeadnautAgentGameEntity>> GetUnstableOrVulnerableGroups(float healthCeiling = .5f,
        float stabilityCeiling = .5f)
    {
        // This refills the shared buffer, passing true, before its values are read.
        LocEntity.GetDeadnautVisibilityGroups(sharedVisDict, true);

        using PooledList<HashSet<DeadnautAgentGameEntity>> DNGroupsList =
            PooledList<HashSet<DeadnautAgentGameEntity>>.GetFreeCollection(sharedVisDict.Values);

        // ToList materialises the result before the using scope disposes the pooled list that the
        // query reads from.
        var unstableOrVulnerableGroups = DNGroupsList.MergeSetsAndUnion().Where(g =>
            g.Count > 1 &&
            (g.Average(dnEntity => dnEntity.GetStability()) < stabilityCeiling ||
             g.Average(dnEntity => dnEntity.HealthAsPercentage) < healthCeiling)
        ).ToList(); // we only want events to apply to grps of agents

        return unstableOrVulnerableGroups;
    }

    /// <summary>
    /// Runs a positive or negative relationship event for grp, biased by relStatus. A null grp, or
    /// bypassVulnerabilityCheck, replaces grp with a random group chosen with 1.1 ceilings, so a
    /// group only needs two or more members and one average below 1.1.
    /// </summary>
    public static bool DoRelEvent(HashSet<DeadnautAgentGameEntity> grp, REL_STATUS relStatus,
        bool bypassVulnerabilityCheck = false)
    {
        if (grp is null || bypassVulnerabilityCheck)
        {
            grp = GetUnstableOrVulnerableGroups(1.1f, 1.1f).RandomElementByWeight(g => g.Count);
        }

        var success = false;
        if (grp is null)
        {
            return false;
        }

        switch (relStatus)
        {
            // A low status goes negative on a roll of 2 or more. On a six-sided roll of 1 to 6,
            // that is five outcomes in six.
            case REL_STATUS.LOW:
                if (Dice.RollD6() >= 2)
                {
                    success = DoNegativeRelEvent(grp);
                }
                else
                {
                    success = DoPositiveRelEvent(grp);
                }

                break;
            // A medium status is an even split between negative and positive.
            case REL_STATUS.MED:
                if (Coin.Toss())
                {
                    success = DoNegativeRelEvent(grp);
                }
                else
                {
                    success = DoPositiveRelEvent(grp);
                }

                break;
            // A high status mirrors the low case, going positive on a roll of 2 or more.
            case REL_STATUS.HIGH:
                if (Dice.RollD6() >= 2)
                {
                    success = DoPositiveRelEvent(grp);
                }
                else
                {
                    success = DoNegativeRelEvent(grp);
                }

                break;
        }

        return success;
    }

    /// <summary>
    /// Chooses, with equal odds, a skill change at 1.5 or a stealth change at 0.5 for the group.
    /// </summary>
    private static bool DoPositiveRelEvent(HashSet<DeadnautAgentGameEntity> grp)
    {
        var success = false;
        if (Coin.Toss())
        {
            success = TryRelSkillChange(grp, 1.5f);
        }
        else
        {
            success = TryRelStealthChange(grp, .5f);
        }

        return success;
    }

    /// <summary>
    /// The group's total cohesion may cancel the event before it happens. Otherwise it chooses,
    /// with equal odds, a skill change at 0.5 or a stealth change at 1.5.
    /// </summary>
    private static bool DoNegativeRelEvent(HashSet<DeadnautAgentGameEntity> grp)
    {
        // First throws if any member's SkillBonuses has no COHESION entry.
        var cohSum = grp.Sum(d =>
            d.GetGameModel<AgentGameModel>().SkillBonuses
                .First(s => s.Key.label == Skills.COHESION).Value);
        var coh = Mathf.Min(.9f, cohSum / 100f);

        // Example: three members with cohesion 20 each give 60, so coh is 0.6 and the event is
        // skipped about 60% of the time. A total of 150 is capped at 0.9, so some chance of an
        // event always remains.
        if (coh > Random.Range(0f, 1f))
        {
            return false;
        }

        var success = false;
        if (Coin.Toss())
        {
            success = TryRelSkillChange(grp, .5f);
        }
        else
        {
            success = TryRelStealthChange(grp, 1.5f);
        }

        return success;
    }

    /// <summary>
    /// Clears flaw modifiers on every deadnaut, flushing the bonus cache only for those whose reset
    /// reported a change.
    /// </summary>
    private static void ResetFlaws()
    {
        foreach (var dn in locModel.Deadnauts.Keys)
        {
            if (dn.ResetFlawMods())
            {
                dn.ModelToEntity<AgentGameEntity>().FlushBonusCache();
            }
        }
    }

    /// <summary>
    /// Same as ResetFlaws, for relationship event modifiers.
    /// </summary>
    private static void ResetRelEvents()
    {
        foreach (var dn in locModel.Deadnauts.Keys)
        {
            if (dn.ResetRelEventMods())
            {
                dn.ModelToEntity<AgentGameEntity>().FlushBonusCache();
            }
        }
    }


    /// <summary>
    /// Applies the stealth multiplier to members in order until one application succeeds. The first
    /// member of the group speaks whatever the outcome, and an empty group returns false.
    /// </summary>
    private static bool TryRelStealthChange(IEnumerable<DeadnautAgentGameEntity> grp, float multiplier)
    {
        DeadnautAgentGameEntity reporter = null;
        BackstorySkill relStealth = null;
        var success = false;

        foreach (var dnEntity in grp)
        {
            if (reporter == null)
            {
                reporter = dnEntity;
            }

            var dn = dnEntity.GetGameModel<AgentGameModel>();

            // The lookup runs for every member, including those after a success, and First throws
            // if a member has no STEALTH entry. The value kept for the message is the last
            // member's key.
            relStealth = dn.SkillBonuses.Keys.First(k => k.label == Skills.STEALTH);

            // Once one member has been changed, the rest are skipped, so at most one member
            // receives the modifier.
            if (success)
            {
                continue;
            }


            success = dn.ApplyRelationshipSkillBonusOrCurse(relStealth, multiplier);
        }

        if (success)
        {
            if (multiplier > 1)
            {
                reporter.Say("We're unstable, but we're keeping low: " + relStealth.boostDesc.ToLower());
            }
            else
            {
                reporter.Say("We're too unstable. We're not working well together: " + relStealth.reduceDesc
                    .ToLower());
            }
        }

        return success;
    }

    /// <summary>
    /// Picks one non-stealth skill from the first member's bonuses and tries it on members in order
    /// until one succeeds. That member is the one who speaks.
    /// </summary>
    private static bool TryRelSkillChange(IEnumerable<DeadnautAgentGameEntity> grp, float multiplier)
    {
        BackstorySkill relSkill = null;

        var success = false;
        DeadnautAgentGameEntity reporter = null;
        foreach (var dnEntity in grp)
        {
            var dn = dnEntity.GetGameModel<AgentGameModel>();

            if (relSkill == null)
            {
                // The skill is chosen once, so every member is tried with the same BackstorySkill
                // instance.
                relSkill = dn.SkillBonuses.Keys.Where(k => k.label != Skills.STEALTH).Random();
            }

            // The success check comes before the call, which is why no member is changed after the
            // first success.
            if (!success && dn.ApplyRelationshipSkillBonusOrCurse(relSkill, multiplier))
            {
                reporter = dnEntity;
                success = true;
            }
        }

        if (success)
        {
            if (multiplier > 1)
            {
                reporter.Say("Our instability has given us some clarity: " + relSkill.boostDesc.ToLower());
            }
            else
            {
                reporter.Say("We're too unstable. We're losing focus: " + relSkill.reduceDesc.ToLower());
            }
        }

        return success;
    }

    /// <summary>
    /// Cuts power to the room of the deadnaut with this flaw and empties the reserve of everyone in
    /// that room. It blames dn aloud and gives each roommate a relationship penalty toward dn, then
    /// always returns true.
    /// </summary>
    private static bool TryShortCircuit(AgentGameModel dn)
    {
        // The cast requires dn to be a DeadnautAgentGameModel. Its position must also map to a
        // partition, or the dictionary lookup throws.
        var shortedOutRoom = locModel.PointsToPartitions[locModel.Deadnauts[(DeadnautAgentGameModel)dn]];

        locModel.AdjustPowerToRoom(shortedOutRoom, -50);
        var shareTheBlame = (DeadnautAgentGameModel)dn;

        var dns = new List<AgentGameModel>();
        // In shuffled order, the blamer ends up as the last roommate other than dn, which makes
        // the choice random. With no roommates, dn speaks about itself.
        foreach (var dnPoint in locModel.Deadnauts.Shuffle())
        {
            if (locModel.PointsToPartitions[dnPoint.Value] == shortedOutRoom)
            {
                if (dnPoint.Key != dn)
                {
                    shareTheBlame = dnPoint.Key;
                }

                dnPoint.Key.ModelToEntity<AgentGameEntity>().CurrentReserve = 0;
                dns.Add(dnPoint.Key);
            }
        }

        var reporter = shareTheBlame.ModelToEntity<DeadnautAgentGameEntity>();
        if (shareTheBlame != dn)
        {
            reporter.Say($"Damn it. {dn.FirstName} short circuited again");
        }
        else
        {
            reporter.Say("Damn it, I short circuited again");
        }

        foreach (var d in dns)
        {
            if (d == dn)
            {
                continue;
            }

            // The penalty is -1 for 60 seconds, expressed as 60 * 1000, and targets only dn. dn
            // itself is skipped by the continue above.
            var relBuff = new RelationshipBuff(d,
                $"Frustrated with {dn.SecondName}", -1, 60f * 1000f,
                new HashSet<DeadnautAgentGameEntity>() { dn.ModelToEntity<DeadnautAgentGameEntity>() },
                true);

            d.TryApplyBuff(relBuff);
        }

        return true;
    }

    /// <summary>
    /// Fires only when exactly one deadnaut is visible to dn. That deadnaut gets a stability
    /// penalty of -0.75 for 60 seconds and voices the suspicion.
    /// </summary>
    private static bool TrySuspicion(AgentGameModel dn)
    {
        LocEntity.GetDeadnautVisibilityGroups(sharedVisDict);

        // The indexer throws if dn has no entry after the refill.
        var visibleDeadnauts = sharedVisDict[dn.ModelToEntity<DeadnautAgentGameEntity>()];
        if (visibleDeadnauts.Count != 1)
        {
            return false;
        }

        var reporter = visibleDeadnauts.First();

        var stabBuff = new StabilityBuff(reporter.GetGameModel<AgentGameModel>(), $"Suspicious of {dn.FirstName}", -1,
            60f * 1000f, -(.75f), true);
        reporter.GetGameModel<AgentGameModel>().TryApplyBuff(stabBuff);
        reporter.Say($"{dn.FirstName} is making me tense");

        return true;
    }

    /// <summary>
    /// Every visible deadnaut other than dn gets a relationship penalty toward dn, and a random
    /// visible one comments. The flaw fails when nobody is visible.
    /// </summary>
    private static bool TryBadVibes(AgentGameModel dn)
    {
        LocEntity.GetDeadnautVisibilityGroups(sharedVisDict);

        var visibleDeadnauts = sharedVisDict[dn.ModelToEntity<DeadnautAgentGameEntity>()];
        if (!visibleDeadnauts.Any())
        {
            return false;
        }

        foreach (var d in visibleDeadnauts)
        {
            var dm = d.GetGameModel<AgentGameModel>();
            // Skips dn itself if its own set includes it.
            if (dm == dn)
            {
                continue;
            }

            var relBuff = new RelationshipBuff(dm, $"Bad vibes from {dn.SecondName}", -1, 60f * 1000f,
                new HashSet<DeadnautAgentGameEntity>() { dn.ModelToEntity<DeadnautAgentGameEntity>() },
                true);
            dm.TryApplyBuff(relBuff);
        }

        var reporter = visibleDeadnauts.Random();
        reporter.Say($"There's something odd about {dn.FirstName}");

        return true;
    }

    /// <summary>
    /// Without force, this needs an attack on dn within the previous minute. It halves dn's
    /// SituationModifier and gives dn a -2 relationship penalty toward every visible deadnaut. It
    /// always returns true once past that check.
    /// </summary>
    private static bool TryPorcelain(AgentGameModel dn, bool force)
    {
        var recentlyAttacked =
            Combat.Encounter.Log.Records.WithDefendingAgent(dn, true).InPreviousMinutes(1, true);

        if (!force && !recentlyAttacked.Any())
        {
            return false;
        }

        LocEntity.GetDeadnautVisibilityGroups(sharedVisDict);


        var visibleDeadnauts = sharedVisDict[dn.ModelToEntity<DeadnautAgentGameEntity>()];
        // Multiplicative, so repeated triggers compound. Two triggers leave a quarter of the
        // original value.
        dn.SituationModifier *= .5f;

        var reporter = dn.ModelToEntity<DeadnautAgentGameEntity>();
        if (visibleDeadnauts.Any())
        {
            reporter.Say("Injured again. Who's to blame this time?");
        }
        else
        {
            reporter.Say("That recent injury has put me on edge");
        }

        // Example with 5 living deadnauts: seeing 1 gives that surname, seeing 2 or 3 gives a
        // joined list of surnames, and seeing all 4 others fails the less-than test and keeps
        // "everyone".
        var otherDNs = "everyone";

        if (visibleDeadnauts.Count == 1)
        {
            otherDNs = visibleDeadnauts.First().Surname;
        }
        else if (visibleDeadnauts.Count < EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>()
                     .Where(otherDn => !otherDn.IsDead).Count() - 1)
        {
            otherDNs = visibleDeadnauts.Select(d => d.Surname).JoinAsString(",", "and");
        }

        var relBuff = new RelationshipBuff(dn, $"Frustrated with {otherDNs}", -2, 60f * 1000f,
            visibleDeadnauts, true);
        dn.TryApplyBuff(relBuff);


        return true;
    }

    /// <summary>
    /// Activates a random equipped stim. If dn has none, it first equips clones of up to two random
    /// known stimulant items, and it throws when no such item is known.
    /// </summary>
    private static bool TryStimulated(AgentGameModel dn)
    {
        var agentCarryingStim = dn.EquippedStimItems
            .Where(s => s != null).Random();
        if (agentCarryingStim == null)
        {
            var knownStimsOnMarket =
                DomainGameEntity.CurrentDomain.KnowledgeManager.GetKnownItems().Where(i =>
                    i.GetStimulantBonuses().Count > 0);
            // Take(2) on the shuffled sequence means that with only one known stim, just one slot
            // is filled.
            var popping2RandomStims = knownStimsOnMarket.Shuffle().Take(2);

            if (popping2RandomStims.Count() == 0)
            {
                throw new Exception("Cannot pull a stim from the market");
            }

            var stimIndex = 0;
            // ToArray fixes the shuffled pick once, so the items equipped are the same ones that
            // were counted. Cloned items fill slots 0 and then 1.
            foreach (var stim in popping2RandomStims.ToArray())
            {
                var equipClone = stim.Clone(false);
                dn.EquipItem(ArtifactTemplateManager.EquipTypes.STIM, equipClone, stimIndex++, true);
            }

            // This repeats the selection now that the equip calls have filled the slots.
            agentCarryingStim = dn.EquippedStimItems
                .Where(s => s != null).Random();
        }

        dn.ActivateStim(agentCarryingStim);

        LocEntity.GetDeadnautVisibilityGroups(sharedVisDict);

        var dngrp = sharedVisDict[dn.ModelToEntity<DeadnautAgentGameEntity>()];

        if (dngrp.Any())
        {
            dngrp.Random().Say($"{dn.FirstName} just can't keep away from those stims");
        }
        else
        {
            dn.ModelToEntity<DeadnautAgentGameEntity>()
                .Say($"Ah, that's the stuff");
        }

        return true;
    }


    /// <summary>
    /// Applies a 60-second SkillBuff of 0.1 to the skill returned by GetSkillToReduce. A random
    /// visible deadnaut comments, or dn speaks if nobody is visible.
    /// </summary>
    private static bool TryMemoryLapse(AgentGameModel dn)
    {
        var bonusSkill = dn.GetSkillToReduce();
        var reporter = dn.ModelToEntity<DeadnautAgentGameEntity>();

        var bonusBuff = new SkillBuff(reporter.GetGameModel<AgentGameModel>(), $"Memory lapse: {bonusSkill.name.ToLower()}",
            -1, 60f * 1000, bonusSkill.label, .1f
            , false);
        reporter.GetGameModel<AgentGameModel>().TryApplyBuff(bonusBuff);

        LocEntity.GetDeadnautVisibilityGroups(sharedVisDict);

        var dngrp = sharedVisDict[dn.ModelToEntity<DeadnautAgentGameEntity>()];
        if (dngrp.Any())
        {
            reporter = dngrp.Random();
            reporter.Say($"Great. {dn.FirstName} is having another memory fail");
        }
        else
        {
            reporter.Say($"I'm having another memory lapse: {bonusSkill.name.ToLower()}");
        }

        return true;
    }

    /// <summary>
    /// Applies a 0.125 stealth SkillBuff to dn and to every visible deadnaut, and gives each
    /// visible deadnaut a relationship penalty toward dn.
    /// </summary>
    private static bool TryAttentionSeek(AgentGameModel dn)
    {
        var dnE = dn.ModelToEntity<DeadnautAgentGameEntity>();
        var reporter = dnE;


        var loudBuff = new SkillBuff(dnE.GetGameModel<AgentGameModel>(), $"Less stealthy",
            -1, 60f * 1000, Skills.STEALTH, .125f
            , false);
        dnE.GetGameModel<AgentGameModel>().TryApplyBuff(loudBuff);

        LocEntity.GetDeadnautVisibilityGroups(sharedVisDict);

        var dngrp = sharedVisDict[dn.ModelToEntity<DeadnautAgentGameEntity>()];
        // Even with witnesses, dn speaks half the time.
        if (dngrp.Any() && Coin.Toss())
        {
            reporter = dngrp.Random();
            reporter.Say($"{dn.FirstName} is drawing attention. We'll have to be cautious");
        }
        else
        {
            reporter.Say(
                $"Not again. I seem to be drawing their attention");
        }

        foreach (var d in dngrp)
        {
            var relBuff = new RelationshipBuff(d.GetGameModel<AgentGameModel>(), $"Frustrated with {dn.SecondName}", -1,
                60f * 1000f, new HashSet<DeadnautAgentGameEntity>() { dnE }, true);
            d.GetGameModel<AgentGameModel>().TryApplyBuff(relBuff);

            var bonusBuff = new SkillBuff(d.GetGameModel<AgentGameModel>(), $"Less stealthy",
                -1, 60f * 1000, Skills.STEALTH, .125f
                , false);
            d.GetGameModel<AgentGameModel>().TryApplyBuff(bonusBuff);
        }

        return false;
    }

    /// <summary>
    /// Siphons knowledge only when no deadnaut sees dn. If someone does, a random witness voices
    /// suspicion and the flaw fails.
    /// </summary>
    private static bool TrySiphon(AgentGameModel dn)
    {
        LocEntity.GetDeadnautVisibilityGroups(sharedVisDict);

        var dngrp = sharedVisDict[dn.ModelToEntity<DeadnautAgentGameEntity>()];
        // Returns false here, so a witnessed siphon does not count in the flaw history.
        if (dngrp.Any())
        {
            dngrp.Random().Say(
                $"{dn.FirstName} looks shifty. Keep an eye on {dn.HimHerIt()}");
            return false;
        }

        var otherDN = EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>()
            .Where(otherDN => !otherDN.IsDead && otherDN.GetGameModel<AgentGameModel>() != dn).Random();

        if (DomainGameEntity.CurrentDomain.KnowledgeManager.SiphonKnowledge(0.05f))
        {
            if (otherDN != null)
            {
                otherDN.Say($"Looks like some data went missing");
            }
            else
            {
                dn.ModelToEntity<DeadnautAgentGameEntity>().Say($"I could get a good price on this data");
            }
        }

        // Returns true whether or not SiphonKnowledge reported a change.
        return true;
    }

    /// <summary>
    /// dn's suit dampens a random signal type by 0.2, and every visible deadnaut gets a
    /// relationship penalty toward dn. A coin toss decides whether a witness or dn speaks.
    /// </summary>
    private static bool TrySignalToNoise(AgentGameModel dn)
    {
        var reporter = dn.ModelToEntity<DeadnautAgentGameEntity>();

        LocEntity.GetDeadnautVisibilityGroups(sharedVisDict);

        var dngrp = sharedVisDict[dn.ModelToEntity<DeadnautAgentGameEntity>()];
        if (dngrp.Any() && Coin.Toss())
        {
            reporter = dngrp.Random();

            if (Coin.Toss())
            {
                reporter.Say($"{dn.FirstName} is spiking the signals again");
            }
            else
            {
                reporter.Say($"Who spiked the signals?");
            }
        }
        else
        {
            reporter.Say(
                $"Damn, my suit's interfering with our signals");
        }

        foreach (var d in dngrp)
        {
            var relBuff = new RelationshipBuff(d.GetGameModel<AgentGameModel>(), $"Frustrated with {dn.SecondName}", -1,
                60f * 1000f, new HashSet<DeadnautAgentGameEntity>() { dn.ModelToEntity<DeadnautAgentGameEntity>() },
                true);
            d.GetGameModel<AgentGameModel>().TryApplyBuff(relBuff);
        }

        // RandomEnum picks any value of SignalTypes, so the dampened channel differs from call to
        // call.
        GlitchManager.DampenSignal(EnumExtensions.RandomEnum<GlitchManager.SignalTypes>(), 0.2f);

        return true;
    }

    /// <summary>
    /// Applies a DeafBuff and, if it lands, replaces dn's queued activities with one of four random
    /// behaviours for the same 20–25 second span.
    /// </summary>
    private static bool TrySelectiveDeafness(AgentGameModel dn)
    {
        var reporter = dn.ModelToEntity<DeadnautAgentGameEntity>();
        // The same duration drives both the buff, in milliseconds, and the activity, so the two
        // end together.
        var duration = Random.Range(20f, 25f);
        var deafBuff = new DeafBuff(dn, "Can't receive orders", -1, duration * 1000f);
        // A rejected buff leaves dn's activities untouched.
        if (dn.TryApplyBuff(deafBuff))
        {
            var location = LocationGameEntity.CurrentLocation;
            reporter.Activities.ClearLane(0);
            reporter.Activities.RemoveAllActivitiesOfType<FlawSelectiveDeafnessActivity>();
            // Unity's integer Random.Range excludes the maximum, so option is 0, 1, 2 or 3, each
            // equally likely.
            var option = Random.Range(0, 4);
            var deafActivity = new FlawSelectiveDeafnessActivity(duration);
            reporter.Activities.Add(deafActivity, 1,
                ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);
            if (option == 0)
            {
                reporter.Say($"Strange. I'm not hearing any orders");
            }
            else if (option == 1)
            {
                // Candidate clues are alien agents within 6 world units that are not yet
                // investigated and can be reached from dn's position.
                var nearbyClues = EntityManager.GetEntitiesOfType<AlienAgentGameEntity>().Where(x =>
                    !x.Investigated &&
                    Vector3.Distance(x.transform.position, reporter.transform.position) <= 6f &&
                    location.CanReachPositionFromPosition(reporter.ModelPosition, x.ModelPosition));

                if (nearbyClues.Any())
                {
                    var randomClue = nearbyClues.Random();
                    var moveActivity = new MoveActivity(randomClue.transform.position, false, 1f);
                    var investigateActivity = new InvestigateClueActivity(randomClue, false);
                    reporter.Activities.Add(moveActivity, 0,
                        ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 0);
                    reporter.Activities.Add(investigateActivity, 0,
                        ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 1);
                    reporter.Say($"Comms are garbled. I'll keep investigating");
                }

                reporter.Say($"Strange. I'm not hearing any orders");
            }
            else if (option == 2)
            {
                // Candidate doors are within 6 world units, are not being hacked manually, are not
                // disabled and are not animating. They are shuffled so that the first usable one
                // is random.
                var nearbyDoors = EntityManager.GetEntitiesOfType<DoorGameEntity>().Where(x =>
                    Vector3.Distance(x.transform.position, reporter.transform.position) <= 6f &&
                    x.IsBeingManuallyHacked == false && x.IsDisabled == false &&
                    !x.GetUserInterfaceObject<DoorUserInterfaceObject>().IsAnimating);

                nearbyDoors = nearbyDoors.Shuffle();
                var itsOpen = false;
                if (nearbyDoors.Any())
                {
                    foreach (var randomDoor in nearbyDoors)
                    {
                        var closestPoint = Point.Empty;
                        // Doors with no accessible point next to them are skipped, and the loop
                        // moves on to the next shuffled door.
                        if (location.GetClosestAccessiblePointNextToPointFromPoint(reporter.ModelPosition,
                                location.WorldToModelPosition(randomDoor.transform.position), out closestPoint))
                        {
                            var moveActivity =
                                new MoveActivity(location.ModelToWorldPosition(closestPoint), false, 1f);
                            reporter.Activities.Add(moveActivity, 0,
                                ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 0);
                            Activity<AgentGameEntity> doorActivity;
                            if (randomDoor.DoorState == DoorGameEntity.DoorStates.Closed)
                            {
                                doorActivity = new OpenDoorActivity(randomDoor);
                            }
                            else
                            {
                                doorActivity = new CloseDoorActivity(randomDoor);
                            }

                            reporter.Activities.Add(doorActivity, 0,
                                ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 1);

                            // For an open door, the close is queued and the loop stops without
                            // setting itsOpen, so the fallback line below is also spoken.
                            if (randomDoor.DoorState != DoorGameEntity.DoorStates.Closed)
                            {
                                break;
                            }

                            // The end action fires only when the activity that ends is an
                            // OpenDoorActivity.
                            Func<Activity<AgentGameEntity>, bool> onActivityEndActionActivity = activity =>
                            {
                                if (activity is OpenDoorActivity)
                                {
                                    return true;
                                }

                                return false;
                            };

                            System.Action onActivityEndAction = () => { };
                            using var cachedPoints = PooledList<Point>.GetFreeCollection(32);
                            var dirToDoor = (randomDoor.transform.position -
                                             location.ModelToWorldPosition(closestPoint))
                                .normalized;
                            // Casts from the door 16 units further along the line from the
                            // approach point through the door. The last point returned becomes
                            // where dn walks after opening it.
                            location.Raycast(cachedPoints, location.WorldToModelPosition(randomDoor.transform.position),
                                location.WorldToModelPosition(randomDoor.transform.position + dirToDoor * 16f),
                                ignoreCollision: false);
                            if (cachedPoints.Any())
                            {
                                var movePastPoint = cachedPoints.Last();
                                // The walk past the door starts after a 0.1 delay. If the raycast
                                // returns no points, the end action stays empty.
                                onActivityEndAction = () =>
                                {
                                    var moveActivity =
                                        new MoveActivity(
                                            location.ModelToWorldPosition(movePastPoint),
                                            false, 1f);
                                    moveActivity.SetStartDelay(0.1f);
                                    reporter.Activities.Add(moveActivity, 0,
                                        ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite,
                                        -1);
                                };
                            }

                            reporter.SetOnActivityEndAction(onActivityEndActionActivity, onActivityEndAction);
                            itsOpen = true;
                            dn.ModelToEntity<DeadnautAgentGameEntity>().Say($"Did you say you wanted me to open that door?");
                            break;
                        }
                    }
                }

                // This runs when no door was opened, including when no door qualified or the door
                // was closed instead.
                if (!itsOpen)
                {
                    reporter.Say($"Strange. I'm not hearing any orders");
                }
            }
            else
            {
                // Any deadnaut entity other than dn is eligible, whatever its distance. dn follows
                // the chosen one for the deafness duration.
                var nearbyDeadnauts =
                    EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>().Where(x => x != reporter);
                if (nearbyDeadnauts.Any())
                {
                    reporter.Activities.Add(new FollowActivity(nearbyDeadnauts.Random(), duration),
                        1,
                        ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);
                    reporter.Say($"Anyone there? Damn comms down again. I'll just tag along");
                }
            }
        }

        return false;
    }
}
