/*
 * A captured Deadnaut waits at a location until a Deadnaut that can see it and reach it comes
 * along, and is then replaced by a live Deadnaut rebuilt from the stored model. OnAgentStart
 * prepares the activity list and starts a polling coroutine, and each game tick advances the
 * activities. The coroutine calls ReviveDeadnaut once and then stops. SetCapturedDeadnautModel has
 * to be called before a rescue, because the revive path uses the stored model directly.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CapturedDeadnautAgentGameEntity : AgentGameEntity
{
    /// <summary>
    /// Model of the captive Deadnaut, set from outside and handed on as the model of the revived
    /// Deadnaut.
    /// </summary>
    private DeadnautAgentGameModel capturedModel;
    public void SetCapturedDeadnautModel(DeadnautAgentGameModel model)
    {
        this.capturedModel = model;
    }

    public string CapturedCharacterName
    {
        get
        {
            // Falls back to the literal "UNKNOWN" when no model has been set.
            if (this.capturedModel == null)
            {
                return "UNKNOWN";
            }

            return this.capturedModel.SecondName;
        }
    }

    public override void OnFirstSightingByPlayer()
    {

    }

    private ActivityList<AgentGameEntity> activities;
    public ActivityList<AgentGameEntity> Activities
    {
        get
        {
            // Created on first access whether or not the agent has started, so OnAgentStart may
            // find a list already here.
            if (activities == null)
            {
                this.activities = new ActivityList<AgentGameEntity>(this, Singleton<TimeManager>.Instance, 2);
            }

            return this.activities;
        }
    }
    protected override void OnAgentStart()
    {
        // A list left from earlier use, or from an early Activities access, is cleared rather than
        // replaced.
        if (this.activities == null)
        {
            this.activities = new ActivityList<AgentGameEntity>(this, Singleton<TimeManager>.Instance, 2);
        }
        else
        {
            this.activities.Clear();
        }

        this.StartSelfEnablingCoroutine(this.CheckForRescue());
    }

    protected override void OnAgentGameTick()
    {
        if (this.activities != null)
        {
            this.activities.UpdateActivities();
        }
    }

    public override float BaseMovementSpeed
    {
        get { return 8.5f; }
    }

    private IEnumerator CheckForRescue()
    {
        const float checkInterval = 0.5f;
        // One WaitForSeconds is reused across passes, so checks run about twice per second of
        // scaled game time until the location unloads.
        WaitForSeconds wait = new WaitForSeconds(checkInterval);

        var nearbyDeadnauts = new List<DeadnautAgentGameEntity>(8);

        while (LocationGameEntity.IsLocationLoaded)
        {
            nearbyDeadnauts.Clear();
            nearbyDeadnauts.AddRange(this.GetGameEntitiesVisibleTo().OfType<DeadnautAgentGameEntity>());

            // Keep waiting until there's someone local enough to rescue me.
            if (nearbyDeadnauts.Count == 0)
            {
                yield return wait;
                continue;
            }

            // The first candidate that is not destroyed, not dead and reachable from the captive's
            // position triggers the revive and ends the coroutine; if none qualifies, it waits and
            // rebuilds the list.
            for (int i = 0; i < nearbyDeadnauts.Count; i++)
            {
                var deadnaut = nearbyDeadnauts[i];

                // A dead deadnaut can't rescue me.
                if ( MonoBehaviourBase.IsNullOrDestroyed(deadnaut) 
                    || deadnaut.IsDead
                    || !LocationGameEntity.CurrentLocation.CanReachPositionFromPosition(this.transform.position, deadnaut.transform.position))
                {
                    continue;
                }

                this.ReviveDeadnaut(deadnaut);

                yield break;
            }

            yield return wait;
        }
    }

    private void ReviveDeadnaut(DeadnautAgentGameEntity rescuer)
    {
        // Prepare a new deadnaut for spawning.
        var newDeadnaut = EntityManager.GetNewGameEntityForWorld<DeadnautAgentGameEntity>();
        // The stored model is revived before the new entity is generated from it, so
        // GenerateDeadnaut builds from the revived state.
        this.capturedModel.Revive();
        newDeadnaut.GenerateDeadnaut(this.capturedModel);
        newDeadnaut.RefreshPowerState(false);

        // The captured Deadnaut is not as healthy as they were before (a pooled entity has already started).
        if (newDeadnaut.Activities == null)
        {
            // A null Activities list means the entity has not started, so the penalty is left for
            // start to apply; otherwise current health is halved now, so 80 becomes 40.
            newDeadnaut.StartingHealthPenaltyAsPercentage = 0.5f;
        }
        else
        {
            newDeadnaut.SetHealth(newDeadnaut.Health * 0.5f);
        }
        
        // Make sure the card for this dude gets revealed.
        var card = CardViewControl.GetCardViewControlForDeadnautModel(this.capturedModel);
        if (card == null)
        {
            // When this throws, the new entity has already been generated but has not been
            // activated.
            throw new Exception("Could not find card for deadnaut model!");
        }
        card.SetDockedGameObject(newDeadnaut.gameObject);

        // Same location as the captured Deadnaut, but can't be in the same position or it will trigger an auto-swap.
        newDeadnaut.transform.parent = LocationGameEntity.CurrentLocation.EntityAnchor.transform;
        newDeadnaut.transform.position = this.transform.position;

        // Trigger the rescue response.
        if (!MonoBehaviourBase.IsNullOrDestroyed(rescuer) && !rescuer.IsDead)
        {
            rescuer.TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.RESCUE, newDeadnaut);
        }

        // Finalise spawn-in.
        newDeadnaut.gameObject.SetActive(true);

        // Unlucky.
        if (Game.Build == Game.Builds.Steam && CampaignConfigurationUI.SelectedDifficulty != DomainGameEntity.DifficultyModes.Easy)
        {
            // Awarded only on the Steam build and on any difficulty other than Easy.
            Steam.DoAchievementAction("DN_RESCUE_DEADNAUT", Steam.AchievementActions.Complete);
        }

        // Nothing left to do here.
        this.Recycle();
    }
}
