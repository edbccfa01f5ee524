/*
 * Builds the invasion opening card. It creates an EventCard tied to the mission, this template and
 * the previous card, then two separate Coin.Toss calls each pick one of two sentences, which gives
 * four possible texts. No crew logs are written and the location is not changed.
 */
using System;
using System.Text;

/// <summary>
/// Here's where it's going down...
/// </summary>
public class Invasion0 : EventCardTemplate
{

    public Invasion0() : base()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);

    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var eventCard = new EventCard(mission, this, predecessorEvent);
        var text = new StringBuilder();

        if (Coin.Toss())
        {
            text.AppendLine($"The ship is under attack. We're being invaded. ");
        }
        else
        {
            text.AppendLine($"They're roaming through the ship. This is an outright invasion. ");
        }

        if (Coin.Toss())
        {
            text.AppendLine($"We could try and contain them before they take control, or retreat and regroup. ");
        }
        else
        {
            text.AppendLine($"We need to act fast. ");

        }

        eventCard.EventCardText = text.ToString();

        return eventCard;
    }
}
