/*
 * Produces an event card with empty text and a TimeToAdd of one day and three hours, given as
 * days, hours, minutes, seconds.
 */
using System;
using System.Text;

public class __name__0 : EventCardTemplate
{
    public __name__0()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0);
    }
    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard event_card = new EventCard(mission, this, predecessorEvent);

        StringBuilder event_card_text = new StringBuilder();

        event_card.EventCardText = event_card_text.ToString();

        return event_card;
    }
}
