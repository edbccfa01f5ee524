/*
 * Builds a stealth bonus per detection type from the minimum of each template entry, keyed by the
 * entry key's label. Every detection type absent from the template then gets 0, so the profile
 * covers all enum values. GetStealthProfile returns the live dictionary, so caller changes alter
 * this property.
 */
using System;
using System.Collections.Generic;

public class StealthProperty : ComponentProperty
    {
        public ComponentTemplate template { get; set; }
        Dictionary<ArtifactTemplateManager.DetectionTypes, int> stealthBonuses = new Dictionary<ArtifactTemplateManager.DetectionTypes, int>();

        public override bool FromTemplate(ComponentTemplate template)
        {
            if (template.stealthTypeMinMax.Count == 0) return false;
            foreach (var kp in template.stealthTypeMinMax)
            {
                // If two template keys share a label, the later entry overwrites the earlier one.
                stealthBonuses[kp.Key.label] = kp.Value[0];
            }
            // Defaults are added after copying, so a zero never replaces a value taken from the
            // template.
            foreach (ArtifactTemplateManager.DetectionTypes e in Enum.GetValues(typeof(ArtifactTemplateManager.DetectionTypes)))
            {
                if (!stealthBonuses.ContainsKey(e)) stealthBonuses.Add(e, 0);
            }
            return true;
        }

        public Dictionary<ArtifactTemplateManager.DetectionTypes, int> GetStealthProfile()
        {
            return stealthBonuses;
        }


    }
