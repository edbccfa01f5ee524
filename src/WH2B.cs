/*
 * Builds an event card, one hour twenty minutes of TimeToAdd, in which something comes through the
 * portal and kills two crew members. It shuffles the available crew, excluding the card's author,
 * and takes two victims. It names them in the card text and then sets IsDead on both. Finally, a
 * randomly chosen crew member other than the author gets a log entry repeating the rumour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class WH2B : EventCardTemplate
{
    public WH2B()
    {
        TimeToAdd = new TimeSpan(0, 1, 20, 0);
    }
    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard event_card = new EventCard(mission, this, predecessorEvent);

        StringBuilder event_card_text = new StringBuilder();

        // After the shuffle, First() and Last() are the two victims. With only one candidate, both
        // calls return the same member. With none, First() throws.
        IEnumerable<AlienAgentGameModel> victims = mission.Location.CrewAvailable.Where(c => c != event_card.Author).Shuffle().ToList().Take(2);

        event_card_text.Append($"{victims.First().SecondNameAndRank} and {victims.Last().SecondNameAndRank} were monitoring the portal when something first came through. Neither of them survived. We discovered {victims.First().SecondNameAndRank}'s body sometime later, while {victims.Last().SecondNameAndRank} is missing. We believe {victims.Last().HeSheIt()} was taken through the portal. ");
        // The victims are marked dead only after the text that names them has been appended.
        victims.First().IsDead = true;
        victims.Last().IsDead = true;

        event_card_text.AppendLine($"We've no idea what just happened, except that our internal security systems have detected another lifeform on board the ship. ");

        event_card.EventCardText = event_card_text.ToString();

        AlienAgentGameModel author = NumericUtilities.Random(mission.Location.CrewAvailable.Where(c => c != event_card.Author));
        // The log opens at the card's date plus two minutes, and the rumour is stamped at plus
        // twenty.
        CrewLog author_log = author.OpenCrewLog(event_card.Date.AddMinutes(2));
        author_log.LoadLogEvent(event_card.Date.AddMinutes(20), $"There's a rumour going around that {victims.First().SecondNameAndRank} and {victims.Last().SecondNameAndRank} were attacked by something that came through the portal. ");

        return event_card;
    }
}
