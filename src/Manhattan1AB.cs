/*
 * Builds a card about encrypted crew messages and adds a crew log from another crew member. The
 * first toss only picks wording. The second toss picks both the line and the matching security
 * change, watcher power up or sentinel power down, so text and state agree. The log is written by
 * one crew member and may name a second.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class Manhattan1AB : EventCardTemplate
{
    public Manhattan1AB()
    {

        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);

    }
    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard newEvent = new EventCard(mission, this, predecessorEvent);

        StringBuilder stringBuilder = new StringBuilder();


        string lieAboutTech = MissionBuilder.GetRandomTechJargon(true);

        if (Coin.Toss())
        {
            stringBuilder.AppendLine($"Our security systems discovered some encrypted transmissions being sent among the crew. ");
        }
        else
        {
            stringBuilder.AppendLine($"Looks like some of the crew are trying to coordinate without me knowing. ");
        }
        if (Coin.Toss())
        {
            stringBuilder.AppendLine($"The encrypted messages we found contain detailed information about {lieAboutTech}. I've boosted our signal detection to see if I can locate the source of the messages. ");
            // The +20 watcher change here and the -20 sentinel change below are each applied only
            // in the branch whose text describes them.
            MissionBuilder.AdjustSecurity(mission.Location, PlacesTemplateManager.SecurityFactors.WATCHER_POWER, 20);
        }
        else
        {
            stringBuilder.AppendLine($"I don't know who exactly, but the encrypted messages we found contain details about the ship's sentinel technology. I've put them offline for now. ");
            MissionBuilder.AdjustSecurity(mission.Location, PlacesTemplateManager.SecurityFactors.SENTINEL_POWER, -20);
        }



        newEvent.EventCardText = stringBuilder.ToString();

        List<AlienAgentGameModel> crewMembers = mission.Location.CrewAvailable.Where(c => c != newEvent.Author).ToList().Shuffle().ToList();
        AlienAgentGameModel aboutCrewMemberA = crewMembers.First();
        // B is a different person from A when at least two crew other than the author are
        // available; otherwise only the branch that does not name B is used.
        AlienAgentGameModel aboutCrewMemberB = crewMembers.Count > 1 ? crewMembers[1] : null;


        // With no B, the || short-circuits and Coin.Toss is not called, so the first log line is
        // forced; otherwise the toss chooses.
        if (aboutCrewMemberB == null || Coin.Toss())
        {
            aboutCrewMemberA.OpenCrewLog(newEvent.Date.AddMinutes(1)).LoadLogEvent(newEvent.Date.AddMinutes(12), $"Spent an hour getting grilled by {newEvent.Author.SecondNameAndRank}. What's he talking about? I haven't received any messages. ");
        }
        else
        {
            // B's pronoun goes through StringToTitleCase because it opens a sentence.
            aboutCrewMemberA.OpenCrewLog(newEvent.Date.AddMinutes(1)).LoadLogEvent(newEvent.Date.AddMinutes(12), $"Damn that {aboutCrewMemberB.SecondName}. {StringUtilities.StringToTitleCase(aboutCrewMemberB.HeSheIt())} told me the messages were nothing. ");
        }



        return newEvent;
    }
}
