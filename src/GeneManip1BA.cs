using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

/// <summary>
/// This is a simple event template that intends to introduce players to the
/// ways that the alien agents can culturally responde to different events at a given location.
/// </summary>
public class GeneManip1BA : EventCardTemplate
{

    /// <summary>
    /// One day and three hours pass before this event.
    /// </summary>
    public GeneManip1BA() : base()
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
        // Index 1 needs at least two crew besides the author, otherwise it throws.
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
        // Placing the true values first keeps the shuffled order within each group, so any lab,
        // cell, morgue or sick bay may be chosen.
        var orderedList = locationList.OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType)).ToList();

        // The scientist's body is placed before the narration, so the ship changes even though the
        // text blames a sleeper.
        MissionBuilder.PlaceCorpse(mission.Location, orderedList.First(), scientist);

        // Adding the content to the output text
        if (Coin.Toss())
        {
            outputText.AppendLine($"One of the sleepers woke up during the first stage of experiments. ");
        }
        else
        {
            outputText.AppendLine($"I was told the subjects could not wake up until we triggered it, but I was wrong. ");
        }

        // The pronoun helpers are called on the doctor, so the text takes the doctor's gender, not
        // the scientist's.
        outputText.AppendLine($"{StringUtilities.StringToTitleCase(doctor.HeSheIt())} woke up, " +
            $"{NumericUtilities.Random(new[] { "blind", "crying", "vomiting" })} and " +
            $"{NumericUtilities.Random(new[] { "angry", "confused" })}. " +
            $"Said {doctor.HeSheIt()} had done nothing wrong. " +
            $"We tried to restrain {doctor.HimHerIt()}, but {doctor.HeSheIt()} died. ");
        
        myNewEventCard.EventCardText = outputText.ToString();

        // Adding the content to the crewLogs
        if (Coin.Toss())
        {
            // Both log branches share the same one- and twelve-minute offsets from the card date.
            doctor.OpenCrewLog(myNewEventCard.Date.AddMinutes(1)).LoadLogEvent(myNewEventCard.Date.AddMinutes(12), $"Apparently our sleepers weren't so sleepy. One of them woke up during the injections. But any result is a good result, right? ");
        } else
        {
            doctor.OpenCrewLog(myNewEventCard.Date.AddMinutes(1)).LoadLogEvent(myNewEventCard.Date.AddMinutes(12), $"I can't put my finger on it, but some of the crew seem to be more diligent lately. ");
        }

        return myNewEventCard;
    }
}
