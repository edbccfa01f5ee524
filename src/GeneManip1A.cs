/*
 * Creates an event card describing how the research subjects will be grown. Two coin tosses build
 * the narrative. A random crew member other than the author then logs one of two opposing opinions
 * on it. It touches no rooms or entities.
 */
using System;
using System.Linq;
using System.Text;

public class GeneManip1A : EventCardTemplate
{
    public GeneManip1A()
    {
        // One day and three hours, 27 hours in all.
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard newEvent = new EventCard(mission, this, predecessorEvent);

        StringBuilder text = new StringBuilder();

        if (Coin.Toss())
        {
            text.AppendLine(
                $"We won't be working on mature subjects. Instead, we're going to grow them. ");
        }
        else
        {
            text.AppendLine(
                $"The experiments will start at the earliest stages. ");

        }
        if (Coin.Toss())
        {
            text.AppendLine(
                $"The entities will grow in their vat, and we can monitor their progress. ");
        }
        else
        {
            text.AppendLine(
                $"The organisms will develop at an highly accelerated rate, so it won't take long before we start seeing results. ");
        }

        newEvent.EventCardText = text.ToString();

        // First() on the shuffled, author-free crew throws InvalidOperationException if nobody
        // else is available.
        AlienAgentGameModel survivor = mission.Location.CrewAvailable.Where(c => c != newEvent.Author).Shuffle().ToList().First();
        if (Coin.Toss())
        {
            // The log is opened at Date plus one minute, and the entry is dated at Date plus
            // twelve minutes.
            survivor.OpenCrewLog(newEvent.Date.AddMinutes(1)).LoadLogEvent(
                newEvent.Date.AddMinutes(12),
                $"I'm not sure why we need to grow the organisms. The accelerant just creates too much variation. ");
        }
        else
        {
            survivor.OpenCrewLog(newEvent.Date.AddMinutes(1)).LoadLogEvent(
                newEvent.Date.AddMinutes(12),
                $"I'm glad we're starting from an organic soup. It's easier to monitor and track results. ");
        }

        return newEvent;
    }
}
