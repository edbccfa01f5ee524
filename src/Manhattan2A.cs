/*
 * Builds a card in which the author rounds up suspected saboteurs and locks down a room. When
 * enough crew remain, it also records a crew log and places four of them as corpses in that room.
 * The room is the first of a priority-ordered list and is reused for the text, the log, the doors
 * and the corpses. The card text is set before the crew count check, so both paths return it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class Manhattan2A : EventCardTemplate
{
    public Manhattan2A()
    {

        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);

    }
    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard newEvent = new EventCard(mission, this, predecessorEvent);

        StringBuilder stringBuilder = new StringBuilder();
        HashSet<PlacesTemplateManager.PartitionTypes> priorityTypes = new HashSet<PlacesTemplateManager.PartitionTypes>() { PlacesTemplateManager.PartitionTypes.CELL, PlacesTemplateManager.PartitionTypes.CARGO_HOLD, PlacesTemplateManager.PartitionTypes.STOREROOM, PlacesTemplateManager.PartitionTypes.LIVING_QUARTERS, PlacesTemplateManager.PartitionTypes.DORMITORY, PlacesTemplateManager.PartitionTypes.WEAPON_LAB };
        // All six listed types rank equally, so a cell has no precedence over a storeroom; which
        // priority room comes first is left to the shuffle.
        List<PartitionGameModel> appropriatePartitions = mission.Location.PartitionsAccessibleRoomsOnly.Shuffle().ToList().OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType)).ToList();

        if (Coin.Toss())
        {
            stringBuilder.AppendLine($"I've rounded up several of the crew. ");
        }
        else
        {
            stringBuilder.AppendLine($"I'm now confident that some crew members are planning to sabotage our mission. ");
        }
        if (Coin.Toss())
        {
            stringBuilder.AppendLine($"I'd like to shoot them out the airlock, but I'll wait until we get back to Command. ");
        }
        else
        {
            stringBuilder.AppendLine($"I've confined them to {appropriatePartitions.First().FullName}. ");
        }

        newEvent.EventCardText = stringBuilder.ToString();

        List<AlienAgentGameModel> crewMembers = mission.Location.CrewAvailable.Where(c => c != newEvent.Author).ToList().Shuffle().ToList();
        // For example, six available crew including the author leave five others, enough for A to
        // E. Five including the author leave four, so only the doors change and no log or corpse
        // is added.
        if (crewMembers.Count < 5)
        {
            MissionBuilder.AdjustDoorsAroundPartition(mission.Location, appropriatePartitions.First(), 20);
            return newEvent;
        }
        AlienAgentGameModel aboutCrewMemberA = crewMembers.First();
        AlienAgentGameModel aboutCrewMemberB = crewMembers[1];
        // Indexing up to [4] needs at least five crew besides the author; with fewer, the card
        // keeps its text and the locked doors. B to E are distinct because they come from one shuffled
        // list.
        AlienAgentGameModel aboutCrewMemberC = crewMembers[2];
        AlienAgentGameModel aboutCrewMemberD = crewMembers[3];
        AlienAgentGameModel aboutCrewMemberE = crewMembers[4];

        if (Coin.Toss())
        {
            // Only B and C are named here; D and E appear only as the corpses placed below.
            aboutCrewMemberA.OpenCrewLog(newEvent.Date.AddMinutes(1)).LoadLogEvent(newEvent.Date.AddMinutes(12), $"{newEvent.Author.SecondNameAndRank} just announced that {aboutCrewMemberB.SecondName}, {aboutCrewMemberC.SecondName} and others have been trying to sabotage the mission. They're locked up in {appropriatePartitions.First()} ");
        }
        else
        {
            aboutCrewMemberA.OpenCrewLog(newEvent.Date.AddMinutes(1)).LoadLogEvent(newEvent.Date.AddMinutes(12), $"{newEvent.Author.SecondNameAndRank} has ordered us to secure {appropriatePartitions.First().FullName} to hold the traitors. ");
        }


        MissionBuilder.AdjustDoorsAroundPartition(mission.Location, appropriatePartitions.First(), 20);
        // A writes the log and is not placed. B to E each get a PlaceCorpse call in the same room
        // whose doors were just adjusted.
        MissionBuilder.PlaceCorpse(mission.Location, appropriatePartitions.First(), aboutCrewMemberB, true, false, false);
        MissionBuilder.PlaceCorpse(mission.Location, appropriatePartitions.First(), aboutCrewMemberC, true, false, false);
        MissionBuilder.PlaceCorpse(mission.Location, appropriatePartitions.First(), aboutCrewMemberD, true, false, false);
        MissionBuilder.PlaceCorpse(mission.Location, appropriatePartitions.First(), aboutCrewMemberE, true, false, false);

        return newEvent;
    }
}
