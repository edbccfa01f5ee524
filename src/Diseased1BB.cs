/*
 * Creates an event card reporting experiment progress. It takes the author out of the shuffled
 * crew and places a corpse for the second member in a room that favours cells, labs, morgues and
 * sick bays. It then builds two narrative lines and one crew log entry for the first member. Three
 * coin tosses each choose between two fixed variants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class Diseased1BB : EventCardTemplate
{
    public Diseased1BB()
    {
        // 27 hours (one day, three hours) assigned to the inherited TimeToAdd.
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard newEvent = new EventCard(mission, this, predecessorEvent);

        StringBuilder text = new StringBuilder();

        List<AlienAgentGameModel> crewMembers =
            mission.Location.CrewAvailable.Where(c => c != newEvent.Author).Shuffle().ToList();

        // Both picks come from the same shuffled list, so dead and survivor differ when the crew
        // has no repeats. Fewer than two non-author crew makes crewMembers[1] throw.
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

        // With a bool key, OrderByDescending puts true first, so a room of a listed type wins
        // whenever one is accessible. Otherwise First() returns a random room.
        List<PartitionGameModel> locations =
            mission.Location.PartitionsAccessibleRoomsOnly
                .Shuffle().ToList().OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType)).ToList();

        MissionBuilder.PlaceCorpse(mission.Location, locations.First(), dead);

        if (Coin.Toss())
        {
            text.AppendLine(
                $"The experiment is progressing smoothly. ");
        }
        else
        {
            text.AppendLine(
                $"The subjects have responded positively to the injections. ");
        }
        if (Coin.Toss())
        {
            text.AppendLine(
                $"We'll start to wake them soon. ");
        }
        else
        {
            // Each NumericUtilities.Random call picks from its own two-option array, so the two
            // phrases are chosen separately.
            text.AppendLine(
                $"We can already see {NumericUtilities.Random(new[] { "increased muscle mass", "new bone formations" })} and {NumericUtilities.Random(new[] { "improved circulation", "faster skin regeneration" })}. ");
        }

        newEvent.EventCardText = text.ToString();

        if (Coin.Toss())
        {
            // The crew log entry is written by the survivor whichever narrative branches were
            // taken.
            survivor.OpenCrewLog(newEvent.Date.AddMinutes(1)).LoadLogEvent(
                newEvent.Date.AddMinutes(12),
                $"These things are incredible. You cut their skin, and it'll heal in an hour. ");
        }
        else
        {
            survivor.OpenCrewLog(newEvent.Date.AddMinutes(1)).LoadLogEvent(
                newEvent.Date.AddMinutes(12),
                $"The subjects are changing rapidly. They're enormous, probably fast too. I don't want to be around if they wake up. ");
        }

        return newEvent;
    }
}
