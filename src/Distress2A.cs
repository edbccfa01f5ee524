/*
 * Reports a partly successful infiltration through three sentences, each chosen by a Coin.Toss
 * between two fixed lines. The result becomes the card text, and no crew log is written.
 */
using System;
using System.Linq;
using System.Text;

public class Distress2A : EventCardTemplate
{
    public Distress2A()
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

        // Three tosses give eight texts. For example, true, false, true reads partial success, the
        // bridge computer and the nearby escape hatch.
        if (Coin.Toss())
        {
            paragraphBuilder.AppendLine($"The mission was a partial success. ");
        }
        else
        {
            paragraphBuilder.AppendLine($"This was a tight infiltration mission. Get in, get the logs, get out again. ");
        }

        if (Coin.Toss())
        {
            paragraphBuilder.AppendLine($"They located the bridge and found the ship's log. ");
        }
        else
        {
            paragraphBuilder.AppendLine($"They found the bridge computer and pulled the ship's log. ");
        }

        if (Coin.Toss())
        {
            paragraphBuilder.AppendLine($"Fortunately, they discovered a nearby escape hatch. We sent some shuttles to retrive them. ");
        }
        else
        {
            paragraphBuilder.AppendLine($"Unfortunately, they had to return to the engine room for evacuation. But our shuttles were waiting for them. ");
        }

        // AppendLine leaves a newline after each sentence, so the stored text ends with one.
        eventCard.EventCardText = paragraphBuilder.ToString();

        return eventCard;
    }
}
