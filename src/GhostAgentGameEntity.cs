/*
 * Spawns ghost entities into a loaded location and has each one trail nearby living deadnauts.
 * AddGhostsToLocation runs only when the location's single enemy entity has the GHOST base
 * variant. It places one ghost per dead deanaut returned by the domain's knowledge manager, each
 * in a different random qualifying partition. Each ghost receives a blank AgentGameModel, while
 * the dead character's name and model are kept in separate fields. When the player first sees a
 * ghost, a visible living deadnaut reacts to it, and a coroutine starts that keeps a
 * FollowActivity aimed at the nearest visible deadnaut.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GhostAgentGameEntity : AgentGameEntity
{
    private string deadCharacterName;
    /// <summary>
    /// Passed to the FIRST_SEEN_GHOST reaction; can be null because AddGhostsToLocation assigns it
    /// with an as-cast.
    /// </summary>
    private DeadnautAgentGameModel deadnautModel;
    /// <summary>
    /// Shared by the follow coroutine and the game tick; created lazily by whichever touches it
    /// first.
    /// </summary>
    private ActivityList<AgentGameEntity> activities;

    public void SetDeadCharacterModel(DeadnautAgentGameModel model)
    {
      this.deadnautModel = model;
    }

    public void SetDeadCharacterName(string name)
    {
      this.deadCharacterName = name;
    }

    public string DeadCharacterName
    {
      get
      {
        return this.deadCharacterName;
      }
    }

    public override void OnFirstSightingByPlayer()
    {
      // Only the first visible deadnaut reacts; if none is visible, the reaction is skipped but
      // the follow coroutine still starts.
      DeadnautAgentGameEntity deadnautAgentGameEntity = this.GetGameEntitiesVisibleTo().OfType<DeadnautAgentGameEntity>().FirstOrDefault<DeadnautAgentGameEntity>();
      if (!MonoBehaviourBase.IsNullOrDestroyed(deadnautAgentGameEntity) && !deadnautAgentGameEntity.IsDead)
      {
        deadnautAgentGameEntity.TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.FIRST_SEEN_GHOST, this.deadnautModel);
        // The achievement is awarded only on Steam builds and not on Easy difficulty.
        if (Game.Build == Game.Builds.Steam && CampaignConfigurationUI.SelectedDifficulty != DomainGameEntity.DifficultyModes.Easy)
          Steam.DoAchievementAction("DN_FIND_GHOST", Steam.AchievementActions.Complete, null);
      }
      // The coroutine loops forever, so each call of this method adds another running loop.
      this.StartSelfEnablingCoroutine(this.DoFollowDeadnaut());
    }

    public ActivityList<AgentGameEntity> Activities
    {
      get
      {
        if (this.activities == null)
          this.activities = new ActivityList<AgentGameEntity>(this, Singleton<TimeManager>.Instance, 2);
        return this.activities;
      }
    }

    protected override void OnAgentStart()
    {
      // On restart, the existing list is kept but emptied, which drops any FollowActivity left
      // from before.
      if (this.activities == null)
        this.activities = new ActivityList<AgentGameEntity>(this, Singleton<TimeManager>.Instance, 2);
      else
        this.activities.Clear();
    }

    protected override void OnAgentGameTick()
    {
      // Ticks that arrive before OnAgentStart or the Activities getter has created the list do
      // nothing.
      if (this.activities == null)
        return;
      this.activities.UpdateActivities();
    }

    public override float BaseMovementSpeed
    {
      get
      {
        return 2.25f;
      }
    }

    public static void AddGhostsToLocation(LocationGameEntity location)
    {
      if (!LocationGameEntity.IsLocationLoaded)
        return;
      EnemyAgentGameEntity singleEntityOfType = EntityManager.GetSingleEntityOfType<EnemyAgentGameEntity>();
      if (singleEntityOfType == null || singleEntityOfType.GetGameModel<EnemyAgentGameModel>().template.baseVariantType != AgentTemplate.AgentVariants.GHOST)
        return;
      List<AgentGameModel> deadDeanauts = DomainGameEntity.CurrentDomain.KnowledgeManager.GetDeadDeanauts();
      if (deadDeanauts.Count == 0)
        return;
      // A candidate partition is not the starting one, is not a corridor, is accessible, lies at
      // least 3 units from the starting partition and has a free cell; shuffling randomises which
      // dead character gets which partition.
      List<PartitionGameEntity> list = Enumerable.ToList<PartitionGameEntity>(location.Partitions.Values.Where<PartitionGameEntity>(x =>
      {
        if (x != location.StartingPartition && !x.IsCorridor && x.IsAccessible && (double) Vector3.Distance(x.transform.position, location.StartingPartition.transform.position) >= 3.0)
          return location.GetAvailableCellsInPartition(x, false).Any<Point>();
        return false;
      }).Shuffle<PartitionGameEntity>());
      if (list.Count == 0)
        return;
      foreach (AgentGameModel model in deadDeanauts)
      {
        // Each ghost consumes one partition, so 5 dead deanauts and 3 candidates yield 3 ghosts
        // and the rest are skipped.
        if (list.Count == 0)
          break;
        PartitionGameEntity partitionGameEntity = list[0];
        list.RemoveAt(0);
        Vector3 spawnPosition = location.ModelToWorldPosition(NumericUtilities.Random<Point>(location.GetAvailableCellsInPartition(partitionGameEntity, false)));
        // The height is forced to the entity anchor's so the ghost sits on the location's floor
        // plane, not at the cell's converted height.
        spawnPosition.y = location.EntityAnchor.transform.position.y;
        GhostAgentGameEntity newGameEntityForWorld = EntityManager.GetNewGameEntityForWorld<GhostAgentGameEntity>(location.EntityAnchor.transform, spawnPosition, null, null);
        newGameEntityForWorld.SetDeadCharacterName(model.SecondName);
        newGameEntityForWorld.SetDeadCharacterModel(model as DeadnautAgentGameModel);
        newGameEntityForWorld.AssignModel(new AgentGameModel());
      }
    }

    private IEnumerator DoFollowDeadnaut()
    {
      WaitForSeconds wfs = new WaitForSeconds(0.5f);
      DeadnautAgentGameEntity deadnautToFollow = null;
      while (true)
      {
        // A lost or dead target is cleared together with its FollowActivity, so a fresh target can
        // be searched for on this pass.
        if (MonoBehaviourBase.IsNullOrDestroyed(deadnautToFollow) || deadnautToFollow.IsDead)
        {
          deadnautToFollow = null;
          this.Activities.RemoveAllActivitiesOfType<FollowActivity>(-1);
        }
        FollowActivity performingActivity;
        if (deadnautToFollow == null)
        {
          LocationGameEntity location = LocationGameEntity.CurrentLocation;
          // A candidate must be alive, within 3 units of the ghost and visible per
          // AreWorldPointsVisible; the out flag is ignored.
          IEnumerable<DeadnautAgentGameEntity> source = Enumerable.Where<DeadnautAgentGameEntity>(EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>(), x =>
          {
            bool checkDoorsAndDynamicObstacles = false;
            if (!x.IsDead && (double) Vector3.Distance(x.transform.position, this.transform.position) <= 3.0)
              return location.AreWorldPointsVisible(x.transform.position, this.transform.position, out checkDoorsAndDynamicObstacles);
            return false;
          });
          // The closest candidate wins.
          if (source.Any<DeadnautAgentGameEntity>())
            deadnautToFollow = Enumerable.First<DeadnautAgentGameEntity>(Enumerable.OrderBy<DeadnautAgentGameEntity, float>(source, x => Vector3.Distance(x.transform.position, this.transform.position)));
        }
        if (deadnautToFollow == null)
        {
          yield return wfs;
        }
        else
        {
          performingActivity = this.Activities.GetPerformingActivity<FollowActivity>(-1);
          // A FollowActivity is added only when none is being performed, so a running follow is
          // not restarted every half second.
          if (performingActivity == null)
          {
            performingActivity = new FollowActivity(deadnautToFollow, -1f);
            this.Activities.Add(performingActivity, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, -1);
          }
          yield return wfs;
        }
      }
    }
}
