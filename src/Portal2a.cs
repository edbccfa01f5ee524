/*
 * Builds the card in which the author orders the ship out of the sector. It lowers every crew
 * relationship by one and picks a random subordinate of the author as spokesperson for the
 * narrative. That spokesperson gets a log entry whose stance on leaving is decided by a coin toss.
 */
using System;
using System.Text;
using UnityEngine;

public class Portal2a : EventCardTemplate
{
    public Portal2a()
    {
        // Twelve hours.
        this.TimeToAdd = new TimeSpan(0,12,0,0,0);
    }


    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard eventCard = new EventCard(mission, this, predecessorEvent);

        StringBuilder storyText = new StringBuilder();

        storyText.AppendLine("Things aren't right here. I believe the crew's reports, though I can't explain them. Those energy pulses are now certainly connected and they're getting stronger as we continue through the sector. ");

        // This changes shared crew state before any text is built, so it applies whatever the coin
        // toss below decides.
        mission.Location.Crew.AdjustAllRelationships(-1);


        var spokeperson = eventCard.Author.GetSubordinates().Random();

        storyText.AppendLine(String.Format("Worse still, the crew is getting edgy. Some are noticing strange {0}, like nothing you'd expect on the ship. {1} summed it up when {2} said the ship felt like it had holes in it. ",
                                        NumericUtilities.Random(new string[] { "sounds", "smells" }),
                                     spokeperson.SecondNameAndRank,
                                     spokeperson.HeSheIt()
                                     ));
        
        storyText.AppendLine(String.Format("If we keep going, we risk losing an engine, or even a crew member. I've given the order to leave this sector immediately. "));

        eventCard.EventCardText = storyText.ToString();

        // Heads logs a view in favour of leaving, and tails a view in favour of staying to learn.
        // The log is timed ten minutes after the card's date.
        var storyInCanteen = Coin.Toss() ? "Some are suggesting we should stay, but most are happy to leave. The ship feels like it's going to turn inside out. " : 
                                        "Most want to leave, but I think we should stay. There's a lot we could learn. ";


        spokeperson.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(10), storyInCanteen);

        return eventCard;
    }   
}
