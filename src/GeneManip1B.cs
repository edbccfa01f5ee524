using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

/// <summary>
/// This is a simple event template that intends to introduce players to the
/// ways that the alien agents can culturally responde to different events at a given location.
/// </summary>
public class GeneManip1B : EventCardTemplate
{

    public GeneManip1B() : base()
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
        // At least two crew besides the author are needed, otherwise this indexer throws.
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
        // Priority rooms sort first; the shuffle picks one at random among them.
        var orderedList = locationList.OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType)).ToList();

        // If no accessible room exists, First throws here.
        MissionBuilder.PlaceCorpse(mission.Location, orderedList.First(), scientist);

        // Adding the content to the output text
        if (Coin.Toss())
        {
            outputText.AppendLine($"As expected, the cryo container was waiting for us. ");
        }
        else
        {
            outputText.AppendLine($"Command had arranged a rendezvous with a sleeper module. ");
        }
        // The name is chosen once so that the card text and the log entry agree.
        string convictsName = NumericUtilities.Random(new[] { "convicts", "prisoners", "volunteers" });
        if (Coin.Toss())
        {
            outputText.AppendLine($"Inside were dozens of cryogenically preserved bodies. Command says they're {convictsName}. ");
        }
        else
        {
            outputText.AppendLine($"I requested that Command send us only {convictsName}. ");
        }
        
        myNewEventCard.EventCardText = outputText.ToString();

        // Adding the content to the crewLogs
        if (Coin.Toss())
        {
            doctor.OpenCrewLog(myNewEventCard.Date.AddMinutes(1)).LoadLogEvent(myNewEventCard.Date.AddMinutes(12), $"Can you believe it? We're going to be experimenting on {convictsName}. ");
        }  else
        {
            // The author's name and rank appear here, and the author was removed from the pool, so
            // the speaker differs.
            doctor.OpenCrewLog(myNewEventCard.Date.AddMinutes(1)).LoadLogEvent(myNewEventCard.Date.AddMinutes(12), $"We've unloaded the cryo pods. {myNewEventCard.Author.SecondNameAndRank} says they're {convictsName}. Not sure that makes it okay. ");
        }

        return myNewEventCard;
    }
}
