/*
 * Creates an event card about a contaminant traced to the test subjects. It places a corpse for
 * one shuffled non-author crew member in a preferred room and builds two narrative lines plus a
 * crew log entry for another. It then raises the location's atmosphere power factor. The power
 * change runs after the text is set and does not depend on any coin toss.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class Diseased2B : EventCardTemplate
{
    public Diseased2B()
    {
        // One day and three hours, 27 hours in all, for the inherited TimeToAdd.
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard newEvent = new EventCard(mission, this, predecessorEvent);

        StringBuilder text = new StringBuilder();

        List<AlienAgentGameModel> crewMembers =
            mission.Location.CrewAvailable.Where(c => c != newEvent.Author).Shuffle().ToList();

        // Needs two non-author crew. Index 0 is named in the narrative and writes the log, while
        // index 1 gets the corpse.
        AlienAgentGameModel dead = crewMembers[1];
        AlienAgentGameModel survivor = crewMembers.First();

        HashSet<PlacesTemplateManager.PartitionTypes> priorityTypes =
            new HashSet<PlacesTemplateManager.PartitionTypes>
            {
                PlacesTemplateManager.PartitionTypes.CELL,
                PlacesTemplateManager.PartitionTypes.WEAPON_LAB,
                PlacesTemplateManager.PartitionTypes.MEDICAL_LAB,
                PlacesTemplateManager.PartitionTypes.TECH_LAB,
                PlacesTemplateManager.PartitionTypes.MORGUE,
                PlacesTemplateManager.PartitionTypes.SICK_BAY
            };

        // Rooms of the six listed types sort ahead of others. Among equals the shuffle order
        // stays, so the pick is random within the best group.
        List<PartitionGameModel> locations =
            mission.Location.PartitionsAccessibleRoomsOnly
                .Shuffle().ToList().OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType)).ToList();

        MissionBuilder.PlaceCorpse(mission.Location, locations.First(), dead);

        if (Coin.Toss())
        {
            // SecondNameAndRank is interpolated, so this line names the surviving crew member.
            text.AppendLine(
                $"{survivor.SecondNameAndRank} reported that some of the subjects are appear to have some kind of pathogen. ");
        }
        else
        {
            text.AppendLine(
                $"The life support system has picked up some kind of contaminant on board. Its source appears to be the subjects. ");
        }
        if (Coin.Toss())
        {
            text.AppendLine(
                $"Crew members that have worked with the subjects appear fine. In fact, they're barely away from their posts. ");

        }
        else
        {
            text.AppendLine(
                $"If true, we can't have the other crew members in contact with the subjects. They may even be contaminated. ");

        }

        newEvent.EventCardText = text.ToString();

        if (Coin.Toss())
        {
            survivor.OpenCrewLog(newEvent.Date.AddMinutes(1)).LoadLogEvent(
                newEvent.Date.AddMinutes(12),
                $"You know what I think? One of those sleepers had some kind of virus, which reacted with the injections. ");
        }
        else
        {
            // This variant quotes the card's author, who was filtered out of crewMembers and so is
            // never the survivor or the corpse.
            survivor.OpenCrewLog(newEvent.Date.AddMinutes(1)).LoadLogEvent(
                newEvent.Date.AddMinutes(12),
                $"{newEvent.Author.SecondNameAndRank} ordered us to divert power to life support. We need to scrub the atmosphere, just in case. ");
        }
        // Applied to mission.Location, the same location whose crew and rooms were drawn from
        // above.
        MissionBuilder.AdjustPower(mission.Location, PlacesTemplateManager.PowerFactors.ATMOSPHERE, 20);

        return newEvent;
    }
}
