/*
 * Builds narrative event cards for a mission. Each template's constructor sets the time the card
 * adds, and GenerateEvent creates an EventCard linked to the mission, the template and the
 * predecessor, then builds the card text from coin-toss-chosen sentences. Some templates then
 * change the mission's state: raising a security factor, placing crew into a room through
 * MissionBuilder.PlaceCorpse, adjusting doors around a room, lowering relationships, damaging a
 * room, or replacing the card's author. Many also write entries into other crew members' logs,
 * dated minutes after the card. The card text is stored before any crew log is written, and each
 * log entry is dated later than the moment its log is opened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

/// <summary>
/// Eventcard templates.
/// </summary>
public class Trans2A : EventCardTemplate {

	/// <summary>
	/// Each Trans template uses a TimeToAdd of one day and three hours, since the TimeSpan
	/// arguments are days, hours, minutes and seconds.
	/// </summary>
	public Trans2A()
	{
		TimeToAdd = new TimeSpan(1, 3, 0, 0);
	}

	/// <summary>
	/// The text is two independent coin-toss choices followed by a fixed closing sentence, which
	/// gives four possible wordings; the only state change is the security adjustment at the end.
	/// </summary>
	public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
	{
		var eventCard = new EventCard(mission, this, predecessorEvent);
		var sbEventText = new StringBuilder();

		if (Coin.Toss())
		{
			// Every sentence ends in a space and AppendLine adds a newline, so each chosen
			// sentence sits on its own line of the card text.
			sbEventText.AppendLine(string.Format("The crew think there's some kind of conspiracy going on. " +
			                                     "I catch whispers here and there. Something about a secret experiment being conducted. "));
		}
		else
		{
			sbEventText.AppendLine(string.Format("The crew are barely working and I've given up trying to placate them. "));
		}

		if (Coin.Toss())
		{
			sbEventText.AppendLine(string.Format("The truth is that I received a message recently from Command about our mission. " +
			                                     "This is highly classified work, but we're the only ship with the capability to do it. "));
		}
		else
		{
			sbEventText.AppendLine(string.Format("I've delayed telling them about our mission because it's... controversial. Ordinarily, it wouldn't fall on us, but we have the equipment to carry it out."));
		}

		sbEventText.AppendLine(string.Format("And seeing how the crew has reacted so far, I can see why the sent us all the way out here and ordered me to block all outgoing signals. "));

		eventCard.EventCardText = sbEventText.ToString();

		// Passes 40 as the adjustment to the WATCHER_POWER security factor of the mission
		// location; it runs after the text is stored, so the text does not depend on it.
		MissionBuilder.AdjustSecurity(mission.Location, PlacesTemplateManager.SecurityFactors.WATCHER_POWER, 40);

		return eventCard; 	
	}
}

/// <summary>
/// Narrates the author's suspicion of the crew and writes one log entry from another crew member's
/// side; no security or room state is changed.
/// </summary>
public class Trans1B : EventCardTemplate {

	public Trans1B()
	{
		TimeToAdd = new TimeSpan(1, 3, 0, 0);
	}

	public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
	{
		var eventCard = new EventCard(mission, this, predecessorEvent);
		var sbEventText = new StringBuilder();
		
		if (Coin.Toss())
		{
			sbEventText.AppendLine(string.Format("I have the strangest feeling. It's as if the crew is hiding something from me. "));
		}
		else
		{
			sbEventText.AppendLine(string.Format("For the past few days, I've noticed that some of the crew aren't at their usual post. "));
		}
		
		if (Coin.Toss())
		{
			sbEventText.AppendLine(string.Format("It's probably nothing. " + 
			                                     "We've been floating out here in the middle of nowhere for a few days, it's hard to stay motivated. "));
		}
		else
		{
			sbEventText.AppendLine(string.Format("Perhaps it's the routine work, or the fact that we're far from home. " + 
			                                     "But still, I'll need to keep an eye on this. "));
		}
		
		eventCard.EventCardText = sbEventText.ToString();

		// Shuffling and taking the first picks a random crew member other than the author; First
		// throws if the author is the only available crew member.
		var crewMember = mission.Location.CrewAvailable
			.Where(c => c != eventCard.Author)
				.ToList()
				.Shuffle()
				.ToList()
				.First();
		
		// The log is opened one minute after the card and the entry is dated twelve minutes after
		// it; both wordings name the author, and the second also uses the author's pronoun.
		if (Coin.Toss())
		{
			crewMember
				.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(12), 
				                                                        string.Format("I heard some of the crew talking about {0}. They said he doesn't have a clue... but about what? ", 
				              		                                                  eventCard.Author.SecondNameAndRank));
		}
		else
		{
			crewMember
				.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(12), 
				              		                                string.Format("Had a strange conversation with {0}. Wanted to know how I'm feeling. " + 
                                                                      				         "I told {1} I had no idea why we were out here in the middle of nowhere, but other than that, I was fine. ", 
				              		                                              eventCard.Author.SecondNameAndRank,
				             		                                              eventCard.Author.HimHerIt()));
		}
	
		return eventCard;
	}	
}

/// <summary>
/// A text-only card with one coin-toss opening and two fixed sentences; nothing in the mission
/// state is changed, even though the text speaks of boosting signal dampening.
/// </summary>
public class Trans1BA : EventCardTemplate {
	
	public Trans1BA()
	{
		TimeToAdd = new TimeSpan(1, 3, 0, 0);
	}
	
	public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
	{
		var eventCard = new EventCard(mission, this, predecessorEvent);
		var sbEventText = new StringBuilder();
		
		if (Coin.Toss())
		{
			sbEventText.AppendLine(string.Format("I confronted some of the crew today. They refused to concede anything was wrong. "));
		}
		else
		{
			sbEventText.AppendLine(string.Format("I requested to meet some of the crew, but only a few turned up. Something is clearly wrong. "));
		}
		
		sbEventText.AppendLine(string.Format("What they didn't know is that I've been tapping their internal communications. " +
		                                     "It seems as though they've been receiving messages from Command directly. "));
		sbEventText.AppendLine(string.Format("I've boosted the ship's signal dampening until I can figure out what's going on. "));
		
		eventCard.EventCardText = sbEventText.ToString();
		
		return eventCard;
	}
}

/// <summary>
/// A text-only card with one coin-toss opening and a fixed closing sentence about security; no
/// security factor is adjusted.
/// </summary>
public class Trans1BB : EventCardTemplate {

	public Trans1BB()
	{
		TimeToAdd = new TimeSpan(1, 3, 0, 0);
	}
	
	public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
	{
		var eventCard = new EventCard(mission, this, predecessorEvent);
		var sbEventText = new StringBuilder();
		
		if (Coin.Toss())
		{
			sbEventText.AppendLine(string.Format("Something is clearly up with the crew. If they turn up to their post, they ignore orders. Won't even look at me. "));
		}
		else
		{
			sbEventText.AppendLine(string.Format("The crew have become hostile toward me, though I can't understand why. " + 
			                                     "Regardless, I won't have orders being disobeyed. "));
		}
		
		sbEventText.AppendLine(string.Format("I've ordered a security detail to track some of the crew. " +
		                                "I've also boosted security around the bridge and laboratories. "));
		
		eventCard.EventCardText = sbEventText.ToString();
		
		return eventCard;
	}
}

/// <summary>
/// Replaces the author: the current author is put in a detention room, a subordinate becomes the
/// card's author, and the text and a crew log are written from that new point of view.
/// </summary>
public class Trans2B : EventCardTemplate {
	
	public Trans2B()
	{
		TimeToAdd = new TimeSpan(1, 3, 0, 0);
	}
	
	public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
	{
		var eventCard = new EventCard(mission, this, predecessorEvent);
		var sbEventText = new StringBuilder();

		// These are the room types ranked first when choosing where the author is held.
		var priorityTypes = new HashSet<PlacesTemplateManager.PartitionTypes>() { PlacesTemplateManager.PartitionTypes.CELL, PlacesTemplateManager.PartitionTypes.STOREROOM, PlacesTemplateManager.PartitionTypes.LIVING_QUARTERS, PlacesTemplateManager.PartitionTypes.DORMITORY };

		// Shuffling before the stable OrderByDescending keeps priority rooms first but random
		// among themselves. With A (dormitory), B (other type) and C (cell), a shuffle to C, B, A
		// sorts to C, A, B, so a non-priority room is used only if no priority room exists.
		var detainPartitions = mission.Location.PartitionsAccessibleRoomsOnly
			.Shuffle()
				.ToList()
				.OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType))
					.ToList();
		
		// With a room available, the author is placed in the first one through PlaceCorpse; with
		// none, the author is only flagged IsDead.
		if (detainPartitions.Any())
		{
			MissionBuilder.PlaceCorpse(mission.Location, detainPartitions.First(), eventCard.Author, false, false, false);
		}
		else
		{
			eventCard.Author.IsDead = true;
		}
		
		// This is read before Author is reassigned below; read afterwards, it would give the new
		// author's name.
		var capturedCaptain = eventCard.Author.FullNameAndRank;

		// The new author comes from GetKnownSubordinatesOrAny on the old author and the available
		// crew; First throws if that returns nothing.
		var captain = MissionBuilder
			.GetKnownSubordinatesOrAny(eventCard.Author, mission.Location.CrewAvailable, null, true)
				.First();

		eventCard.Author = captain;
		// The opening line is generated for the new author, so the card reads as written by that
		// crew member.
		sbEventText.AppendLine(MissionBuilder.GetOpeningLine(eventCard.Author, mission.Location));
		
		if (Coin.Toss())
		{
			sbEventText.AppendLine(string.Format("On the order of central command, I've taken over this ship. {0} has been detained. ", capturedCaptain));
		}
		else
		{
			sbEventText.AppendLine(string.Format("{0} and most of the crew were unaware of our true mission. " +
				             					          "Unfortunately, {1} wanted to impede our efforts. ", capturedCaptain, capturedCaptain));
		}

		eventCard.EventCardText = sbEventText.ToString();

		// Only the new author is excluded here, so the detained author is not filtered out of this
		// pick.
		var crewMember = mission.Location.CrewAvailable
			.Where(c => c != eventCard.Author)
				.ToList()
				.Shuffle()
				.ToList()
				.First();
		
		// Heads writes a log naming the new author. Tails writes only when a room exists, naming
		// that room, so tails with no room writes no log.
		if (Coin.Toss())
		{
			crewMember.OpenCrewLog(eventCard.Date.AddMinutes(1))
				.LoadLogEvent(eventCard.Date.AddMinutes(12), 
				              string.Format("Unbelievable. {0} has been detained somewhere and {1} is in charge. {2} says it's by the order of Central Command. ", capturedCaptain, 
				              eventCard.Author.SecondNameAndRank, 
				              StringUtilities.StringToTitleCase(eventCard.Author.HeSheIt())));
		}
		else if (detainPartitions.Any())
		{
			crewMember.OpenCrewLog(eventCard.Date.AddMinutes(1))
				.LoadLogEvent(eventCard.Date.AddMinutes(12), 
				              string.Format("Unbelievable. {0} has been detained in {1} and {2} has taken over. ", capturedCaptain, 
				              detainPartitions.First().FullName, 
				              eventCard.Author.SecondNameAndRank));
		}

		// The doors are adjusted with 40 around the same room the author was placed in.
		if (detainPartitions.Any())
		{
			MissionBuilder.AdjustDoorsAroundPartition(mission.Location, detainPartitions.First(), 40);
		}
	
		return eventCard;
	}
}

/// <summary>
/// Written from the new author's point of view; on one branch two crew members are placed in a
/// detention room and one of them writes about it.
/// </summary>
public class Trans3 : EventCardTemplate {
	
	public Trans3()
	{
		TimeToAdd = new TimeSpan(1, 3, 0, 0);
	}
	
	public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
	{
		var eventCard = new EventCard(mission, this, predecessorEvent);
		var sbEventText = new StringBuilder();
		
		if (Coin.Toss())
		{
			sbEventText.AppendLine(string.Format("It's been a difficult time for the crew, but I need them all on my side. "));
		}
		else
		{
			sbEventText.AppendLine(string.Format("It's been a mysterious few days, but all will be revealed shortly. "));
		}
		
		// One toss decides both which sentence appears and whether anyone is detained; the
		// detention block below runs only when this is true.
		var arrestFromOffStation = Coin.Toss();
		
		if (!arrestFromOffStation)
		{
			sbEventText.AppendLine(string.Format("The mission is highly confidential. There's no way we can let any information leave the ship. " + 
			                                     "I've boosted signal dampeners. "));
		}
		else
		{
			sbEventText.AppendLine(string.Format("A small handful of crew members are being too vocal about their dismay at how I've handled things. " +
			                                     "I've asked security to detain them. "));
		}
		
		eventCard.EventCardText = sbEventText.ToString();
		// This uses the same priority list and shuffle-then-sort as Trans2B, so a random priority
		// room comes first.
		var priorityTypes = new HashSet<PlacesTemplateManager.PartitionTypes>() { PlacesTemplateManager.PartitionTypes.CELL, 
			PlacesTemplateManager.PartitionTypes.STOREROOM, PlacesTemplateManager.PartitionTypes.LIVING_QUARTERS, 
			PlacesTemplateManager.PartitionTypes.DORMITORY };
		
		var detainPartitions = mission.Location.PartitionsAccessibleRoomsOnly
			.Shuffle()
				.ToList()
				.OrderByDescending(p => priorityTypes.Contains(p.partitionTemplate.partitionType))
					.ToList();

		// The crew other than the author, shuffled. First and index 1 below are read on every
		// path, so at least two such crew members are needed or the call throws.
		var possibilities = mission.Location.CrewAvailable
			.Where(c => c != eventCard.Author)
				.ToList()
				.Shuffle()
				.ToList();

		var charlie = possibilities.First();
		var dave = possibilities[1];
		
		// Both crew members go into the same first room, and only charlie writes a log naming dave
		// and that room; the doors around it are adjusted with 20, against the 40 in Trans2B.
		if (arrestFromOffStation && detainPartitions.Any())
		{
			MissionBuilder.PlaceCorpse(mission.Location, detainPartitions.First(), charlie, false, false, false);
			MissionBuilder.PlaceCorpse(mission.Location, detainPartitions.First(), dave, false, false, false);
			
			charlie
				.OpenCrewLog(eventCard.Date.AddMinutes(1)).LoadLogEvent(eventCard.Date.AddMinutes(12), 
				                                                        string.Format("Me and {0} have apparently been causing too much trouble for this pretender Captain. " +     
				              		                                                                          	"We've been locked in the {1}. ", dave.SecondNameAndRank,
				              		                                                                                                		  detainPartitions.First().FullName));
			MissionBuilder.AdjustDoorsAroundPartition(mission.Location, detainPartitions.First(), 20);
		}
		
		return eventCard; 	
	}
}

/// <summary>
/// Lowers crew relationships with a fixed text and, when possible, logs a talk between a random
/// crew member and the crew member they rate highest.
/// </summary>
public class WH0 : EventCardTemplate {
	
	/// <summary>
	/// Three hours, against the day and three hours of the Trans templates.
	/// </summary>
	public WH0()
	{
		TimeToAdd = new TimeSpan(0, 3, 0, 0);
	}
	
	public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
	{
		var eventCard = new EventCard(mission, this, predecessorEvent);
		var sbEventText = new StringBuilder();
		
		sbEventText.AppendLine(string.Format("We've seen nothing for the past few hours, but the crew is getting nervous. There doesn't seem to be anything we " + 
		                                     "can do except pull into a friendly port as soon as possible. "));
		
		// Passes -1 to AdjustAllRelationships before anyone is chosen, so the best-friend lookup
		// below ranks the adjusted values.
		mission.Location.CrewAvailable.AdjustAllRelationships(-1);

		eventCard.EventCardText = sbEventText.ToString();

		var crewMember = mission.Location.CrewAvailable
			.Where(c => c != eventCard.Author).Random();

		// Random on the filtered crew is checked for null; with no crew besides the author, the
		// card keeps its text and writes no log.
		if (crewMember != null)
		{
			// Takes the highest-valued relationship other than the author, with ties kept in
			// enumeration order because OrderByDescending is stable; it is null when the author is
			// the only relationship or there are none.
			var bestBud = crewMember.Relationships.Where(kvp => kvp.Key != eventCard.Author).OrderByDescending(kvp => kvp.Value).Select(kvp => kvp.Key).FirstOrDefault();
		
			if (bestBud != null )
			{
				var crewLog = crewMember.OpenCrewLog(eventCard.Date.AddMinutes(3));
			
				// One toss picks both the distance word and the closing sentence, so they always
				// appear as the pair written here.
				var optimistic = Coin.Toss();
			
				// The place named is a random accessible partition, chosen independently of where
				// either crew member is.
				crewLog.LoadLogEvent(eventCard.Date.AddMinutes(10), 
				              string.Format("I was just talking to {0} on the way to {1}. {2} says we're {3} from a safe port. {4}.", 
				              bestBud.FirstName,
				              mission.Location.Partitions.Where(p => p.InAccessible == false).Random().FullName,
				              StringUtilities.StringToTitleCase(bestBud.HeSheIt()),
				              optimistic ? "far" : "not far",
				              optimistic ? "We might make it if there are no more incidents" : "We'll struggle to make it, even if we have a clear run"));
			}
		}
		
		return eventCard; 	
	}
}

/// <summary>
/// Opens a lasting portal in a preferred room, may double the requested door-lock value, and logs
/// entries for the crew member who saw the portal and the one sent to investigate.
/// </summary>
public class WH1A : EventCardTemplate 
{
	public WH1A()
	{
		TimeToAdd = new TimeSpan(0, 1, 0, 0);
	}
	
	public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
	{
		var eventCard = new EventCard(mission, this, predecessorEvent);
		var sbEventText = new StringBuilder();

		// Accessible partitions sorted SMALL first, then MEDIUM, then the rest, keeping the
		// original order within each group; First throws if no partition is accessible.
		var preferPartition = mission.Location.Partitions
			.Where(p => p.InAccessible == false)
			.OrderByDescending(p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.SMALL)
			.ThenByDescending(p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.MEDIUM)
			.First();

		// Append rather than AppendLine keeps the portal, door and team sentences on one line
		// until the team sentence ends it.
		sbEventText.Append(string.Format("I spoke too soon. A portal has opened in {0} and, unlike the others we've encountered, it looks like it's sticking around. ", 
		                                 preferPartition.FullName));

		// charlie is any crew member other than the author; useDoor true is the case where charlie
		// ran out without sealing the door, and false is the sealed-door case.
		var charlie = mission.Location.CrewAvailable.Where(c => c != eventCard.Author).Random();
		var useDoor = Coin.Toss();
		
		if (!useDoor)
		{
			sbEventText.Append(string.Format("{0} did the sensible thing and sealed the door. ", charlie.SecondNameAndRank));
		}
		else
		{
			sbEventText.Append(string.Format("{0} was spooked and rushed out into the corridor. Hard to blame {1}. ", charlie.SecondNameAndRank, charlie.HimHerIt()));
		}

		// The int overload of UnityEngine.Random.Range excludes its upper bound, so this yields 0
		// or 1 with an even chance, like Coin.Toss.
		var foundSolution = UnityEngine.Random.Range(0, 2) == 0;
		// dave comes from the author's subordinates with the author and charlie removed, so the
		// investigator is someone other than the witness.
		var dave = eventCard.Author.GetSubordinates(true).Except(new HashSet<AlienAgentGameModel> { eventCard.Author, charlie }).Random();
		
		sbEventText.AppendLine(string.Format("{0} is assembling a team to go and take a look. In the meantime {1}. ", 
		                                     dave.SecondNameAndRank, foundSolution ? "I've boosted power to the bulkheads" : "I've deployed a few more sentinels around the ship"));
		if (foundSolution)
		{
			// Reads the current door-lock value and requests double it: a value of 30 passes 60,
			// together with 20 and 80, to AdjustValuesProportionally on the location's security
			// factors.
			var doorLocks = mission.Location.SecurityFactors[PlacesTemplateManager.SecurityFactors.DOOR_LOCKS];
			mission.Location.SecurityFactors.AdjustValuesProportionally(PlacesTemplateManager.SecurityFactors.DOOR_LOCKS, doorLocks * 2, 20, 80);
		}

		eventCard.EventCardText = sbEventText.ToString();

		// Both logs open two minutes after the card; charlie's entry is dated 20 minutes after and
		// dave's 30, so the investigator writes after the witness.
		if (useDoor)
		{
			charlie.OpenCrewLog(eventCard.Date.AddMinutes(2))
				.LoadLogEvent(eventCard.Date.AddMinutes(20), 
				              string.Format("I was the first person to see a fully formed portal. I didn't take time to seal the door - I just ran out and reported it. ", preferPartition.FullName));
			dave.OpenCrewLog(eventCard.Date.AddMinutes(2))
				.LoadLogEvent(eventCard.Date.AddMinutes(30), 
				              string.Format("Heading to the {0} to investigate the portal. Would have helped if {1} had the foresight to seal the door. ",
				              			    preferPartition.FullName, charlie.SecondNameAndRank));
		}
		else
		{
			charlie.OpenCrewLog(eventCard.Date.AddMinutes(2))
				.LoadLogEvent(eventCard.Date.AddMinutes(20), 
				              string.Format("Looks like I was the first person to see a fully formed portal. I sealed the door to the {0}. ", 
				              			    preferPartition.FullName));
			dave.OpenCrewLog(eventCard.Date.AddMinutes(2))
				.LoadLogEvent(eventCard.Date.AddMinutes(30), 
				              string.Format("Heading to the {0} to investigate the portal. Thankfully, {1} had the foresight to seal the door. ", 
				              			    preferPartition.FullName, charlie.SecondNameAndRank));
		}
		
		return eventCard;
	}
}

/// <summary>
/// Continues the portal story: the crew try to interact with it, and on one branch a crew member
/// goes through it.
/// </summary>
public class WH1AA : EventCardTemplate 
{	
	public WH1AA()
	{
		TimeToAdd = new TimeSpan(0, 1, 0, 0);
	}
	
	public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
	{
		var eventCard = new EventCard(mission, this, predecessorEvent);
		var sbEventText = new StringBuilder();
		
		// This stays a deferred query with WH1A's SMALL-then-MEDIUM ordering. It is evaluated only
		// when ElementAt(1) reads the second-ranked room, which needs at least two accessible
		// partitions.
		var preferredPartitions = mission.Location.Partitions
			.Where(p => p.InAccessible == false)
			.OrderByDescending(p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.SMALL)
			.ThenByDescending(p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.MEDIUM);

		// Each placeholder picks from an array with Random; the second and third arrays hold one
		// option each, so those words are fixed.
		sbEventText.Append(string.Format("{0} suggest the portal is stable and isn't causing any {1}. Security {2}, but nothing like what we detected earlier. " +
		                                 "Our next move was to attempt to interact with it. ",
		                                 new [] { "Initial investigations", "Preliminary analysis", "Early reports" }.Random(),
			new [] { "structural damage" }.Random(),
			new [] { "is reporting the odd signal" }.Random()));

		var dave = mission.Location.CrewAvailable.Where(c => c != eventCard.Author).Random();
		// This toss chooses both the text branch and which crew log is written below, so the text
		// and the log agree.
		var deathFromPortal = Coin.Toss();
		
		if (deathFromPortal)
		{
		sbEventText.AppendLine(string.Format("But {0} was careless. {1} stood too close and either fell into the portal or was dragged through. {2} reappeared in another small portal that had opened in {3}. Regardless, " +
		                                     "we got the information we needed: this is certainly a wormhole of some kind. ", 
		                                     dave.SecondNameAndRank, StringUtilities.StringToTitleCase(dave.HeSheIt()), StringUtilities.StringToTitleCase(dave.HeSheIt()), preferredPartitions.ElementAt(1).FullName));
		}
		else
		{
			sbEventText.AppendLine(string.Format("{0} carefully pushed a sensor into the portal. The readings were unlike anything on the ship. " + 
			                                                             "Gravity, atmosphere, wholly alien. I doubt we'd survive a few minutes on the other side with our standard environmental suits. " + 
			                                     "Regardless, we got the information we needed: this is certainly a kind of wormhole. ", dave.SecondNameAndRank));
		}

		eventCard.EventCardText = sbEventText.ToString();

		if (deathFromPortal)
		{
			// Witnesses are crew in dave's relationships, other than the author, who are not dead;
			// the cast treats every key as an AlienAgentGameModel.
			var witnesses = dave.Relationships
				.Where(kvp => kvp.Key != eventCard.Author && ((AlienAgentGameModel)kvp.Key).IsDead == false);

			// Only the first witness writes, so at most one entry results; with no witness,
			// nothing is written.
			if (witnesses.Count() > 0)
			{
				((witnesses.First().Key) as AlienAgentGameModel).OpenCrewLog(eventCard.Date.AddMinutes(2))
					.LoadLogEvent(eventCard.Date.AddMinutes(10),
					string.Format("I just heard {0} walked into one of the portals and appeared somewhere else. Can't wait to hear what it was like. ", dave.FirstName));
			}
		}
		else
		{
			// On the sensor branch, dave writes the log instead and names the author.
			dave.OpenCrewLog(eventCard.Date.AddMinutes(2))
				.LoadLogEvent(eventCard.Date.AddMinutes(30), 
				              string.Format("Hard to believe {0} chose me, to send the sensor through the portal. These readings are astonishing. ",
				              			    eventCard.Author.SecondNameAndRank));
		}
		
		return eventCard;
	}
}

/// <summary>
/// The portal here is unstable: the first preferred room is damaged, and a probe sent through is
/// found in the second.
/// </summary>
public class WH1AB : EventCardTemplate 
{
	public WH1AB()
	{
		TimeToAdd = new TimeSpan(0, 1, 0, 0);
	}
	
	public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
	{
		var eventCard = new EventCard(mission, this, predecessorEvent);
		var sbEventText = new StringBuilder();
		
		// ToList materializes the ordering because it is read three times; ElementAt(1) below
		// needs at least two accessible partitions.
		var preferUnaffectedPartitions = mission.Location.Partitions
			.Where(p => p.InAccessible == false)
			.OrderByDescending(p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.SMALL)
			.ThenByDescending(p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.MEDIUM)
			.ToList();

		sbEventText.Append(string.Format("The portal isn't stable. {0} and {1}. Security {2}, similar to what we detected earlier. " +
                                         	                 "We have to try and understand what this thing is. ",
            new [] { "It opens and closes without any discernible pattern", "Its colours shift and swirl", "It periodically emits terrifyingly loud noises" }.Random(),
         	new [] { "it's starting to cause minor structural damage to the hull", "make the crew even more anxious" }.Random(),
         	new [] { "is detecting signals all over the ship" }.Random()));

		// Lowers the first room's StructuralIntegrity by 10 with a floor of 10, so 50 becomes 40
		// and 15 becomes 10; this applies whichever damage sentence was chosen above.
		preferUnaffectedPartitions.First().StructuralIntegrity = Math.Max(10, preferUnaffectedPartitions.First().StructuralIntegrity - 10);

		// dave is a random crew member other than the author.
		var dave = mission.Location.CrewAvailable.Where(c => c != eventCard.Author).Random();

		// The probe's exit room is the second-ranked partition, the same room named in dave's log,
		// so the text and the log agree.
		sbEventText.AppendLine(string.Format("{0} carefully slid a small probe into the portal and it disappeared. A few minutes later, sensors picked up the probe in {1}, right next " +
		                                 	 "to another small portal. It's clear we're dealing with some kind of wormhole. ", dave.SecondNameAndRank, preferUnaffectedPartitions.ElementAt(1).FullName));

		eventCard.EventCardText = sbEventText.ToString();

		dave.OpenCrewLog(eventCard.Date.AddMinutes(2))
			.LoadLogEvent(eventCard.Date.AddMinutes(20), 
			              	 string.Format("Incredible. I slid the probe into the portal and it popped out the other side - in {0}. ",
			              			    preferUnaffectedPartitions.ElementAt(1).FullName));
		
		return eventCard;
	}
}
