/*
 * Builds an event card, one hour of TimeToAdd, in which the portal is found to be stable and a
 * crew member tests it. It ranks the accessible partitions and takes one, writes fixed text with
 * short random phrases, and picks a crew member other than the card's author. A single coin toss
 * decides whether that member threw a barrier or sent a drone. It then opens that member's crew
 * log and adds an entry about the same choice.
 */
using System;
using System.Linq;
using System.Text;

public class WH1BA : EventCardTemplate
{
    public WH1BA()
    {
        // The four-argument TimeSpan is days, hours, minutes, seconds, so this is one hour.
        TimeToAdd = new TimeSpan(0, 1, 0, 0);
    }
    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard event_card = new EventCard(mission, this, predecessorEvent);

        StringBuilder event_card_text = new StringBuilder();
        // Descending order on a boolean puts true first, so SMALL partitions lead, then MEDIUM,
        // then every other form. Last() therefore returns a partition of another form if one
        // exists, else a MEDIUM one, else a SMALL one. It throws if every partition is
        // inaccessible.
        PartitionGameModel partition = mission.Location.Partitions.Where(p => !p.InAccessible)
            .OrderByDescending(p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.SMALL)
            .ThenByDescending(p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.MEDIUM)
            .Last();
        event_card_text.Append($"The portal is enormous. {NumericUtilities.Random(new string[] { "Initial investigations", "Preliminary analysis", "Early reports" })} suggest it is stable and isn't causing any {NumericUtilities.Random(new string[] { "hull damage" })}. Security {NumericUtilities.Random(new string[] { "is reporting the odd signal" })}, but nothing like what we detected earlier. ");
        event_card_text.AppendLine($"While the portal is clearly a potential threat, we need to know more about it. ");

        // The card's author is excluded because the log entry below speaks of that author in the
        // third person, so at least one other crew member must be available.
        AlienAgentGameModel author = NumericUtilities.Random(mission.Location.CrewAvailable.Where(c => c != event_card.Author));

        // The same toss is tested again before the log entry, so the card and the log always
        // describe the same attempt.
        bool threw_barrier = Coin.Toss();
        if (threw_barrier)
        {
            event_card_text.AppendLine($"{author.SecondNameAndRank} suggested throwing a barrier around it. {StringUtilities.StringToTitleCase(author.HeSheIt())} says it'll allow us to study it, and should stop anything going in or out. {StringUtilities.StringToTitleCase(author.HeSheIt())} assumed incorrectly. The moment the barrier went up, the portal closed and reopened somewhere else. ");
        }
        else
        {
            event_card_text.AppendLine($"{author.SecondNameAndRank} sent a small drone inside. It disappeared from our sensors, but it was still sending data to us. A few moments later, it was destroyed. ");
        }

        event_card_text.AppendLine($"From the little information we received, it seems clear that the is a wormhole leading somewhere very distant. ");

        event_card.EventCardText = event_card_text.ToString();

        // The log is opened three minutes after the card's date, and its entry is stamped twenty
        // minutes after it.
        CrewLog author_log = author.OpenCrewLog(event_card.Date.AddMinutes(3));

        if (threw_barrier)
        {
            author_log.LoadLogEvent(event_card.Date.AddMinutes(20), $"{event_card.Author.SecondNameAndRank} was looking for answers. I suggested throwing a barrier around the portal, which should have kept it steady. But the portal just reappeared next to it. ");
        }
        else
        {
            author_log.LoadLogEvent(event_card.Date.AddMinutes(20), $"{event_card.Author.SecondNameAndRank} was looking for answers. I suggested sending through a probe. It must have popped up on the other side of the galaxy. Whatever happened, it didn't last long. ");
        }

        return event_card;
    }
}
