/*
 * Generates the opening card of the artifact story. The card has fixed arrival text plus one
 * sentence whose ending depends on whether the ship has a medical room. Three non-author crew are
 * drawn, and the first and third write log entries about the second. On a coin toss the second
 * crew member is placed as a corpse in a random accessible room, and a death entry is added to the
 * first crew member's log. The card text is assigned last, after any corpse placement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static PlacesTemplateManager;

public class VectorArtifact0 : EventCardTemplate
{
    public VectorArtifact0()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0,0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        //get a new set of crew to use based on story needs
        //only crew currently available so this doesn't have to retroactively add to their event stream
        //no crew skills, selection just needs to be random

        var newEvent = new EventCard(mission, this, predecessorEvent);

        //generate event text

        var textBuilder = new StringBuilder();
        textBuilder.AppendLine(
            $"We've taken on some mysterious guests: a bunch of strange artifacts. ");
        // Only the first space-separated word of each partition's lowercased template name is
        // checked. For example, "Medical Bay" yields "medical" and matches, while "Sickbay" yields
        // "sickbay" and does not.
        var medRooms = new HashSet<string>
        {
            "medical", "med", "sick", "hospital"
        };
        var medRoomInShip = mission.Location.Partitions
            .Where(p => medRooms.Contains(p.templateName.ToLower().Split(' ').First())).Any();

        textBuilder.AppendLine(
            $"The crew is having varied reactions. Some want them jettisoned, others want to take them home. Worryingly, a few of the crew have taken ill and {(medRoomInShip ? "are receiving treatment for anxiety" : "retired to their quarters")}. ");

        var crewAvail = mission.Location.CrewAvailable
            .Where(c => c != newEvent.Author).Shuffle().ToList();

        //select characters from pool
        var crewPresident = crewAvail.First();
        // crewAvail[1] and crewAvail[2] require at least three non-author crew, or the indexing
        // throws.
        var crewSecond = crewAvail[1];
        var crewThird = crewAvail[2];


        //add events for these characters
        //this adds them to mission story
        var log1 = crewPresident.OpenCrewLog(newEvent.Date.AddMinutes(1));
        log1.LoadLogEvent(newEvent.Date.AddMinutes(12),
            $"Not sure why we're keeping these artifacts around. {crewSecond.SecondName} had some kind of panic attack when {crewSecond.HeSheIt()} saw them. ");

        var log2 = crewThird.OpenCrewLog(newEvent.Date.AddMinutes(1));
        // The pronoun is title-cased because it starts a sentence. Stamping at 14 minutes places
        // this reply after the president's 12-minute entry.
        log2.LoadLogEvent(newEvent.Date.AddMinutes(14),
            $"Not sure why everyone's so concerned about {crewSecond.SecondName}. {StringUtilities.StringToTitleCase(crewSecond.HeSheIt())} has always been jumpy. These artifacts are a great find. ");

        // The room is drawn before the toss, so one is picked even when no corpse is placed.
        var myPartition = NumericUtilities.Random(mission.Location.PartitionsAccessibleRoomsOnly);
        if (Coin.Toss())
        {
            // Half the time crewSecond becomes a corpse in that room. Either death entry below is
            // added to log1, the president's log, at 60 minutes.
            MissionBuilder.PlaceCorpse(mission.Location, myPartition, crewSecond, true);

            if (Coin.Toss())
            {
                log1.LoadLogEvent(newEvent.Date.AddMinutes(60),
                    $"Tragedy. {crewSecond.SecondName} was found dead in {myPartition.FullName}. There were no signs of injury, but {crewSecond.HisHerIts()} face suggests {crewSecond.HeSheIt()} saw something frightening. ");
            }
            else
            {
                // Each word list contributes one random pick. For instance, "eyes" and "clawed"
                // produce "Looks like his eyes had been clawed by something" for a crew member
                // whose pronoun is he.
                log1.LoadLogEvent(newEvent.Date.AddMinutes(60),
                    $"I knew there was something wrong. {crewSecond.SecondName} was found dead in {myPartition.FullName}. Looks like {crewSecond.HisHerIts()} {NumericUtilities.Random(new[] { "eyes", "face", "neck" })} had been {NumericUtilities.Random(new[] { "clawed", "scratched", "shredded" })} by something. Some said {crewSecond.HeSheIt()} did it to {crewSecond.HimselfHerselfItself()}. ");

            }

        }


        //output event text
        newEvent.EventCardText = textBuilder.ToString();

        return newEvent;

    }
}
