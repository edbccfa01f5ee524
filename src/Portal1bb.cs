/*
 * Builds a follow-up event card in which one crew member vanishes, is marked dead, and is mourned
 * in a crew mate's log. On a freighter, the victim is drawn at random from up to three favourites
 * of the author's top-rated subordinate. Elsewhere, the first of two preferred crew vanishes
 * during a drive test, and the location's sentinel power is adjusted from its signal damping. Both
 * paths set aliensLost, which the shared tail uses to choose a random acquaintance; that
 * acquaintance's relationship score with the missing member sets the tone of a log entry thirty
 * minutes later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class Portal1bb : EventCardTemplate
{
    public Portal1bb()
    {
        // Five hours and eight minutes.
        TimeToAdd = new TimeSpan(0, 5, 8, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard thisCard = new EventCard(mission, this, predecessorEvent);

        var isFreighterMission =
            mission.Location.template.locationType == PlacesTemplateManager.LocationTypes.FREIGHTER;

        StringBuilder log = new StringBuilder();

        // Assigned on both branches, because the shared tail below depends on it.
        AlienAgentGameModel aliensLost;

        if (isFreighterMission)
        {
            PartitionGameModel targetWitnessedPartition = mission.Location.Partitions.OrderByDescending(
                p => p.partitionTemplate.partitionType == PlacesTemplateManager.PartitionTypes.CARGO_HOLD).FirstOrDefault();
            AlienAgentGameModel firstAlienSent = thisCard.Author.GetSubordinates().OrderByDescending(s => thisCard.Author.Relationships[s]).First();
            List<AlienAgentGameModel> crewSentAfter = firstAlienSent.GetFavouriteSubordinates().Take(3).ToList();

            // A random choice from the list of up to three; the same member is named and referred
            // to by pronoun throughout the text.
            aliensLost = NumericUtilities.Random<AlienAgentGameModel>(crewSentAfter);
            aliensLost.IsDead = true;

            log.Append(string.Format("We detected more signals coming from {0}. {1} took {2} to investigate. Nothing was found, but it appears as though {3} has disappeared. " +
                "It's possible {4} is injured, or perhaps {5} fled. There's no way {6} could have left the ship, I'm certain we'll find {7}.",
                targetWitnessedPartition.FullName,
                firstAlienSent.SecondNameAndRank,
                crewSentAfter.Select(c => c.SecondNameAndRank).JoinAsString(",", "and"),
                aliensLost.SecondNameAndRank, aliensLost.HeSheIt(), aliensLost.HeSheIt(), aliensLost.HeSheIt(), aliensLost.HimHerIt()
            ));
        }
        else
        {
            log.Append(string.Format("We fired up the drive and all appeared normal. " +
                "Then came the report that someone had disappeared. "
                ));

            // Sorts crew other than the author whose branch name contains research or engineer to
            // the front, matching case-insensitively (so "Engineering" matches "engineer"), then
            // keeps the first two.
            var crewWhoReported = mission.Location.Crew.OrderByDescending(c => c != thisCard.Author 
            && (c.Branch.name.ToLower().Contains("research") || c.Branch.name.ToLower().Contains("engineer")) ).Take(2).ToList();
            // The first-ranked member is the one marked dead and described as gone, while the
            // second tells the story. With a single crew member, both variables refer to the same
            // person.
            var reporter = crewWhoReported.First();
            var victim = crewWhoReported.Last();

            reporter.IsDead = true;

            aliensLost = reporter;

            log.AppendLine(string.Format("{0} says {1} was looking right at {2} when {3} {4}. And then {5} was simple gone. ",
                victim.SecondNameAndRank,
                victim.HeSheIt(),
                reporter.SecondNameAndRank,
                victim.HeSheIt(),
                NumericUtilities.Random<string>(
                    new string[] { "felt a slight breeze", "smelled a strange odour", "heard an usual clicking sound" }),
                reporter.SecondNameAndRank
                ));

            log.AppendLine("Whatever's going on, it seems connected to the drive. " + "I've ordered it be disabled and I've boosted the ship's signal detection, just to be sure. ");

            // Reads the current signal-damp factor and passes four times its value (for example, 5
            // becomes 20), together with 10 and 80, when adjusting sentinel power.
            var signalDamp = mission.Location.SecurityFactors[PlacesTemplateManager.SecurityFactors.SIGNAL_DAMP];
            mission.Location.SecurityFactors.AdjustValuesProportionally(PlacesTemplateManager.SecurityFactors.SENTINEL_POWER, signalDamp * 4, 10, 80);
        }

        thisCard.EventCardText = log.ToString();

        var rankingFocus = aliensLost;

        // Draws a random entry from the missing member's relationships, excluding the author, and
        // takes its key as the crew member who writes the reaction log.
        AlienAgentGameModel otherAlien = (AlienAgentGameModel)NumericUtilities.Random(rankingFocus.Relationships.Where(kvp => kvp.Key != thisCard.Author)).Key;

        if (otherAlien != null)
        {
            string crewToCaptain = "I just can't believe " + rankingFocus.HeSheIt() + "'s gone. ";

            // The score otherAlien holds for the missing member picks the tone: above 3 gives
            // disbelief, above 2 up to 3 gives unease, and anything lower gives indifference. With
            // whole numbers, 4, 3 and 2 fall into each branch in turn.
            if (otherAlien.Relationships[rankingFocus] > 3)
            {
                crewToCaptain = "I just can't believe " + rankingFocus.HeSheIt() + "'s gone. ";
            }
            else if (otherAlien.Relationships[rankingFocus] > 2)
            {
                crewToCaptain = "I got along ok with " + rankingFocus.HimHerIt()
                    + ", but the thought that " + rankingFocus.HeSheIt() + " could just disappear like that is frightening. ";
            }
            else
            {
                crewToCaptain = "I can't say I'll miss " + rankingFocus.HimHerIt() + ", but we obviously need to find " + rankingFocus.HimHerIt()
                    + " and figure out what happened. ";
            }

            // The log is opened a minute after the card and its entry is stamped thirty minutes
            // after.
            CrewLog theCrewLog = otherAlien.OpenCrewLog(thisCard.Date.AddMinutes(1));
            theCrewLog.LoadLogEvent(thisCard.Date.AddMinutes(30),
                string.Format("Still no sign of {0}. {1}.", 
                rankingFocus.SecondNameAndRank,
                crewToCaptain
            ));
        }

        return thisCard;

    }

}
