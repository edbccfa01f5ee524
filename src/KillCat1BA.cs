/*
 * Builds an event card about a fight between two crew members, watched by a third. Three
 * non-author crew members are taken from the shuffled list. The first two are the fighters named
 * on the card, and the third and first each get a log entry. Four independent coin tosses choose
 * the two card sentences and the two log texts, so sixteen combinations are possible.
 */
using System;
using System.Linq;
using System.Text;

public class KillCat1BA: EventCardTemplate
{
    public KillCat1BA()
    {
        TimeToAdd = new TimeSpan(1,3,0,0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var card = new EventCard(mission,this, predecessorEvent);
        var cardTextBuilder = new StringBuilder();


        // Indices 0, 1 and 2 are read, so at least three available crew members besides the author
        // are required, or the indexing throws. All three come from different positions in one
        // list.
        var twoCuppaTeaBreaks = mission.Location.CrewAvailable.Where(c => c != card.Author).Shuffle().ToList();

        var frontShiftLine = twoCuppaTeaBreaks.First();
        var peekShift = twoCuppaTeaBreaks[1];
        var crivensHeWasIgnoring= twoCuppaTeaBreaks[2];

        if (Coin.Toss())
        {
            cardTextBuilder.AppendLine($"A fight broke out between {frontShiftLine.SecondNameAndRank} and {peekShift.SecondNameAndRank}. Nobody was hurt, but I've pulled them off duty. ");

        }
        else
        {
            cardTextBuilder.AppendLine($"I'm not sure how my authority could be so readily dismissed, but {frontShiftLine.SecondNameAndRank} and {peekShift.SecondNameAndRank} didn't seem to care when they launched into a heated argument on the bridge. ");
        }



        if (Coin.Toss())
        {
            cardTextBuilder.AppendLine($"Perhaps I should have been harder on them, but there's no point. The job isn't easy, they don't know each other, and they'll be rotated off shortly. ");

        }
        else
        {
            cardTextBuilder.AppendLine($"At some point, I would have wanted to know what the fight was about. Can't say I'm all that interested at the moment. ");
        }

        card.EventCardText = cardTextBuilder.ToString();




        // This bystander's entry and the first fighter's entry below use the same times, 1 and 12
        // minutes after the card, in separate crew logs.
        if (Coin.Toss())
        {
            crivensHeWasIgnoring.OpenCrewLog(card.Date.AddMinutes(1))
                .LoadLogEvent(card.Date.AddMinutes(12),
                    $"Everyone is talking about how {frontShiftLine.SecondName} and {peekShift.SecondName} had a fight right in front of {card.Author.SecondNameAndRank}. ");
        }
        else
        {
            crivensHeWasIgnoring.OpenCrewLog(card.Date.AddMinutes(1))
                .LoadLogEvent(card.Date.AddMinutes(12),
                    $"Someone just told me {frontShiftLine.SecondName} and {peekShift.SecondName} got into an argument about me. ");
        }

        if (Coin.Toss())
        {
            // This second log goes to the first fighter. Both branches name the other fighter, and
            // the second branch also names the bystander.
            frontShiftLine.OpenCrewLog(card.Date.AddMinutes(1))
                .LoadLogEvent(card.Date.AddMinutes(12),
                    $"Ridiculous. I've been taken off duty just because {peekShift.SecondName} can't control {peekShift.HimselfHerselfItself()}.");
        }
        else
        {
            frontShiftLine.OpenCrewLog(card.Date.AddMinutes(1))
                .LoadLogEvent(card.Date.AddMinutes(12),
                    $"I'm starting to get close to {crivensHeWasIgnoring.SecondNameAndRank}. Even had a fight with {peekShift.SecondName} about it. Not a good start to the mission. ");
        }

        return card;
    }
}
