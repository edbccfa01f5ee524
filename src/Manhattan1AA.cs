/*
 * Builds a journal card hinting that crew are sabotaging a piece of research tech. It then leaves
 * a matching crew log and changes the doors around the room the card points at. Two independent
 * Coin.Toss calls each pick one of two text lines, and a third picks the log line. The room and
 * the tech name are chosen once and shared by the text, the log and the door change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class Manhattan1AA : EventCardTemplate
{
    public Manhattan1AA()
    {

        // TimeSpan(1, 3, 0, 0, 0) is one day and three hours, 27 hours in all.
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);

    }
    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard newEvent = new EventCard(mission, this, predecessorEvent);

        StringBuilder stringBuilder = new StringBuilder();

        HashSet<PlacesTemplateManager.PartitionTypes> priorityTypes = new HashSet<PlacesTemplateManager.PartitionTypes>() { PlacesTemplateManager.PartitionTypes.CARGO_HOLD, PlacesTemplateManager.PartitionTypes.STOREROOM, PlacesTemplateManager.PartitionTypes.LIVING_QUARTERS, PlacesTemplateManager.PartitionTypes.DORMITORY, PlacesTemplateManager.PartitionTypes.WEAPON_LAB };
        // OrderByDescending on a bool puts true first and is a stable sort, so rooms of the five
        // listed types come first in their shuffled order, followed by the rest. A ship with none
        // of those types still yields a room.
        List<PartitionGameModel> appropriatePartitions = mission.Location.PartitionsAccessibleRoomsOnly.Shuffle().ToList().OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType)).ToList();

        string lieAboutTech = MissionBuilder.GetRandomTechJargon(true);
        PartitionGameModel partitionInQuestion = appropriatePartitions.First();

        if (Coin.Toss())
        {
            stringBuilder.AppendLine($"I don't want to jump to any conclusions, but some of our more passivist crew members may be causing trouble. ");
        }
        else
        {
            stringBuilder.AppendLine($"Perhaps those discontented whispers are turning into actions. ");
        }
        if (Coin.Toss())
        {
            stringBuilder.AppendLine($"The {lieAboutTech}, a crucial piece of our research, is malfunctioning. ");
        }
        else
        {
            stringBuilder.AppendLine($"The {lieAboutTech} is offline. If it was intentional, then the only way someone could access it would be by going through {partitionInQuestion.FullName}. ");
        }

        newEvent.EventCardText = stringBuilder.ToString();

        // The author is filtered out before shuffling, so the log writer is never the card's
        // author; First needs at least one other available crew member.
        List<AlienAgentGameModel> crewMembers = mission.Location.CrewAvailable.Where(c => c != newEvent.Author).ToList().Shuffle().ToList();
        AlienAgentGameModel aboutCrewMember = crewMembers.First();


        if (Coin.Toss())
        {
            aboutCrewMember.OpenCrewLog(newEvent.Date.AddMinutes(1)).LoadLogEvent(newEvent.Date.AddMinutes(12), $"Just heard the {lieAboutTech} isn't working. Apparently it's crucial to the mission. ");
        }
        else
        {
            aboutCrewMember.OpenCrewLog(newEvent.Date.AddMinutes(1)).LoadLogEvent(newEvent.Date.AddMinutes(12), $"Why has {newEvent.Author.SecondNameAndRank} locked down {partitionInQuestion.FullName}? ");
        }


        // This runs whichever text branch was picked, so the doors change even when the text never
        // named the room.
        MissionBuilder.AdjustDoorsAroundPartition(mission.Location, partitionInQuestion, 30);


        return newEvent;
    }
}
