using System;
using System.Linq;
using System.Text;
using static PlacesTemplateManager;

/// <summary>
/// Quarantine-failure card: one log, and life-support power is raised by 20.
/// </summary>
public class VectorArtifact1AA : EventCardTemplate
{
    public VectorArtifact1AA()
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

        // Only one non-author crew member is required; with none, First() throws.
        var crewSecond = mission.Location.CrewAvailable.Where(c => c != newEvent.Author).Shuffle().First();

        textBuilder.AppendLine(
            $"And so things get even more mysterious. Our quarantining shield doesn't appear to have much of an effect. In fact, it's become hazardous to leave it on. ");
        textBuilder.AppendLine(
            $"It can't be contained, it seems. This leaves us only one option: to destroy it. ");


        crewSecond.OpenCrewLog(newEvent.Date.AddMinutes(1))
            .LoadLogEvent(newEvent.Date.AddMinutes(60), $"This is a new one. Our quarantine shield not only failed to contain the artifact, it actually increased radiation levels. We've had to direct some power to life support to try and clean the atmosphere. ");

        // The +20 atmosphere power matches the log's claim of diverting power to life support.
        MissionBuilder.AdjustPower(mission.Location, PowerFactors.ATMOSPHERE, 20);

        //output event text
        newEvent.EventCardText = textBuilder.ToString();

        return newEvent;
    }
}
