/*
 * Writes the card where a researcher is caught up by an artifact, plus logs from two crew members
 * other than the author. The first crew member after Shuffle is the affected person, and the
 * second is sent to check on them. Each log names the other person, so both accounts describe the
 * same encounter. Only the text and crew logs change, not the ship.
 */
using System;
using System.Text;
using System.Linq;

/// <summary>
/// We need to study these things
/// </summary>
public class VectorArtifact1BA : EventCardTemplate
{

    public VectorArtifact1BA() : base()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0, 0);

    }

    /// <summary>
    /// Each element should have an end person reacting (ideally one discussing something with someone else)
    /// </summary>
    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var eventCard = new EventCard(mission, this, predecessorEvent);
        var text = new StringBuilder();

        // The author is excluded, and then crew.First() and crew[1] are read, so at least two
        // other available crew are needed.
        var crew = mission.Location.CrewAvailable.Where(c => c != eventCard.Author).Shuffle().ToList();

        var person = crew.First();
        var other = crew[1];

        // NumericUtilities.Random picks one of the four words to vary the description.
        text.AppendLine($"Our research hasn't yielded any information about the artifacts, but we've learned something about {person.SecondNameAndRank}, who was assisting the team. {person.HeSheIt().StringToTitleCase()} seems to be {NumericUtilities.Random(new[] { "entranced", "transfixed", "hypnotised", "mesmerised" })} by the artifact. ");
        text.AppendLine($"I can't tell if it's a genuine interest, or something else. ");

        eventCard.EventCardText = text.ToString();

        other.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(60), $"{eventCard.Author.SecondNameAndRank} asked me to check on {person.SecondNameAndRank}. Apparently {person.HeSheIt()} had gone into some kind of state after being around the artifact. Seems fine now, but more irritable than usual. ");


        person.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(60), $"{eventCard.Author.SecondNameAndRank} asked {other.SecondNameAndRank} to check on me. I must be spooking everyone out. But there's something about those artifacts. When {other.HeSheIt()} joked we should just dump them, I felt furious for a moment, then nothing. ");

        return eventCard;
    }
}
