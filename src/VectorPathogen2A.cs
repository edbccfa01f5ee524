/*
 * Reveals that a pathogen in life support caused the illnesses, then applies one of two responses.
 * Two coin tosses build the card text. Accessible rooms are ranked with medical, morgue, storage
 * and living types first. A third toss pairs a crew member's log with its matching effect: either
 * atmosphere power drops, or doors are adjusted around up to five top-ranked rooms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class VectorPathogen2A : EventCardTemplate
{
    public VectorPathogen2A()
    {
        // One day and three hours (days, hours, minutes, seconds).
        TimeToAdd = new TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard eventCard = new EventCard(mission, this, predecessorEvent);
        StringBuilder sb = new StringBuilder();

        // Needs one crew member besides the author; only first writes the log.
        List<AlienAgentGameModel> knownCrewmembers = mission.Location.CrewAvailable.Where(c => c != eventCard.Author).ToList().Shuffle().ToList();
        AlienAgentGameModel first = knownCrewmembers.First();
        var second = knownCrewmembers.ElementAtOrDefault(1);
        var third = knownCrewmembers.ElementAtOrDefault(2);

        // Unlike the quarantine card, CARGO_HOLD is not in this set, while the medical types are.
        var priorityTypes = new HashSet<PlacesTemplateManager.PartitionTypes>
        {
            PlacesTemplateManager.PartitionTypes.MEDICAL_LAB,
            PlacesTemplateManager.PartitionTypes.SICK_BAY,
            PlacesTemplateManager.PartitionTypes.MORGUE,
            PlacesTemplateManager.PartitionTypes.STOREROOM,
            PlacesTemplateManager.PartitionTypes.LIVING_QUARTERS,
            PlacesTemplateManager.PartitionTypes.DORMITORY,
        };
        // A stable bool-keyed descending sort after a shuffle puts the preferred rooms first in
        // random order; for example shuffled [Bridge, Sick Bay, Dormitory, Engine] gives [Sick
        // Bay, Dormitory, Bridge, Engine].
        List<PartitionGameModel> priorityPartitions = mission.Location.PartitionsAccessibleRoomsOnly.Shuffle().ToList().OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType)).ToList();

        // Find problem type
        if (Coin.Toss())
            sb.AppendLine($"The investigation of the life support system has revealed some kind of pathogen. ");
        else
            sb.AppendLine($"Turns out the life support system has taken on some kind of contagion. ");
        if (Coin.Toss())
            sb.AppendLine($"It's likely to have been the cause of the recent illnesses. ");
        else
            sb.AppendLine($"It's likely we picked it up recently, and we assume it's responsible for the crew's mysterious illness. ");

        eventCard.EventCardText = sb.ToString();

        // Each branch writes its log and applies the matching effect together, so the log always
        // describes the change that was made.
        if (Coin.Toss())
        {
            first.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(12), $"{eventCard.Author.SecondNameAndRank} says we've taken on some kind of contagion. I'm restricting power to life support so I can try and clear the air. ");
            // The same minus 20 atmosphere change as the lowering branch of the first pathogen
            // card.
            MissionBuilder.AdjustPower(mission.Location, PlacesTemplateManager.PowerFactors.ATMOSPHERE, -20);
        }
        else
        {
            first.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(12), $"Great. Looks like we have a mystery invader on board. {eventCard.Author.SecondNameAndRank} wants us to seal off half the ship while we scrub the life support system. ");
            // Take(5) returns fewer rooms when fewer exist, and none at all for an empty list, so
            // no index can go out of range; with three rooms only three door adjustments are made.
            foreach (PartitionGameModel p in priorityPartitions.Take(5))
                MissionBuilder.AdjustDoorsAroundPartition(mission.Location, p, 20);
        }

        return eventCard;
    }
}
