using System;
using System.Linq;
using System.Text;

/// <summary>
/// This event template is used during the 'Grave Robbery' type scenario. It's main purpose is to 
/// introduce the player to the concept of agents making decisions based on ethical perspectives.
/// </summary>
public class GraveRob1A : EventCardTemplate
{

    /// <summary>
    /// One day and three hours pass before this event.
    /// </summary>
    public GraveRob1A() : base()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    /// <summary>
    /// This step is only narration and a log entry; the ship state is not changed.
    /// </summary>
    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        // Generating key components
        EventCard myNewEventCard = new EventCard(mission, this, predecessorEvent);
        StringBuilder outputText = new StringBuilder();
        // At least one crew member besides the author is required, or First throws.
        AlienAgentGameModel nutritionOfficer = mission.Location.CrewAvailable.Where(c => c != myNewEventCard.Author).Shuffle<AlienAgentGameModel>().ToList().First();

        // Adding the content to the output text
        if (Coin.Toss())
        {
            outputText.AppendLine($"We've arrived at a ship graveyard. ");
        } else
        {
            outputText.AppendLine($"We followed the signal to what looks like a vast debris field. ");
        }

        if (Coin.Toss())
        {
            outputText.AppendLine($"I can only assume a large battle took place here. ");
        }
        else
        {
            outputText.AppendLine($"Some kind of catastrophic event must have occurred. ");
        }

        if (Coin.Toss())
        {
            // Either sentence can follow the earlier ones, so the text always reads in order.
            outputText.AppendLine($"The place appears completely dead. There's a single ship - the source of the signal - that looks mostly in tact. ");
        } else
        {
            outputText.AppendLine($"Once we pinpoint the source of the signal, we'll send a team to investigate it. ");
        }

        myNewEventCard.EventCardText = outputText.ToString();

        // Adding the content to the crewLogs
        if (Coin.Toss())
        {
            nutritionOfficer.OpenCrewLog(myNewEventCard.Date.AddMinutes(1)).LoadLogEvent(myNewEventCard.Date.AddMinutes(12), $"This place is a mystery. It's not on any file. There could be anything on those ghost ships. ");
        } else
        {
            // The author is excluded above, so this speaker never quotes themself.
            nutritionOfficer.OpenCrewLog(myNewEventCard.Date.AddMinutes(1)).LoadLogEvent(myNewEventCard.Date.AddMinutes(12), $"{myNewEventCard.Author.SecondNameAndRank} wants to investigate one of the hulks. I guess it's the only way to find out what happened. ");
        }

        return myNewEventCard;
    }
}
