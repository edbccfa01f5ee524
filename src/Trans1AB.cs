/*
 * Builds an event card in which the author has crew members detained. Three shuffled crew other
 * than the author fill the roles of security member and two detainees. One coin toss picks the
 * captain's text, and another picks which security log is written. The detainees are then placed
 * as corpses in one chosen room, which prefers cells, storerooms and living areas, after the doors
 * around that room are adjusted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class Trans1AB : EventCardTemplate
{
    public Trans1AB()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard thisCard = new EventCard(mission, this, predecessorEvent);

        StringBuilder log = new StringBuilder();

        // Shuffled once, so the three roles are distinct random picks. At least three available
        // crew other than the author are needed, or indexing at 1 or 2 throws.
        var aliensFlung = mission.Location.CrewAvailable.Where(c => c != thisCard.Author).Shuffle().ToList();
        AlienAgentGameModel aSecurity = aliensFlung.First();
        AlienAgentGameModel alienTaken = aliensFlung[1];
        AlienAgentGameModel otherAlien = aliensFlung[2];

        if (Coin.Toss())
        {
            log.AppendLine(string.Format("I can't have the crew directly questioning me like this. Whatever they might think, we have still have work to do. "
            ));
        }
        else
        {
            log.AppendLine(string.Format("Several crew members have stopped working. I sympathise - it's been days and we still don't know why we're here - but they are still disobeying orders. ",
                aSecurity.SecondNameAndRank
                ));
        }

        var priorityTypes = new HashSet<PlacesTemplateManager.PartitionTypes>{
            PlacesTemplateManager.PartitionTypes.CELL, PlacesTemplateManager.PartitionTypes.STOREROOM,
            PlacesTemplateManager.PartitionTypes.LIVING_QUARTERS, PlacesTemplateManager.PartitionTypes.DORMITORY
        };

        // Shuffling first and then stably sorting by priority gives a random room among cells,
        // storerooms, living quarters and dormitories. With none of those, it falls back to a
        // random other room.
        var orderedPartitions = mission.Location.PartitionsAccessibleRoomsOnly.Shuffle().ToList().OrderByDescending(
            p => priorityTypes.Contains(p.partitionTemplate.partitionType)).ToList();

        thisCard.EventCardText = log.ToString();

        if ( Coin.Toss())
        {
            aSecurity.OpenCrewLog(thisCard.Date.AddMinutes(1)).LoadLogEvent(thisCard.Date.AddMinutes(12),
                string.Format("I've never seen {0} like this. I've been ordered to join a security detail to round up some crew members. " +
                "All they did was ask questions. ",
                    thisCard.Author.SecondNameAndRank
                    ));
        }
        else
        {
            aSecurity.OpenCrewLog(thisCard.Date.AddMinutes(1)).LoadLogEvent(thisCard.Date.AddMinutes(12),
                string.Format("While I'm as confused as anyone else, we still have a job to do. I understand why {0} had to detain {1} and {2}. ",
                    thisCard.Author.SecondNameAndRank,
                    alienTaken.SecondName, otherAlien.SecondName
                    ));
        }

        // Null when there are no accessible rooms, in which case no corpses are placed.
        PartitionGameModel cellForDead = orderedPartitions.FirstOrDefault();

        if (cellForDead != null)
        {
            // The doors are adjusted before both detainees are placed in the same room.
            MissionBuilder.AdjustDoorsAroundPartition(mission.Location, cellForDead, strength: 20);
            MissionBuilder.PlaceCorpse(mission.Location, cellForDead, alienTaken, true);
            MissionBuilder.PlaceCorpse(mission.Location, cellForDead, otherAlien, true);
        }

        return thisCard;

    }

}
