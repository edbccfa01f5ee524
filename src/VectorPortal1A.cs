/*
 * Builds an event card about crew who cannot be found. One toss, extraLock, chooses both the
 * card's closing sentence and the mission change: five sentinels, or +30 SECURITY power. A second
 * toss picks the crew log, and one of its two lines reads extraLock again so that it names the
 * same order.
 */
using System.Linq;
using System.Text;
using UnityEngine;

public class VectorPortal1A : EventCardTemplate
{
    public VectorPortal1A()
    {
        TimeToAdd = new System.TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var currentEvent = new EventCard(mission, this, predecessorEvent);

        var cText = new StringBuilder();


        var charactersList = mission.Location.CrewAvailable.Where(c => c != currentEvent.Author).ToList().Shuffle().ToList();
        var actingChar = charactersList.First();
        // Needs at least three crew besides the author, or the indexer throws.
        var secondChar = charactersList[1];
        var thirdChar = charactersList[2];

        var extraLock = Coin.Toss();
        cText.AppendLine($"{actingChar.SecondNameAndRank} reported some crew are missing. They can't be located by the ship and no-one can find them. Needless to say, this is impossible. {(extraLock ? "We'll increase the number of sentinels just in case" : "It must be an issue with our internal systems. I've directed more power to security. ")}");

        if (extraLock)
        {
            // Five calls here, one more than the four placed by the pathogen cards.
            for (int i = 0; i < 5; i++)
            {
                MissionBuilder.PlaceSentinel(mission.Location, 0, 2, true);
            }
        } else
        {
            MissionBuilder.AdjustPower(mission.Location, PlacesTemplateManager.PowerFactors.SECURITY, 30);
        }

        currentEvent.EventCardText = cText.ToString();

        if (Coin.Toss())
        {
            actingChar.OpenCrewLog(currentEvent.Date.AddMinutes(1)).LoadLogEvent(currentEvent.Date.AddMinutes(12), $"I overheard {currentEvent.Author.SecondNameAndRank} say that some crew have gone missing. Wonder if the escape pods are still there? ");
        } else
        {
            // Reuses extraLock from the card text, so the log matches the order actually given.
            actingChar.OpenCrewLog(currentEvent.Date.AddMinutes(1)).LoadLogEvent(currentEvent.Date.AddMinutes(12), $"{currentEvent.Author.SecondNameAndRank} has ordered us to {(extraLock ? "place some more sentinels on the ship" : "power up the security systems")}. Wonder what's going on? ");
        }

        return currentEvent;
    }
}
