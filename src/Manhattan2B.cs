/*
 * Builds a card of two tossed text lines about getting experiments ready; only one choice changes
 * the ship, raising atmosphere power by 20.
 */
using System;
using System.Text;
using UnityEngine;

public class Manhattan2B : EventCardTemplate
{
    public Manhattan2B()
    {

        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);

    }
    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard newEvent = new EventCard(mission, this, predecessorEvent);

        StringBuilder stringBuilder = new StringBuilder();

        // The jargon is lowercased here before it is placed inside a sentence.
        string lieAboutTech = MissionBuilder.GetRandomTechJargon(true).ToLower();

        if (Coin.Toss())
        {
            stringBuilder.AppendLine($"We'll be starting the first experiments in a few days. ");
        }
        else
        {
            stringBuilder.AppendLine($"We can't start the experiments until we've finished preparing the {lieAboutTech}. It may take a few days. ");
        }
        if (Coin.Toss())
        {
            stringBuilder.AppendLine($"Despite the concerns I have about the mission, I'm grateful for the crew's blind enthusiasm. ");
        }
        else
        {
            stringBuilder.AppendLine($"I'll need to get the crew to take a look at the life support system. ");
            // This is applied only in the branch whose text mentions life support, so the text and
            // the power change stay in step; the other branch changes nothing.
            MissionBuilder.AdjustPower(mission.Location, PlacesTemplateManager.PowerFactors.ATMOSPHERE, 20);
        }



        newEvent.EventCardText = stringBuilder.ToString();



        return newEvent;
    }
}
