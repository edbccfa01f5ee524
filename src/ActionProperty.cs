/*
 * Holds a component's action bonuses, manipulation challenges and hack-state settings, all read
 * from a template. FromTemplate fills two bonus tables: one keyed by each Action and one keyed by
 * that Action's ACTIONS type. The getters read these tables, and SetActionBonus updates both of
 * them together. Manipulation values are summed or adjusted across every Action of a given type.
 */
using System.Collections.Generic;
using System.Linq;

public class ActionProperty : ComponentProperty
{
    //complex datatypes
    public ComponentTemplate template { get; set; }

    //variables
    private Dictionary<Action, int> actionBonuses = new Dictionary<Action, int>();
    /// <summary>
    /// Keyed by action type through the EnumComparer; when two template Actions share a type, the
    /// one processed later overwrites the earlier value.
    /// </summary>
    private Dictionary<ActionManager.ACTIONS, int> actionEnumBonuses = new Dictionary<ActionManager.ACTIONS, int>(EnumComparer<ActionManager.ACTIONS>.Comparer);

    public Dictionary<Action, int> manipulations = new Dictionary<Action, int>();

    public HackableStates currentHackState;
    public HackableStates defaultHackState;
    public HashSet<HackableStates> hackStateOptions = new HashSet<HackableStates>();

    public bool SystemFunctional = true;

    //methods
    public override bool FromTemplate(ComponentTemplate template)
    {
        if (template.actionMinMax.Count == 0 && template.manipulations.Count == 0)//terminate early if this property is not defined in the template
        {
            return false;
        }

        foreach (KeyValuePair<Action,int[]> actionBonus in template.actionMinMax)
        {
            actionBonuses[actionBonus.Key] = actionBonus.Value[0];
            actionEnumBonuses[actionBonus.Key.type] = actionBonus.Value[0];//use the minimum specified bonus
        }

        foreach (KeyValuePair<Action, int> manip in template.manipulations)
        {
            manipulations.Add(manip.Key, manip.Value);
        }

        defaultHackState = template.defaultHackableState;
        currentHackState = template.defaultHackableState;
        hackStateOptions = template.hackableOptions;

        return true;
    }

    /// <summary>
    /// Returns 0 for an action type the template gave no bonus.
    /// </summary>
    public int GetPropertyActionBonus(ActionManager.ACTIONS action)
    {
        if (!actionEnumBonuses.ContainsKey(action))
        {
            return 0;
        }
        return actionEnumBonuses[action];
    }

    public int GetPropertyManipulationChallenge(ActionManager.ACTIONS action)
    {
        // Adds every manipulation whose Action has this type, and Sum yields 0 when none match.
        // For example, values 2 and 3 on two Actions of one type give 5.
        return manipulations.Where(m => m.Key.type == action).Sum(m => m.Value);
    }

    public void SetActionBonus(ActionManager.ACTIONS action, int adjustment)
    {
        // This adds adjustment to the current bonus rather than replacing it, with a floor of 1: 3
        // with -5 gives 1. The indexer throws KeyNotFoundException for a type that has no bonus.
        int newBonus = UnityEngine.Mathf.Max(1, actionEnumBonuses[action] + adjustment);
        actionEnumBonuses[action] = newBonus;

        // Keys are copied to a list so values can be reassigned while looping, and every Action of
        // this type receives the same new bonus.
        foreach (Action actionKey in actionBonuses.Keys.ToList())
        {
            if (actionKey.type == action)
            {
                actionBonuses[actionKey] = newBonus;
            }
        }
    }

    public void AdjustManipulationChallenge(ActionManager.ACTIONS action, int adjustment)
    {
        // A type with no manipulations is a no-op here, whereas SetActionBonus throws for an
        // unknown type.
        foreach (Action actionKey in manipulations.Keys.ToList())
        {
            if (actionKey.type == action)
            {
                manipulations[actionKey] += adjustment;
                // Results below 1 become 0, so 2 with -3 gives 0, while SetActionBonus never drops
                // under 1.
                if (manipulations[actionKey] < 1)
                {
                    manipulations[actionKey] = 0;
                }
            }
        }
    }
}
