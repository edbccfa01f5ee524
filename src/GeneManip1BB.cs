using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

/// <summary>
/// This is a simple event template that intends to introduce players to the
/// ways that the alien agents can culturally responde to different events at a given location.
/// </summary>
public class GeneManip1BB : EventCardTemplate
{

    public GeneManip1BB() : base()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        // Set up of the event to create the initial event card and output string
        EventCard myNewEventCard = new EventCard(mission, this, predecessorEvent);
        StringBuilder outputText = new StringBuilder();

        // Generating key elements
        List<AlienAgentGameModel> alienAgents = mission.Location.CrewAvailable.Where(c => c != myNewEventCard.Author).Shuffle<AlienAgentGameModel>().ToList();
        AlienAgentGameModel doctor = alienAgents.First();
        // With fewer than two non-author crew this throws an ArgumentOutOfRangeException.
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
        // The stable sort keeps the random shuffle order inside the priority and non-priority
        // groups.
        var orderedList = locationList.OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType)).ToList();

        // An empty room list makes First throw, and the card is then never produced.
        MissionBuilder.PlaceCorpse(mission.Location, orderedList.First(), scientist);

        // Adding the content to the output text
        if (Coin.Toss())
        {
            outputText.AppendLine($"The experiment is progressing smoothly. ");
        }
        else
        {
            outputText.AppendLine($"The subjects have responded positively to the injections. ");
        }

        if (Coin.Toss())
        {
            outputText.AppendLine($"We'll start to wake them soon. ");
        }
        else
        {
            // Each Random call picks on its own, so four combinations are possible.
            outputText.AppendLine($"We can already see {NumericUtilities.Random(new[] { "increased muscle mass", "new bone formations" })} and {NumericUtilities.Random(new[] { "improved circulation", "faster skin regeneration" })}. ");
        }
        
        myNewEventCard.EventCardText = outputText.ToString();

        // Adding the content to the crewLogs
        if (Coin.Toss())
        {
            // The entry is timed twelve minutes after the card, inside a log opened at one minute.
            doctor.OpenCrewLog(myNewEventCard.Date.AddMinutes(1)).LoadLogEvent(myNewEventCard.Date.AddMinutes(12), $"These things are incredible. You cut their skin, and it'll heal in an hour. ");
        }
        else
        {
            doctor.OpenCrewLog(myNewEventCard.Date.AddMinutes(1)).LoadLogEvent(myNewEventCard.Date.AddMinutes(12), $"The subjects are changing rapidly. They're enormous, probably fast too. I don't want to be around if they wake up. ");
        }

        return myNewEventCard;
    }
}
