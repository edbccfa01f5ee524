/*
 * Defines an action record and a registry that maps each action kind to its record. Nothing here
 * fills the registry, so it starts empty.
 */
using UnityEngine;
using System.Collections.Generic;


public class Action
{
    public int id;
    public ActionManager.ACTIONS type;
    public string name;
    public string desc;
    /// <summary>
    /// Each attribute starts at a bonus of 0, so a read of any of the four attributes finds a key.
    /// </summary>
    public Dictionary<AgentTemplate.Attributes, int> VAWGbonus = new Dictionary<AgentTemplate.Attributes, int>() 
                                                                {
                                                                    {AgentTemplate.Attributes.VIGOR, 0},
                                                                    {AgentTemplate.Attributes.ACUITY, 0},
                                                                    {AgentTemplate.Attributes.WITS, 0},
                                                                    {AgentTemplate.Attributes.GRIT, 0},
                                                                };
}

public class ActionManager  {
    public enum ACTIONS {MOVE, ATTACK, HACK, PING, PROTECT, INVESTIGATE, RESEARCH, DETECT, COUNTERATTACK, DODGE, HIDE,DOWNLOAD}
    public Dictionary<ACTIONS, Action> registeredActions = new Dictionary<ACTIONS, Action>(EnumComparer<ACTIONS>.Comparer);

    public Action GetAction(ACTIONS action)
    {
        // Uses the dictionary indexer, so asking for a kind that was never registered throws
        // KeyNotFoundException rather than returning null.
        return registeredActions[action];
    }
}
