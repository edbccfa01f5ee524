using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

/// <summary>
/// This event template is used during the 'Grave Robbery' type scenario. It's main purpose is to 
/// introduce the player to the concept of agents making decisions based on ethical perspectives.
/// </summary>
public class GraveRob1AA : EventCardTemplate
{

    /// <summary>
    /// One day and three hours pass before this event.
    /// </summary>
    public GraveRob1AA() : base()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    /// <summary>
    /// Narrates the team boarding the derelict; no ship state is changed.
    /// </summary>
    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        // Generating key components
        EventCard myNewEventCard = new EventCard(mission, this, predecessorEvent);
        StringBuilder outputText = new StringBuilder();
        // The author is excluded, so the team must hold one or more crew for the picks below.
        List<AlienAgentGameModel> team = mission.Location.CrewAvailable.Where(c => c != myNewEventCard.Author).Shuffle<AlienAgentGameModel>().ToList();
        AlienAgentGameModel securityOfficer = team.First();
        // medic is assigned but never used, so it may be missing.
        AlienAgentGameModel medic = team.ElementAtOrDefault(1);

        // Adding the content to the output text
        if (Coin.Toss())
        {
            outputText.AppendLine($"The team has been away for a few hours. ");
        } else
        {
            outputText.AppendLine($"The exploration team has just arrived on the ghost ship. ");
        }

        if (Coin.Toss())
        {
            outputText.AppendLine($"The result, to put it bluntly, is carnage. ");
        } else
        {
            outputText.AppendLine($"Some kind of brutal fight must have taken place, according to the initial reports. ");
        }


        myNewEventCard.EventCardText = outputText.ToString();

        // Adding the content to the crewLogs
        if (Coin.Toss())
        {
            // The room is drawn separately in each branch, so only one choice appears per log.
            securityOfficer.OpenCrewLog(myNewEventCard.Date.AddMinutes(1)).LoadLogEvent(myNewEventCard.Date.AddMinutes(12), $"This is my first log from on board the ghost ship. I've never seen such a thing. It was some kind of massacre. Once we get into the {NumericUtilities.Random(new[] { "bridge","archives","vault","cargo hold" })}, we're out of here. ");
        } else
        {
            securityOfficer.OpenCrewLog(myNewEventCard.Date.AddMinutes(1)).LoadLogEvent(myNewEventCard.Date.AddMinutes(12), $"I don't like this at all. It's not the carnage, but the fact that the entire place is falling apart, except for the {NumericUtilities.Random(new[] { "bridge", "archives", "vault", "cargo hold" })}. ");
        }

        return myNewEventCard;
    }
}
