using System.Collections.Generic;

public class DefensiveProperty : ComponentProperty
{
    //complex datatypes
    public ComponentTemplate template { get; set; }

    public Dictionary<DamageEffect, int> defensiveEffectBonuses = new Dictionary<DamageEffect, int>();
    public Dictionary<DamageMethod, int> defensiveMethodBonuses = new Dictionary<DamageMethod, int>();

    public override bool FromTemplate(ComponentTemplate template)
    {
        // Applies when either effect or method bonuses are listed.
        if(template.defensiveDamageEffectMinMax.Count + template.defensiveDamageMethodMinMax.Count == 0)//terminate early if this property is not defined in the template
        {
            return false;
        }

        foreach (KeyValuePair<DamageEffect, int[]> defenseBonus in template.defensiveDamageEffectMinMax)
        {
            // Index 0 of each min-max pair is the minimum.
            defensiveEffectBonuses[defenseBonus.Key] = defenseBonus.Value[0];//use the minimum specified bonus
        }

        foreach (KeyValuePair<DamageMethod, int[]> defenseBonus in template.defensiveDamageMethodMinMax)
        {
            defensiveMethodBonuses[defenseBonus.Key] = defenseBonus.Value[0];//use the minimum specified bonus
        }

        return true;
    }
}
