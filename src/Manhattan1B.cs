/*
 * Builds a card of two independently tossed text lines about risky weapons research and adds one
 * crew log from a crew member other than the author; the card changes no ship state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class Manhattan1B : EventCardTemplate
{
    public Manhattan1B()
    {

        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);

    }
    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard newEvent = new EventCard(mission, this, predecessorEvent);

        StringBuilder stringBuilder = new StringBuilder();


        if (Coin.Toss())
        {
            stringBuilder.AppendLine($"This isn't the first time we've done something like this, but I hope it's the last. ");
        }
        else
        {
            stringBuilder.AppendLine($"Special weapons research is always dangerous. We've been lucky so far. ");
        }
        if (Coin.Toss())
        {
            stringBuilder.AppendLine($"The crew seem motivated about the mission. But they don't really know what's coming. ");
        }
        else
        {
            stringBuilder.AppendLine($"We can't predict where the experiments will take us. I'll need to keep the crew in line. ");
        }


        newEvent.EventCardText = stringBuilder.ToString();

        // Filtering out the author before shuffling keeps the log writer distinct from the author;
        // First needs at least one other crew member available.
        List<AlienAgentGameModel> crewMembers = mission.Location.CrewAvailable.Where(c => c != newEvent.Author).ToList().Shuffle().ToList();
        AlienAgentGameModel aboutCrewMember = crewMembers.First();

        if (Coin.Toss())
        {
            // The log is opened one minute after the card's date, and its entry is stamped twelve
            // minutes after the card.
            aboutCrewMember.OpenCrewLog(newEvent.Date.AddMinutes(1)).LoadLogEvent(newEvent.Date.AddMinutes(12), $"{newEvent.Author.SecondNameAndRank} looks troubled. I hope it's nothing to do with the mission. ");
        }
        else
        {
            aboutCrewMember.OpenCrewLog(newEvent.Date.AddMinutes(1)).LoadLogEvent(newEvent.Date.AddMinutes(12), $"I hear this mission has something to do with weapons research. ");
        }



        return newEvent;
    }
}
