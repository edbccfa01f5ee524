/*
 * Reports a failed boarding through three sentences, each picked by Coin.Toss from two fixed
 * lines. It stores them as the card text and writes no crew log.
 */
using System;
using System.Linq;
using System.Text;

public class Distress2B : EventCardTemplate
{
    public Distress2B()
    {
        // TimeToAdd is one day and three hours, which is 27 hours.
        TimeToAdd = new TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var eventCard = new EventCard(mission, this, predecessorEvent);

        var paragraphBuilder = new StringBuilder();

        var crewAvailable = mission.Location.CrewAvailable.Where(c => c != eventCard.Author).Shuffle().ToList();

        var firstCrewMember = crewAvailable.First();

        // Eight combinations are possible. For example, false, true, false reads a mistake from
        // the start, the team losing control, and the ship exploding at the shuttles.
        if (Coin.Toss())
        {
            paragraphBuilder.AppendLine($"It all went wrong. ");
        }
        else
        {
            paragraphBuilder.AppendLine($"It was a mistake from the start. ");
        }

        if (Coin.Toss())
        {
            paragraphBuilder.AppendLine($"The ship was far more damaged than it looked. ");
        }
        else
        {
            paragraphBuilder.AppendLine($"The assault team lost control. ");
        }

        if (Coin.Toss())
        {
            paragraphBuilder.AppendLine($"They managed to make it back to the shuttles, but there was no way to save the ship. ");
        }
        else
        {
            paragraphBuilder.AppendLine($"The ship exploded just as they made it to the shuttles. Let's hope nothing else is coming back with them. ");
        }

        // The text is assigned once, after all three sentences are in the builder.
        eventCard.EventCardText = paragraphBuilder.ToString();

        return eventCard;
    }
}
