/*
 * Records active use, passive use and magazine size per consumable from a component template,
 * keeping the first number of each template pair.
 */
using System.Collections.Generic;

public class ConsumableUseProperty : ComponentProperty
{
    //complex datatypes
    public ComponentTemplate template { get; set; }

    //variables
    public Dictionary<ConsumableTemplate, int> activeUse = new Dictionary<ConsumableTemplate, int>();
    public Dictionary<ConsumableTemplate, int> passiveUse = new Dictionary<ConsumableTemplate, int>();
    public Dictionary<ConsumableTemplate, int> magSize = new Dictionary<ConsumableTemplate, int>();

    //methods
    public override bool FromTemplate(ComponentTemplate template)
    {
        // The property is skipped only when all three template tables are empty; a single
        // non-empty table is enough to create it.
        if(template.activeConsumableUseMinMax.Count + template.passiveConsumableUseMinMax.Count + template.consumableGroupSizeMinMax.Count == 0)//terminate early if this property is not defined in the template
        {
            return false;
        }

        // Tables the template leaves undefined simply stay empty here.
        foreach (KeyValuePair<ConsumableTemplate, int[]> consumableTemplate in template.activeConsumableUseMinMax)
        {
            activeUse[consumableTemplate.Key] = consumableTemplate.Value[0];
        }

        foreach (KeyValuePair<ConsumableTemplate, int[]> consumableTemplate in template.passiveConsumableUseMinMax)
        {
            passiveUse[consumableTemplate.Key] = consumableTemplate.Value[0];
        }

        foreach (KeyValuePair<ConsumableTemplate, int[]> consumableTemplate in template.consumableGroupSizeMinMax)
        {
            magSize[consumableTemplate.Key] = consumableTemplate.Value[0];
        }

        return true;
    }
}
