/*
 * Builds an event card about crew members turning boredom into a new piece of technology. One
 * jargon term is picked and lowercased once, then reused by both the card text and the log entry,
 * so both name the same item. The first shuffled non-author crew member writes the log. In one
 * branch that log quotes the second member's claimed improvement.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;

public class KillCat1AA: EventCardTemplate
{
    public KillCat1AA()
    {
        TimeToAdd = new TimeSpan(1,3,0,0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var card = new EventCard(mission,this, predecessorEvent);
        var cardTextBuilder = new StringBuilder();

        // This is picked before any toss, so every branch below uses the same term.
        var techJargon = MissionBuilder.GetRandomTechJargon(true).ToLower();

        if (Coin.Toss())
        {
            cardTextBuilder.AppendLine($"It seems the crew's apparent boredom is paying off. ");

        }
        else
        {
            cardTextBuilder.AppendLine($"Some crew members appear to have put their lingering apathy to good use. ");
        }

        if (Coin.Toss())
        {
            cardTextBuilder.AppendLine($"A small, industrious group have developed a new kind of technology: {techJargon} ");

        }
        else
        {
            cardTextBuilder.AppendLine($"There have been complaints about the {techJargon} for months, so a few crew members have built a new one. ");
        }

        card.EventCardText = cardTextBuilder.ToString();

        var crewMemberReportingTitle = mission.Location.CrewAvailable.Where(c => c != card.Author).Shuffle().ToList();
        var crewMemberReportingTitle1 = crewMemberReportingTitle.First();
        // This is indexed before the toss, so at least two non-author crew members are needed even
        // when the branch that uses this member is not taken.
        var crewMemberReportingTitle2 = crewMemberReportingTitle[1];
        if (Coin.Toss())
        {
            crewMemberReportingTitle1.OpenCrewLog(card.Date.AddMinutes(1))
                .LoadLogEvent(card.Date.AddMinutes(12),
                    $"We did it. We now have a prototype {techJargon}. {card.Author.SecondNameAndRank} wants us to keep working on it. ");
        }
        else
        {
            // The int overload of UnityEngine.Random.Range excludes its upper bound, so the quoted
            // figure runs from 5 to 69 percent.
            crewMemberReportingTitle1.OpenCrewLog(card.Date.AddMinutes(1))
                .LoadLogEvent(card.Date.AddMinutes(12),
                    $"{crewMemberReportingTitle2.SecondName} showed me the new {techJargon}. {StringUtilities.StringToTitleCase(crewMemberReportingTitle2.HeSheIt())} says it will {NumericUtilities.Random(new[] {"boost power", "increase efficiency", "reduce downtime", "prevent failure rates"})} by {UnityEngine.Random.Range(5, 70)}%. ");
        }



        return card;
    }
}
