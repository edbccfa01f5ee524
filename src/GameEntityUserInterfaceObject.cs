using UnityEngine;
using System.Collections;

/// <summary>
/// Links a UI object to the GameEntity component on the same GameObject and optionally polls its
/// visibility.
/// </summary>
public class GameEntityUserInterfaceObject<T> : UserInterfaceObject where T : GameEntity
{
    #region Class Properties
    /// <summary>
    /// Gets the linked game entity for this user interface object
    /// </summary>
    public T Entity
    {
        get
        {
            // Resolved lazily, so Entity returns null when no T component is present.
            if (this.linkedGameEntity == null)
                this.linkedGameEntity = base.GetComponent<T>();

            return this.linkedGameEntity;
        }
    }
    #endregion

    #region Unity Editor Attributes
    /// <summary>
    /// Whether or not (and how often) to check for a visibility state update
    /// </summary>
    [SerializeField]
    private bool enableVisibilityUpdates;
    #endregion

    #region Private Variables
    /// <summary>
    /// The cached renderer for this user interface object
    /// </summary>
    private Renderer cachedRenderer;

    /// <summary>
    /// The cached game entity
    /// </summary>
    private GameEntity cachedGameEntity;

    /// <summary>
    /// The reference to the physical game entity
    /// </summary>
    private T linkedGameEntity;
    #endregion

    #region Class Methods
    /// <summary>
    /// Called when the user interface object is started
    /// </summary>
    protected override sealed void OnUserInterfaceObjectStart()
    {
        //We sometimes use this to compare our visibility state and in some cases have to match renderers
        this.cachedRenderer = this.Renderer;
        this.cachedGameEntity = this.Entity;

        if (this.enableVisibilityUpdates)
            this.EnableGameEntityVisibilityUpdates();

        if (this.Entity is IGameEntityInteractable)
        {
            StartCoroutine(CheckFirstSeenState());
        }

        this.OnGameEntityUserInterfaceObjectStart();
    }

    /// <summary>
    /// Polls every 0.1 seconds until the player has seen the entity once, then registers its
    /// interaction tag a single time; if the entity is no longer interactable by then, it is never
    /// tagged.
    /// </summary>
    private IEnumerator CheckFirstSeenState()
    {
        var wfs = new WaitForSeconds(0.1f);
        T entity = Entity;
        while (true)
        {
            if (entity != null  && entity.SeenOnceByPlayer)
            {
                IGameEntityInteractable interactor = this.Entity as IGameEntityInteractable;

                if (!interactor.IsInteractable)
                {
                    break;
                }

                TagViewControl.TagGameObject(this.gameObject, interactor.UpdateInteractionText, interactor.InteractorWorldOrigin,
                    (x, y, z) =>
                    {
                        return interactor.ProcessInteractionOption(z);
                    }, interactor.OnInteractionMouseOver, interactor.OnInteractionMouseExit, interactor.GetValidGameStates(),
                    interactor.CheckInteractionVisibility);
                break;
            }

            yield return wfs;
        }
    }

    /// <summary>
    /// Enable visibility update to check visibility state, every updateRates seconds
    /// </summary>
    /// <param name="updateRate">How often, in seconds, this entity should check its visibility state</param>
    public void EnableGameEntityVisibilityUpdates(float updateRate = 0.05f)
    {
        // Cancelled first so repeated calls never stack several repeating invokes.
        this.CancelInvoke("UpdateGameEntityVisibility");
        // The method is invoked by name, so renaming UpdateGameEntityVisibility silently stops the
        // updates.
        this.InvokeRepeating("UpdateGameEntityVisibility", 0f, updateRate);
    }

    /// <summary>
    /// Disables visibility updates
    /// </summary>
    public void DisableGameEntityVisibilityUpdates()
    {
        this.CancelInvoke("UpdateGameEntityVisibility");
    }

    /// <summary>
    /// Updates the visibility state of this entity
    /// </summary>
    public virtual void UpdateGameEntityVisibility()
    {
        var newState = this.cachedGameEntity.Visibility == GameEntity.GameEntityVisibilityStates.Visible;
        if (this.cachedRenderer.enabled != newState)
        {
            this.cachedRenderer.enabled = newState;
        }
    }

    protected virtual void OnGameEntityUserInterfaceObjectStart()
    {

    }
    #endregion
}
