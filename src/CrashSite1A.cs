/*
 * Builds the event card in which a crew member other than the author reports an asteroid-field
 * find, then gives that member a matching crew-log entry. Three separate Coin.Toss calls choose
 * the discovery line, the crash line and the log text, each one independent of the others. The
 * card text is set before the log entry is loaded, so the log text never reaches the card.
 */
using System;
using System.Linq;
using System.Text;

public class CrashSite1A : EventCardTemplate
{
    public CrashSite1A()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var eventCard = new EventCard(mission, this, predecessorEvent);

        var sb = new StringBuilder();

        // Filtering out the author keeps the reporter distinct from whoever writes the card. First
        // throws if the author is the only available crew member, so the location needs at least
        // one other.
        var firstInOrder = mission.Location.CrewAvailable
                                          .Where(c => c != eventCard.Author)
                                          .Shuffle()
                                          .ToList()
                                          .First();

        if(Coin.Toss())
        {
            sb.AppendLine($"{firstInOrder.SecondNameAndRank} stumbled on something interesting while passing through a typically quiet asteroid field. ");
        }
        else
        {
            sb.AppendLine($"{firstInOrder.SecondNameAndRank} picked up a strange signal in a dense asteroid field. ");
        }           

        if (Coin.Toss())
        {
            sb.AppendLine($"It appears as though something crashed into one of the smaller asteroids. We'll have to get closer before we can confirm. ");
        }
        else
        {
            sb.AppendLine($"One of the asteroids has been struck recently. Not uncommon, but the debris around it suggests some kind of spacecraft. ");
        }

        eventCard.EventCardText = sb.ToString();

        // The log opens one minute after the card's date and the entry is stamped twelve minutes
        // after it. For example, a card dated 08:00 opens the log at 08:01 and records the entry
        // at 08:12.
        if(Coin.Toss())
        {
            firstInOrder.OpenCrewLog(eventCard.Date.AddMinutes(1))
                                 .LoadLogEvent(eventCard.Date.AddMinutes(12), $"Something crashed into one of the asteroids. Can't get a visual on it yet, but it's not your typical impact zone. ");
        }
        else
        {
            firstInOrder.OpenCrewLog(eventCard.Date.AddMinutes(1))
                                 .LoadLogEvent(eventCard.Date.AddMinutes(12), $"Something struck that asteroid recently. Judging by the debris, I'd say it was only a few days ago. There could be survivors. ");
        }

        return eventCard;
    }
}
