/*
 * Runs rate-limited intuition checks that can reveal rooms, sentinels, clues or hidden enemies
 * around a player agent. TrySense lets at most one check through per intuitionDelay milliseconds,
 * gets a sense from ChooseNextSense, and passes it to DoSense. DoSense finds the agent's room and
 * the rooms up to two connections away, then acts on the chosen sense. All state is static and
 * tied to the current location: LocEntity calls Initialise again whenever the location changes,
 * which resets the timer and the per-sense counts. ChooseNextSense returns ENEMY_NEAR in every
 * case, so the other senses run only when DoSense is called directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class SenseManager
{
    public enum Senses { WATCHER_NEAR, SENTINEL_DISCOVER, ENEMY_NEAR, CLUES_NEAR, ROOM_DISCOVER }

    /// <summary>
    /// Holds one counter per Senses value, and Initialise sets each of them to zero.
    /// </summary>
    static Dictionary<Senses, int> _senseHistory = new Dictionary<Senses, int>();

    static LocationGameEntity _locEntity;

    static float lastIntuitionInMilliseconds;
    /// <summary>
    /// This is the minimum gap between checks in milliseconds. After a check at 5000, the next one
    /// passes at 25000 or later.
    /// </summary>
    static float intuitionDelay = 20000;

    static LocationGameEntity LocEntity
    {
        get
        {
            // Initialises when no location is cached or when the current location has changed, so
            // the timer and history never carry over between locations.
            if (_locEntity == null || LocationGameEntity.CurrentLocation != _locEntity)
                Initialise();

            return _locEntity;
        }
    }

    static LocationGameModel locModel => LocEntity.GetGameModel<LocationGameModel>();

    public static void Initialise()
    {
        _locEntity = LocationGameEntity.CurrentLocation;
        // Setting the timer to now makes the first TrySense in a new location wait the full delay.
        lastIntuitionInMilliseconds = TimeManager.TimeInMilliseconds;
        // The dictionary is cleared first because Dictionary.Add throws on a duplicate key.
        _senseHistory.Clear();
        foreach (var sense in (Senses[])Enum.GetValues(typeof(Senses)))
            _senseHistory.Add(sense, 0);
    }

    static Senses ChooseNextSense()
    {
        if (!_senseHistory.Any() || _locEntity == null)
            Initialise();


        return Senses.ENEMY_NEAR;
    }

    public static bool TrySense(DeadnautAgentGameEntity dn)
    {
        // Example: with the last check at 10000 and now 25000, the gap of 15000 is below 20000, so
        // this returns false and changes nothing.
        if (TimeManager.TimeInMilliseconds - lastIntuitionInMilliseconds < intuitionDelay)
            return false;

        var sense = ChooseNextSense();
        var success = DoSense(dn, sense);
        // The timestamp is updated even when the sense fails, so a failed check still uses up the
        // cooldown.
        lastIntuitionInMilliseconds = TimeManager.TimeInMilliseconds;

        return success;
    }

    public static bool DoSense(DeadnautAgentGameEntity dn, Senses sense)
    {
        if (dn == null) 
            return false;

        var dnModel = dn.GetGameModel<DeadnautAgentGameModel>();
        // Finds the room whose agent list contains this agent. First throws if the agent is in no
        // room of DNRoomLookup.
        var room = locModel.DNRoomLookup.First(kvp => kvp.Value.Contains(dnModel)).Key;
        HashSet<PartitionGameModel> connectedRooms = GetConnectingRooms(room);
        // The intuition bonus is treated as a percent, so 40 gives 0.4. The clamp keeps it between
        // 0.01 and 0.95, so 0 still gives a 1% chance and 120 gives 95%. Only ENEMY_NEAR uses this
        // value, and First throws if the agent has no INTUITION bonus.
        var intuition = dn.GetGameModel<AgentGameModel>().SkillBonuses.First(b => b.Key.label == Skills.INTUITION);
        var int_mult = (float)intuition.Value / 100;
        int_mult = Mathf.Clamp(int_mult, 0.01f, 0.95f);

        switch (sense)
        {
            case Senses.ROOM_DISCOVER:
                {
                    // This sense ignores distance and picks a random unexplored, accessible,
                    // non-corridor partition anywhere in the location.
                    var foundRoom = LocEntity.Partitions.Values
                        .Where(p => p.IsAccessible && !p.IsCorridor)
                        .Shuffle()
                        .FirstOrDefault(p => p.ExplorationState == PartitionGameEntity.ExplorationStates.Unexplored);

                    if (foundRoom != null)
                    {
                        foundRoom.SetExplorationState(PartitionGameEntity.ExplorationStates.Explored, exploringAgent: dn);
                        dn.Say(ChatType.INTUITION_ROOM_DISCOVER);
                        return true;
                    }
                    return false;
                }
            case Senses.WATCHER_NEAR:
                {
                    // This sense speaks its line but always returns false.
                    dn.Say(ChatType.INTUITION_WATCHERS_DISCOVERED);
                    return false;
                }
            case Senses.CLUES_NEAR:
                {
                    var discovered = false;
                    // The result is true if any artifact in the nearby rooms has clues, but
                    // nothing is revealed.
                    foreach (var rm in connectedRooms)
                    {
                        foreach (var artifact in locModel.GetArtifactsInPartition(rm))
                        {
                            if (artifact.GetClues().Any())
                                discovered = true;
                        }
                    }

                    if (discovered)
                        dn.Say(ChatType.INTUITION_CLUES_DISCOVERED);

                    return discovered;
                }
            case Senses.SENTINEL_DISCOVER:
                {
                    // The query is lazy, so each Any and foreach below evaluates it again.
                    var locks = EntityManager.GetEntitiesOfType<SentinelGameEntity>().Where(s => !s.SeenOnceByPlayer);

                    var discovered = false;
                    if (locks.Any())
                    {
                        foreach (var lk in locks)
                        {
                            foreach (var rm in connectedRooms)
                            {
                                if (locModel.GetArtifactsInPartition(rm).Contains(lk.GetGameModel<ArtifactGameModel>()))
                                {
                                    // Sentinels standing in a nearby room are revealed to the
                                    // agent.
                                    lk.SeeGameEntity(dn, 60, GameEntity.SeenStates.Full);
                                    discovered = true;
                                }
                            }
                        }

                        // One or two unseen sentinels are also revealed by coin toss wherever they
                        // are. So whenever any unseen sentinel exists, discovered ends up true.
                        foreach (var lk in locks.Take(Coin.Toss() ? 1 : 2))
                        {
                            lk.SeeGameEntity(dn, -1, GameEntity.SeenStates.Full);
                            discovered = true;
                        }
                    }

                    if (discovered)
                        dn.Say(ChatType.INTUITION_SENTINELS_DISCOVERED);


                    return discovered;
                }
            case Senses.ENEMY_NEAR:
                {
                    var enemies = EntityManager.GetEntitiesOfType<EnemyAgentGameEntity>().Where(s => s.SeenState == GameEntity.SeenStates.None);

                    var discovered = false;
                    if (enemies.Any())
                    {
                        foreach (var enemy in enemies)
                        {
                            foreach (var rm in connectedRooms)
                            {
                                // Each unseen enemy in a nearby room gets its own roll against
                                // int_mult. With intuition 40, each such enemy has a 40% chance.
                                if (enemy.OccupiedPartition != null
                                    && enemy.OccupiedPartition.GetGameModel<PartitionGameModel>() == rm
                                    && UnityEngine.Random.Range(0, 1f) < int_mult)
                                {
                                    var disc = dn.SeeGameEntity(enemy, 30, GameEntity.SeenStates.Full);
                                    // discovered latches to true once any SeeGameEntity call
                                    // returns true.
                                    if (!discovered) discovered = disc;
                                }
                            }
                        }
                    }

                    if (discovered)
                        dn.Say(ChatType.INTUITION_ENEMIES_DISCOVERED);


                    return discovered;
                }
            default:
                {
                    return false;
                }

        }
    }

    /// <summary>
    /// Collects the direct neighbours of a room and their neighbours, excluding the room itself,
    /// and the HashSet drops duplicates. In a chain A-B-C, calling this for A gives {B, C}.
    /// </summary>
    public static HashSet<PartitionGameModel> GetConnectingRooms(PartitionGameModel room)
    {
        HashSet<PartitionGameModel> results = new HashSet<PartitionGameModel>();
        foreach (var conn in room.connections)
        {
            results.Add(conn);
            foreach (var cc in conn.connections)
            {
                if (room != cc)
                    results.Add(cc);
            }
        }

        return results;
    }
}
