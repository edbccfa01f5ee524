/*
 * Builds one entry in a chain of mission log cards, where each card's date and author follow from
 * the card before it and its text is copied from its template.
 */
using System;
using System.Linq;

public class EventCard
{
    public EventCardTemplate EventCardTemplate { get; set; }

    public DateTime Date { get; set; }

    public AlienAgentGameModel Author { get; set; }

    public EventCard PrecededBy { get; set; }

    public string EventCardText { get; set; }

    public Mission Mission { get; set; }

    public EventCard(Mission mission, EventCardTemplate eventCardTemplate, EventCard PrecededBy)
    {
        Mission = mission;
        this.PrecededBy = PrecededBy;
        if (PrecededBy != null)
        {
            // Dates accumulate along the chain; for example, a predecessor at 12:00 with a
            // TimeToAdd of two hours gives 14:00.
            Date = PrecededBy.Date.Add(eventCardTemplate.TimeToAdd);
        }
        else
        {
            Date = mission.HistoricalStartDate;
        }

        // The first card's author is the crew member whose rank reports to itself, and later cards
        // inherit that author.
        Author = PrecededBy == null ? Mission.Location.Crew.FirstOrDefault(c => c.Rank.reportsTo == c.Rank) : PrecededBy.Author;
        if (Author == null)
        {
            throw new Exception("Cannot find captain for ship's log report");
        }

        EventCardTemplate = eventCardTemplate;
        EventCardText = eventCardTemplate.RawEntry;
    }
}
