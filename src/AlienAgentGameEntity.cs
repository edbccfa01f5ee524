/*
 * Turns artifact models into alien corpse entities in the world, either generated from a template
 * or spawned for every artifact in a location that carries a corpse property, and lets the player
 * send a selected Deadnaut to investigate them. The interaction label is built once from the first
 * manipulation the artifact model offers and is then cached. A click queues a move to the corpse,
 * followed by an investigate activity, on the chosen Deadnaut. Once clues are found, the corpse is
 * untagged and flagged as investigated, and the investigation interface reads that flag back.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Deadnauts.Missions;

public class AlienAgentGameEntity : AgentGameEntity, IGameEntityInteractable, IGameEntityInvestigateable
{
    /// <summary>
    /// Cached label built on the first UpdateInteractionText call and never reset, so later changes
    /// to the model's manipulations are not reflected in it.
    /// </summary>
    private string interactorText;

    /// <summary>
    /// The model is attached to the entity before it is filled from the template, with no second
    /// argument; FinaliseGeneration runs only after both steps.
    /// </summary>
    public void GenerateAlien(AgentTemplate alienTemplate)
    {
        var model = new AlienAgentGameModel();
        this.AssignModel(model);
        model.FromTemplate(alienTemplate, null);

        this.FinaliseGeneration();
    }

    public static void AddCorpsesToLocation(LocationGameEntity location)
    {
        // Each key is a model-space position; only artifacts carrying a CorpseProperty get an
        // entity, and that entity is given the artifact model itself.
        foreach (var kvp in location.GetGameModel<LocationGameModel>().ArtifactPositions)
        {
            ArtifactGameModel artifactModel = kvp.Value;

            if (artifactModel.HasComponentProperty(typeof(CorpseProperty)))
            {
                var spawnPosition = location.ModelToWorldPosition(kvp.Key);
                // The height is replaced by the anchor's height, so every corpse sits level with
                // the location anchor whatever y the model-to-world conversion returns.
                spawnPosition.y = location.EntityAnchor.transform.position.y;

                var newAlien = EntityManager.GetNewGameEntityForWorld<AlienAgentGameEntity>(location.EntityAnchor.transform, spawnPosition);

                newAlien.AssignModel(artifactModel);
            }
        }
    }

    #region IGameEntityInteractable

    bool IGameEntityInteractable.IsInteractable
    {
        get
        {
            return true;
        }
    }

    string IGameEntityInteractable.UpdateInteractionText()
    {
        if (this.interactorText == null)
        {
            Dictionary<ActionManager.ACTIONS, int> availableActions = this.GetGameModel<ArtifactGameModel>().GetManipulations();
            // With no manipulations the label becomes the literal text "null" rather than staying
            // null, so this lookup still runs only once.
            if (availableActions.Count > 0)
            {
                this.interactorText = availableActions.Keys.First().ToString();
            }
            else
            {
                this.interactorText = "null";
            }
        }

        // The hint is added only while no entity of this type has set the helper yet, so the first
        // visible corpse claims it; because the hint is appended to the cached text, it stays on
        // that label from then on.
        if (!GameEntityInteractionsRenderer.HasInteractionHelperBeenSet<AlienAgentGameEntity>()
            && TagViewControl.IsTagForGameObjectVisible(this.gameObject)
            && GameEntityInteractionsRenderer.ShowInteractionHelpForType<AlienAgentGameEntity>())
        {
            GameEntityInteractionsRenderer.SetInteractionHelper<AlienAgentGameEntity>();
            this.interactorText += " [Click text to interact]";
        }

        return this.interactorText;
    }

    string[] IGameEntityInteractable.ProcessInteractionOption(string option)
    {
        DeadnautAgentGameEntity deadnaut;
        // Picks the best of the currently selected Deadnauts for investigating this corpse; if
        // none qualifies, nothing is queued.
        DeadnautAgentGameEntity.GetBestDeadnautForAction(UserInterfaceManager.GetSelectedGameEntities<DeadnautAgentGameEntity>(), ActionManager.ACTIONS.INVESTIGATE, out deadnaut, this, false);
        if (deadnaut != null)
        {
            // Error if the new Deadnaut is on 'Step' mode, because they won't action anything if so.
            if (!GlitchManager.CanDeadnautReceiveOrders(deadnaut))
            {
                // Flash up a disconnect icon for the stepping Deadnaut.
                var card = deadnaut.GetUserInterfaceObject<DeadnautAgentUserInterfaceObject>().GetUISpecialEffect<AgentDisconnectUISpecialEffect>();
                if (card != null)
                {
                    card.FlashDisconnectIcon();
                }

                return null;
            }

            // Both activities are added at slot 0 with UniqueAndOverwrite, replacing matching
            // activities already queued; the investigate activity depends on the move, so the
            // Deadnaut walks to the corpse first.
            MoveActivity move = new MoveActivity(this.transform.position);
            var investigate = new InvestigateClueActivity(this);
            deadnaut.Activities.Add(move, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);
            deadnaut.Activities.Add(investigate, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 1 /* The move activity, so it's legal */);
        }

        // Null is returned on every path, so no follow-up options are offered.
        return null;
    }

    bool IGameEntityInteractable.IsCursorInteractorOnly
    {
        get { throw new NotImplementedException(); }
    }

    IInteraction IGameEntityInteractable.DefaultInteraction
    {
        get { throw new NotImplementedException(); }
    }

    IEnumerable<IInteraction> IGameEntityInteractable.GetPossibleInteractions()
    {
        throw new NotImplementedException();
    }

    IEnumerable<Point> IGameEntityInteractable.GetAccessiblePoints(PartitionGameEntity activePartition)
    {
        throw new NotImplementedException();
    }

    Vector3 IGameEntityInteractable.InteractorWorldOrigin
    {
        get
        {
            return Vector3.zero;
        }
    }

    /// <summary>
    /// Shared by every instance and created on first request; only the map game state permits
    /// interaction.
    /// </summary>
    static Type[] validGameStates;

    Type[] IGameEntityInteractable.GetValidGameStates()
    {
        if (validGameStates == null)
        {
            validGameStates = new Type[] { typeof(MapGameState) };
        }

        return validGameStates;
    }

    void IGameEntityInteractable.OnInteractionMouseOver()
    {
    }

    void IGameEntityInteractable.OnInteractionMouseExit()
    {
    }

    #endregion

    #region IGameEntityInvestigateable

    bool IGameEntityInvestigateable.HasClue 
    { 
        get
        { 
            var model = this.GetGameModel<ArtifactGameModel>(); 
            // A missing model counts as having no clue instead of throwing.
            return model != null && model.GetClues().Count > 0; 
        } 
    }

    private bool investigated = false;
    public bool Investigated { get { return this.investigated; } }
    /// <summary>
    /// Called once clues are taken; the corpse drops out of the UI tags, and IsInvestigated then
    /// stays true because nothing clears the flag.
    /// </summary>
    void IGameEntityInvestigateable.CluesFound()
    {
        // Don't show this in the UI.
        TagViewControl.UntagGameObject(this.gameObject);

        this.investigated = true;
    }

    Vector3 IGameEntityInvestigateable.Position
    {
        get { return this.transform.position; }
    }

    ArtifactGameModel IGameEntityInvestigateable.Model
    {
        get { return this.GetGameModel<ArtifactGameModel>(); }
    }

    bool IGameEntityInvestigateable.IsInvestigated
    {
        get { return this.investigated; }
    }

    #endregion


    /// <summary>
    /// The checks run in order: the corpse must be seen by Deadnauts at all; on the map it must
    /// also be in the active or previous active partition; finally it must be fully seen. For
    /// example, a partially seen corpse fails even when both earlier checks pass.
    /// </summary>
    bool IGameEntityInteractable.CheckInteractionVisibility()
    {
        // The alien needs to be visible to anyone to interact with it.
        if (this.GetVisibilityToEntityType<DeadnautAgentGameEntity>() == GameEntity.GameEntityVisibilityStates.NotVisible)
        {
            return false;
        }

        // Only interactable if in the current partition, (via selection), but not if we are in the marker profile.
        if (GameStateManager.IsGameStateActive<MapGameState>() && GameEntityInteractionsRenderer.ActivePartition != this.OccupiedPartition && GameEntityInteractionsRenderer.PreviousActivePartition != this.OccupiedPartition)
        {
            return false;
        }

        return this.SeenState == SeenStates.Full;
    }
}
