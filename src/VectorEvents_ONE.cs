/*
 * Builds event cards for a portal and rift storyline, each an EventCardTemplate subclass whose
 * constructor sets TimeToAdd. Each GenerateEvent creates an EventCard from the mission, the
 * template and the predecessor card. Most then pick crew other than the card's author, and some
 * pick accessible rooms. Each writes narrative into a StringBuilder and changes the mission
 * through MissionBuilder calls for corpses, sentinels, doors, power and security. The text is
 * stored in EventCardText, and Coin.Toss results choose between alternative crew log entries or
 * world changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// Card where missing crew reappear dead beside a portal in a room that is then sealed. It needs at
/// least one accessible room as well as the crew noted below.
/// </summary>
public class VectorPortal1AB : EventCardTemplate
{
    /// <summary>
    /// TimeToAdd is set after the base constructor runs, so this value replaces any value the base
    /// gave it.
    /// </summary>
    public VectorPortal1AB() : base()
    {
        // TimeSpan(days, hours, minutes, seconds) gives one day and three hours here. Every
        // template in this file uses the same span.
        TimeToAdd = new TimeSpan(1, 3, 0, 0);
    }

    /// <summary>
    /// Returns the new card with its text set. It also leaves corpses and door changes in the
    /// chosen room and a log entry written by a fourth crew member.
    /// </summary>
    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        // The card is created first so that its Author can be excluded from the crew picks and its
        // Date can stamp the log entries.
        EventCard eCard = new EventCard(mission, this, predecessorEvent);
        StringBuilder outcome = new StringBuilder();

        // Rooms of these types are preferred. OrderByDescending on a bool key puts rooms whose
        // type is in this set ahead of the rest. LINQ ordering is stable, so the order from
        // Shuffle is kept inside each group. First() then takes a priority room if any exists,
        // otherwise any accessible room, and throws if there are none.
        HashSet<PlacesTemplateManager.PartitionTypes> priorityTypes = new HashSet<PlacesTemplateManager.PartitionTypes> {  PlacesTemplateManager.PartitionTypes.CARGO_HOLD,
                                                                                               PlacesTemplateManager.PartitionTypes.STOREROOM,
                                                                                               PlacesTemplateManager.PartitionTypes.LIVING_QUARTERS,
                                                                                               PlacesTemplateManager.PartitionTypes.DORMITORY,
                                                                                               PlacesTemplateManager.PartitionTypes.WEAPON_LAB
                                                                                            };

        // 1) Select a partition (if possible, get a priority type)
        PartitionGameModel anomalyLocation = mission.Location.PartitionsAccessibleRoomsOnly.Shuffle<PartitionGameModel>()
                                                                        .ToList<PartitionGameModel>()
                                                                        .OrderByDescending<PartitionGameModel, bool>(p => priorityTypes.Contains(p.partitionTemplate.partitionType))
                                                                        .ToList<PartitionGameModel>()
                                                                        .First();

        // 2) Pick individuals (excluding the author) that are in the location
        List<AlienAgentGameModel> others = mission.Location.CrewAvailable.Where(c => c != eCard.Author).Shuffle().ToList<AlienAgentGameModel>();
        // Needs at least four crew besides the author. With fewer, First() or the indexers throw.
        // taker5 is picked but never used here.
        AlienAgentGameModel taker1 = others.First();
        AlienAgentGameModel taker2 = others[1];
        AlienAgentGameModel taker3 = others[2];
        AlienAgentGameModel taker4 = others[3];
        AlienAgentGameModel taker5 = others.ElementAtOrDefault(4);

        // Only the first three picks are named in the card text. taker4 is kept for the log entry
        // below.
        outcome.AppendLine($"There's been a disturbing turn of events. {taker1.SecondName}, {taker2.SecondName}, {taker3.SecondName} and several others who vanished recently have all appeared in the {anomalyLocation.FullName}. They didn't appear intact, however. Their bodies had been warped and twisted apart. ");
        outcome.AppendLine($"But at least we've solved a piece of the puzzle: a portal appeared alongside the crew. It looks stable and, if it weren't for the carnage, I'd say it was harmless. Nonetheless, we've sealed the room. ");

        // Close and lock the surrounding doors
        MissionBuilder.AdjustDoorsAroundPartition(mission.Location, anomalyLocation, HackableStates.CLOSED);
        MissionBuilder.AdjustDoorsAroundPartition(mission.Location, anomalyLocation, 40);

        // Place some corpses - no parts, no clues
        MissionBuilder.PlaceCorpse(mission.Location, anomalyLocation, taker1, true, false, false);
        MissionBuilder.PlaceCorpse(mission.Location, anomalyLocation, taker2, true, false, false);
        MissionBuilder.PlaceCorpse(mission.Location, anomalyLocation, taker3, true, false, false);

        // The text is fixed here, before the coin toss, because neither log branch appends to
        // outcome.
        eCard.EventCardText = outcome.ToString();

        // taker4 writes the log either way. The coin only picks whether the entry guesses at a
        // lockdown or reveals what happened to the crew.
        if (Coin.Toss())
        {
            // The log opens one minute after the card's Date and the entry is stamped twelve
            // minutes after it. For a card dated 08:00, the log opens at 08:01 and the entry reads
            // 08:12.
            taker4.OpenCrewLog(eCard.Date.AddMinutes(1))
                     .LoadLogEvent(eCard.Date.AddMinutes(12), $"{anomalyLocation.FullName} has been locked down. Apparently someone was injured. Wonder if it has anything to do with the missing crew? ");
        }
        else
        {
            taker4.OpenCrewLog(eCard.Date.AddMinutes(1))
                                 .LoadLogEvent(eCard.Date.AddMinutes(12), $"{eCard.Author.SecondNameAndRank} asked me to keep it quiet, but I know what happened to the crew. They were... mangled. Something to do with an energy field. ");
        }

        return eCard;
    }

}

/// <summary>
/// Card where an advisor proposes cutting the portal's link by raising signal dampening. It needs
/// at least one crew member besides the author.
/// </summary>
public class VectorPortal2A : EventCardTemplate
{
    public VectorPortal2A() : base()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard eCard = new EventCard(mission, this, predecessorEvent);
        StringBuilder outcome = new StringBuilder();

        // 2) Pick individuals (excluding the author) that are in the location
        List<AlienAgentGameModel> others = mission.Location.CrewAvailable.Where(c => c != eCard.Author).Shuffle().ToList<AlienAgentGameModel>();
        // First() throws when the author is the only crew member available.
        AlienAgentGameModel advisor = others.First();

        // The advisor named in the text is the same crew member who writes the log entry below.
        outcome.AppendLine($"We have to get rid of that portal or whatever it is. {advisor.SecondNameAndRank} thinks it's being projected from outside the ship. If we boost the signal dampening, we might be able to sever the link. ");

        // Boost signal dampening
        MissionBuilder.AdjustPower(mission.Location, PlacesTemplateManager.PowerFactors.SECURITY, 20);
        // Security power and signal dampening each rise by 20 before any coin toss, so both log
        // variants below follow the same world change.
        MissionBuilder.AdjustSecurity(mission.Location, PlacesTemplateManager.SecurityFactors.SIGNAL_DAMP, 20);

        eCard.EventCardText = outcome.ToString();

        // One entry looks ahead to the plan and the other reports that it failed, but the mission
        // state is identical either way.
        if (Coin.Toss())
        {
            advisor.OpenCrewLog(eCard.Date.AddMinutes(1))
                     .LoadLogEvent(eCard.Date.AddMinutes(12), $"{eCard.Author.SecondNameAndRank} took my advice on the portal. Looks like there's another origin point, but it isn't on the ship. If I power up the signal dampening, then we could cut the cord. ");
        }
        else
        {
            advisor.OpenCrewLog(eCard.Date.AddMinutes(1))
                 .LoadLogEvent(eCard.Date.AddMinutes(12), $"I could have sworn that would work. I tried using the signal dampener to break the connection between this side of the portal and wherever it originated from. No luck. ");
        }
        return eCard;
    }

}

/// <summary>
/// Card introducing a rift that moves crew between rooms. It needs two crew besides the author and
/// at least two accessible rooms.
/// </summary>
public class VectorPortal1B : EventCardTemplate
{
    public VectorPortal1B() : base()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard eCard = new EventCard(mission, this, predecessorEvent);
        StringBuilder outcome = new StringBuilder();

        // 2) Pick individuals (excluding the author) that are in the location
        List<AlienAgentGameModel> others = mission.Location.CrewAvailable.Where(c => c != eCard.Author).Shuffle().ToList<AlienAgentGameModel>();
        AlienAgentGameModel taker1 = others.First();
        AlienAgentGameModel taker2 = others[1];
        // Needs at least two other crew. taker3 is not used afterwards.
        AlienAgentGameModel taker3 = others.ElementAtOrDefault(2);

        // One toss drives both the third sentence of the text and the change applied below, so the
        // narrative and the mission stay in step. False places five sentinels; true raises
        // security power by 30.
        bool doPowerChange = Coin.Toss();

        outcome.AppendLine($"I'm finding it hard to believe, but the ship has become home to some kind of spatial rift. It's seemingly harmless. Some of the crew have walked through it, only to come out at another point on the ship. ");
        outcome.AppendLine($"It is of course a threat and the crew have been ordered to stay away from it until we can study it. ");
        outcome.AppendLine($"{((doPowerChange) ? "It seems to be draining the ship's power, so I've increased life support just in case" : "It may be localised to the ship, but I can't be sure. We'll put some more sentinels in for good measure")}. ");

        if (!doPowerChange)
        {
            for (int i = 0; i < 5; i++)
            {
                MissionBuilder.PlaceSentinel(mission.Location, 0, 2, true);
            }
        }
        else
        {
            MissionBuilder.AdjustPower(mission.Location, PlacesTemplateManager.PowerFactors.SECURITY, 30);
        }

        // outcome is complete here. The room picks and log entry that follow do not add to the
        // card text.
        eCard.EventCardText = outcome.ToString();

        // Shuffle partitions to get two entries
        List<PartitionGameModel> partitions = mission.Location.PartitionsAccessibleRoomsOnly.Shuffle<PartitionGameModel>()
                                                                             .ToList<PartitionGameModel>();
        // partitions[1] throws when fewer than two accessible rooms exist. The two picks come from
        // different positions in the list and serve as the rift's entry and exit in the log text.
        PartitionGameModel newLocation = partitions.First();
        PartitionGameModel newLocation2 = partitions[1];

        // taker1 writes the entry in both branches. The first branch retells taker2's trip through
        // the rift, naming both rooms. The second branch has taker1 planning to sneak through.
        if (Coin.Toss())
        {
            taker1.OpenCrewLog(eCard.Date.AddMinutes(1))
                     .LoadLogEvent(eCard.Date.AddMinutes(12), $"{taker2.SecondName} says {taker2.HeSheIt()} walked through the rift. It opened in {newLocation.FullName} and zapped {taker2.HimHerIt()} to {newLocation2.FullName}. ");
        }
        else
        {
            taker1.OpenCrewLog(eCard.Date.AddMinutes(1))
                                 .LoadLogEvent(eCard.Date.AddMinutes(12), $"The rift just opened in {newLocation.FullName}. {eCard.Author.SecondNameAndRank} ordered us to leave it alone, but I might sneak through. ");
            // Only this branch sets IsDead, so here the writer of the log is marked dead once the
            // card is generated.
            taker1.IsDead = true;
        }

        return eCard;
    }

}

/// <summary>
/// Card where three crew turn up dead and aged after using the rift. It needs four crew besides the
/// author and at least one accessible room.
/// </summary>
public class VectorPortal1BA : EventCardTemplate
{
    public VectorPortal1BA() : base()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard eCard = new EventCard(mission, this, predecessorEvent);
        StringBuilder outcome = new StringBuilder();

        // 2) Pick individuals (excluding the author) that are in the location
        List<AlienAgentGameModel> others = mission.Location.CrewAvailable.Where(c => c != eCard.Author).Shuffle().ToList<AlienAgentGameModel>();
        AlienAgentGameModel taker1 = others.First();
        AlienAgentGameModel taker2 = others[1];
        AlienAgentGameModel taker3 = others[2];
        // others[3] throws when fewer than four crew besides the author are available. The first
        // three picks become corpses and taker4 writes the log.
        AlienAgentGameModel taker4 = others[3];

        // These are the room types preferred for the corpses. The ordering and First() below pick
        // a room the same way as in VectorPortal1AB, falling back to any accessible room.
        HashSet<PlacesTemplateManager.PartitionTypes> priorityTypes = new HashSet<PlacesTemplateManager.PartitionTypes> {  PlacesTemplateManager.PartitionTypes.MEDICAL_LAB,
                                                                                               PlacesTemplateManager.PartitionTypes.MORGUE,
                                                                                               PlacesTemplateManager.PartitionTypes.LIVING_QUARTERS,
                                                                                               PlacesTemplateManager.PartitionTypes.DORMITORY,
                                                                                               PlacesTemplateManager.PartitionTypes.SICK_BAY
                                                                                            };

        // 1) Select a partition (if possible, get a priority type)
        PartitionGameModel anomalyLocation = mission.Location.PartitionsAccessibleRoomsOnly.Shuffle<PartitionGameModel>()
                                                                        .ToList<PartitionGameModel>()
                                                                        .OrderByDescending<PartitionGameModel, bool>(p => priorityTypes.Contains(p.partitionTemplate.partitionType))
                                                                        .ToList<PartitionGameModel>()
                                                                        .First();

        // Place some corpses - no parts, no clues
        MissionBuilder.PlaceCorpse(mission.Location, anomalyLocation, taker1, true, false, false);
        MissionBuilder.PlaceCorpse(mission.Location, anomalyLocation, taker2, true, false, false);
        MissionBuilder.PlaceCorpse(mission.Location, anomalyLocation, taker3, true, false, false);

        // The text speaks of three dead, matching the three PlaceCorpse calls above.
        outcome.AppendLine($"Fools. Despite my order to leave the rift alone, some crew continued passing through it. Only this time, three have turned up dead. ");
        outcome.AppendLine($"The strangest thing: their bodies had aged considerably. Whatever happened in the instant when they stepped in and out of the portal seems to have lasted several decades. ");

        eCard.EventCardText = outcome.ToString();

        // taker4 writes either an eyewitness entry or a rumour about the same three crew. The
        // rumour branch also sets taker1.IsDead.
        if (Coin.Toss())
        {
            taker4.OpenCrewLog(eCard.Date.AddMinutes(1))
                     .LoadLogEvent(eCard.Date.AddMinutes(12), $"You won't believe this. {taker1.SecondName}, {taker2.SecondName} and {taker3.SecondName} just stepped into the rift and emerged, dead. ");
        }
        else
        {
            taker4.OpenCrewLog(eCard.Date.AddMinutes(1))
                                 .LoadLogEvent(eCard.Date.AddMinutes(12), $"I heard a rumour that {taker1.SecondName}, {taker2.SecondName} and {taker3.SecondName} weren't killed by the rift. They died of old age. ");
            taker1.IsDead = true;
        }

        return eCard;
    }

}

/// <summary>
/// Card where rift users reappear dead outside the ship. It uses the same crew picks, room
/// preference and corpse placement as VectorPortal1BA, including its need for four crew besides the
/// author.
/// </summary>
public class VectorPortal1BB : EventCardTemplate
{
    public VectorPortal1BB() : base()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard eCard = new EventCard(mission, this, predecessorEvent);
        StringBuilder outcome = new StringBuilder();

        // 2) Pick individuals (excluding the author) that are in the location
        List<AlienAgentGameModel> others = mission.Location.CrewAvailable.Where(c => c != eCard.Author).Shuffle().ToList<AlienAgentGameModel>();
        AlienAgentGameModel taker1 = others.First();
        AlienAgentGameModel taker2 = others[1];
        AlienAgentGameModel taker3 = others[2];
        AlienAgentGameModel taker4 = others[3];

        // Same priority room types as VectorPortal1BA.
        HashSet<PlacesTemplateManager.PartitionTypes> priorityTypes = new HashSet<PlacesTemplateManager.PartitionTypes> {  PlacesTemplateManager.PartitionTypes.MEDICAL_LAB,
                                                                                               PlacesTemplateManager.PartitionTypes.MORGUE,
                                                                                               PlacesTemplateManager.PartitionTypes.LIVING_QUARTERS,
                                                                                               PlacesTemplateManager.PartitionTypes.DORMITORY,
                                                                                               PlacesTemplateManager.PartitionTypes.SICK_BAY
                                                                                            };

        // 1) Select a partition (if possible, get a priority type)
        PartitionGameModel anomalyLocation = mission.Location.PartitionsAccessibleRoomsOnly.Shuffle<PartitionGameModel>()
                                                                        .ToList<PartitionGameModel>()
                                                                        .OrderByDescending<PartitionGameModel, bool>(p => priorityTypes.Contains(p.partitionTemplate.partitionType))
                                                                        .ToList<PartitionGameModel>()
                                                                        .First();

        // Place some corpses - no parts, no clues
        MissionBuilder.PlaceCorpse(mission.Location, anomalyLocation, taker1, true, false, false);
        MissionBuilder.PlaceCorpse(mission.Location, anomalyLocation, taker2, true, false, false);
        MissionBuilder.PlaceCorpse(mission.Location, anomalyLocation, taker3, true, false, false);

        outcome.AppendLine($"Several crew disobeyed my order to leave the rift alone. Their bodies are now floating outside the ship. Instead of popping up somewhere else inside, it seems the rift - whatever it is - miscalculated. ");

        eCard.EventCardText = outcome.ToString();

        // Unlike VectorPortal1BA, neither branch changes any crew state. The coin only picks the
        // wording of taker4's entry.
        if (Coin.Toss())
        {
            taker4.OpenCrewLog(eCard.Date.AddMinutes(1))
                     .LoadLogEvent(eCard.Date.AddMinutes(12), $"We're all a bit distressed. {taker1.SecondName}, {taker2.SecondName} and {taker3.SecondName} just stepped into the rift and reappared outside. ");
        }
        else
        {
            taker4.OpenCrewLog(eCard.Date.AddMinutes(1))
                                 .LoadLogEvent(eCard.Date.AddMinutes(12), $"{taker1.SecondName}, {taker2.SecondName} and {taker3.SecondName} decided to have one last bit of fun with the rift. Fools. They ended up outside the ship, dead. ");
        }

        return eCard;
    }

}

/// <summary>
/// Card warning that something could come through the portal. The coin toss picks both the log
/// entry and the defence that is applied.
/// </summary>
public class VectorPortal2B : EventCardTemplate
{
    public VectorPortal2B() : base()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard eCard = new EventCard(mission, this, predecessorEvent);
        StringBuilder outcome = new StringBuilder();

        // 2) Pick individuals (excluding the author) that are in the location
        List<AlienAgentGameModel> others = mission.Location.CrewAvailable.Where(c => c != eCard.Author).Shuffle().ToList<AlienAgentGameModel>();
        // Only one crew member besides the author is needed. First() throws if there is none.
        AlienAgentGameModel taker1 = others.First();

        // taker1 is named in the card text and also writes the log entry below.
        outcome.AppendLine($"That portal is clearly a threat to the ship and crew. {taker1.SecondNameAndRank} thinks it's being projected from outside the ship. That means something could come through. ");

        eCard.EventCardText = outcome.ToString();

        // The true branch raises security power and sentinel power by 20 each and places five
        // sentinels. The other branch only raises door locks by 20. Each branch's log text
        // describes its own change.
        if (Coin.Toss())
        {
            taker1.OpenCrewLog(eCard.Date.AddMinutes(1))
                     .LoadLogEvent(eCard.Date.AddMinutes(12), $"{eCard.Author.SecondNameAndRank} took my advice on the portal. If the portal is being projected from another point, then something could come through it. {eCard.Author.SecondNameAndRank} has ordered us to place more sentinels around the ship. ");

            MissionBuilder.AdjustPower(mission.Location, PlacesTemplateManager.PowerFactors.SECURITY, 20);
            MissionBuilder.AdjustSecurity(mission.Location, PlacesTemplateManager.SecurityFactors.SENTINEL_POWER, 20);
            for (int i = 0; i < 5; i++)
            {
                MissionBuilder.PlaceSentinel(mission.Location, 0, 2, true);
            }
        }
        else
        {
            taker1.OpenCrewLog(eCard.Date.AddMinutes(1))
                                 .LoadLogEvent(eCard.Date.AddMinutes(12), $"{eCard.Author.SecondNameAndRank} ordered us to boost the bulkheads. If something does come through the portals, then we may be able to contain it. ");
            MissionBuilder.AdjustSecurity(mission.Location, PlacesTemplateManager.SecurityFactors.DOOR_LOCKS, 20);
        }

        return eCard;
    }

}

/// <summary>
/// Card where lifeforms arrive through the portal. It picks no crew or rooms, so only the mission
/// location is used and no crew count is required.
/// </summary>
public class VectorPortal3 : EventCardTemplate
{
    public VectorPortal3() : base()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard eCard = new EventCard(mission, this, predecessorEvent);
        StringBuilder outcome = new StringBuilder();

        outcome.AppendLine($"What I feared is now a reality: the portal originates from somewhere else. Perhaps a distant place, or maybe another realm entirely. ");

        // The coin picks both the second sentence and the change: five sentinels, or door locks
        // raised by 20.
        if (Coin.Toss())
        {
            outcome.AppendLine($"There are now several lifeforms on the ship. We're bringing more sentinels online. ");
            for (int i = 0; i < 5; i++)
            {
                MissionBuilder.PlaceSentinel(mission.Location, 0, 2, true);
            }
        }
        else
        {
            outcome.AppendLine($"Just moments ago, a lifeform was detected. Now, several crew are missing. Our best hope is to lock down the bulkheads and try and slow them down. ");
            MissionBuilder.AdjustSecurity(mission.Location, PlacesTemplateManager.SecurityFactors.DOOR_LOCKS, 20);
        }

        // This is assigned after the toss because both branches append to outcome. Moving it above
        // the toss would drop their sentence from the card.
        eCard.EventCardText = outcome.ToString();

        return eCard;
    }

}
