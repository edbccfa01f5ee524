/*
 * Takes a snapshot of per-mirror-type knowledge totals from an assigned KnowledgeManager and
 * exposes it alongside run counters. AssignKnowledgeManager must come first, because
 * BuildScoreCache reads the manager's seven mirror dictionaries and throws a
 * NullReferenceException without one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class StatTracker
{
    private Dictionary<Type, int> _mirrorCache = new Dictionary<Type, int>();
    private int _incidentalKnowledge = 0;
    private int _deadnautKills = 0;
    private int _incidentalHeals = 0;
    private int _timesAmbushed = 0;
    private int _timesFoundByRoaming = 0;
    private int _roomsActivated = 0;

    private KnowledgeManager _knowledgeManager;

    /// <summary>
    /// Returns the live cache dictionary rather than a copy, so callers see later rebuilds and can
    /// modify its contents.
    /// </summary>
    public Dictionary<Type, int> AccumulatedKnowledge
    {
        get
        {
            return _mirrorCache;
        }
    }

    public int IncidentalKnowledge
    {
        get
        {
            return _incidentalKnowledge;
        }
    }

    public int DeadnautKills
    {
        get
        {
            return _deadnautKills;
        }
    }

    public int IncidentalHeals
    {
        get
        {
            return _incidentalHeals;
        }
    }

    /// <summary>
    /// AmbushesSleeping reports _timesFoundByRoaming, and AmbushesTriggered reports _timesAmbushed.
    /// </summary>
    public int AmbushesSleeping
    {
        get
        {
            return _timesFoundByRoaming;
        }
    }

    public int AmbushesTriggered
    {
        get
        {
            return _timesAmbushed;
        }
    }

    public int RoomsTriggered
    {
        get
        {
            return _roomsActivated;
        }
    }

    public void AssignKnowledgeManager(KnowledgeManager knowledgeManger)
    {
        _knowledgeManager = knowledgeManger;
        BuildScoreCache();
    }

    /// <summary>
    /// The totals match the manager's mirrors at the moment of the call; later reveals are not
    /// reflected until this runs again.
    /// </summary>
    public void BuildScoreCache()
    {
        _mirrorCache.Clear();
        _mirrorCache.Add(typeof(AlienSpeciesMirror), GetTotalKnowledge(_knowledgeManager.AlienSpeciesKnowledge.Values));
        _mirrorCache.Add(typeof(EnemySpeciesMirror), GetTotalKnowledge(_knowledgeManager.EnemySpeciesKnowledge.Values));
        _mirrorCache.Add(typeof(EnemyAgentMirror), GetTotalKnowledge(_knowledgeManager.EnemyAgentIndividuals.Values));
        _mirrorCache.Add(typeof(AlienAgentMirror), GetTotalKnowledge(_knowledgeManager.HostAgentIndividuals.Values));
        _mirrorCache.Add(typeof(LocationMirror), GetTotalKnowledge(_knowledgeManager.Locations.Values));
        _mirrorCache.Add(typeof(PartitionMirror), GetTotalKnowledge(_knowledgeManager.Partitions.Values));
        _mirrorCache.Add(typeof(MissionMirror), GetTotalKnowledge(_knowledgeManager.Missions.Values));
    }

    private int GetTotalKnowledge<T>(IEnumerable<T> mirrors) where T: Mirror
    {
        return mirrors.Sum(m => m.GetKnowledgeScore());
    }
}
