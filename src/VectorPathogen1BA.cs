using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class VectorPathogen1BA : EventCardTemplate
{
    /// <summary>
    /// Same 27-hour step as the other events in this chain.
    /// </summary>
    public VectorPathogen1BA()
    {
        TimeToAdd = new System.TimeSpan(1, 3, 0, 0);
    }

    /// <summary>
    /// Follow-up report saying the quarantined crew have recovered. In both branches the crew
    /// member who wrote the log stays alive.
    /// </summary>
    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var currentEvent = new EventCard(mission, this, predecessorEvent);

        var cText = new StringBuilder();

        // pick characters and places

        var charactersList = mission.Location.CrewAvailable.Where(c => c != currentEvent.Author).ToList().Shuffle().ToList();
        // The list needs at least one crew member besides the author, or First() throws.
        var actingChar = charactersList.First();
        var secondChar = charactersList.ElementAtOrDefault(1);
        var thirdChar = charactersList.ElementAtOrDefault(2);


        // partition rank

        var priorityTypes = new HashSet<PlacesTemplateManager.PartitionTypes>()
        {PlacesTemplateManager.PartitionTypes.MEDICAL_LAB, PlacesTemplateManager.PartitionTypes.SICK_BAY, PlacesTemplateManager.PartitionTypes.MORGUE, PlacesTemplateManager.PartitionTypes.STOREROOM, PlacesTemplateManager.PartitionTypes.LIVING_QUARTERS, PlacesTemplateManager.PartitionTypes.DORMITORY};


        // Priority room types come first, shuffled within each group. This follows the same
        // ordering rule as the quarantine event.
        var orderedPartitions = mission.Location.PartitionsAccessibleRoomsOnly.ToList().Shuffle().ToList().OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType)).ToList();


        // describe event
        if (Coin.Toss())
        {
            cText.AppendLine($"The isolated crew members are apparently feeling fine. Better than fine, in fact. ");
        } else
        {
            cText.AppendLine($"The quarantined crew have been cleared to return to their posts. ");
        }

        if (Coin.Toss())
        {
            cText.AppendLine($"The medical team haven't seen such a sudden turn around. ");
        } else
        {
            cText.AppendLine($"The medical team also says couldn't detect any kind of contagious pathogens. ");
        }


        cText.AppendLine($"But while they seem physically fine, some of the other crew members have said they're behaving irratically. We'll keep on eye them. ");

        currentEvent.EventCardText = cText.ToString();

        if (Coin.Toss())
        {
            actingChar.OpenCrewLog(currentEvent.Date.AddMinutes(1)).LoadLogEvent(currentEvent.Date.AddMinutes(12), $"I'm feeling fine, even better than I was before. Probably all in my head. ");

        } else
        {
            actingChar.OpenCrewLog(currentEvent.Date.AddMinutes(1)).LoadLogEvent(currentEvent.Date.AddMinutes(12), $"Medical says I'm clear to return to work. I told them I was feeling a lot better, they said it was just in my head. ");
            // The branches differ only in the text; the crew member stays alive.

        }

        return currentEvent;
    }
}
