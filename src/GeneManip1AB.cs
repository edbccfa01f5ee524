/*
 * Creates an event card about variation and aggression among the grown organisms. It places a
 * corpse for one non-author crew member in a preferred room and writes two narrative lines. It
 * then adds a crew log entry from another member.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class GeneManip1AB : EventCardTemplate
{
    public GeneManip1AB()
    {
        // 27 hours: one day plus three hours.
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard newEvent = new EventCard(mission, this, predecessorEvent);

        StringBuilder text = new StringBuilder();

        List<AlienAgentGameModel> crewMembers =
            mission.Location.CrewAvailable.Where(c => c != newEvent.Author).Shuffle().ToList();

        // At least two non-author crew are required; otherwise crewMembers[1] throws
        // ArgumentOutOfRangeException.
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

        // Priority types come first. When no accessible room has one, OrderByDescending keeps the
        // shuffled order and any room can be picked.
        List<PartitionGameModel> locations =
            mission.Location.PartitionsAccessibleRoomsOnly
                .Shuffle().ToList().OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType)).ToList();

        // Placed before the text is built; the narrative and log do not depend on which room was
        // chosen.
        MissionBuilder.PlaceCorpse(mission.Location, locations.First(), dead);

        if (Coin.Toss())
        {
            text.AppendLine(
                $"There's a lot of diversity among the organisms. ");
        }
        else
        {
            text.AppendLine(
                $"The growth accelerant we're using seems to have the unintended consequence of creating a lot of variation. ");
        }

        // Two tosses give four narrative combinations, and with the two log variants below there
        // are eight outcomes in all.
        if (Coin.Toss())
        {
            text.AppendLine(
                $"Interestingly, when placed together, the stronger the organisms seem to work together and attack the weaker ones. ");
        }
        else
        {
            text.AppendLine(
                $"One of the technicians reported that some organisms are more aggressive than others. It's not unusual for the weaker ones to be attacked and killed. ");
        }

        newEvent.EventCardText = text.ToString();

        if (Coin.Toss())
        {
            // The log is written by survivor (index 0), so its writer is never the member whose
            // corpse was placed.
            survivor.OpenCrewLog(newEvent.Date.AddMinutes(1)).LoadLogEvent(
                newEvent.Date.AddMinutes(12),
                $"Amazing. When we put the organisms together, they zero in on the weaker ones and attack them. ");
        }
        else
        {
            survivor.OpenCrewLog(newEvent.Date.AddMinutes(1)).LoadLogEvent(
                newEvent.Date.AddMinutes(12),
                $"I don't like this. The stronger organisms are getting harder to contain. I've seen what they do to the weaker ones. If they break free, they could turn on us. ");
        }

        return newEvent;
    }
}
