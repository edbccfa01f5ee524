/*
 * Builds an event card in which two crew members other than the card's author, taken from a
 * shuffled list, experiment with the artifacts. The first crew member is connected to the
 * artifacts, and the second writes a log entry about it. Two coin tosses choose the card's two
 * sentences, and a third toss chooses the log text. Once the text and the log are written, the
 * first crew member is flagged dead.
 */
using System;
using System.Linq;
using System.Text;

public class Harness1BA: EventCardTemplate
{
    public Harness1BA()
    {
        // TimeSpan(days, hours, minutes, seconds), so this is one day and three hours. Every
        // template in these files uses the same value.
        TimeToAdd = new TimeSpan(1,3,0,0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var card = new EventCard(mission,this, predecessorEvent);
        var cardTextBuilder = new StringBuilder();

        // The author is filtered out. Reading index 1 below needs at least two other available
        // crew members, or the list access throws.
        var crewMemberExperimenting = mission.Location.CrewAvailable.Where(c => c != card.Author).Shuffle().ToList();
        var crewMemberExperimenting1 = crewMemberExperimenting.First();
        var crewMemberExperimenting2 = crewMemberExperimenting[1];

        // The first toss changes only the wording. Neither sentence names a crew member.
        if (Coin.Toss())
        {
            cardTextBuilder.AppendLine($"The first step in the experiment was to prepare some kind of receptacle. ");
        }
        else
        {
            cardTextBuilder.AppendLine($"The book seemed to hint at creating some kind of neural connection. ");
        }


        if (Coin.Toss())
        {
            cardTextBuilder.AppendLine($"{crewMemberExperimenting1.SecondNameAndRank} volunteered to connect {crewMemberExperimenting1.HimselfHerselfItself()} to the artifacts. There was a brief power surge, and then nothing. ");
        }
        else
        {
            cardTextBuilder.AppendLine($"We connected {crewMemberExperimenting1.SecondNameAndRank} to the artifacts and monitored {crewMemberExperimenting1.HimHerIt()} closely. Nothing. Perhaps we should try chanting. ");
        }

        card.EventCardText = cardTextBuilder.ToString();

        // Log times are offsets from the card's date. For a card at time T, the log opens at T
        // plus 1 minute and the entry is stamped at T plus 12 minutes.
        if (Coin.Toss())
        {
            crewMemberExperimenting2.OpenCrewLog(card.Date.AddMinutes(1))
                .LoadLogEvent(card.Date.AddMinutes(12),
                    $"We hooked {crewMemberExperimenting1.SecondName} up to the artifacts. Nothing appeared to happen, but when I looked in {crewMemberExperimenting1.HisHerIts()} eyes, they looked different somehow. ");
        }
        else
        {
            crewMemberExperimenting2.OpenCrewLog(card.Date.AddMinutes(1))
                .LoadLogEvent(card.Date.AddMinutes(12),
                    $"What a waste of time. We actually plugged {crewMemberExperimenting1.SecondName} into the statues and found nothing. What were we expecting? ");
        }

        // This is set only after the card text and the log entry that name this crew member have
        // been built.
        crewMemberExperimenting1.IsDead = true;

        return card;
    }
}
