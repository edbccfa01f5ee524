/*
 * Holds seven event-card templates with identical bodies, each setting the same time span and
 * producing a card linked to the mission, the template and the predecessor card. None of them
 * appends anything to its builder, so every generated card's text is the empty result of ToString.
 * The mission and predecessor reach the card only through the EventCard constructor.
 */
using System;
using System.Text;

public class __name__1A : EventCardTemplate
{
    public __name__1A()
    {
        // One day and three hours, the span every template here sets.
        TimeToAdd = new TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        // Passing this links the card to the template instance that built it, alongside the
        // mission and predecessor card.
        var eventCard = new EventCard(mission, this, predecessorEvent);

        var sb = new StringBuilder();

        // Nothing has been appended, so this assigns an empty string.
        eventCard.EventCardText = sb.ToString();
        return eventCard;
    }
}

/// <summary>
/// Differs from __name__1A only in its class name.
/// </summary>
public class __name__1AA : EventCardTemplate
{
    public __name__1AA()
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

/// <summary>
/// Same body as __name__1A: a linked card with empty text.
/// </summary>
public class __name__1AB : EventCardTemplate
{
    public __name__1AB()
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

/// <summary>
/// Same constructor span and generation body as the other templates here.
/// </summary>
public class __name__2A : EventCardTemplate
{
    public __name__2A()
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

/// <summary>
/// Differs from __name__1A only in its class name.
/// </summary>
public class __name__1B : EventCardTemplate
{
    public __name__1B()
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

/// <summary>
/// Generates a card in the same way as __name__1A.
/// </summary>
public class __name__1BA : EventCardTemplate
{
    public __name__1BA()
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

/// <summary>
/// Same body as __name__1A, giving a linked card whose text is empty.
/// </summary>
public class __name__1BB : EventCardTemplate
{
    public __name__1BB()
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
