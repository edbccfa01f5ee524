/*
 * A roaming watcher entity whose speed and signal dampening follow the current location's watcher
 * power, its dampening strength and the power of the partition the watcher stands in. OnStart
 * installs a patrol and a burst-dampen activity and starts two entity-lifetime coroutines. One
 * refreshes the power figures every 0.25 seconds and the other lowers aggressiveness every 0.5
 * seconds. Each game tick advances the activities, and AddWatchersToLocation spawns watchers on
 * distinct random network nodes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class WatcherGameEntity : GameEntity
{
    private const float watcherSpeedModifier = 0.1f;

    public float WatcherPower
    {
        // Mathf.Lerp clamps its factor, so a watcherPower of 0 to 100 maps to 0.25 to 0.75. For
        // example, 50 gives 0.5.
        get { return 0.25f + Mathf.Lerp(0f, 0.5f, watcherPower / 100f); }
    }

    public float SignalDampeningStrength
    {
        // This ranges from 2 to 4 in the same way: a strength of 25 gives 2.5.
        get { return 2f + Mathf.Lerp(0f, 2f, watcherDampeningStrength / 100f); }
    }

    private float aggressiveness;

    public float Aggressiveness
    {
        get { return aggressiveness; }
    }

    private const float watcherPowerModifier = 500f;
    private const float watcherDampenStrengthScaling = 500f;


    private float watcherPower = 1f;
    private float watcherDampeningStrength = 1f;

    public float Speed
    {
        // A WatcherPower of 0.5 with full aggressiveness gives 0.5 + 0.175 + 0.1 = 0.775.
        get { return 0.5f + Mathf.Lerp(0f, 0.35f, Mathf.Clamp01(WatcherPower)) + Mathf.Lerp(0f, watcherSpeedModifier, Aggressiveness); }
    }

    private float aggressivenessDecay = 0.15f;

    public void AggravateWatcher(float intensity)
    {
        // Aggressiveness always stays between 0 and 1.
        aggressiveness = Mathf.Clamp01(aggressiveness + intensity);
    }

    private IEnumerator DecayWatcherAnger()
    {
        var wfs = new WaitForSeconds(0.5f);

        while (true)
        {
            if (aggressiveness > 0f)
                aggressiveness = Mathf.Max(0f, aggressiveness - aggressivenessDecay * TimeManager.DeltaTime);
            yield return wfs;
        }
    }

    private NodeGameEntity.Node<Point> currentNode;
    public NodeGameEntity.Node<Point> CurrentNode
    {
        get { return currentNode; }
    }

    public void SetCurrentNode(NodeGameEntity.Node<Point> node)
    {
        currentNode = node;
    }

    private ActivityList<WatcherGameEntity> activities;
    public ActivityList<WatcherGameEntity> Activities { get { return activities; } }

    public void SetVisibleState(bool state)
    {
        renderer.enabled = state;
    }

    protected override void OnStart()
    {
        // The list is built once and cleared on each start, so a restarted entity keeps a single
        // patrol activity and a single dampen activity.
        if (activities == null)
        {
            activities = new ActivityList<WatcherGameEntity>(this, TimeManager.Instance, 2);
        }

        activities.Clear();
        activities.Add(new WatcherPatrolActivity(), 1, ActivityList<WatcherGameEntity>.AddActivityRules.UniqueAndOverwrite);
        activities.Add(new WatcherBurstDampenSignalActivity(), 1, ActivityList<WatcherGameEntity>.AddActivityRules.UniqueAndOverwrite);

        StartEntityLifetimeCoroutine(DecayWatcherAnger());
        StartEntityLifetimeCoroutine(UpdateWatcherPowerAndDampening());
    }

    private IEnumerator UpdateWatcherPowerAndDampening()
    {
        var wfs = new WaitForSeconds(0.25f);

        while (true)
        {
            watcherPower = LocationGameEntity.CurrentLocation.GetTotalWatcherPower();
            watcherDampeningStrength = LocationGameEntity.CurrentLocation.GetSignalDampeningStrength();

            var part = LocationGameEntity.CurrentLocation.GetPartitionForWorldPosition(transform.position);
            var p = 0.5f;
            if (part != null)
            {
                p = LocationGameEntity.CurrentLocation.GetPowerInPartitionAsPercentage(part);
            }
            // Partition power p scales both figures from half to full. A total power of 80 gives
            // 40 at p 0, 60 at p 0.5 and 80 at p 1. Outside any partition, p is 0.5.
            watcherPower = Mathf.Lerp(watcherPower * 0.5f, watcherPower, p);
            watcherDampeningStrength = Mathf.Lerp(watcherDampeningStrength * 0.5f, watcherDampeningStrength, p);
            yield return wfs;
        }
    }

    protected override void OnGameTick()
    {
        if (activities != null)
            activities.UpdateActivities();
    }

    public static void AddWatchersToLocation(LocationGameEntity location, int count)
    {
        var height = 0.55f;

        var locationNodes = NodeGameEntity.GetNodesNew<NetworkNodeGameEntity>().ToHashSet();

        var worldHolder = LocationGameEntity.CurrentLocation.EntityAnchor;

        for (int i = 0; i < count; i++)
        {
            // Each taken node is removed, so no two watchers start on the same node.
            var rndNode = locationNodes.Random();
            locationNodes.Remove(rndNode);
            var pos = rndNode.Position;
            pos.y = height;

            var watcher = EntityManager.GetNewGameEntityForWorld<WatcherGameEntity>(worldHolder.transform, pos);

            watcher.SetCurrentNode(rndNode);
        }
    }
}
