/*
 * Writes the card where drifting small ships are first detected, naming two crew members from
 * MissionBuilder's known-subordinate helper. Unlike the distress cards, this text has no coin
 * tosses. Both named members then write crew logs, and their timestamps put the first member's
 * sensor find before the second member's reply.
 */
using System;
using System.Linq;
using System.Text;

public class Escape1A : EventCardTemplate
{
    public Escape1A()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var eventCard = new EventCard(mission, this, predecessorEvent);

        var paragraphBuilder = new StringBuilder();

        // The helper's result is read at positions 0 and 1, so it must hold at least two members.
        // First throws on an empty sequence.
        var crewAvailable = MissionBuilder.GetKnownSubordinatesOrAny(eventCard.Author, mission.Location.Crew, null, true);

        var firstCrewMember = crewAvailable.First();

        paragraphBuilder.AppendLine(
            $"We were a few clicks out when {firstCrewMember.FullNameAndRank} picked up some odd readings. Small ships, {firstCrewMember.HeSheIt()} said. Almost entirely powered-down. ");

        var secondCrewMember = crewAvailable[1];

        // The pronoun starts a sentence here, so it goes through StringToTitleCase.
        paragraphBuilder.AppendLine(
            $"{secondCrewMember.SecondNameAndRank} noted they were drifting aimlessly. Perhaps dangerously so. {secondCrewMember.HeSheIt().StringToTitleCase()} suggested we should move in quickly, but cautiously. They don't seem to pose a threat, but we can't be sure. ");

        eventCard.EventCardText = paragraphBuilder.ToString();

        // The entry is stamped at ten minutes, earlier than the second member's twelve-minute
        // entry that refers to this discovery.
        firstCrewMember.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(10),
            $"Picked up something {NumericUtilities.Random(new[] { "weird", "unusual", "creepy" })} on the sensors. Probably just a bunch of {NumericUtilities.Random(new[] { "drifters", "pods" })}. We're heading in for a closer look. ");

        // Both logs are opened at one minute after the card's Date.
        secondCrewMember.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(12),
            $"So {firstCrewMember.SecondName} beat me to it on the sensors. {firstCrewMember.HeSheIt().StringToTitleCase()} found some escape pods. At least that's what it looks like, but they aren't transmitting. Worse, they were drifting all over the place - likely to collide. I suggested to {eventCard.Author.SecondNameAndRank} that we move in quickly. ");

        return eventCard;
    }
}
