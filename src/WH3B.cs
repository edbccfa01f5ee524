/*
 * Builds an event card, three hours forty-five minutes of TimeToAdd, in which more creatures come
 * through the portal. A coin toss picks either reinforced bulkheads or boosted sentinels, and the
 * same result chooses the text, the security factor raised and the log entry. A quarter of the
 * available crew, rounded up, is marked dead. A random crew member then records the situation in
 * their log.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;

public class WH3B : EventCardTemplate
{
    public WH3B()
    {
        TimeToAdd = new TimeSpan(0, 3, 45, 0);
    }
    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard event_card = new EventCard(mission, this, predecessorEvent);

        PartitionGameModel partition = NumericUtilities.Random(mission.Location.Partitions.Where(p => !p.InAccessible)
            .OrderByDescending(p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.SMALL)
            .ThenByDescending(p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.MEDIUM));

        StringBuilder event_card_text = new StringBuilder();

        bool securedBulkheads = Coin.Toss();
        // Index 0 of the array is used when securedBulkheads is true, and index 1 when it is
        // false.
        event_card_text.Append($"More of the things started pouring through the portal about half an hour ago. Fortunately, {new[] { "we had the foresight to reinforce the bulkheads", "boost power to the sentinels" }[securedBulkheads ? 0 : 1]}, which is gave us the edge early on. But they're starting to overwhelm us. Several crew members have died. ");

        // Count includes the author. For example, 10 crew give ceil(2.5) = 3, 8 give 2, 1 gives 1,
        // and 0 gives 0.
        int number_to_kill = Mathf.CeilToInt(mission.Location.CrewAvailable.Count * 0.25f);
        // The victims are the first members in CrewAvailable order, not a random selection, and
        // the author is skipped.
        foreach (AlienAgentGameModel c in mission.Location.CrewAvailable.Where(c => c != event_card.Author).Take(number_to_kill))
        {
            c.IsDead = true;
        }

        if (securedBulkheads)
        {
            int doorLocksValue = mission.Location.SecurityFactors[PlacesTemplateManager.SecurityFactors.DOOR_LOCKS];
            // Three times the current value is passed along with the bounds 20 and 80. For
            // example, door locks at 15 pass 45.
            mission.Location.SecurityFactors.AdjustValuesProportionally(PlacesTemplateManager.SecurityFactors.DOOR_LOCKS, doorLocksValue * 3, 20, 80);
        }
        else
        {
            int sentinelPowerValue = mission.Location.SecurityFactors[PlacesTemplateManager.SecurityFactors.SENTINEL_POWER];
            mission.Location.SecurityFactors.AdjustValuesProportionally(PlacesTemplateManager.SecurityFactors.SENTINEL_POWER, sentinelPowerValue * 3, 20, 80);
        }

        event_card.EventCardText = event_card_text.ToString();

        // Unlike the other picks here, this one is not filtered against the card's author.
        AlienAgentGameModel author = NumericUtilities.Random(mission.Location.CrewAvailable);
        CrewLog author_log = author.OpenCrewLog(event_card.Date.AddMinutes(2));
        if (securedBulkheads)
        {
            author_log.LoadLogEvent(event_card.Date.AddMinutes(10), $"They're all over the ship. {event_card.Author.SecondNameAndRank} ordered everyone to secure bulkheads as much as possible. But the moment they get through, we'll have a swarm on the ship and no defenses. ");
        }
        else
        {
            author_log.LoadLogEvent(event_card.Date.AddMinutes(10), $"They're all over the ship. {event_card.Author.SecondNameAndRank} deployed more sentinels. Not sure what good they'll do if we can't contain them. ");
        }

        return event_card;
    }
}
