/*
 * Builds an event card reporting that the quarantined crew killed the medical team, from three
 * coin-tossed sentences and one crew log. The third toss is kept in extraLock, so the
 * security-threat sentence goes with a log about sentinels and four PlaceSentinel calls. The
 * contagion sentence goes with a log about life support and a +20 ATMOSPHERE power change. The log
 * is written by the first shuffled crew member other than the author, and it names the author by
 * SecondNameAndRank.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class VectorPathogen2B : EventCardTemplate
{
    public VectorPathogen2B()
    {
        TimeToAdd = new System.TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var currentEvent = new EventCard(mission, this, predecessorEvent);

        var cText = new StringBuilder();

        // pick characters and places

        var charactersList = mission.Location.CrewAvailable.Where(c => c != currentEvent.Author).ToList().Shuffle().ToList();
        // At least one crew member besides the author is needed, or First() throws.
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
            cText.AppendLine($"Our quarantined crew members attacked and killed the medical team. ");
        } else
        {
            cText.AppendLine($"Tragically, our sick crew members were not as weak as we'd thought. They turned on the medical team and killed them. ");
        }

        if (Coin.Toss())
        {
            cText.AppendLine($"Fortunately, the quarantine means we have some time before the rest of the crew finds out. ");
        } else
        {
            cText.AppendLine($"I've dispatched a security team to the location. It will be hard to keep this quiet from the rest of the crew. ");
        }


        // One toss drives both the card's closing sentence and the log and mission change below;
        // tossing twice could let them disagree.
        var extraLock = Coin.Toss();

        if (extraLock)
        {
            cText.AppendLine($"It's clear that we have a security threat on board. If the rest of the crew fall ill, then we'll have a crisis on our hands. ");
        } else
        {
            cText.AppendLine($"While we can isolate the sick crew, we can ignore the possibility that there's a contagion on board the ship. We must track down the cause. ");
        }

        currentEvent.EventCardText = cText.ToString();

        if (extraLock)
        {
            actingChar.OpenCrewLog(currentEvent.Date.AddMinutes(1)).LoadLogEvent(currentEvent.Date.AddMinutes(12), $"Looks like {currentEvent.Author.SecondNameAndRank} isn't taking any chances. Security is preparing a handful of sentinels, just in case. ");
            // The same four PlaceSentinel calls with (0, 2, true) as in the card where a sick crew
            // member strikes out.
            for (int i = 0; i < 4; i++)
            {
                MissionBuilder.PlaceSentinel(mission.Location, 0, 2, true);
            }
        } else
        {
            actingChar.OpenCrewLog(currentEvent.Date.AddMinutes(1)).LoadLogEvent(currentEvent.Date.AddMinutes(12), $"{currentEvent.Author.SecondNameAndRank} has ordered us to figure out exactly what's going on with the life support system. I've diverted power to atmospherics to try and filter out any potential threat. ");
            // This passes +20 for ATMOSPHERE, the opposite amount to the -20 passed for the same
            // factor when the quarantine is doubted in VectorPathogen1B.
            MissionBuilder.AdjustPower(mission.Location, PlacesTemplateManager.PowerFactors.ATMOSPHERE, 20);
        }

        return currentEvent;
    }
}
