using System;
using System.Linq;
using System.Text;

/// <summary>
/// This event template is used during the 'Grave Robbery' type scenario. It's main purpose is to 
/// introduce the player to the concept of agents making decisions based on ethical perspectives.
/// </summary>
public class GraveRob0 : EventCardTemplate
{

    /// <summary>
    /// One day and three hours pass before this event.
    /// </summary>
    public GraveRob0() : base()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    /// <summary>
    /// Opens the derelict-ship scenario: narration, a log entry and sometimes a drop in signal
    /// damping.
    /// </summary>
    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        // Generating key components
        EventCard myNewEventCard = new EventCard(mission, this, predecessorEvent);
        StringBuilder outputText = new StringBuilder();
        // The author is excluded, so at least one other crew member is needed; otherwise First
        // throws.
        AlienAgentGameModel sensorOfficer = mission.Location.CrewAvailable.Where(c => c != myNewEventCard.Author).Shuffle<AlienAgentGameModel>().ToList().First();

        // Adding the content to the output text
        if (Coin.Toss())
        {
            // This branch names the sensor officer, while the other one names no one.
            outputText.AppendLine($"{sensorOfficer.SecondNameAndRank} picked up a signal. Could be a distress call, but it's hard to tell. ");
        } else
        {
            outputText.AppendLine($"Our sensors have locked onto an odd reading. ");
        }
        

        if (Coin.Toss())
        {
            outputText.AppendLine($"There's not much out here, but it won't hurt to investigate. ");
        } else
        {
            outputText.AppendLine($"There are no ships in the area, so it might be worth taking a closer look. ");
        }

        myNewEventCard.EventCardText = outputText.ToString();

        // Adding the content to the crewLogs
        if (Coin.Toss())
        {
            // The author is the one wanting to investigate, so the author and speaker always
            // differ.
            sensorOfficer.OpenCrewLog(myNewEventCard.Date.AddMinutes(1)).LoadLogEvent(myNewEventCard.Date.AddMinutes(12), $"We've picked up a strange signal. {myNewEventCard.Author.SecondNameAndRank} wants us to investigate. ");
        } else
        {
            sensorOfficer.OpenCrewLog(myNewEventCard.Date.AddMinutes(1)).LoadLogEvent(myNewEventCard.Date.AddMinutes(12), $"It would be nice to know why the signal we've found is so distorted. The signal dampeners could be messing with it. I'll take them down a few notches to see if it helps. ");
            // Signal damping drops by 20 only on this branch, matching the log text about lowering
            // the dampeners.
            MissionBuilder.AdjustSecurity(mission.Location, PlacesTemplateManager.SecurityFactors.SIGNAL_DAMP, -20);
        }

        return myNewEventCard;
    }
}
