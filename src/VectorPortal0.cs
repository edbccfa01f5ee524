/*
 * Builds an event card saying navigation cannot lock in a waypoint, then writes one crew log. A
 * coin toss picks either the navigator's own log with no mission change, or a second crew member's
 * log. In that second case, a further toss, boostDamp, sets both the log's wording and a
 * SIGNAL_DAMP change of +30 or -30.
 */
using System.Linq;
using System.Text;
using UnityEngine;

public class VectorPortal0 : EventCardTemplate
{
    public VectorPortal0()
    {
        TimeToAdd = new System.TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var currentEvent = new EventCard(mission, this, predecessorEvent);

        var cText = new StringBuilder();



        var charactersList = mission.Location.CrewAvailable.Where(c => c != currentEvent.Author).ToList().Shuffle().ToList();
        var actingChar = charactersList.First();
        // Indexing with [1] and [2] needs at least three crew other than the author. With fewer,
        // the list indexer throws ArgumentOutOfRangeException, unlike ElementAtOrDefault.
        var secondChar = charactersList[1];
        var thirdChar = charactersList[2];


        cText.AppendLine($"I've given the order to leave the sector, but the ship's navigation system isn't responding as it should. {actingChar.SecondNameAndRank} says {actingChar.HeSheIt()} can't lock in a waypoint. It may take some time before we get going. ");

        currentEvent.EventCardText = cText.ToString();

        if (Coin.Toss())
        {
            actingChar.OpenCrewLog(currentEvent.Date.AddMinutes(1)).LoadLogEvent(currentEvent.Date.AddMinutes(12), $"We're all keen to get going, but I can't plot a course. The system won't let me. Something's interfering with it. ");
        } else
        {
            var boostDamp = Coin.Toss();
            // boostDamp is tossed once and read both in this text and in the branch below, so the
            // log always describes the direction of the change made.
            secondChar.OpenCrewLog(currentEvent.Date.AddMinutes(1)).LoadLogEvent(currentEvent.Date.AddMinutes(12), $"Nothing is going right. {actingChar.SecondNameAndRank} says {actingChar.HeSheIt()} can't even plot a course. Something about interference. {(boostDamp ? "I'll boost the signal dampeners" : "I'll lower the signal dampeners just in case it's our internal systems")}. ");

            if (boostDamp)
            {
                MissionBuilder.AdjustSecurity(mission.Location, PlacesTemplateManager.SecurityFactors.SIGNAL_DAMP, 30);
            } else
            {
                MissionBuilder.AdjustSecurity(mission.Location, PlacesTemplateManager.SecurityFactors.SIGNAL_DAMP, -30);
            }
        }


        return currentEvent;
    }
}
