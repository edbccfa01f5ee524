/*
 * Narrates arrival at a silent ship in three sentences, each picked by Coin.Toss from two fixed
 * lines. It then records a crew log by the first non-author crew member that either backs or
 * questions the author's plan to send sensors.
 */
using System;
using System.Linq;
using System.Text;

public class Distress1AA : EventCardTemplate
{
    public Distress1AA()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var eventCard = new EventCard(mission, this, predecessorEvent);

        var paragraphBuilder = new StringBuilder();

        // Excluding the author means the log comments on the author from someone else's view.
        // First throws if nobody else is available.
        var crewAvailable = mission.Location.CrewAvailable.Where(c => c != eventCard.Author).Shuffle().ToList();

        var firstCrewMember = crewAvailable.First();

        // Three independent tosses give 2 × 2 × 2 = 8 possible card texts.
        if (Coin.Toss())
        {
            paragraphBuilder.AppendLine($"The ship was dead quiet. ");
        }
        else
        {
            paragraphBuilder.AppendLine($"We've reached the ship. No external signs of damage. ");
        }

        if (Coin.Toss())
        {
            paragraphBuilder.AppendLine($"Either our scans aren't penetrating the hull, or the ship is empty. ");
        }
        else
        {
            paragraphBuilder.AppendLine($"We can't detect any signs of life. No movement, no energy readings. ");
        }

        if (Coin.Toss())
        {
            paragraphBuilder.AppendLine($"I've ordered a team to suit up. We'll be virtually blind here, so they'll need to pack some sensors. ");
        }
        else
        {
            paragraphBuilder.AppendLine($"The away team is prepared. They'll need to take some heavy sensor equipment. ");
        }

        // The card text is set before the log is written. Both log variants name the author
        // through eventCard.Author.
        eventCard.EventCardText = paragraphBuilder.ToString();

        if (Coin.Toss())
        {
            // The entry is stamped twelve minutes after the card's Date, in a log opened at one
            // minute after it.
            firstCrewMember.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(12),
                $"{eventCard.Author.SecondNameAndRank} doesn't want the away team to go in blind. We'll prep some sensor suits. ");
        }
        else
        {
            firstCrewMember.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(12), $"Not sure I agree with {eventCard.Author.SecondNameAndRank}. We should probably take some heavy weapons, just in case. ");
        }

        return eventCard;
    }
}
