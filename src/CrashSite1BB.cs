/*
 * Builds the event card for a camp whose sentinels seem friendly, then writes three staggered
 * crew-log entries for an away pair. Three crew other than the author come from one shuffled list.
 * The first is named in the card text, and the second and third write logs at twelve, twenty-four
 * and thirty-six minutes, with the second writing twice. The last entry either describes
 * destroying the sentinels or a failed call to the station. In the latter case the game model's
 * first enemy type picks whether the containers show motion or a signal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class CrashSite1BB : EventCardTemplate
{
    public CrashSite1BB()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var eventCard = new EventCard(mission, this, predecessorEvent);

        var sb = new StringBuilder();

        // At least three crew besides the author must be available, or the reads at indexes 1 and
        // 2 throw ArgumentOutOfRangeException.
        var crewInOrder = mission.Location.CrewAvailable
                                          .Where(c => c != eventCard.Author)
                                          .Shuffle()
                                          .ToList();

        var firstInOrder = crewInOrder.First();

        if (Coin.Toss())
        {
            sb.AppendLine($"Apparently, someone has set up some kind of camp. No life signs detected. Strangely, it appears to have been set up by one of us. ");
        }
        else
        {
            sb.AppendLine($"The structures on the asteroids are unusual, but {firstInOrder.SecondNameAndRank} is convinced they were built by us. ");
        }

        if (Coin.Toss())
        {
            sb.AppendLine($"The camp is powered, but there's no atmosphere. If something's active down there, it isn't alive. ");
        }
        else
        {
            sb.AppendLine($"Interestingly, there's an active - in fact, highly aggressive - security system. Mostly sentinels, but there could be a few drones around too. ");
        }

        // This sentence closes the card text on every path.
        sb.AppendLine($"We'll organise an away mission to investigate. ");

        eventCard.EventCardText = sb.ToString();

        var secondInOrder = crewInOrder[1];
        var thirdInOrder = crewInOrder[2];

        // The twelve-minute entry belongs to the second crew member, and the third crew member's
        // entry follows at twenty-four.
        if (Coin.Toss())
        {
            secondInOrder.OpenCrewLog(eventCard.Date.AddMinutes(1))
                                 .LoadLogEvent(eventCard.Date.AddMinutes(12), $"We've been sent down to investigate the site. There's a few sentinels around, but they're friendly. ");
        }
        else
        {
            secondInOrder.OpenCrewLog(eventCard.Date.AddMinutes(1))
                                 .LoadLogEvent(eventCard.Date.AddMinutes(12), $"I've been sent to the site with {thirdInOrder.SecondNameAndRank}. The security system seems to be ignoring us. Why is it here? ");
        }

        if (Coin.Toss())
        {
            thirdInOrder.OpenCrewLog(eventCard.Date.AddMinutes(1))
                                 .LoadLogEvent(eventCard.Date.AddMinutes(24), $"It looks like the sentinels are guarding something. They're surrounding some massive containers, half buried. Every time we get close to one of them, the sentinels turn hostile. ");
        }
        else
        {
            thirdInOrder.OpenCrewLog(eventCard.Date.AddMinutes(1))
                                 .LoadLogEvent(eventCard.Date.AddMinutes(24), $"The sentinels are surrounding some heavily reinforced containers. Perhaps they're valuable? If so, why leave them out here? ");
        }


        // The second crew member's second entry is stamped at thirty-six minutes, for example
        // 08:36 for a card dated 08:00.
        if (Coin.Toss())
        {
            secondInOrder.OpenCrewLog(eventCard.Date.AddMinutes(1))
                                 .LoadLogEvent(eventCard.Date.AddMinutes(36), $"We need to get close to the containers, but we'll need a strong scrambler to keep those sentinels off our backs. We decided to destroy them instead and take one of the containers. If we destroy too much, we could wreck the whole place. ");
        }
        else
        {
            // First throws if EnemyTypes is empty, and only the first entry's base variant is
            // examined.
            var variantType = DomainGameEntity.CurrentDomain.GetGameModel<DomainGameModel>().EnemyTypes.First().Value.baseVariantType;
            // DISEASED, ENHANCED and POSSESSED choose the motion sentence; any other variant
            // chooses the broadcast sentence.
            var somethingAlive = new List<AgentTemplate.AgentVariants>() { AgentTemplate.AgentVariants.DISEASED,
                                                                           AgentTemplate.AgentVariants.ENHANCED,
                                                                           AgentTemplate.AgentVariants.POSSESSED }.Contains(variantType);

            secondInOrder.OpenCrewLog(eventCard.Date.AddMinutes(1))
                                 .LoadLogEvent(eventCard.Date.AddMinutes(36), $"We tried calling {mission.Location.Name} to see if they could hack the sentinels remotely, but we couldn't get a signal out. This place even has Watchers - what are they protecting here? {(somethingAlive ? "There's certainly something inside the containers. Our scanners are detecting motion. " : "Perhaps something's broadcasting a signal from inside the containers. ")}");
        }

        return eventCard;
    }
}
