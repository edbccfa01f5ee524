/*
 * Stores the template, even one that is then rejected, and copies each stimulant boost per
 * attribute. A template without stimulants returns false.
 */
using System.Collections.Generic;
using System.Linq;

public class StimulantProperty : ComponentProperty
    {
        public ComponentTemplate template { get; set; }
        public Dictionary<AgentTemplate.Attributes, int> vawgBoosts = new Dictionary<AgentTemplate.Attributes, int>();

        public override bool FromTemplate(ComponentTemplate template)
        {
            this.template = template;
            if (!template.stimulants.Any()) return false;
            foreach (var kp in template.stimulants)
            {
                // Add throws ArgumentException on a key already present, for example when
                // FromTemplate runs twice on one instance.
                vawgBoosts.Add(kp.Key, kp.Value);
            }
            return true;
        }
    }
