/*
 * Creates an event card announcing genetic research. Two coin tosses pick an announcement and a
 * reason for the precautions. One random crew member other than the author then gets a crew log
 * entry reacting to it. No corpse or entity is placed.
 */
using System;
using System.Linq;
using System.Text;

public class GeneManip0 : EventCardTemplate
{
    public GeneManip0()
    {
        // 27 hours (one day, three hours) for the inherited TimeToAdd.
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard newEvent = new EventCard(mission, this, predecessorEvent);

        StringBuilder text = new StringBuilder();

        // Two tosses give four possible texts; for example, first branch then second gives the
        // announcement followed by the line about the wary crew.
        if (Coin.Toss())
        {
            text.AppendLine(
                $"I've informed the crew about the research. We'll be performing highly classified genetic experiments. ");
        }
        else
        {
            text.AppendLine(
                $"The crew has been informed that they'll be conducting some revolutionary genetic research. ");
        }
        if (Coin.Toss())
        {
            text.AppendLine(
                $"It's controversial, and possibly dangerous work, which is why we're in the middle of nowhere. ");
        }
        else
        {
            text.AppendLine(
                $"The crew are still wary, which is why we'll need to take all the necessary precautions. ");
        }

        newEvent.EventCardText = text.ToString();

        // Only one crew member is needed, but First() throws InvalidOperationException if the
        // author is the only crew member available.
        AlienAgentGameModel survivor = mission.Location.CrewAvailable.Where(c => c != newEvent.Author).Shuffle().ToList().First();

        if (Coin.Toss())
        {
            // The first variant names the card's author through SecondNameAndRank.
            survivor.OpenCrewLog(newEvent.Date.AddMinutes(1)).LoadLogEvent(
                newEvent.Date.AddMinutes(12),
                $"{newEvent.Author.SecondNameAndRank} says we're doing some kind of genetic research. To do what? ");
        }
        else
        {
            survivor.OpenCrewLog(newEvent.Date.AddMinutes(1)).LoadLogEvent(
                newEvent.Date.AddMinutes(12),
                $"The crew is speculating on what the research is all about. Everyone has a conspiracy theory. ");
        }

        return newEvent;
    }
}
