/*
 * Builds the event card in which the subjects appear to carry a contaminant. The setup matches its
 * sibling templates: it picks a doctor and a scientist from crew other than the author and places
 * the scientist's corpse, trying priority room types first. It then writes two coin-tossed
 * sentences to the card, logs one entry for the doctor and raises the location's atmosphere power.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

/// <summary>
/// This is a simple event template that intends to introduce players to the
/// ways that the alien agents can culturally responde to different events at a given location.
/// </summary>
public class GeneManip2B : EventCardTemplate
{

    public GeneManip2B() : base()
    {
        // One day and three hours.
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        // Set up of the event to create the initial event card and output string
        EventCard myNewEventCard = new EventCard(mission, this, predecessorEvent);
        StringBuilder outputText = new StringBuilder();

        // Generating key elements
        List<AlienAgentGameModel> alienAgents = mission.Location.CrewAvailable.Where(c => c != myNewEventCard.Author).Shuffle<AlienAgentGameModel>().ToList();
        // Needs at least two available crew besides the author, or First or the [1] index throws.
        AlienAgentGameModel doctor = alienAgents.First();
        AlienAgentGameModel scientist = alienAgents[1];

        var priorityTypes = new HashSet<PlacesTemplateManager.PartitionTypes>
        {
            PlacesTemplateManager.PartitionTypes.CELL,
            PlacesTemplateManager.PartitionTypes.WEAPON_LAB,
            PlacesTemplateManager.PartitionTypes.MEDICAL_LAB,
            PlacesTemplateManager.PartitionTypes.TECH_LAB,
            PlacesTemplateManager.PartitionTypes.MORGUE,
            PlacesTemplateManager.PartitionTypes.SICK_BAY
        };
        var locationList = mission.Location.PartitionsAccessibleRoomsOnly.Shuffle<PartitionGameModel>().ToList();
        // A descending bool sort puts priority partitions first. Because the sort is stable, the
        // shuffled order still holds within each group.
        var orderedList = locationList.OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType)).ToList();

        // Throws if there are no accessible rooms, because First needs at least one element.
        MissionBuilder.PlaceCorpse(mission.Location, orderedList.First(), scientist);

        // Adding the content to the output text
        if (Coin.Toss())
        {
            // The doctor named here is the same crew member who writes the log below.
            outputText.AppendLine($"{doctor.SecondNameAndRank} reported that some of the subjects appear to have some kind of pathogen. ");
        }
        else
        {
            outputText.AppendLine($"The life support system has picked up some kind of contaminant on board. Its source appears to be the subjects. ");
        }

        if (Coin.Toss())
        {
            outputText.AppendLine($"Crew members that have worked with the subjects appear fine. In fact, they're barely away from their posts. ");
        }
        else
        {
            outputText.AppendLine($"If true, we can't have the other crew members in contact with the subjects. They may even be contaminated. ");
        }

        myNewEventCard.EventCardText = outputText.ToString();

        // Adding the content to the crewLogs
        if (Coin.Toss())
        {
            doctor.OpenCrewLog(myNewEventCard.Date.AddMinutes(1)).LoadLogEvent(myNewEventCard.Date.AddMinutes(12), $"You know what I think? One of those sleepers had some kind of virus, which reacted with the injections. ");
        }
        else
        {
            // Author is the card's author and was excluded from the picks, so this names someone
            // other than the doctor.
            doctor.OpenCrewLog(myNewEventCard.Date.AddMinutes(1)).LoadLogEvent(myNewEventCard.Date.AddMinutes(12), $"{myNewEventCard.Author.SecondNameAndRank} ordered us to divert power to life support. We need to scrub the atmosphere, just in case. ");
        }

        // Runs whichever log branch was taken, so every card from this template adjusts atmosphere
        // power by 20, even when the log says nothing about power.
        MissionBuilder.AdjustPower(mission.Location, PlacesTemplateManager.PowerFactors.ATMOSPHERE, 20);

        return myNewEventCard;
    }
}
