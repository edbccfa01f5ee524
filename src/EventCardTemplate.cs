/*
 * Event card templates for a branching genetic-research storyline, each producing an EventCard for
 * a mission from an optional predecessor. The base class holds the template's name, the time the
 * event adds, its possible predecessors and the threat vectors it allows; its GenerateEvent just
 * wraps the mission, template and predecessor in a new EventCard. Each Diseased subclass sets
 * TimeToAdd in its constructor and overrides GenerateEvent. The override fills EventCardText from
 * coin-tossed sentence pairs, then writes one crew log entry for a random crew member other than
 * the author. Several subclasses also pick a second crew member and place that member's corpse in
 * a room before writing text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

/// <summary>
/// Base template. GenerateEvent is virtual, and subclasses override it to add text, corpses and
/// logs to the card they build.
/// </summary>
public class EventCardTemplate
{
    public string EventTemplateName {get;set;}
    public TimeSpan TimeToAdd {get;set;}

    /// <summary>
    /// All of the predecessor events that could have preceded this one.
    /// </summary>
    public HashSet<EventCardTemplate> FollowsFromEvents = new HashSet<EventCardTemplate>();

    /// <summary>
    /// The base constructor fills this with ARTIFACTS, INVASION, PATHOGEN and PORTAL, so every
    /// subclass starts with all four.
    /// </summary>
    public HashSet<ThreatVectors> AllowableThreatVectors;

    public string RawEntry {get;set;}

    public EventCardTemplate()
    {
        this.AllowableThreatVectors = new HashSet<ThreatVectors>();
        this.AllowableThreatVectors.Add(ThreatVectors.ARTIFACTS);
        this.AllowableThreatVectors.Add(ThreatVectors.INVASION);
        this.AllowableThreatVectors.Add(ThreatVectors.PATHOGEN);
        this.AllowableThreatVectors.Add(ThreatVectors.PORTAL);
    }

    /// <summary>
    /// Returns a card with no text and no side effects; the predecessor is passed to the EventCard
    /// constructor unchanged.
    /// </summary>
    public virtual EventCard GenerateEvent(Mission mission, EventCard predecessorEvent) 
    {
        var eventCard = new EventCard(mission, this, predecessorEvent);

        return eventCard;
    }
}

public class Diseased0: EventCardTemplate
{
    public Diseased0()
    {
        // TimeSpan(days, hours, minutes, seconds, milliseconds) here means one day and three
        // hours.
        this.TimeToAdd = new TimeSpan(1,3,0,0,0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        // Each AppendLine adds a line break after its sentence, so the two chosen sentences land
        // on separate lines of EventCardText.
        var eventCard = new EventCard(mission, this, predecessorEvent);

        var text = new StringBuilder();

        // Each Coin.Toss call is independent, so the two sentences combine in four ways, and the
        // log adds one more toss.
        if (Coin.Toss())
        {
            text.AppendLine($"I've informed the crew about the research. We'll be performing highly classified genetic experiments. ");
        }
        else
        {
            text.AppendLine($"The crew has been informed that they'll be conducting some revolutionary genetic research. ");
        }

        if (Coin.Toss())
        {
            text.AppendLine($"It's controversial, and possibly dangerous work, which is why we're in the middle of nowhere. ");
        }
        else
        {
            text.AppendLine($"The crew are still wary, which is why we'll need to take all the necessary precautions. ");
        }

        // The text is stored before the crew log is written. The log reads eventCard.Date and
        // eventCard.Author from the card built above.
        eventCard.EventCardText = text.ToString();

        // Shuffling before First makes the log writer a random available crew member other than
        // the author. If the author is the only one available, First throws
        // InvalidOperationException.
        var sacrifice = mission.Location.CrewAvailable.Where((c)=>c != eventCard.Author).Shuffle().ToList().First();

        if (Coin.Toss())
        {

                // The log is opened one minute after the card's date, and its entry is stamped
                // twelve minutes after it, so the entry comes later than the event it reacts to.
                sacrifice.OpenCrewLog(eventCard.Date.AddMinutes(1))
                        .LoadLogEvent(eventCard.Date.AddMinutes(12), $"{eventCard.Author.SecondNameAndRank} says we're doing some kind of genetic research. To do what? ");
        }
        else
        {
            sacrifice.OpenCrewLog(eventCard.Date.AddMinutes(1))
                        .LoadLogEvent(eventCard.Date.AddMinutes(12), $"The crew is speculating on what the research is all about. Everyone has a conspiracy theory. ");

        }

        return eventCard;
    }
}

public class Diseased1A: EventCardTemplate
{
    public Diseased1A()
    {
        this.TimeToAdd = new TimeSpan(1,3,0,0,0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        // Follows the same shape as Diseased0: two coin-tossed sentences, then one log entry from
        // a random non-author crew member.
        var eventCard = new EventCard(mission, this, predecessorEvent);

        var text = new StringBuilder();

        if (Coin.Toss())
        {
            text.AppendLine($"We won't be working on mature subjects. Instead, we're going to grow them. ");
        }
        else
        {
            text.AppendLine($"The experiments will start at the earliest stages. ");
        }

        if (Coin.Toss())
        {
            text.AppendLine($"The entities will grow in their vat, and we can monitor their progress. ");
        }
        else
        {
            text.AppendLine($"The organisms will develop at an highly accelerated rate, so it won't take long before we start seeing results. ");
        }

        eventCard.EventCardText = text.ToString();

        // Only the log writer is drawn here and no corpse is placed, so one non-author crew member
        // is enough.
        var sacrifice = mission.Location.CrewAvailable.Where((c)=>c != eventCard.Author).Shuffle().ToList().First();

        if (Coin.Toss())
        {

                sacrifice.OpenCrewLog(eventCard.Date.AddMinutes(1))
                        .LoadLogEvent(eventCard.Date.AddMinutes(12), $"I'm not sure why we need to grow the organisms. The accelerant just creates too much variation. ");
        }
        else
        {
            sacrifice.OpenCrewLog(eventCard.Date.AddMinutes(1))
                        .LoadLogEvent(eventCard.Date.AddMinutes(12), $"I'm glad we're starting from an organic soup. It's easier to monitor and track results. ");

        }

        return eventCard;
    }
}

public class Diseased1AA: EventCardTemplate
{
    public Diseased1AA()
    {
        // Five days and three hours, longer than the one-day-three-hour steps of the other
        // branches.
        this.TimeToAdd = new TimeSpan(5,3,0,0,0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var eventCard = new EventCard(mission, this, predecessorEvent);

        var text = new StringBuilder();

        // Two distinct crew members come from one shuffled list: the first writes the log and the
        // second dies. With fewer than two non-author available crew, sacrifices[1] throws
        // ArgumentOutOfRangeException.
        var sacrifices = mission.Location.CrewAvailable.Where((c)=>c != eventCard.Author).Shuffle().ToList();
        var sacrifice = sacrifices.First();
        var deceased = sacrifices[1];

        var preferedE = new HashSet<PlacesTemplateManager.PartitionTypes>(){PlacesTemplateManager.PartitionTypes.CELL, PlacesTemplateManager.PartitionTypes.WEAPON_LAB, PlacesTemplateManager.PartitionTypes.MEDICAL_LAB, PlacesTemplateManager.PartitionTypes.TECH_LAB, PlacesTemplateManager.PartitionTypes.MORGUE, PlacesTemplateManager.PartitionTypes.SICK_BAY,};
        // Shuffles first, then applies a stable OrderByDescending on a bool, where true sorts
        // before false. Rooms of the listed types come first in random order, so pLocs.First() is
        // a random preferred room, or a random accessible room if none match. An empty room list
        // makes First throw.
        var pLocs = mission.Location.PartitionsAccessibleRoomsOnly.Shuffle().ToList().OrderByDescending((p)=>preferedE.Contains(p.partitionTemplate.partitionType)).ToList();

        // The corpse is placed before the text is built. The same pLocs.First() room is named
        // later in the log, so the log points at where the body lies.
        MissionBuilder.PlaceCorpse(mission.Location, pLocs.First(), deceased, true, false, false);
        
        if (Coin.Toss())
        {
            text.AppendLine($"We lost a crew member today. ");
        }
        else
        {
            text.AppendLine($"Sadly, one of the crew died today. ");
        }

        if (Coin.Toss())
        {
            // Both sentences name the deceased, so this text depends on the crew member drawn
            // above.
            text.AppendLine($"The organisms grow so quickly into fully formed beings that we didn't have time to figure out how to contain them. {deceased.SecondNameAndRank} was in the wrong place at the wrong time. ");
        }
        else
        {
            text.AppendLine($"There's a lot of variation in the organisms. One of the stronger organisms could not be contained and went straight for {deceased.SecondNameAndRank}. ");
        }

        eventCard.EventCardText = text.ToString();

        if (Coin.Toss())
        {

                sacrifice.OpenCrewLog(eventCard.Date.AddMinutes(1))
                        .LoadLogEvent(eventCard.Date.AddMinutes(12), $"One of the experiments broke free. It tracked {deceased.SecondName} and killed {deceased.HimHerIt()}.  ");
        }
        else
        {
            sacrifice.OpenCrewLog(eventCard.Date.AddMinutes(1))
                        .LoadLogEvent(eventCard.Date.AddMinutes(12), $"Some of those things are fast. Strong, too. One of them got out and tore someone apart in {pLocs.First()}. ");

        }

        return eventCard;
    }
}

public class Diseased1AB: EventCardTemplate
{
    public Diseased1AB()
    {
        this.TimeToAdd = new TimeSpan(1,3,0,0,0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        // Draws a deceased crew member and places a corpse with the same room preference, so it
        // needs two non-author crew. The card and log text here do not name the deceased.
        var eventCard = new EventCard(mission, this, predecessorEvent);

        var text = new StringBuilder();

        var sacrifices = mission.Location.CrewAvailable.Where((c)=>c != eventCard.Author).Shuffle().ToList();
        var sacrifice = sacrifices.First();
        var deceased = sacrifices[1];

        var preferedE = new HashSet<PlacesTemplateManager.PartitionTypes>(){PlacesTemplateManager.PartitionTypes.CELL, PlacesTemplateManager.PartitionTypes.WEAPON_LAB, PlacesTemplateManager.PartitionTypes.MEDICAL_LAB, PlacesTemplateManager.PartitionTypes.TECH_LAB, PlacesTemplateManager.PartitionTypes.MORGUE, PlacesTemplateManager.PartitionTypes.SICK_BAY,};
        var pLocs = mission.Location.PartitionsAccessibleRoomsOnly.Shuffle().ToList().OrderByDescending((p)=>preferedE.Contains(p.partitionTemplate.partitionType)).ToList();

        MissionBuilder.PlaceCorpse(mission.Location, pLocs.First(), deceased, true, false, false);
        
        if (Coin.Toss())
        {
            text.AppendLine($"There's a lot of diversity among the organisms. ");
        }
        else
        {
            text.AppendLine($"The growth accelerant we're using seems to have the unintended consequence of creating a lot of variation. ");
        }

        if (Coin.Toss())
        {
            text.AppendLine($"Interestingly, when placed together, the stronger the organisms seem to work together and attack the weaker ones. ");
        }
        else
        {
            text.AppendLine($"One of the technicians reported that some organisms are more aggressive than others. It's not unusual for the weaker ones to be attacked and killed. ");
        }

        eventCard.EventCardText = text.ToString();

        if (Coin.Toss())
        {

                sacrifice.OpenCrewLog(eventCard.Date.AddMinutes(1))
                        .LoadLogEvent(eventCard.Date.AddMinutes(12), $"Amazing. When we put the organisms together, they zero in on the weaker ones and attack them. ");
        }
        else
        {
            sacrifice.OpenCrewLog(eventCard.Date.AddMinutes(1))
                        .LoadLogEvent(eventCard.Date.AddMinutes(12), $"I don't like this. The stronger organisms are getting harder to contain. I've seen what they do to the weaker ones. If they break free, they could turn on us. ");

        }

        return eventCard;
    }
}

public class Diseased2A: EventCardTemplate
{
    public Diseased2A()
    {
        this.TimeToAdd = new TimeSpan(5,3,0,0,0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var eventCard = new EventCard(mission, this, predecessorEvent);

        var text = new StringBuilder();

        // Uses the same two-member draw as Diseased1AA: sacrifices[0] writes the log and
        // sacrifices[1] becomes the corpse.
        var sacrifices = mission.Location.CrewAvailable.Where((c)=>c != eventCard.Author).Shuffle().ToList();
        var sacrifice = sacrifices.First();
        var deceased = sacrifices[1];

        var preferedE = new HashSet<PlacesTemplateManager.PartitionTypes>(){PlacesTemplateManager.PartitionTypes.CELL, PlacesTemplateManager.PartitionTypes.WEAPON_LAB, PlacesTemplateManager.PartitionTypes.MEDICAL_LAB, PlacesTemplateManager.PartitionTypes.TECH_LAB, PlacesTemplateManager.PartitionTypes.MORGUE, PlacesTemplateManager.PartitionTypes.SICK_BAY,};
        var pLocs = mission.Location.PartitionsAccessibleRoomsOnly.Shuffle().ToList().OrderByDescending((p)=>preferedE.Contains(p.partitionTemplate.partitionType)).ToList();

        MissionBuilder.PlaceCorpse(mission.Location, pLocs.First(), deceased, true, false, false);
        
        if (Coin.Toss())
        {
            text.AppendLine($"We've stabilised the growth process. ");
        }
        else
        {
            text.AppendLine($"It took us a few days, but it looks like we've weeded out the non-viable organisms. ");
        }

        if (Coin.Toss())
        {
            text.AppendLine($"Of course, this now means we are able to produce very strong, very fast biological organisms. Our research is complete, so we'll need to destroy the subjects. ");
        }
        else
        {
            text.AppendLine($"We don't have the facilities to contain the subjects indefinitely. Even if we did, I'm not sure the crew would be comfortable knowing there, so we'll need to destroy the organisms. ");
        }

        eventCard.EventCardText = text.ToString();

        if (Coin.Toss())
        {

                sacrifice.OpenCrewLog(eventCard.Date.AddMinutes(1))
                        .LoadLogEvent(eventCard.Date.AddMinutes(12), $"I can't believe we're just going to destroy them. ");
        }
        else
        {
            sacrifice.OpenCrewLog(eventCard.Date.AddMinutes(1))
                        .LoadLogEvent(eventCard.Date.AddMinutes(12), $"We've finished the experiements. Time to send the results back to Command and get rid of those things. ");

        }

        return eventCard;
    }
}

public class Diseased1B: EventCardTemplate
{
    public Diseased1B()
    {
        this.TimeToAdd = new TimeSpan(1,3,0,0,0);
    }

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        var eventCard = new EventCard(mission, this, predecessorEvent);

        var text = new StringBuilder();

        // Uses the same draw and corpse placement as the other branches, on a one-day-three-hour
        // step.
        var sacrifices = mission.Location.CrewAvailable.Where((c)=>c != eventCard.Author).Shuffle().ToList();
        var sacrifice = sacrifices.First();
        var deceased = sacrifices[1];

        var preferedE = new HashSet<PlacesTemplateManager.PartitionTypes>(){PlacesTemplateManager.PartitionTypes.CELL, PlacesTemplateManager.PartitionTypes.WEAPON_LAB, PlacesTemplateManager.PartitionTypes.MEDICAL_LAB, PlacesTemplateManager.PartitionTypes.TECH_LAB, PlacesTemplateManager.PartitionTypes.MORGUE, PlacesTemplateManager.PartitionTypes.SICK_BAY,};
        var pLocs = mission.Location.PartitionsAccessibleRoomsOnly.Shuffle().ToList().OrderByDescending((p)=>preferedE.Contains(p.partitionTemplate.partitionType)).ToList();

        MissionBuilder.PlaceCorpse(mission.Location, pLocs.First(), deceased, true, false, false);
        
        if (Coin.Toss())
        {
            text.AppendLine($"As expected, the cryo container was waiting for us. ");
        }
        else
        {
            text.AppendLine($"Command had arranged a rendezvous with a sleeper module. ");
        }

        // Drawn once and reused in the card text and in either log entry, so all of them describe
        // the same kind of subject.
        var introps = NumericUtilities.Random(new string[]{"convicts", "prisoners", "volunteers"});
        if (Coin.Toss())
        {
            text.AppendLine($"Inside were dozens of cryogenically preserved bodies. Command says they're {introps}. ");
        }
        else
        {
            text.AppendLine($"I requested that Command send us only {introps}. ");
        }

        eventCard.EventCardText = text.ToString();

        if (Coin.Toss())
        {

                sacrifice.OpenCrewLog(eventCard.Date.AddMinutes(1))
                        .LoadLogEvent(eventCard.Date.AddMinutes(12), $"Can you believe it? We're going to be experimenting on {introps}. ");
        }
        else
        {
            // Names the card's author, so the log writer quotes the author rather than another
            // crew member.
            sacrifice.OpenCrewLog(eventCard.Date.AddMinutes(1))
                        .LoadLogEvent(eventCard.Date.AddMinutes(12), $"We've unloaded the cryo pods. {eventCard.Author.SecondNameAndRank} says they're {introps}. Not sure that makes it okay. ");

        }

        return eventCard;
    }
}
