/*
 * Builds an event card saying the quarantined crew are getting worse, from three coin-tossed
 * sentences and one crew log. The third toss is kept in extraLock and decides both the last card
 * sentence and the log branch. The attack report in the text therefore always comes with the
 * attack log and four PlaceSentinel calls. The contagion sentence comes with a log about changing
 * symptoms and no mission change. The log is written by the first shuffled crew member other than
 * the author.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class VectorPathogen1BB : EventCardTemplate
{
    public VectorPathogen1BB()
    {
        TimeToAdd = new System.TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var currentEvent = new EventCard(mission, this, predecessorEvent);

        var cText = new StringBuilder();

        // pick characters and places

        var charactersList = mission.Location.CrewAvailable.Where(c => c != currentEvent.Author).ToList().Shuffle().ToList();
        // At least one crew member other than the author is needed, or First() throws.
        var actingChar = charactersList.First();
        var secondChar = charactersList.ElementAtOrDefault(1);
        var thirdChar = charactersList.ElementAtOrDefault(2);


        // partition rank

        var priorityTypes = new HashSet<PlacesTemplateManager.PartitionTypes>()
        {PlacesTemplateManager.PartitionTypes.MEDICAL_LAB, PlacesTemplateManager.PartitionTypes.SICK_BAY, PlacesTemplateManager.PartitionTypes.MORGUE, PlacesTemplateManager.PartitionTypes.STOREROOM, PlacesTemplateManager.PartitionTypes.LIVING_QUARTERS, PlacesTemplateManager.PartitionTypes.DORMITORY};


        var orderedPartitions = mission.Location.PartitionsAccessibleRoomsOnly.ToList().Shuffle().ToList().OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType)).ToList();


        // describe event
        if (Coin.Toss())
        {
            cText.AppendLine($"The ill crew members are deteriorating. ");
        } else
        {
            cText.AppendLine($"The condition of our ill crew members has worsened. They can barely move. ");
        }

        if (Coin.Toss())
        {
            cText.AppendLine($"The medical team are doing all they can, but they need proper medical attention. ");
        } else
        {
            cText.AppendLine($"The medical team are running out of ideas. ");
        }

        // The result is stored rather than tossed again, so the card sentence and the log and
        // sentinel branch below always agree.
        var extraLock = Coin.Toss();

        if (extraLock)
        {
            cText.AppendLine($"Worryingly, the medical team reported that one of the crew struck out, injuring an assistant. ");
        } else
        {
            cText.AppendLine($"One thing we know is that they are likely to be contagious so we must keep them isolated. ");
        }


        currentEvent.EventCardText = cText.ToString();

        if (extraLock)
        {
            actingChar.OpenCrewLog(currentEvent.Date.AddMinutes(1)).LoadLogEvent(currentEvent.Date.AddMinutes(12), $"The crew isn't just sick. I heard they attacked one of the medical team. ");
            // Four calls with the same arguments (0, 2, true); no room chosen in this method is
            // passed in.
            for (int i = 0; i < 4; i++)
            {
                MissionBuilder.PlaceSentinel(mission.Location, 0, 2, true);
            }
        } else
        {
            actingChar.OpenCrewLog(currentEvent.Date.AddMinutes(1)).LoadLogEvent(currentEvent.Date.AddMinutes(12), $"I'm hearing conflicting stories about the sick crew members. One moment they're deteriorating, the next they're regenerating. Like they're changing or something. ");
        }

        return currentEvent;
    }
}
