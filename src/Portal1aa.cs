/*
 * Builds the follow-up card in which the author sends a trusted subordinate's small team to
 * investigate. One team member is reported to have blacked out in one random partition and woken
 * in another. The narrative goes into the card, and crew logs add the team's view. A coin toss
 * then adds either a rumour from someone outside the team or a first-hand account from a team
 * member. The commander, team and vanishing member chosen early are reused by every later step, so
 * those choices fix who appears in each text.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;

public class Portal1aa : EventCardTemplate
{
    public Portal1aa()
    {
        // One day and twelve hours, so 36 hours in total.
        this.TimeToAdd = new TimeSpan(1,12,0,0,0);
    }


    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard eventCard = new EventCard(mission, this, predecessorEvent);

        var isCargoVessel = mission.Location.template.locationType == PlacesTemplateManager.LocationTypes.FREIGHTER;


        StringBuilder storyText = new StringBuilder();

        storyText.Append("As strange as it sounded - things don't just vanish - I believed the reports enough to investigate. ");
        
        /* who do I trust to check this out? */
        var commander = eventCard.Author.GetSubordinates()
                                        .OrderByDescending(s => eventCard.Author.Relationships[s])
                                        .First();

        // The commander is the subordinate the author rates highest in Relationships, and First
        // throws if the author has no subordinates. The team is at most three of the commander's
        // favourite subordinates. Because Take is deferred, the team is enumerated again by each
        // use below.
        var team = commander.GetFavouriteSubordinates().Take(3);

        // The team's names are joined with commas and a final "and". The places searched depend on
        // whether the location is a freighter.
        storyText.Append(String.Format("I instructed {0} to form a small team. {1} took {2} to take a look around the {3}. ",
                                       commander.FullNameAndRank,
                                       commander.HeSheIt().StringToTitleCase(),
                                       team.Select(c => c.SecondNameAndRank).JoinAsString(",", "and"),
                                       isCargoVessel ? "cargo holds and storerooms" : "labs"));

        // The vanishing member is drawn from the team and is named again in both log branches
        // below.
        var vanishingTeamMember = team.Random();
        var startRoom = mission.Location.Partitions.Random();
        // Excluding startRoom keeps "woke up in" a different place. With only one partition this
        // falls back to startRoom.
        var endRoom = mission.Location.Partitions.Where(r => r != startRoom).DefaultIfEmpty(startRoom).Random();

        storyText.Append(String.Format("Though they found nothing, {0} looked rattled. {1} said {2} couldn't explain it, but {3} apparently blacked out while in {4} and woke up in {5}. ",
                                        vanishingTeamMember.SecondNameAndRank,
                                        vanishingTeamMember.HeSheIt().StringToTitleCase(),
                                        vanishingTeamMember.HeSheIt(),
                                        vanishingTeamMember.HeSheIt(),
                                        startRoom.FullName,
                                        endRoom.FullName));
        
        // With a single-member team, the vanishing member is the one who knows about it.
        var knowsAboutIt = team.Where(t => t != vanishingTeamMember).DefaultIfEmpty(vanishingTeamMember).First();

        
        // This member's log, timed ten minutes after the card's date, grumbles that the author
        // gave no information.
        knowsAboutIt.OpenCrewLog(eventCard.Date.AddMinutes(1))
                       .LoadLogEvent(eventCard.Date.AddMinutes(10), 
                               String.Format("{0} wants us to go poking around {1} looking for something. Helpfully, {2} hasn't given us any information. ",
                                             eventCard.Author.SecondNameAndRank,
                                             isCargoVessel ? "boxes and cargo crates" : "labs and engine rooms",
                                             eventCard.Author.HeSheIt()));
        
        AlienAgentGameModel gossip;
        
        // Heads gives a rumour from outside the team, and tails gives a first-hand account from
        // knowsAboutIt.
        if (Coin.Toss())
        {
            /*skip the team - sit in the canteen and gossip*/
            var canteenSpots = vanishingTeamMember.Relationships.Where(kvp => !team.Contains(kvp.Key));

            // The candidates are everyone the vanishing member has a relationship entry for who is
            // not on the team. If there are none, no rumour log is written.
            if (canteenSpots.Count() > 0)
            {
                gossip = (AlienAgentGameModel)canteenSpots.Random().Key;
                String gossipText;

                if (gossip.Relationships[vanishingTeamMember] > 3)
                {
                    gossipText = "I'm happy " + vanishingTeamMember.HeSheIt() + " is ok";
                }
                else if (gossip.Relationships[vanishingTeamMember] > 2)
                {
                    gossipText = "I didn't have much to do with " + vanishingTeamMember.HimHerIt();
                }
                else
                {
                    gossipText = "I couldn't care less about " + vanishingTeamMember.HimHerIt() + ", but it's a worry";
                }

                // The rumour log is timed thirty minutes after the card's date, which is later
                // than knowsAboutIt's entry.
                gossip.OpenCrewLog(eventCard.Date.AddMinutes(1))
                                  .LoadLogEvent(eventCard.Date.AddMinutes(30),
                                          String.Format("Rumour has it that {0} {1}. {2}. Could happen to any of us. ",
                                                        vanishingTeamMember.SecondNameAndRank,
                                                        NumericUtilities.Random(new string[] {"just vanished and reappeared",
                                                                                             "teleported around the ship",
                                                                                             "went missing for a while - completely off the ship - then came back"}),
                                                        gossipText));
            }
        }
        else
        {
            /* the story checks out */
            gossip = knowsAboutIt;

            // In this branch, the member who complained earlier also writes the eyewitness entry
            // at the thirty-minute mark.
            gossip.OpenCrewLog(eventCard.Date.AddMinutes(1))
                  .LoadLogEvent(eventCard.Date.AddMinutes(30),
                          String.Format("{0}. While we were investigating, {1} {2}. ",
                                        NumericUtilities.Random(new string[] { "Unbelievable", "You won't believe this" }),
                                          vanishingTeamMember.SecondNameAndRank,
                                          NumericUtilities.Random(new string[] { "just vanished and reappeared", "teleported around the ship", "went missing for a while - completely off the ship - then came back" }),
                                          NumericUtilities.Random(new string[] { "I know there are some that don't believe us, but something weird is going on. " })
                                         ));
        }
                                       
        
        // Only the author's narrative becomes the card text; the other texts go through each crew
        // member's OpenCrewLog.
        eventCard.EventCardText = storyText.ToString();

        return eventCard;
    }      
}
