/*
 * Builds an event card about crew members using their boredom creatively. The card text names a
 * lowercased jargon term. A separate pastime phrase is used only in a log entry that the first
 * shuffled non-author crew member writes about the second.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;

public class KillCat1AB: EventCardTemplate
{
    public KillCat1AB()
    {
        TimeToAdd = new TimeSpan(1,3,0,0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var card = new EventCard(mission,this, predecessorEvent);
        var cardTextBuilder = new StringBuilder();

        // This is read only by the card text, not by the log entry.
        var techJargon = MissionBuilder.GetRandomTechJargon(true).ToLower();

        if (Coin.Toss())
        {
            cardTextBuilder.AppendLine($"The crew's boredom has had the side effect of unleashing some creativity. ");

        }
        else
        {
            cardTextBuilder.AppendLine($"Some of the crew have decided to take their minds off the job, with some surprising results. ");
        }

        // This is chosen before the second toss but read only by the log text below, not by the
        // card text.
        var pastTimeType =  NumericUtilities.Random(new[] {"a new game", "some poetry", "some music", "some art"});

        if (Coin.Toss())
        {
            cardTextBuilder.AppendLine($"There's now {techJargon} circulating among the crew. I don't pretend to understand it, but it's keeping their spirits up. ");

        }
        else
        {
            cardTextBuilder.AppendLine($"Several crew members have showed me {techJargon}. It seems harmless. ");
        }

        card.EventCardText = cardTextBuilder.ToString();

        var skiveOffDuties = mission.Location.CrewAvailable.Where(c => c != card.Author).Shuffle().ToList();
        var skiveOffDutyReporter = skiveOffDuties.First();
        // At least two available crew members besides the author are needed, or this index throws.
        var skiveOff = skiveOffDuties[1];


        if (Coin.Toss())
        {
            // Both branches put the same pastime phrase and the same two crew members into the
            // log. The entry is timed 1 and 12 minutes after the card.
            skiveOffDutyReporter.OpenCrewLog(card.Date.AddMinutes(1))
                .LoadLogEvent(card.Date.AddMinutes(12),
                    $"Everyone's talking how {skiveOff.SecondName} is working on {pastTimeType}. ");
        }
        else
        {
            skiveOffDutyReporter.OpenCrewLog(card.Date.AddMinutes(1))
                .LoadLogEvent(card.Date.AddMinutes(12),
                    $"{skiveOff.SecondName} won't shut up about {pastTimeType} {skiveOff.HeSheIt()}'s been working on. ");
        }

        return card;
    }
}
