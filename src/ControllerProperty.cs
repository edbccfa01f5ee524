/*
 * Gives a component a controller power and a set of enemies attached to it.
 */
using System.Collections.Generic;

public class ControllerProperty : ComponentProperty
{
    //complex datatypes
    public ComponentTemplate template { get; set; }

    public int controllerPower { get; set; }
    private HashSet<EnemyAgentGameModel> controlledEnemies = new HashSet<EnemyAgentGameModel>();

    public override bool FromTemplate(ComponentTemplate template)
    {
        // A power of zero or less means the template defines no controller.
        if (template.controllerPower<=0)//terminate early if this property is not defined in the template
        {
            return false;
        }

        controllerPower = template.controllerPower;

        return true;
    }

    public void AttachEnemy(EnemyAgentGameModel enemy)
    {
        // Attaching the same enemy twice keeps a single entry, because the HashSet ignores
        // duplicates.
        controlledEnemies.Add(enemy);
    }

    public HashSet<EnemyAgentGameModel> GetAttachedEnemies()
    {
        // Returns the live set, so changes made by the caller alter this property's attachments.
        return controlledEnemies;
    }
}
