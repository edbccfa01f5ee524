/*
 * Returns a new event card tied to the mission, this template and the predecessor card, whose text
 * comes from a builder left with no content.
 */
using System;
using System.Text;

public class __name__3 : EventCardTemplate
{
    public __name__3()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var eventCard = new EventCard(mission, this, predecessorEvent);

        var sb = new StringBuilder();

        eventCard.EventCardText = sb.ToString();
        return eventCard;
    }
}
