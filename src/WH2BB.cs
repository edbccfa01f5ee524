/*
 * Builds an event card, one hour twenty minutes of TimeToAdd, in which a security detail hunts the
 * creature and is overwhelmed. The team is two shuffled crew members plus the author's first
 * subordinate. The threat is instantiated from FinalEnemyTemplate to find its most damaging body
 * part and damage method. A coin toss decides whether the third team member is dragged off or
 * survives. The deaths are set on the team, and one crew member outside the team gets a log entry
 * about the outcome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class WH2BB : EventCardTemplate
{
    public WH2BB()
    {
        TimeToAdd = new TimeSpan(0, 1, 20, 0);
    }
    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent)
    {
        EventCard event_card = new EventCard(mission, this, predecessorEvent);

        PartitionGameModel partition = NumericUtilities.Random(mission.Location.Partitions.Where(p => !p.InAccessible)
            .OrderByDescending(p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.SMALL)
            .ThenByDescending(p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.MEDIUM));

        StringBuilder event_card_text = new StringBuilder();

        AlienAgentGameModel characterOfficer = event_card.Author.GetSubordinates(true).First();
        // The Where clause excludes the officer, so adding the officer afterwards gives three
        // distinct members when at least two other crew are available. The ElementAt(2) calls
        // below need those three.
        HashSet<AlienAgentGameModel> members_of_security_team = new HashSet<AlienAgentGameModel>(mission.Location.CrewAvailable.Where(c => c != event_card.Author && c != characterOfficer).Shuffle().ToList().Take(2));
        members_of_security_team.Add(characterOfficer);

        // The favourites are filtered against the team, and the last remaining one is taken. If
        // none remain, the opening sentence is omitted.
        AlienAgentGameModel favouriteSubordinate = event_card.Author.GetFavouriteSubordinates(true).Except(members_of_security_team.ToList()).LastOrDefault();

        if (favouriteSubordinate != null)
        {
            event_card_text.Append($"I sent {characterOfficer.SecondNameAndRank} to form a security detail and hunt it down. {favouriteSubordinate.SecondNameAndRank} wanted to study it, but the crew is already panicked enough as it is. ");
        }

        var threat_template = EntityManager.GetSingleEntityOfType<DomainGameEntity>().GetGameModel<DomainGameModel>().FinalEnemyTemplate;
        string threat_size = threat_template.bodySizeWeights.First().Key.name;

        EnemyAgentGameModel threat = new EnemyAgentGameModel(threat_template);
        // Parts are ranked by the sum of their bonus values. For example, bonuses {A:2, B:5} sum
        // to 7 and beat {C:6} at 6, so the first part is chosen.
        var mostDestructiveBodyPart = threat.bodyParts.Where(bp => bp.GetOffensiveDamageMethodBonuses() != null)
            .OrderByDescending(bp => bp.GetOffensiveDamageMethodBonuses().Values.Sum())
            .FirstOrDefault();
        // The method throws when no part reports offensive bonuses at all.
        if (mostDestructiveBodyPart == null) { throw new Exception("Could not find a damage dealing part on " + threat_template.name); }

        // The chosen part's methods are sorted by value, so in the example above B (5) would be
        // described.
        var threat_notable_damage = mostDestructiveBodyPart.GetOffensiveDamageMethodBonuses().OrderByDescending(kvp => kvp.Value);

        // If the chosen part's bonuses are empty, no fight text is written, nobody is marked dead
        // and no log entry is added.
        if (threat_notable_damage.Any())
        {
            string damage_method_description = EventCardHelpers.GetDamageMethodDescription(threat_notable_damage.First().Key);
            bool killed_captain = Coin.Toss();

            // Index 0 of each two-option array is used when killed_captain is true, and index 1
            // otherwise.
            event_card_text.AppendLine($"They tracked it back to the portal and cornered it. But the team was quickly overwhelmed. It {damage_method_description} {members_of_security_team.ElementAt(0).SecondNameAndRank} and {members_of_security_team.ElementAt(1).SecondNameAndRank} with {threat.HisHerIts() + " " + mostDestructiveBodyPart.name.ToLower()}. {new[] { $"It then dragged {members_of_security_team.ElementAt(2).SecondNameAndRank} back through the portal", $"{members_of_security_team.ElementAt(2).SecondNameAndRank} finally took it down" }[killed_captain ? 0 : 1]}.");

            members_of_security_team.ElementAt(0).IsDead = true;
            members_of_security_team.ElementAt(1).IsDead = true;
            if (killed_captain)
            {
                members_of_security_team.ElementAt(2).IsDead = true;
            }

            // The first remaining crew member outside the team, other than the author, writes the
            // log. If there is none, the log is skipped.
            AlienAgentGameModel author = mission.Location.CrewAvailable.Except(members_of_security_team)
                .Where(c => c != event_card.Author)
                .FirstOrDefault();
            if (author != null)
            {
                CrewLog author_log = author.OpenCrewLog(event_card.Date.AddMinutes(1));
                author_log.LoadLogEvent(event_card.Date.AddMinutes(20), $"Everyone's talking about the security team. {members_of_security_team.ElementAt(0).SecondName} and {members_of_security_team.ElementAt(1).SecondName} were killed. {new[] { "But " + members_of_security_team.ElementAt(2).SecondName + " was dragged through the portal", "Lucky that " + members_of_security_team.ElementAt(2).SecondName + " survived" }[killed_captain ? 0 : 1]}.");
            }
        }

        event_card.EventCardText = event_card_text.ToString();

        return event_card;
    }
}
