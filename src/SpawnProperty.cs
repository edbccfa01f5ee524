/*
 * Takes the spawn power from the template and rejects zero or negative power. Agent spawn weights
 * are not read from the template; they are built afterwards through AddAgentTemplate.
 */
using System.Collections.Generic;

public class SpawnProperty : ComponentProperty
    {
        public ComponentTemplate template { get; set; }
        public Dictionary<AgentTemplate, int> agentSpawnWeights = new Dictionary<AgentTemplate, int>();
        public int spawnPower { get; set; }

        public override bool FromTemplate(ComponentTemplate template)
        {
            if (template.spawnPower <= 0) return false;
            spawnPower = template.spawnPower;
            return true;
        }

        /// <summary>
        /// Weights accumulate per agent template: adding weight 3 and then 2 for the same template
        /// stores 5.
        /// </summary>
        public void AddAgentTemplate(AgentTemplate aTemplate, int weight)
        {
            if (!agentSpawnWeights.ContainsKey(aTemplate))
            {
                agentSpawnWeights.Add(aTemplate, 0);
            }
            agentSpawnWeights[aTemplate] += weight;
        }
    }
