/*
 * Reports missed shifts and quarantines crew in two rooms, preferring storage, living and weapon
 * lab rooms. Accessible rooms are shuffled and sorted so that preferred types come first. The
 * first two entries are named in the card text and get their surrounding doors adjusted. A random
 * crew member other than the author logs support or scorn for the quarantine, naming the first
 * room.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class VectorPathogen1AA : EventCardTemplate
{
    public VectorPathogen1AA()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard eventCard = new EventCard(mission, this, predecessorEvent);
        StringBuilder sb = new StringBuilder();

        List<AlienAgentGameModel> knownCrewmembers = mission.Location.CrewAvailable.Where(c => c != eventCard.Author).ToList().Shuffle().ToList();
        // First throws InvalidOperationException unless at least one crew member besides the
        // author is available.
        AlienAgentGameModel first = knownCrewmembers.First();
        var second = knownCrewmembers.ElementAtOrDefault(1);
        var third = knownCrewmembers.ElementAtOrDefault(2);

        // Room types to prefer for the quarantine; a HashSet gives a quick Contains check in the
        // sort key.
        var priorityTypes = new HashSet<PlacesTemplateManager.PartitionTypes>
        {
            PlacesTemplateManager.PartitionTypes.CARGO_HOLD,
            PlacesTemplateManager.PartitionTypes.STOREROOM,
            PlacesTemplateManager.PartitionTypes.LIVING_QUARTERS,
            PlacesTemplateManager.PartitionTypes.DORMITORY,
            PlacesTemplateManager.PartitionTypes.WEAPON_LAB,
        };
        // Shuffle, then a stable sort on a bool key with true ahead of false, so preferred rooms
        // come first in random order and the rest follow. Example: shuffled [Engine, Dormitory,
        // Bridge, Storeroom] gives keys [false, true, false, true] and the result [Dormitory,
        // Storeroom, Engine, Bridge].
        List<PartitionGameModel> priorityPartitions = mission.Location.PartitionsAccessibleRoomsOnly.Shuffle().ToList().OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType)).ToList();

        // Find problem type
        if (Coin.Toss())
            sb.AppendLine($"We might have a contagion on board. Several crew members have missed their shifts. ");
        else
            sb.AppendLine($"Seems like several crew members have missed their shifts. ");
        if (Coin.Toss())
            sb.AppendLine($"Fortunately, it's nothing serious. The crew seem weak, but they're on the mend. ");
        else
            sb.AppendLine($"It might be serious. If it is contagious and airborne, then it's probably got something to the strange readings in the atmospherics. ");

        // Needs at least two accessible rooms; priorityPartitions[1] throws
        // ArgumentOutOfRangeException otherwise.
        sb.AppendLine($"Whatever the cause, I've quarantined the crew in {priorityPartitions.First().FullName} and {priorityPartitions[1].FullName} for the time being. ");
        eventCard.EventCardText = sb.ToString();

        // Both log variants name only the first quarantined room.
        if (Coin.Toss())
            first.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(12), $"More crew have fallen ill. Something about a contagion. {priorityPartitions.First().FullName} has been turned into a quarantine zone. ");
        else
            first.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(12), $"Ridiculous. Everyone's feeling fine. No need to lock people up in {priorityPartitions.First().FullName}. ");

        // Both quarantined rooms get their surrounding doors adjusted by 20, matching the two
        // rooms named in the card text.
        MissionBuilder.AdjustDoorsAroundPartition(mission.Location, priorityPartitions.First(), 20);
        MissionBuilder.AdjustDoorsAroundPartition(mission.Location, priorityPartitions[1], 20);
        return eventCard;
    }
}
