/*
 * Builds the event card that sends a salvage crew to the crash site, then writes a short exchange
 * between two crew members in their crew logs. Three crew other than the author come from one
 * shuffled list. The first is named only in the card text, while the second and third alternate
 * log entries at twelve, twenty-four and thirty-six minutes. The last entry can depend on the game
 * model's first enemy type, which chooses between a sentence about something alive and one about a
 * signal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class CrashSite1AB : EventCardTemplate
{
    public CrashSite1AB()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var eventCard = new EventCard(mission, this, predecessorEvent);

        var sb = new StringBuilder();

        // At least three crew besides the author are needed. First throws on an empty list, and
        // indexing 1 or 2 throws when the list holds fewer than three.
        var crewInOrder = mission.Location.CrewAvailable
                                          .Where(c => c != eventCard.Author)
                                          .Shuffle()
                                          .ToList();

        var firstInOrder = crewInOrder.First();

        if (Coin.Toss())
        {
            var shipType = NumericUtilities.Random(new string[] { "a cargo ship", "a freighter", "a mining ship", "a troop transport" });
            sb.AppendLine($"It's {shipType}. One of ours. It crashed here not long ago, but we're not detecting any life signs. ");
        }
        else
        {
            sb.AppendLine($"The wreckage is severe. Even up close, we can't tell what kind of ship it was. But {firstInOrder.SecondNameAndRank} is convinced it was one of ours. ");
        }

        if (Coin.Toss())
        {
            sb.AppendLine($"But not everything was destroyed. Some sealed containers survived intact. Incredibly, they have some kind of functioning power source. ");
        }
        else
        {
            sb.AppendLine($"Interestingly, we're receiving some faint signals. They're coming from the site. Apparently, not everything's been destroyed. ");
        }

        // This closing sentence is appended on every path, after both tossed paragraphs.
        sb.AppendLine($"We'll organise a salvage crew immediately. ");

        eventCard.EventCardText = sb.ToString();

        // The away pair comes from positions 1 and 2, so neither of them is the first-named crew
        // member, and each mentions the other by name.
        var secondInOrder = crewInOrder[1];
        var thirdInOrder = crewInOrder[2];

        // The second crew member writes at twelve minutes and again at thirty-six, while the third
        // writes in between at twenty-four. For a card at 08:00 that gives 08:12, 08:24 and 08:36.
        if (Coin.Toss())
        {
            secondInOrder.OpenCrewLog(eventCard.Date.AddMinutes(1))
                                 .LoadLogEvent(eventCard.Date.AddMinutes(12), $"We've been sent down to investigate the site. No survivors. But these reinforced containers are enormous. ");
        }
        else
        {
            secondInOrder.OpenCrewLog(eventCard.Date.AddMinutes(1))
                                 .LoadLogEvent(eventCard.Date.AddMinutes(12), $"I've been sent to the site with {thirdInOrder.SecondNameAndRank}. The place is eerie. It's hard to believe those containers survived intact. ");
        }

        if (Coin.Toss())
        {
            thirdInOrder.OpenCrewLog(eventCard.Date.AddMinutes(1))
                                 .LoadLogEvent(eventCard.Date.AddMinutes(24), $"{secondInOrder.SecondNameAndRank} and I can't make any sense of these containers. They have no markings. The impact with the asteroid has barely made a scratch. ");
        }
        else
        {
            thirdInOrder.OpenCrewLog(eventCard.Date.AddMinutes(1))
                                 .LoadLogEvent(eventCard.Date.AddMinutes(24), $"Not sure how we're going to get these containers open. They don't seem to have a door. I won't say this to {secondInOrder.SecondNameAndRank}, but I think I felt something when I touched it. ");
        }

        if (Coin.Toss())
        {
            secondInOrder.OpenCrewLog(eventCard.Date.AddMinutes(1))
                                 .LoadLogEvent(eventCard.Date.AddMinutes(36), $"{thirdInOrder.SecondNameAndRank} wants to blow them open. I think we should probably wait until we get back on board {mission.Location.Name}.");
        }
        else
        {
            // Reads the base variant of the first entry EnemyTypes yields, so First throws if the
            // game model has no enemy types.
            var variantType = DomainGameEntity.CurrentDomain.GetGameModel<DomainGameModel>().EnemyTypes.First().Value.baseVariantType;
            // Only DISEASED, ENHANCED or POSSESSED count as alive. With ENHANCED the log mentions
            // an atmosphere; with any other variant it mentions a broadcast signal.
            var somethingAlive = new List<AgentTemplate.AgentVariants>() { AgentTemplate.AgentVariants.DISEASED,
                                                                           AgentTemplate.AgentVariants.ENHANCED,
                                                                           AgentTemplate.AgentVariants.POSSESSED }.Contains(variantType);

            secondInOrder.OpenCrewLog(eventCard.Date.AddMinutes(1))
                                 .LoadLogEvent(eventCard.Date.AddMinutes(36), $"We're definitely getting some strange readings inside the containers. {(somethingAlive ? "They even have an atmosphere, meaning something could be alive in there" : "Something is broadcasting a signal")}. ");
        }

        return eventCard;
    }
}
