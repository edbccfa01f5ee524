/*
 * Builds the event card for the contagion spreading to the whole crew, and changes the mission
 * directly without writing any crew log. Two coin tosses pick descriptive sentences, and a third
 * either places four sentinels or announces sealing parts of the ship. Whichever way the third
 * toss falls, rooms are ranked with medical, storage and living rooms first, and doors are changed
 * around the top five.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;


public class VectorPathogen3 : EventCardTemplate
{
    public VectorPathogen3()
    {
        TimeToAdd = new System.TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var currentEvent = new EventCard(mission, this, predecessorEvent);

        var cText = new StringBuilder();

        // describe event
        if (Coin.Toss())
        {
            cText.AppendLine($"We couldn't contain it: the contagion has spread throughout the crew. ");
        } else
        {
            cText.AppendLine($"Our crew is falling ill by the dozen. ");
        }

        if (Coin.Toss())
        {
            cText.AppendLine($"Whatever this illness is, it's like nothing we've seen. The infected seem to pass through cycles of weakness and then regeneration. ");
        } else
        {
            cText.AppendLine($"Despite their physical symptoms, the real danger is the crew's violent behaviour. ");
        }

        if (Coin.Toss())
        {
            // The sentinel calls sit in the same branch as the sentence that announces them, so
            // the text and the mission stay in step.
            cText.AppendLine($"It pains me to say it, but I've had to install sentinels throughout the ship to try and control them. ");
            for (int i = 0; i < 4; i++)
            {
                MissionBuilder.PlaceSentinel(mission.Location, 0, 2, true);
            }
        }

        else
        {
            cText.AppendLine($"Our best option at this stage is to try and seal key parts of the ship and isolate the most dangerous crew members. ");
        }

        var priorityTypes = new HashSet<PlacesTemplateManager.PartitionTypes>()
        {PlacesTemplateManager.PartitionTypes.MEDICAL_LAB, PlacesTemplateManager.PartitionTypes.SICK_BAY, PlacesTemplateManager.PartitionTypes.MORGUE, PlacesTemplateManager.PartitionTypes.STOREROOM, PlacesTemplateManager.PartitionTypes.LIVING_QUARTERS, PlacesTemplateManager.PartitionTypes.DORMITORY};


        // Shuffle, then a stable sort: priority rooms come first in random order, and the rest
        // follow in random order.
        var orderedPartitions = mission.Location.PartitionsAccessibleRoomsOnly.ToList().Shuffle().ToList().OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType)).ToList();

        // close doors

        foreach (var p in orderedPartitions.Take(5))
        {
            // Each selected room gets the same door change of 20 used for the single quarantine
            // room in VectorPathogen1B.
            MissionBuilder.AdjustDoorsAroundPartition(mission.Location, p, 20);
        }

        currentEvent.EventCardText = cText.ToString();

        return currentEvent;
    }
}
