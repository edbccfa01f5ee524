using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

/// <summary>
/// Continues the escape chain once the pods are found, naming four crew members taken from two
/// MissionBuilder helpers. The first two come from GetKnownOrAnyCrewMembers, and the last two come
/// from GetKnownSubordinatesOrAny. The card text has no coin tosses, and two of the named members
/// write crew logs afterwards.
/// </summary>
public class Escape1AA : EventCardTemplate
{
    public Escape1AA()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var eventCard = new EventCard(mission, this, predecessorEvent);

        var paragraphBuilder = new StringBuilder();
        // First and [1] read from this result, so it needs at least two members.
        var crew = MissionBuilder.GetKnownOrAnyCrewMembers(eventCard.Author, mission.Location.Crew, null, true);

        var firstCrewMember = crew.First();
        var secondCrewMember = crew[1];
        // The two members already named go in the third argument, where Escape1A passes null. This
        // result is also read at positions 0 and 1.
        var crewAvailable = MissionBuilder.GetKnownSubordinatesOrAny(eventCard.Author, mission.Location.Crew, new List<AlienAgentGameModel> {firstCrewMember, secondCrewMember}, true);

        var thirdCrewMember = crewAvailable.First();
        var fourthCrewMember = crewAvailable[1];

        paragraphBuilder.AppendLine($"Escape pods, dozens of them. All silently drifting. I asked {firstCrewMember.SecondNameAndRank} to scan for wreckage, but there was none. {secondCrewMember.SecondNameAndRank} tried to plot a course to their origin, but the trajectories were too irregular. ");

        paragraphBuilder.AppendLine($"{thirdCrewMember.SecondNameAndRank} suggested sending a shuttle to retrieve them. It'll take a while to bring them in, but without a tractor beam, it was our only option. ");

        // The pronoun opens a sentence, so it is title-cased.
        paragraphBuilder.AppendLine($"{thirdCrewMember.HeSheIt().StringToTitleCase()} took {fourthCrewMember.SecondNameAndRank} and quickly moved out to intercept. ");

        eventCard.EventCardText = paragraphBuilder.ToString();

        // The log is opened at one minute after the card's Date, and this entry is stamped at
        // twelve minutes.
        secondCrewMember.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(12),
            $"{eventCard.Author.SecondNameAndRank} had me trying to retrace the pods' course. All possible vectors seemed to lead nowhere. It's as though they're being piloted, but that doesn't make sense. ");

        // The thirteen-minute stamp places this entry after the twelve-minute one above. The
        // opening phrase is one of four passed to NumericUtilities.Random.
        fourthCrewMember.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(13),
            $"{NumericUtilities.Random(new[] { "Just great", "Well, this is fantastic", "Here we go again", "It's always me" })}. {eventCard.Author.SecondNameAndRank} has sent me and {secondCrewMember.SecondName} to go and bring the drifters back. Let's hope they're as silent as they seem. ");

        return eventCard;
    }
}
