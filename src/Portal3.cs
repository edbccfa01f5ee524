/*
 * Builds an event card in which the author describes a glimpsed portal and quotes a subordinate
 * about being watched. It then lowers relationships across the whole crew by one.
 */
using System;
using System.Linq;
using System.Text;

public class Portal3 : EventCardTemplate
{
    public Portal3()
    {
        // Four hours.
        TimeToAdd = new TimeSpan(0, 4, 0, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard thisCard = new EventCard(mission, this, predecessorEvent);

        StringBuilder log = new StringBuilder();

        log.AppendLine(string.Format("I saw it with my own eyes. It's some kind of {0}. There's no other word for it. " +
            "It appeared and vanished in an instant, but it was there: {1} portal. ",
            NumericUtilities.Random<string>(new string[] { "window", "doorway", "opening" }),
            NumericUtilities.Random<string>(new string[] { "a shimmering", "an alien", "a swirling" })
            ));

        // Uses the author's first subordinate; First throws if the author has none.
        AlienAgentGameModel aSupporter = thisCard.Author.GetSubordinates().First();
        log.AppendLine(string.Format("{0} said that the crew felt they were being watched, and it's true. There's something on the other side. " +
            "{1}. ",
            aSupporter.SecondNameAndRank,
            NumericUtilities.Random<string>(new string[] { "It wants in", "It's looking for something", "It isn't friendly" })));

        // Applied to every crew relationship at the location, not only those of the two members
        // named in the text.
        mission.Location.Crew.AdjustAllRelationships(-1);

        thisCard.EventCardText = log.ToString();

        return thisCard;
    }

}
