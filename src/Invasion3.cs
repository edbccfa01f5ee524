/*
 * Builds the closing card of the invasion chain, whose text comes from two coin tosses and which
 * touches no crew, logs or location values.
 */
using System;
using System.Text;

public class Invasion3 : EventCardTemplate
{
    public Invasion3() {
        TimeToAdd = new TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard eventCard = new EventCard(mission, this, predecessorEvent);
        StringBuilder sb = new StringBuilder();

        // Two tosses with two options each give four possible final entries.
        if (Coin.Toss())
            sb.AppendLine($"This will be my last log entry. The ship is no longer mine. ");
        else
            sb.AppendLine($"Most of the crew is dead or missing. ");

        if (Coin.Toss())
            sb.AppendLine($"I only hope that anyone still alive can make it to an escape pod. ");
        else
            sb.AppendLine($"All is lost. ");

        eventCard.EventCardText = sb.ToString();

        return eventCard;
    }
}
