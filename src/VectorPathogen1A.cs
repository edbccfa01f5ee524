/*
 * Continues the pathogen chain by reporting that the life support problem is still unsolved. Two
 * coin tosses build the card text. A random crew member other than the author then writes a log,
 * either about their own symptoms or about colleagues missing shifts. No power, door or security
 * values change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class VectorPathogen1A : EventCardTemplate
{
    public VectorPathogen1A()
    {
        // One day and three hours (days, hours, minutes, seconds).
        TimeToAdd = new TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard eventCard = new EventCard(mission, this, predecessorEvent);
        StringBuilder sb = new StringBuilder();

        // Find problem type
        if (Coin.Toss())
            sb.AppendLine($"We still haven't zeroed in on the problem with life support. ");
        else
            sb.AppendLine($"We don't yet know what caused the anomalous reading in the life support system, but it appears to be registering in multiple parts of the ship. ");
        // The two sentences differ only in how hazardous the reading is judged to be.
        if (Coin.Toss())
            sb.AppendLine($"It doesn't seem to be hazardous, but we'll continue to investigate. ");
        else
            sb.AppendLine($"There's a chance it could be hazardous, but there's not much we can do until we investigate. ");

        eventCard.EventCardText = sb.ToString();

        // Built after the text is set; two crew besides the author are needed, since second is
        // named; third goes unused.
        List<AlienAgentGameModel> knownCrewmembers = mission.Location.CrewAvailable.Where(c => c != eventCard.Author).ToList().Shuffle().ToList();
        AlienAgentGameModel first = knownCrewmembers.First();
        var second = knownCrewmembers[1];
        var third = knownCrewmembers.ElementAtOrDefault(2);

        // Heads writes one of three random symptom phrases; tails writes the shift remark that
        // names second.
        if (Coin.Toss())
            first.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(12), $"Couldn't make it to my shift today. {NumericUtilities.Random(new[] { "Just too weak", "Can't stop coughing", "My whole body aches"})}. Hope it's not contagious. ");
        else
            first.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(12), $"Strange. {first.SecondName} rarely misses a shift. I heard that {second.SecondName} didn't show up either. ");
        
        return eventCard;
    }
}
