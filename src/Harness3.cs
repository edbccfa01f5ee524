/*
 * Builds an event card whose whole text is one line from MissionBuilder.GenerateCultistChant. It
 * makes no coin tosses, picks no crew and changes no location values.
 */
using System;
using System.Text;

public class Harness3: EventCardTemplate
{
    public Harness3()
    {
        TimeToAdd = new TimeSpan(1,3,0,0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var generatedEvent = new EventCard(mission,this,predecessorEvent);
        var textBuilder = new StringBuilder();

        textBuilder.AppendLine($"{MissionBuilder.GenerateCultistChant()}");


        generatedEvent.EventCardText = textBuilder.ToString();

        return generatedEvent;
    }
}
