/*
 * Reports that the crew who fell ill are back at their posts and feel better than before. Two coin
 * tosses build the card text. A random crew member other than the author writes one of two logs
 * about feeling better. Accessible rooms are ranked with medical, morgue, storage and living types
 * first, but no door, power or security value changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class VectorPathogen1AB : EventCardTemplate
{
    public VectorPathogen1AB()
    {
        // One day and three hours (days, hours, minutes, seconds).
        TimeToAdd = new TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard eventCard = new EventCard(mission, this, predecessorEvent);
        StringBuilder sb = new StringBuilder();

        // One crew member besides the author is required; only first is used.
        List<AlienAgentGameModel> knownCrewmembers = mission.Location.CrewAvailable.Where(c => c != eventCard.Author).ToList().Shuffle().ToList();
        AlienAgentGameModel first = knownCrewmembers.First();
        var second = knownCrewmembers.ElementAtOrDefault(1);
        var third = knownCrewmembers.ElementAtOrDefault(2);

        // Medical lab, sick bay and morgue join the storage and living types as preferred rooms.
        var priorityTypes = new HashSet<PlacesTemplateManager.PartitionTypes>
        {
            PlacesTemplateManager.PartitionTypes.MEDICAL_LAB,
            PlacesTemplateManager.PartitionTypes.SICK_BAY,
            PlacesTemplateManager.PartitionTypes.MORGUE,
            PlacesTemplateManager.PartitionTypes.CARGO_HOLD,
            PlacesTemplateManager.PartitionTypes.STOREROOM,
            PlacesTemplateManager.PartitionTypes.LIVING_QUARTERS,
            PlacesTemplateManager.PartitionTypes.DORMITORY,
        };
        // Shuffled, then stably sorted with preferred types first, so ties keep their random
        // order; for example shuffled [Bridge, Morgue, Galley] gives [Morgue, Bridge, Galley].
        List<PartitionGameModel> priorityPartitions = mission.Location.PartitionsAccessibleRoomsOnly.Shuffle().ToList().OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType)).ToList();

        // Find problem type
        if (Coin.Toss())
            sb.AppendLine($"Despite several crew taking ill and missing their shifts recently, all are back at their posts. ");
        else
            sb.AppendLine($"Several crew took ill recently, but have now reported feeling fine. I've allowed them to return to their posts. ");
        // Either sentence stresses that the crew seem better than before the illness.
        if (Coin.Toss())
            sb.AppendLine($"Interestingly, the crew are saying they're feeling even better than before. ");
        else
            sb.AppendLine($"The crew look even better than before. You'd never know they were ill. ");

        eventCard.EventCardText = sb.ToString();

        // Each log variant is written by first, with entry dates of the card date plus twelve
        // minutes.
        if (Coin.Toss())
            first.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(12), $"I'm feeling fine, even better than I was before. Probably all in my head. ");
        else
            first.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(12), $"Medical says I'm clear to return to work. I told them I was feeling a lot better, they said it was just in my head. ");

        return eventCard;
    }
}
