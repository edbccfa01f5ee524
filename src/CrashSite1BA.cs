/*
 * Builds the event card for investigating a powered camp guarded by hostile sentinels, then writes
 * three staggered crew-log entries for an away pair. The three crew come from one shuffled list
 * that excludes the author: the first is named in the card text, and the second and third write
 * the logs. The final entry either reports that the station disabled the sentinels or that no
 * signal got out. In the second case the game model's first enemy type chooses whether motion or a
 * broadcast is reported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class CrashSite1BA : EventCardTemplate
{
    public CrashSite1BA()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var eventCard = new EventCard(mission, this, predecessorEvent);

        var sb = new StringBuilder();

        // Needs three or more crew other than the author, because indexes 1 and 2 are read below
        // and throw on a shorter list.
        var crewInOrder = mission.Location.CrewAvailable
                                          .Where(c => c != eventCard.Author)
                                          .Shuffle()
                                          .ToList();

        var firstInOrder = crewInOrder.First();

        if (Coin.Toss())
        {
            sb.AppendLine($"This is very odd. It looks like some kind of camp. No life signs detected. ");
        }
        else
        {
            sb.AppendLine($"The structures on the asteroids are unusual, but {firstInOrder.SecondNameAndRank} is convinced it was built by us. ");
        }

        if (Coin.Toss())
        {
            sb.AppendLine($"The camp is powered and some of the structures have an atmosphere. Perhaps there were inhabitants here at some point. ");
        }
        else
        {
            sb.AppendLine($"Interestingly, there's an active - in fact, highly aggressive - security system. Mostly sentinels, but there could be a few drones around too. ");
        }

        // Every path ends the card text with this away-mission sentence.
        sb.AppendLine($"We'll organise an away mission to investigate. ");

        eventCard.EventCardText = sb.ToString();

        // Positions 1 and 2 form the away pair and are distinct from the crew member named in the
        // card text.
        var secondInOrder = crewInOrder[1];
        var thirdInOrder = crewInOrder[2];

        if (Coin.Toss())
        {
            secondInOrder.OpenCrewLog(eventCard.Date.AddMinutes(1))
                                 .LoadLogEvent(eventCard.Date.AddMinutes(12), $"We've been sent down to investigate the site. No life signs, except for some hostile sentinels. ");
        }
        else
        {
            secondInOrder.OpenCrewLog(eventCard.Date.AddMinutes(1))
                                 .LoadLogEvent(eventCard.Date.AddMinutes(12), $"I've been sent to the site with {thirdInOrder.SecondNameAndRank}. There are sentinels all over the place. Why aren't they detecting our presence? ");
        }

        if (Coin.Toss())
        {
            // HeSheIt supplies the pronoun for the second crew member, because that member is the
            // one said to attempt the hack.
            thirdInOrder.OpenCrewLog(eventCard.Date.AddMinutes(1))
                                 .LoadLogEvent(eventCard.Date.AddMinutes(24), $"It looks like the sentinels are guarding something. They're surrounding some massive containers, half buried. {secondInOrder.SecondNameAndRank} thinks {secondInOrder.HeSheIt()} can hack the sentinels and turn them friendly, but it's dangerous without a strong scrambler. ");
        }
        else
        {
            thirdInOrder.OpenCrewLog(eventCard.Date.AddMinutes(1))
                                 .LoadLogEvent(eventCard.Date.AddMinutes(24), $"The sentinels are surrounding some heavily reinforced containers. We could try and hack the sentinels, but there's obviously a strong security network here. Without a scrambler, they could revert and anytime. ");
        }


        // The second crew member writes again here at thirty-six minutes, after the third's entry
        // at twenty-four. For a card at 08:00 the three entries fall at 08:12, 08:24 and 08:36.
        if (Coin.Toss())
        {
            secondInOrder.OpenCrewLog(eventCard.Date.AddMinutes(1))
                                 .LoadLogEvent(eventCard.Date.AddMinutes(36), $"We called {mission.Location.Name} to see if they could disable the sentinels remotely and it worked. But we can't get the containers open. We'll have to take them back to the ship. ");
        }
        else
        {
            // First throws if EnemyTypes is empty, so this branch needs at least one enemy type in
            // the game model.
            var variantType = DomainGameEntity.CurrentDomain.GetGameModel<DomainGameModel>().EnemyTypes.First().Value.baseVariantType;
            // A base variant of DISEASED, ENHANCED or POSSESSED selects the motion sentence. Any
            // other variant selects the broadcast sentence.
            var somethingAlive = new List<AgentTemplate.AgentVariants>() { AgentTemplate.AgentVariants.DISEASED,
                                                                           AgentTemplate.AgentVariants.ENHANCED,
                                                                           AgentTemplate.AgentVariants.POSSESSED }.Contains(variantType);

            secondInOrder.OpenCrewLog(eventCard.Date.AddMinutes(1))
                                 .LoadLogEvent(eventCard.Date.AddMinutes(36), $"We tried calling {mission.Location.Name} to see if they could hack the sentinels remotely, but we couldn't get a signal out. This place even has Watchers - what are they protecting here? {(somethingAlive ? "There's certainly something inside the containers. Our scanners are detecting motion. " : "Perhaps something's broadcasting a signal from inside the containers. ")}");
        }

        return eventCard;
    }
}
