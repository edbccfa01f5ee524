/*
 * Starts the pathogen chain with a card reporting an odd life support reading from a random crew
 * member. A random adjective and system name fill the first sentence. One coin toss, kept in
 * boostPower, then drives the matching text, the crew member's log and the atmosphere power
 * change.
 */
using System;
using System.Linq;
using System.Text;

public class VectorPathogen0 : EventCardTemplate
{
    public VectorPathogen0()
    {
        TimeToAdd = new TimeSpan(1, 3, 0, 0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard eventCard = new EventCard(mission, this, predecessorEvent);
        StringBuilder sb = new StringBuilder();

        // Excludes the author and takes one shuffled crew member; First throws
        // InvalidOperationException if the author is the only crew available.
        AlienAgentGameModel first = mission.Location.CrewAvailable.Where(c => c != eventCard.Author).ToList().Shuffle().ToList().First(); // any crew member other than the author

        // Find problem type
        sb.AppendLine($"{first.SecondNameAndRank} reported some kind of {NumericUtilities.Random(new[] { "strange", "odd", "bizarre", "anomalous" })} reading from the {NumericUtilities.Random(new[] { "life support", "atmosphere control" })} system. ");
        // Kept in a variable rather than tossed again, so the card text, crew log and power change
        // all describe the same action.
        bool boostPower = Coin.Toss();
        if (boostPower)
            sb.AppendLine($"The reading is unreliable, so it could be nothing. {first.SecondName} is boosting power to life support to see if we can stabilise it. ");
        else
            sb.AppendLine($"The signal is steady, but we can't get a good reading. {first.SecondName} is lowering life support in some zones to try to isolate it. ");

        eventCard.EventCardText = sb.ToString();

        // The conditional inside the message picks the log wording from the same boostPower value
        // as the card text.
        first.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(12), $"The life support system detected something unusual. {(boostPower ? "I'm boosting power to the system to see if I can get a solid reading" : "I'm going to try to safely reduce power to life support so I can track down the source" )}. ");

        // Atmosphere power goes up by 20 when boosting and down by 20 when lowering, matching the
        // sentences above.
        if (boostPower)
            MissionBuilder.AdjustPower(mission.Location, PlacesTemplateManager.PowerFactors.ATMOSPHERE, 20);
        else
            MissionBuilder.AdjustPower(mission.Location, PlacesTemplateManager.PowerFactors.ATMOSPHERE, -20);

        return eventCard;
    }
}
