/*
 * Builds a one-hour event card in which the portal is unstable and damaging the ship, so a crew
 * member tries to get rid of it. The partition ranking, the random phrases and the choice of a
 * crew member other than the card's author work as in the stable-portal variant. A coin toss picks
 * either a barrier that the member plans to shrink or a charge set at the portal's centre. The
 * same toss then selects the matching entry that this member writes in their crew log.
 */
using System;
using System.Linq;
using System.Text;

public class WH1BB : EventCardTemplate
{
    public WH1BB()
    {
        // One hour, given as days, hours, minutes, seconds.
        TimeToAdd = new TimeSpan(0, 1, 0, 0);
    }
    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard event_card = new EventCard(mission, this, predecessorEvent);

        StringBuilder event_card_text = new StringBuilder();
        // True sorts first in descending order, so Last() picks a partition that is neither SMALL
        // nor MEDIUM when one exists. With only SMALL and MEDIUM partitions, it falls back to a
        // MEDIUM one. It throws if no partition is accessible.
        PartitionGameModel partition = mission.Location.Partitions.Where(p => !p.InAccessible)
            .OrderByDescending(p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.SMALL)
            .ThenByDescending(p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.MEDIUM)
            .Last();
        event_card_text.Append($"The portal is enormous. {NumericUtilities.Random(new string[] { "Initial investigations", "Preliminary analysis", "Early reports" })} suggest the portal is highly unstable and is starting to cause {NumericUtilities.Random(new string[] { "structural damage" })}. Security {NumericUtilities.Random(new string[] { "is reporting heavy signal activity" })}. ");
        event_card_text.AppendLine($"The portal is clearly a threat. Ideally, we'd want to know more about it, but we need to get it off the ship now. ");

        // Excluding the card's author lets the log entries below refer to the author in the third
        // person.
        AlienAgentGameModel author = NumericUtilities.Random(mission.Location.CrewAvailable.Where(c => c != event_card.Author));

        bool threw_barrier = Coin.Toss();
        if (threw_barrier)
        {
            // StringToTitleCase is applied only where the pronoun starts a sentence. The
            // mid-sentence pronoun is left as HeSheIt returns it.
            event_card_text.AppendLine($"{author.SecondNameAndRank} suggested throwing a barrier around the portal. {StringUtilities.StringToTitleCase(author.HeSheIt())} says {author.HeSheIt()} can then reduce the field which will close the portal. {StringUtilities.StringToTitleCase(author.HeSheIt())} assumed incorrectly. The moment the barrier went up, the portal closed and reopened somewhere else. ");
        }
        else
        {
            event_card_text.AppendLine($"{author.SecondNameAndRank} set a small, but energetic charge at the centre of the portal. Before discharging, the explosive quickly recalibrate itself to counter the portal's particular energy signature. But it didn't get a chance - it disappeared into the portal and vanished from our sensors. ");
        }

        event_card_text.AppendLine($"Even though the portal still stands, we now know we're dealing with some kind of wormhole. ");

        event_card.EventCardText = event_card_text.ToString();

        // The log opens at the card's date plus three minutes, and the entry is stamped at plus
        // twenty.
        CrewLog author_log = author.OpenCrewLog(event_card.Date.AddMinutes(3));

        // This reuses the earlier toss so that the log matches the card's text.
        if (threw_barrier)
        {
            author_log.LoadLogEvent(event_card.Date.AddMinutes(20), $"{event_card.Author} wasn't looking for answers. {StringUtilities.StringToTitleCase(event_card.Author.HeSheIt())} was looking to destroy it. I suggested throwing a barrier around it, and then gradually reducing its size until it vanished. All it did was reappear next to it. ");
        }
        else
        {
            author_log.LoadLogEvent(event_card.Date.AddMinutes(20), $"{event_card.Author} wasn't looking for answers. {StringUtilities.StringToTitleCase(event_card.Author.HeSheIt())} was looking to destroy it. I hung a small charge over the centre of the portal. It was supposed to counter the portal's energy signature, but it was swallowed up to quickly. ");
        }

        return event_card;
    }
}
