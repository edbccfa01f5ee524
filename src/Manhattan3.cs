/*
 * Builds a card about final security preparations; the second toss picks both a line and its
 * matching change, raising signal damping by 20 or placing five sentinels.
 */
using System;
using System.Text;
using UnityEngine;

public class Manhattan3 : EventCardTemplate
{
    public Manhattan3()
    {

        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);

    }
    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard newEvent = new EventCard(mission, this, predecessorEvent);

        StringBuilder stringBuilder = new StringBuilder();


        // This first toss changes wording only and has no effect on ship state.
        if (Coin.Toss())
        {
            stringBuilder.AppendLine($"Our preparations are almost complete. ");
        }
        else
        {
            stringBuilder.AppendLine($"We need to make one final pass on our security measures. ");
        }
        if (Coin.Toss())
        {
            stringBuilder.AppendLine($"I've given the order to boost our signal dampening. This is too confidential to risk any leaks. ");

            MissionBuilder.AdjustSecurity(mission.Location, PlacesTemplateManager.SecurityFactors.SIGNAL_DAMP, 20);
        }
        else
        {
            stringBuilder.AppendLine($"I've instructed the crew to prepare a few more sentinels. We can't be too sure. ");
            // Five PlaceSentinel calls with the same arguments; the loop bound alone sets how many
            // are placed, matching the count the text implies.
            for(int i = 0; i < 5; i++)
            {
                MissionBuilder.PlaceSentinel(mission.Location, 0, 2, true);
            }
        }



        newEvent.EventCardText = stringBuilder.ToString();




        return newEvent;
    }
}
