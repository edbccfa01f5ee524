/*
 * Builds an event card reporting that sick crew have been quarantined in a room. The card text
 * comes from two coin tosses plus a fixed sentence that names the room. A randomly chosen crew
 * member writes a log naming the same room. GenerateEvent shuffles the crew and the accessible
 * rooms, and ranks medical, storage and living rooms first. A final toss pairs either a doubting
 * log with a -20 ATMOSPHERE power change, or an approving log with a door change of 20 around that
 * room.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class VectorPathogen1B : EventCardTemplate
{
    public VectorPathogen1B()
    {
        // TimeSpan(days, hours, minutes, seconds) gives one day and three hours, 27 hours in all.
        TimeToAdd = new System.TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var currentEvent = new EventCard(mission, this, predecessorEvent);

        var cText = new StringBuilder();

        // pick characters and places

        var charactersList = mission.Location.CrewAvailable.Where(c => c != currentEvent.Author).ToList().Shuffle().ToList();
        // The list excludes the author and needs at least one crew member, or First() throws;
        // secondChar and thirdChar are unused.
        var actingChar = charactersList.First();
        var secondChar = charactersList.ElementAtOrDefault(1);
        var thirdChar = charactersList.ElementAtOrDefault(2);


        // partition rank

        var priorityTypes = new HashSet<PlacesTemplateManager.PartitionTypes>()
        {PlacesTemplateManager.PartitionTypes.MEDICAL_LAB, PlacesTemplateManager.PartitionTypes.SICK_BAY, PlacesTemplateManager.PartitionTypes.MORGUE, PlacesTemplateManager.PartitionTypes.STOREROOM, PlacesTemplateManager.PartitionTypes.LIVING_QUARTERS, PlacesTemplateManager.PartitionTypes.DORMITORY};


        // The shuffle comes before a stable sort, so the pick stays random within each group.
        // OrderByDescending on a bool puts true first, so shuffled [Bridge, Sick bay, Engine,
        // Dormitory] becomes [Sick bay, Dormitory, Bridge, Engine]. With no priority room, First()
        // is a random room; an empty room list makes First() throw.
        var orderedPartitions = mission.Location.PartitionsAccessibleRoomsOnly.ToList().Shuffle().ToList().OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType)).ToList();


        // describe event

        if (Coin.Toss())
        {
            cText.AppendLine($"Several crew have taken ill. This is highly unusual. ");
        } else
        {
            cText.AppendLine($"Some crew members missed their shifts. Reports vary, but it doesn't seem like a coincidence. ");
        }

        if (Coin.Toss())
        {
            cText.AppendLine($"It's possibly related to the odd readings in the life support system. ");
        } else
        {
            cText.AppendLine($"We can't jump to any conclusions, but whatever's causing the anomalous atmospheric readings may be responsible. ");
        }

        // The list is not reshuffled, so orderedPartitions.First() here, in both logs and in the
        // door change all refer to the same room.
        cText.AppendLine($"I've ordered the crew to be taken to {orderedPartitions.First().FullName} and quarantined. We'll need to investigate. ");

        currentEvent.EventCardText = cText.ToString();

        if (Coin.Toss())
        {
            // The log is opened one minute after the card date, and its entry is stamped twelve
            // minutes after it.
            actingChar.OpenCrewLog(currentEvent.Date.AddMinutes(1)).LoadLogEvent(currentEvent.Date.AddMinutes(12), $"{currentEvent.Author.SecondNameAndRank} wants us to lock the sick in {orderedPartitions.First().FullName}. Doesn't seem right. ");

            MissionBuilder.AdjustPower(mission.Location, PlacesTemplateManager.PowerFactors.ATMOSPHERE, -20);

        } else
        {
            actingChar.OpenCrewLog(currentEvent.Date.AddMinutes(1)).LoadLogEvent(currentEvent.Date.AddMinutes(12), $"{currentEvent.Author.SecondNameAndRank} made the right choice in sealing the sick crew members in {orderedPartitions.First().FullName}. ");
            MissionBuilder.AdjustDoorsAroundPartition(mission.Location, orderedPartitions.First(), 20);
        }

        return currentEvent;
    }
}
