/*
 * Builds an event card in which a crew member other than the author finds a lead in the book. One
 * coin toss then decides whether the artifacts answer a boosted signal or act as a power circuit.
 * The chosen branch also changes the location, adjusting either a security factor or a reserve
 * power factor by 20, never both.
 */
using System;
using System.Linq;
using System.Text;

public class Harness1BB: EventCardTemplate
{
    public Harness1BB()
    {
        TimeToAdd = new TimeSpan(1,3,0,0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var card = new EventCard(mission,this, predecessorEvent);
        var cardTextBuilder = new StringBuilder();

        // Needs one non-author crew member, the one named; the second is optional.
        var crewMemberExperimenting = mission.Location.CrewAvailable.Where(c => c != card.Author).Shuffle().ToList();
        var crewMemberExperimenting1 = crewMemberExperimenting.First();
        var crewMemberExperimenting2 = crewMemberExperimenting.ElementAtOrDefault(1);

        // The first toss varies only the wording. Both sentences name the same crew member.
        if (Coin.Toss())
        {
            cardTextBuilder.AppendLine($"After examining the book overnight, {crewMemberExperimenting1.SecondNameAndRank} may have found a solution. ");
        }
        else
        {
            cardTextBuilder.AppendLine($"{crewMemberExperimenting1.SecondNameAndRank} had been studying the book closely and may have put us on the right path. ");
        }


        // This toss picks both the sentence and the game effect, so the text shown always matches
        // the factor that was adjusted.
        if (Coin.Toss())
        {
            cardTextBuilder.AppendLine($"Some of the patterns in the book seemed to hint at a particular signal frequency. By boosting more power to our signal detectors, the artifacts seemed to respond with their own signals. ");
            MissionBuilder.AdjustSecurity(mission.Location,PlacesTemplateManager.SecurityFactors.WATCHER_POWER,20);
        }
        else
        {
            cardTextBuilder.AppendLine($"A particular passage in the book referred to the artifacts as a kind of circuit. But incredibly, flowing a current through them all seemed to boost the ship's power. It seems impossible. ");
            MissionBuilder.AdjustPower(mission.Location,PlacesTemplateManager.PowerFactors.RESERVE,20);
        }

        card.EventCardText = cardTextBuilder.ToString();


        return card;
    }
}
