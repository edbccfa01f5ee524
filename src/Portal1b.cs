/*
 * Builds a card whose story and side effect depend on the location type. On a freighter, the
 * author's first subordinate reports an outgoing signal from the cargo bays, and the watcher-power
 * security factor is adjusted. Elsewhere, a research or engineering crew member wants to test new
 * engines, and the signal-dampening factor is adjusted by its gap to 10. Each case writes one crew
 * log entry: by the reporter on a freighter, and by a second crew member otherwise.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;

public class Portal1b : EventCardTemplate
{
    public Portal1b()
    {
        // One day and three hours, so 27 hours in total.
        this.TimeToAdd = new TimeSpan(1,3,0,0,0);
    }


    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard eventCard = new EventCard(mission, this, predecessorEvent);

        var isCargoVessel = mission.Location.template.locationType == PlacesTemplateManager.LocationTypes.FREIGHTER;

        
        StringBuilder storyText = new StringBuilder();

        AlienAgentGameModel crewMember;
        AlienAgentGameModel secondCrewMember;

        if (isCargoVessel)
        {
            // First throws if the author has no subordinates.
            crewMember = eventCard.Author.GetSubordinates().First();
            // Computed on both branches, but on the freighter branch it is never used. It is
            // null when there is no third crew member.
            secondCrewMember = mission.Location.Crew
                                               .Where(c => c != eventCard.Author && c != crewMember)
                                               .FirstOrDefault();


            storyText.Append(String.Format("So far, {0} isn't throwing us any surprises. But there's something going on in the ship. {1} reported that security systems detected an outgoing signal from one of the cargo bays. ",
                                         mission.Location.sector.Name,
                                         crewMember.SecondNameAndRank));

            storyText.Append("I've increased the internal security levels to see if we can get a lock on it. ");

            // This changes location state beyond this card: the watcher-power factor is adjusted
            // with an amount of 20.
            mission.Location.SecurityFactors.AdjustValuesProportionally(PlacesTemplateManager.SecurityFactors.WATCHER_POWER, 20, 5, 95);
        }
        else
        {
            // Stable bool ordering puts crew whose branch name contains "research" or "engineer"
            // first. The author is not excluded here, so the author can be chosen as crewMember.
            var techStaff = mission.Location.Crew.OrderByDescending(c => c.Branch.name.ToLower().Contains("research") || c.Branch.name.ToLower().Contains("engineer"));

            crewMember = techStaff.First();

            // Unlike the freighter branch, this uses First, which throws when there is no crew
            // member other than the author and crewMember.
            secondCrewMember = mission.Location.Crew
                                               .Where(c => c != eventCard.Author && c != crewMember)
                                               .First();


            storyText.Append(String.Format("So far, {0} seems quiet enough. {1} is keen to fire up our new engine technology. If all goes to plan, we'll be out the other side in a few hours. {2} is concerned that the ship's internal signal dampening could throw off navigation, so I've ordered it to be reduced. ", 
                                        mission.Location.sector.Name,
                                        crewMember.SecondNameAndRank,
                                        crewMember.HeSheIt().StringToTitleCase()));
            
            var dampLevel = mission.Location.SecurityFactors[PlacesTemplateManager.SecurityFactors.SIGNAL_DAMP];

            // The amount is the gap from the current value to 10. A current value of 40 gives -30,
            // and a value of 5 gives 5.
            var reductionLevel = 10 - dampLevel ;

            mission.Location.SecurityFactors.AdjustValuesProportionally(PlacesTemplateManager.SecurityFactors.SIGNAL_DAMP, reductionLevel, 5, 95);
        }


        if (isCargoVessel)
        {
            crewMember.OpenCrewLog(eventCard.Date.AddMinutes(1))
                      .LoadLogEvent(eventCard.Date.AddMinutes(10), String.Format("Detected something in the cargo bays. {0}. {1} ordered us to boost internal security to try and locate it. ",
                                                                                    NumericUtilities.Random(new string[] { "Some kind of pulse" , "An energy pulse", "Looks like a signal"}),
                                                                                    eventCard.Author.SecondNameAndRank
                                                                                ));
        }
        else
        {
            // The warning log is written by secondCrewMember, not by the crewMember named in the
            // narrative.
            secondCrewMember.OpenCrewLog(eventCard.Date.AddMinutes(1))
                            .LoadLogEvent(eventCard.Date.AddMinutes(10), String.Format("Everyone's keen to test the engines, but I warned {0} that our signal dampeners could interfere. We'll need to reduce their strength. ",
                            eventCard.Author.SecondNameAndRank));   
        }

        eventCard.EventCardText = storyText.ToString();
       


        return eventCard;
    }                
}
