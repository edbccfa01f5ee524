/*
 * Closes the distress chain with two sentences about the shuttles. Each sentence is picked by a
 * Coin.Toss between two fixed lines, and no crew log is written.
 */
using System;
using System.Linq;
using System.Text;

public class Distress3 : EventCardTemplate
{
    public Distress3()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var eventCard = new EventCard(mission, this, predecessorEvent);

        var paragraphBuilder = new StringBuilder();

        var crewAvailable = mission.Location.CrewAvailable.Where(c => c != eventCard.Author).Shuffle().ToList();

        var firstCrewMember = crewAvailable.First();

        // The two tosses give four texts. For example, false then true reads that the shuttles
        // returned with something on board that was not there before.
        if (Coin.Toss())
        {
            paragraphBuilder.AppendLine($"We've lost all contact with the shuttles. ");
        }
        else
        {
            paragraphBuilder.AppendLine($"The shuttles have all returned. ");
        }

        if (Coin.Toss())
        {
            paragraphBuilder.AppendLine($"But there's something on board that wasn't there when we sent them out. ");
        }
        else
        {
            paragraphBuilder.AppendLine($"We've left them in their clamps for now. We don't know what's inside.");
        }

        // Both sentences are in the builder before its text is stored.
        eventCard.EventCardText = paragraphBuilder.ToString();

        return eventCard;
    }
}
