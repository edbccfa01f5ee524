/*
 * Builds an offensive component property from a ComponentTemplate by copying the minimum of each
 * min/max pair for damage effect bonuses, damage method bonuses, rate of fire and scatter.
 */
using System.Collections.Generic;

public class OffensiveProperty : ComponentProperty
    {
        public ComponentTemplate template { get; set; }
        public Dictionary<DamageEffect, int> offensiveEffectBonuses = new Dictionary<DamageEffect, int>();
        public Dictionary<DamageMethod, int> offensiveMethodBonuses = new Dictionary<DamageMethod, int>();
        public Dictionary<DamageMethod, int> rateOfFire = new Dictionary<DamageMethod, int>();
        public Dictionary<DamageMethod, int> scatter = new Dictionary<DamageMethod, int>();

        public override bool FromTemplate(ComponentTemplate template)
        {
            // Only effect and method entries make the template qualify; a template with only rate
            // of fire or scatter entries returns false before anything is copied.
            if (template.offensiveDamageEffectMinMax.Count + template.offensiveDamageMethodMinMax.Count == 0) return false;
            foreach (var kp in template.offensiveDamageEffectMinMax)
            {
                // Value[0] is the minimum. The indexer overwrites, so keys left from an earlier
                // call on the same instance stay.
                offensiveEffectBonuses[kp.Key] = kp.Value[0];
            }
            foreach (var kp in template.offensiveDamageMethodMinMax)
            {
                offensiveMethodBonuses[kp.Key] = kp.Value[0];
            }

            foreach (var kp in template.rateOfFireMinMax)
            {
                rateOfFire[kp.Key] = kp.Value[0];
            }
            foreach (var kp in template.scatterMinMax)
            {
                scatter[kp.Key] = kp.Value[0];
            }
            return true;
        }
    }
