/*
 * Creates an event card about a crew member killed by an escaped organism. It picks two non-author
 * crew and places the victim's corpse in a room favouring cells, labs, morgues and sick bays. It
 * names the victim in the narrative and has the other member log the death. Its delay is longer
 * than a day: five days and three hours.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class GeneManip1AA : EventCardTemplate
{
    public GeneManip1AA()
    {
        // Five days plus three hours gives 123 hours in TimeToAdd.
        TimeToAdd = new TimeSpan(5, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard newEvent = new EventCard(mission, this, predecessorEvent);

        StringBuilder text = new StringBuilder();

        List<AlienAgentGameModel> crewMembers =
            mission.Location.CrewAvailable.Where(c => c != newEvent.Author).Shuffle().ToList();

        // dead (index 1) is both the member whose corpse is placed and the one named in the text,
        // so the text and the placed body agree.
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

        // Stable sort on a bool: shuffled [A, SICK_BAY, B], with A and B unlisted, becomes
        // [SICK_BAY, A, B].
        List<PartitionGameModel> locations =
            mission.Location.PartitionsAccessibleRoomsOnly
                .Shuffle().ToList().OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType)).ToList();

        MissionBuilder.PlaceCorpse(mission.Location, locations.First(), dead);

        if (Coin.Toss())
        {
            text.AppendLine(
                $"We lost a crew member today. ");
        }
        else
        {
            text.AppendLine(
                $"Sadly, one of the crew died today. ");
        }

        if (Coin.Toss())
        {
            text.AppendLine(
                $"The organisms grow so quickly into fully formed beings that we didn't have time to figure out how to contain them. {dead.SecondNameAndRank} was in the wrong place at the wrong time. ");
        }
        else
        {
            text.AppendLine(
                $"There's a lot of variation in the organisms. One of the stronger organisms could not be contained and went straight for {dead.SecondNameAndRank}. ");
        }

        newEvent.EventCardText = text.ToString();

        if (Coin.Toss())
        {
            survivor.OpenCrewLog(newEvent.Date.AddMinutes(1)).LoadLogEvent(
                newEvent.Date.AddMinutes(12),
                $"One of the experiments broke free. It tracked {dead.SecondName} and killed {dead.HimHerIt()}.  ");
        }
        else
        {
            // locations.First() is the same room the corpse was placed in, since the list is not
            // changed in between. It is interpolated through its ToString().
            survivor.OpenCrewLog(newEvent.Date.AddMinutes(1)).LoadLogEvent(
                newEvent.Date.AddMinutes(12),
                $"Some of those things are fast. Strong, too. One of them got out and tore someone apart in {locations.First()}. ");
        }

        return newEvent;
    }
}
