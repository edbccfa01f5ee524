/*
 * Creates a short-lived lure agent whose strength comes from the deadnaut that produced it, and
 * which acts as a combat target for everything except deadnauts. OnAgentStart derives a strength
 * value, then sets vision, health and speed from it. It then queues a move to a far cell in a
 * nearby partition. Health falls by 1 on each DecayLure call and by at least 3 on each hit. On
 * death the lure plays the death animation, clears its activities and recycles itself.
 */
using Combat;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LureAgentGameEntity : AgentGameEntity, ICombatTarget
{
    /// <summary>
    /// Nothing in this class adds to this set, so Attackers always returns it empty.
    /// </summary>
    private HashSet<ICombatAttacker> attackers = new HashSet<ICombatAttacker>();
    private float speed;
    private DeadnautAgentGameEntity sourceDeadnaut;
    private ActivityList<AgentGameEntity> activities;

    public void SetSourceDeadnaut(DeadnautAgentGameEntity source)
    {
      this.sourceDeadnaut = source;
    }

    public DeadnautAgentGameEntity SourceDeadnaut
    {
      get
      {
        return this.sourceDeadnaut;
      }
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
      if (this.activities == null)
        this.activities = new ActivityList<AgentGameEntity>(this, Singleton<TimeManager>.Instance, 2);
      else
        this.activities.Clear();
      // The defaults apply when there is no living source deadnaut: strength 10 and no ping bonus,
      // which gives vision 10, health 12.5 and speed 2.5.
      int lureStrength = 10;
      float pingBonus = 0.0f;
      if (!MonoBehaviourBase.IsNullOrDestroyed(this.sourceDeadnaut) && !this.sourceDeadnaut.IsDead)
      {
        // The out parameter replaces the default strength, and 10 is then added on top of it.
        this.sourceDeadnaut.GetEquippedLure(out lureStrength);
        lureStrength += 10;
        pingBonus = this.sourceDeadnaut.GetActionBonus(ActionManager.ACTIONS.PING) * 0.45f;
      }
      // Worked example: an equipped lure of 12 becomes 22, and a ping bonus of 10 becomes 4.5.
      // Vision is 22 + (int)4.5 = 26, and health is 22 * 1.25 + 4.5 = 32.
      LureVisionActivity activity1 = new LureVisionActivity(lureStrength + (int) pingBonus);
      this.activities.Add(activity1, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, -1);
      LureDecayActivity activity2 = new LureDecayActivity();
      this.activities.Add(activity2, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, -1);
      this.currentHealth = lureStrength * 1.25f + pingBonus;
      this.maximumHealth = this.currentHealth;
      PartitionGameEntity occupiedPartition = this.OccupiedPartition;
      if (occupiedPartition != null)
      {
        // Accepts any partition other than the lure's own that can be reached from the lure's
        // current position.
        Func<PartitionGameEntity, bool> func = y => y != occupiedPartition && LocationGameEntity.CurrentLocation.CanReachPositionFromPosition(this.transform.position, y.transform.position);
        // Collects the partitions two connections away that pass the filter, sorted nearest first;
        // a partition reached by several routes can appear more than once, which does not matter
        // because only the first is used.
        IOrderedEnumerable<PartitionGameEntity> orderedEnumerable1 = Enumerable.OrderBy<PartitionGameEntity, float>(Enumerable.SelectMany<PartitionGameEntity, PartitionGameEntity>(occupiedPartition.ConnectedPartitions, x => Enumerable.Where<PartitionGameEntity>(x.ConnectedPartitions, func)), z => Vector3.Distance(this.transform.position, z.transform.position));
        // The fallback list holds the reachable corridors directly connected to the lure's
        // partition, sorted nearest first.
        IOrderedEnumerable<PartitionGameEntity> orderedEnumerable2 = Enumerable.OrderBy<PartitionGameEntity, float>(Enumerable.Where<PartitionGameEntity>(occupiedPartition.ConnectedPartitions, x =>
        {
          if (x.IsCorridor)
            return LocationGameEntity.CurrentLocation.CanReachPositionFromPosition(this.transform.position, x.transform.position);
          return false;
        }), y => Vector3.Distance(this.transform.position, y.transform.position));
        IEnumerable<Point> point;
        // The destination partition is chosen in order of preference: nearest two-step partition,
        // then nearest adjacent corridor, then the lure's own partition.
        if (Enumerable.Any<PartitionGameEntity>(orderedEnumerable1))
          point = LocationGameEntity.CurrentLocation.GetAvailableCellsInPartition(Enumerable.First<PartitionGameEntity>(orderedEnumerable1), false);
        else if (Enumerable.Any<PartitionGameEntity>(orderedEnumerable2))
          point = LocationGameEntity.CurrentLocation.GetAvailableCellsInPartition(Enumerable.First<PartitionGameEntity>(orderedEnumerable2), false);
        else
          point = LocationGameEntity.CurrentLocation.GetAvailableCellsInPartition(occupiedPartition, false);
        if (Enumerable.Any<Point>(point))
        {
          // Targets the free cell farthest from the lure within the chosen partition, so the lure
          // travels as far as that partition allows.
          MoveActivity activity3 = new MoveActivity(Enumerable.First<Vector3>(Enumerable.OrderByDescending<Vector3, float>(Enumerable.Select<Point, Vector3>(point, x => LocationGameEntity.CurrentLocation.ModelToWorldPosition(x)), x => Vector3.Distance(this.transform.position, x))), false, 1f, false);
          this.activities.Add(activity3, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, -1);
        }
      }
      // With the example above, speed is 22 * 0.25 + 4.5 * 0.125 = 6.0625; BaseMovementSpeed
      // returns 0 until this line has run.
      this.speed = lureStrength * 0.25f + pingBonus * 0.125f;
    }

    protected override void OnAgentGameTick()
    {
      if (this.activities == null)
        return;
      this.activities.UpdateActivities();
    }

    public override float BaseMovementSpeed
    {
      get
      {
        return this.speed;
      }
    }

    public void DecayLure()
    {
      this.DoAgentTakeDamage(1f);
    }

    IEnumerable<ICombatAttacker> ICombatTarget.Attackers
    {
      get
      {
        return this.attackers;
      }
    }

    /// <summary>
    /// Both attacker hooks are empty, so attackers are never recorded.
    /// </summary>
    void ICombatTarget.AddAttacker(ICombatAttacker attacker)
    {
    }

    void ICombatTarget.RemoveAttacker(ICombatAttacker attacker)
    {
    }

    Defence ICombatTarget.GetDefence()
    {
      return new DefaultDefence();
    }

    void ICombatTarget.TakeDamage(float damage)
    {
      this.GetUserInterfaceObject<LureAgentUserInterfaceObject>().DoFlashSpecialEffect(Color.white);
      // Damage is raised to at least 1 and then tripled, so a hit of 0.2 costs 3 health and a hit
      // of 4 costs 12.
      this.DoAgentTakeDamage(Mathf.Max(1f, damage) * 3f);
    }

    protected override void OnAgentDeath()
    {
      LocationGameEntity.CurrentLocation.GetUserInterfaceObject<LocationUserInterfaceObject>().PlayAgentDeathAnimation(this);
      if (this.Activities != null)
        this.Activities.Clear();
      this.Recycle(false);
    }

    void ICombatTarget.ApplyAttackEffects(Attack attack, List<ArtifactTemplateManager.DamageCriticals> effects, Projectile projectile = null)
    {
    }

    bool ICombatTarget.IsValidTarget
    {
      get
      {
        // A lure counts as a target only while it is not destroyed, not dead and still registered
        // with the EntityManager.
        if (MonoBehaviourBase.IsNullOrDestroyed(this) || this.IsDead || !EntityManager.DoesEntityExist(this))
          return false;
        return true;
      }
    }

    bool ICombatTarget.IsHostileToAttacker(ICombatAttacker attacker)
    {
      // Deadnauts are never hostile to a lure; every other attacker is.
      if (attacker is DeadnautAgentGameEntity)
        return false;
      return true;
    }

    Vector3 ICombatTarget.Position
    {
      get
      {
        return this.transform.position;
      }
    }

    bool ICombatTarget.DoHitCheck(Projectile projectile)
    {
      return this.DoHitCheckOnAgent(projectile);
    }

    float ICombatTarget.Health
    {
      get
      {
        return this.Health;
      }
    }
}
