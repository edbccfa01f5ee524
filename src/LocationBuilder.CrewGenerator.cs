/*
 * Builds a location's crew of alien agents from the domain's final host template. It makes one
 * agent per slot in the location's rank counts, gives each a weighted random branch allowed for
 * its rank, and assigns each to the location. It can then link the new agents through cohort,
 * leader and reporting-line relationships, and register each one with the current domain's
 * knowledge manager.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public static partial class LocationBuilder
{
    public static class CrewGenerator
    {
        public static HashSet<AlienAgentGameModel> GenerateCrew(LocationGameModel locModel, bool setRelationships = true, bool registerKnowledge = true)
        {
            var template = EntityManager.GetSingleEntityOfType<DomainGameEntity>().GetGameModel<DomainGameModel>().FinalHostTemplate;
            // Rank keys paired with how many agents to create for each rank; the loop below reads
            // Value as that count.
            var rankCount = locModel.GetCrewRankCount(40);
            var branchCount = locModel.GetCrewBranchDistribution();
            var generatedCrew = new HashSet<AlienAgentGameModel>();
            var tempAgentCache = new HashSet<AgentGameModel>();

            // Instantiate hosts based on ranks/branches
            foreach (var kvp in rankCount)
            {

                for (int x = 0; x < kvp.Value; x++)
                {
                    AlienAgentGameModel agent = new AlienAgentGameModel();
                    // FromTemplate receives the set of agents made so far, so each new agent is
                    // added to that set right after it is created.
                    agent.FromTemplate(template, tempAgentCache);
                    agent.Rank = kvp.Key;
                    // Weighted pick restricted to the branches listed in this rank's
                    // appropriateBranches, using the distribution's values as weights.
                    agent.Branch = branchCount.Where(bKvp => kvp.Key.appropriateBranches.Contains(bKvp.Key)).RandomElementByWeight(bKvp => bKvp.Value).Key;
                    generatedCrew.Add(agent);
                    tempAgentCache.Add(agent);
                    agent.AssignedTo = locModel;
                }
            }

            // Assign relationships
            if (setRelationships)
            {
                SetRelationships(generatedCrew);
            }

            // Register to DK
            if (registerKnowledge)
            {
                foreach (var agent in generatedCrew)
                {
                    DomainGameEntity.CurrentDomain.KnowledgeManager.Register(agent);
                }
            }

            return generatedCrew;
        }

        /// <summary>
        /// Sets random relationship values from 1 to 5 (the int upper bound of Random.Range is
        /// exclusive) in three layers. First, every ordered pair inside each cohort, including an
        /// agent with itself. Second, every pair among the cohort leaders. Third, from each agent
        /// to every agent holding the rank its own rank reportsTo.
        /// </summary>
        private static void SetRelationships(IEnumerable<AlienAgentGameModel> crew)
        {
            // We've got up to 40 crew, so split them into groups of about 5

            var cohortSize = Mathf.CeilToInt(crew.Count() / 5f);
            // cohortSize is ceil(count / 5): 40 crew gives 8, and 12 crew gives 3.
            var cohorts = crew.ToList().Partition(cohortSize);

            foreach (var cohort in cohorts)
            {
                foreach (var c in cohort)
                {
                    foreach (var c2 in cohort)
                    {
                        c.SetRelationship(c2, Random.Range(1, 6), true);
                    }
                }
            }

            // Go around each group and select a leader. 

            var leaders = cohorts.Select(cohort => cohort.OrderByDescending(a => a.Relationships.Select(kvp => kvp.Value).DefaultIfEmpty().Average()).First());

            // A leader is the cohort member with the highest mean relationship value.
            // DefaultIfEmpty makes an agent with no relationships average 0.
            foreach (var c in leaders)
            {
                foreach (var c2 in leaders)
                {
                    c.SetRelationship(c2, Random.Range(1, 6), true);
                }
            }

            foreach (var aigent in crew)
            {
                // A rank whose reportsTo rank has no holder in this crew adds no links.
                foreach (var c2 in crew.Where(c2 => aigent.Rank.reportsTo == c2.Rank))
                {
                    aigent.SetRelationship(c2, Random.Range(1, 6), true);
                }
            }
        }
    }
}
