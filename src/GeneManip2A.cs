/*
 * Builds the event card in which the research ends and the subjects must be destroyed.
 * GenerateEvent creates the card and picks two crew other than the card's author. It places the
 * scientist's corpse in an accessible room, preferring cells, labs, the morgue and the sick bay.
 * It then builds the card text from two coin tosses and writes one crew-log entry for the doctor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

/// <summary>
/// This is a simple event template that intends to introduce players to the
/// ways that the alien agents can culturally responde to different events at a given location.
/// </summary>
public class GeneManip2A : EventCardTemplate
{

    public GeneManip2A() : base()
    {
        // Five days and three hours, as TimeSpan(days, hours, minutes, seconds, milliseconds).
        TimeToAdd = new TimeSpan(5, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        // Set up of the event to create the initial event card and output string
        EventCard myNewEventCard = new EventCard(mission, this, predecessorEvent);
        StringBuilder outputText = new StringBuilder();

        // Generating key elements
        List<AlienAgentGameModel> alienAgents = mission.Location.CrewAvailable.Where(c => c != myNewEventCard.Author).Shuffle<AlienAgentGameModel>().ToList();
        // The author is filtered out first, so at least two other crew must be available: with
        // none, First throws, and with one, the index below throws.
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
        // A bool key sorted descending puts true, the priority types, first, and LINQ ordering is
        // stable, so the shuffle still sets the order inside each group. For a shuffled [room X,
        // MORGUE, CELL] where X is not a priority type, the result is [MORGUE, CELL, X].
        var orderedList = locationList.OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType)).ToList();

        // First throws if the location has no accessible rooms. The corpse is the scientist's, so
        // the doctor is the one who writes the log below.
        MissionBuilder.PlaceCorpse(mission.Location, orderedList.First(), scientist);

        // Adding the content to the output text
        if (Coin.Toss())
        {
            outputText.AppendLine($"We've stabilised the growth process. ");
        }
        else
        {
            outputText.AppendLine($"It took us a few days, but it looks like we've weeded out the non-viable organisms. ");
        }

        // Together with the first toss, this gives four possible card texts, with one line per
        // AppendLine.
        if (Coin.Toss())
        {
            outputText.AppendLine($"Of course, this now means we are able to produce very strong, very fast biological organisms. " +
                $"Our research is complete, so we'll need to destroy the subjects. ");
        }
        else
        {
            outputText.AppendLine($"We don't have the facilities to contain the subjects indefinitely. " +
                $"Even if we did, I'm not sure the crew would be comfortable knowing there, so we'll need to destroy the organisms. ");
        }
        
        myNewEventCard.EventCardText = outputText.ToString();

        // Adding the content to the crewLogs
        if (Coin.Toss())
        {
            // The log is opened one minute after the card's date, and the entry is stamped twelve
            // minutes after that same date.
            doctor.OpenCrewLog(myNewEventCard.Date.AddMinutes(1)).LoadLogEvent(myNewEventCard.Date.AddMinutes(12), $"I can't believe we're just going to destroy them. ");
        } else
        {
            doctor.OpenCrewLog(myNewEventCard.Date.AddMinutes(1)).LoadLogEvent(myNewEventCard.Date.AddMinutes(12), $"We've finished the experiements. Time to send the results back to Command and get rid of those things. ");
        }

        return myNewEventCard;
    }
}
