/*
 * Builds the card where the alien kills a crew member other than the author in the seventh
 * accessible partition. An enemy model built from the domain's final template supplies the body
 * part with the largest total offensive bonus. That part's strongest damage method, its name and
 * the creature's motility fill the text. When the part has bonuses, the officer is marked dead and
 * a living crew member writes about the death. That writer is the one the officer rates highest,
 * excluding the author. When the part has no bonuses, the card text stays empty and no one dies.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class WH2AB : EventCardTemplate {

    public WH2AB() {
		TimeToAdd = new TimeSpan(0, 1, 0, 0);
	}

    public override EventCard GenerateEvent(Mission mission, EventCard predecessorEvent) {
        EventCard eventCard = new EventCard(mission, this, predecessorEvent);

        StringBuilder sb = new StringBuilder();

        List<PartitionGameModel> volumesWithBigSpace = new List<PartitionGameModel>(mission.Location.Partitions.Where(p => !p.InAccessible).OrderByDescending(p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.SMALL)
            .ThenByDescending(p => p.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.MEDIUM)
        );
        AlienAgentGameModel securityOfficer = mission.Location.CrewAvailable.Where(c => c != eventCard.Author).Random();

        //Adjust domain
        DomainGameEntity domainGameEntity = EntityManager.GetSingleEntityOfType<DomainGameEntity>();
        DomainGameModel domainGameModel = domainGameEntity.GetGameModel<DomainGameModel>();
        AgentTemplate domainCombatant = domainGameModel.FinalEnemyTemplate;

        string bodySize = domainCombatant.bodySizeWeights.First().Key.name;
        // A game model is built here because body parts, pronouns and motility are read from it
        // rather than from the template.
        EnemyAgentGameModel domainCombatantGameModel = new EnemyAgentGameModel(domainCombatant);
        string bodyComposition = domainCombatant.bodyCompositionWeights.First().Key.name;

        // Parts whose bonus table is null are skipped, and the largest sum wins; a part with
        // bonuses 3 and 4 (sum 7) beats one with a single 6.
        ArtifactGameModel signing = domainCombatantGameModel.bodyParts
            .Where(bp => bp.GetOffensiveDamageMethodBonuses() != null)
            .OrderByDescending(bp => bp.GetOffensiveDamageMethodBonuses().Values.Sum())
            .FirstOrDefault();

        if (signing == null) {
            throw new Exception("Could not find a damage dealing part on " + domainCombatant.name);
        }

        // Sorting the chosen part's bonuses descending makes First the method with the highest
        // single value.
        IOrderedEnumerable<KeyValuePair<ArtifactTemplateManager.DamageMethods, int>> bonuses = signing.GetOffensiveDamageMethodBonuses().OrderByDescending(kvp => kvp.Value);

        if (bonuses.Any()) {
            string methodOfKilling = bonuses.First().Key.GetDamageMethodDescription();

            sb.Append(String.Format("The thing cornered {0} in {1}. " + 
                "The security detail arrived too late. " +
                "The creature {2} {3} with {4}. " +
                "We killed it before it could {5} away. ",
                securityOfficer.SecondNameAndRank,
                volumesWithBigSpace.ElementAt(6).FullName,
                methodOfKilling,
                securityOfficer.HimHerIt(),
                domainCombatantGameModel.HisHerIts()+ " " + signing.name,
                domainCombatantGameModel.motility.type == (CharacteristicsManager.AgentMotilities.GROUND) ? "run" : "fly"
                )
            );

            securityOfficer.IsDead = true;

            //Adjust agent relationship
            AlienAgentGameModel securityOfficerFriend = securityOfficer.Relationships
                .Where(c => c.Key != eventCard.Author && !((AlienAgentGameModel)c.Key).IsDead)
                .OrderByDescending(c => c.Value)
                .Select(c => (AlienAgentGameModel)c.Key)
                .FirstOrDefault();

            if (securityOfficerFriend != null) {
                string msg =  securityOfficer.Relationships[securityOfficerFriend] < 3 ?
                    "I didn't like {0}, but that's no way to go. " :
                    "I was close to {0}. This is a sad, strange day. ";

                securityOfficerFriend.OpenCrewLog(eventCard.Date.AddMinutes(2))
                    .LoadLogEvent(eventCard.Date.AddMinutes(10), 
                        String.Format(msg, securityOfficer.SecondNameAndRank)
                    );
            }
        }

        eventCard.EventCardText = sb.ToString();

        return eventCard;
    }

}
