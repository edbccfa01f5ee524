using System;
using System.Linq;
using System.Text;
using static PlacesTemplateManager;

/// <summary>
/// Shield-surge card: one crew member either agrees and raises security power or disagrees and
/// lowers it.
/// </summary>
public class VectorArtifact1AB : EventCardTemplate
{
    public VectorArtifact1AB()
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

        var crewSecond = mission.Location.CrewAvailable.Where(c => c != newEvent.Author).Shuffle().First();
        textBuilder.AppendLine(
            $"There is certainly something wrong with these things. The moment the quarantine shield went up, some kind of energy surge brought it back down again. ");
        textBuilder.AppendLine(
            $"We're out of options. We must get them off the ship. ");

        // A single toss keeps the log's stance and the power change together: agree gives +20,
        // disagree gives -20.
        var boost = Coin.Toss();
        crewSecond.OpenCrewLog(newEvent.Date.AddMinutes(1))
            .LoadLogEvent(newEvent.Date.AddMinutes(60), $"Can't seem to throw a containment field around the artifacts. I {(boost? "agree" : "disagree")} with {newEvent.Author.SecondName}. {(boost ? "There's something wrong with these things" : "It might not have anything to do with the artifacts")}. {(boost? "I'm boosting the security" : "It's probably some interference from our signal dampeners. I'll decrease them")}.");

        if (boost)
        {
            MissionBuilder.AdjustPower(mission.Location, PowerFactors.SECURITY, 20);
        }
        else
        {
            MissionBuilder.AdjustPower(mission.Location, PowerFactors.SECURITY, -20);
        }

        //output event text
        newEvent.EventCardText = textBuilder.ToString();

        return newEvent;
    }
}
