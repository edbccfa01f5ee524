/*
 * Generates the card in which the crew try to dump the artifacts. One crew member reacts badly, a
 * power surge hits, and a third crew member logs the failed order. Three non-author crew are drawn
 * from the available crew. A single toss picks both the surge sentence and whether atmosphere or
 * lights power is lowered by 20.
 */
using System;
using System.Linq;
using System.Text;
using static PlacesTemplateManager;

public class VectorArtifact2A : EventCardTemplate
{
    public VectorArtifact2A()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        //get a new set of crew to use based on story needs
        //only crew currently available so this doesn't have to retroactively add to their event stream
        //no crew skills, selection just needs to be random
        var newEvent = new EventCard(mission, this, predecessorEvent);

        var textBuilder = new StringBuilder();

        // Indices 1 and 2 are read, so three non-author crew are required. crewSecond appears only
        // in the second branch of the next toss.
        var crewAvail = mission.Location.CrewAvailable.Where(c => c != newEvent.Author).Shuffle().ToList();
        var crewPresident = crewAvail.First();
        var crewSecond = crewAvail[1];
        var crewThird = crewAvail[2];

        textBuilder.AppendLine(
            $"We can't safely destroy it, not after what happened with the shields. We made the call to just dump the things. ");
        // The first branch picks one of five reactions at random, and the second branch is fixed,
        // so this sentence has six possible forms.
        if (Coin.Toss())
            textBuilder.AppendLine($"It's as though they knew. {crewPresident.SecondNameAndRank} was the first to be affected. {StringUtilities.StringToTitleCase(crewPresident.HeSheIt())} {NumericUtilities.Random(new[] { "just froze", "started panicking", "began hyperventilating", "ran out of the room", "tried to stop us" })}. ");
        else
        {
            textBuilder.AppendLine(
                $"There must be something alive in these things. When {crewPresident.SecondNameAndRank} tried to move them, {crewPresident.HeSheIt()} collapsed. I ordered {crewSecond.SecondNameAndRank} to take {crewPresident.HimHerIt()} away for treatment, but {crewSecond.HeSheIt()} refused. ");
        }

        // The same boolean drives the surge sentence and the AdjustPower call below. It lowers
        // ATMOSPHERE when true and LIGHTS otherwise.
        var knockOutAtmosphere = Coin.Toss();
        textBuilder.AppendLine($"And that's not all. Moments later, a power surge disrupted most of our systems, {(knockOutAtmosphere? "knocking out the artifical gravity" : "knocking the lights down")}. Once we get everything back on line, we'll try to get a distress call out. ");

        // As with the other logs, the log opens at one minute and the entry is stamped at 60
        // minutes.
        crewThird.OpenCrewLog(newEvent.Date.AddMinutes(1))
            .LoadLogEvent(newEvent.Date.AddMinutes(60), $"We decided to shoot the artifacts out the airlock, but we didn't get far. {crewPresident.SecondName} seems to have flipped out and no-one else wants to go near those things. {newEvent.Author.SecondNameAndRank} can't seem to get anyone to follow the order. ");
        if (knockOutAtmosphere)
        {
            MissionBuilder.AdjustPower(mission.Location, PowerFactors.ATMOSPHERE, -20);
        }
        else
        {
            MissionBuilder.AdjustPower(mission.Location, PowerFactors.LIGHTS, -20);
        }
        //output event text
        newEvent.EventCardText = textBuilder.ToString();


        return newEvent;
    }
}
