/*
 * Builds the event card in which a crew member other than the author spots structures left on an
 * asteroid, then gives that member a crew-log entry about the camp. Coin.Toss calls pick the
 * discovery line, the structure line and the log text independently, and the card text is fixed
 * before the log is written.
 */
using System;
using System.Linq;
using System.Text;

public class CrashSite1B : EventCardTemplate
{
    public CrashSite1B()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var eventCard = new EventCard(mission, this, predecessorEvent);

        var sb = new StringBuilder();

        // Only the first crew member of the shuffled, author-free list is used. First throws if no
        // crew besides the author is available.
        var firstInOrder = mission.Location.CrewAvailable
                                          .Where(c => c != eventCard.Author)
                                          .Shuffle()
                                          .ToList()
                                          .First();

        if (Coin.Toss())
        {
            sb.AppendLine($"{firstInOrder.SecondNameAndRank} stumbled on something interesting while passing through a typically quiet asteroid field. ");
        }
        else
        {
            sb.AppendLine($"{firstInOrder.SecondNameAndRank} picked up a strange signal in a dense asteroid field. ");
        }

        if (Coin.Toss())
        {
            sb.AppendLine($"It appears as though something landed onto one of the smaller asteroids and left something behind. We'll have to get closer before we can confirm. ");
        }
        else
        {
            sb.AppendLine($"There's appears to be several small structures on the surface. It's too small to be a mining station. What could it be? ");
        }

        eventCard.EventCardText = sb.ToString();

        // Log opened at one minute, entry stamped at twelve minutes after the card's date. For
        // example, 20:00 gives 20:01 and 20:12.
        if (Coin.Toss())
        {
            firstInOrder.OpenCrewLog(eventCard.Date.AddMinutes(1))
                                 .LoadLogEvent(eventCard.Date.AddMinutes(12), $"Looks like someone set up camp on one of these asteroids. I can think of better places to take a holiday. ");
        }
        else
        {
            firstInOrder.OpenCrewLog(eventCard.Date.AddMinutes(1))
                                 .LoadLogEvent(eventCard.Date.AddMinutes(12), $"The asteroid has some visitors. We're too far to see if there's any life, but something's been here - and recently too. ");
        }

        return eventCard;
    }
}
