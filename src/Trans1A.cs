/*
 * Builds an event card in which the crew question the purpose of the mission, with a random crew
 * member other than the author as the questioner. Three independent coin tosses decide whether the
 * captain's text names that person and where, and which of two private logs they write twelve
 * minutes after the card.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class Trans1A : EventCardTemplate
{
    public Trans1A()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard thisCard = new EventCard(mission, this, predecessorEvent);

        StringBuilder log = new StringBuilder();

        // Takes the first accessible room or corridor marked as a joining partition. If there is
        // none, the text falls back to "the corridors".
        PartitionGameModel sceneRoom = mission.Location.PartitionsAccessibleRoomsAndCorridors.Where(p => p.partitionForm.IsJoiningPartition).FirstOrDefault();

        var priorityTypes = new HashSet<PlacesTemplateManager.PartitionTypes>{
            PlacesTemplateManager.PartitionTypes.CARGO_HOLD, PlacesTemplateManager.PartitionTypes.STOREROOM,
            PlacesTemplateManager.PartitionTypes.LIVING_QUARTERS, PlacesTemplateManager.PartitionTypes.DORMITORY,
            PlacesTemplateManager.PartitionTypes.WEAPON_LAB
        };

        var orderedPartitions = mission.Location.PartitionsAccessibleRoomsOnly.Shuffle().ToList().OrderByDescending(
            p => priorityTypes.Contains(p.partitionTemplate.partitionType)).ToList();

        // Shuffling before First makes the pick random among available crew other than the author;
        // First throws if there are none.
        AlienAgentGameModel alien = mission.Location.CrewAvailable.Where(c => c != thisCard.Author).Shuffle().ToList().First();

        // The questioner is picked before this toss, so they still write a log even when the text
        // chosen here does not name them.
        if (Coin.Toss())
        {
            log.AppendLine(string.Format("The crew is starting to ask a lot " +
                "of questions about our mission - questions I can't answer right now. "
                ));
        }
        else
        {
            log.AppendLine(string.Format("I was confronted by {0} in {1}. {2} can't figure out why we're conducting routine " +
                "research all the way out here. ",
                alien.SecondNameAndRank,
                sceneRoom != null ? sceneRoom.FullName : "the corridors",
                alien.HeSheIt().StringToTitleCase()
                ));
        }

        // Appended in both cases, so the entry always ends the same way.
        log.AppendLine("I can't blame them. I'm starting to wonder what we're doing out here too. ");

        thisCard.EventCardText = log.ToString();

        if (Coin.Toss())
        {
            // The log is opened one minute after the card and its entry is stamped at twelve
            // minutes.
            alien.OpenCrewLog(thisCard.Date.AddMinutes(1)).LoadLogEvent(thisCard.Date.AddMinutes(12),
                string.Format("It's not that I don't trust {0}. I just don't know what we're doing all the way out here. ",
                    thisCard.Author.SecondNameAndRank
                    ));
        }
        else
        {
            alien.OpenCrewLog(thisCard.Date.AddMinutes(1)).LoadLogEvent(thisCard.Date.AddMinutes(12),
                string.Format("Apparently we're waiting for Command to send us a full mission briefing. I hope they do it soon, because " +
                "we all feel like we're in the dark out here. ",
                thisCard.Author.SecondNameAndRank
                ));
        }

        return thisCard;

    }

}
