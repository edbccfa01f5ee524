/*
 * Draws a pulsing clue marker in the world at an investigateable entity until it has been
 * investigated. The constructor stores the entity, makes this instance's own copy of the clue
 * material and builds the shared mesh and property block once. OnUpdate draws only while the
 * entity is fully seen, ping-pongs the alpha between 0.05 and 1, rising 7.5 times faster than it
 * falls, and picks new random shader values each time it bottoms out. Stop holds the alpha at its
 * maximum while drawing continues; Start resumes the pulse.
 */
using UnityEngine;
using System;

public class ClueUISpecialEffect : Activity<UserInterfaceObject>
{
    #region Instance Variables
    private static Mesh clueMesh;
    private static MaterialPropertyBlock propertyBlock;
    /// <summary>
    /// Also cast to GameEntity in OnUpdate, so the entity passed in needs to be one.
    /// </summary>
    private IGameEntityInvestigateable entity;
    /// <summary>
    /// Null when the entity does not implement the interactable interface, in which case no offset
    /// is added.
    /// </summary>
    private IGameEntityInteractable interactableEntity;
    /// <summary>
    /// A per-instance copy made with Instantiate, destroyed either on investigation or in OnRemove.
    /// </summary>
    private Material  clueMaterial;

    /// <summary>
    /// Sent to the shader only on the frame the pulse bottoms out; the block is cleared every
    /// frame, so other frames carry only _Alpha.
    /// </summary>
    private Vector2 randomValues;
    private float pulseAlpha = 1.0f;
    /// <summary>
    /// Falling speed per second; from 1.0 to 0.05 takes about 0.76 seconds, while the rise at 1.25
    /// x 7.5 = 9.375 takes about 0.1 seconds.
    /// </summary>
    private float pulseAlphaStep = 1.25f;
    private float minPulseAlpha = 0.05f;
    private float maxPulseAlpha = 1.0f;

    private float step;

    private bool stopped;

    /// <summary>
    /// Pauses the pulse; the marker keeps drawing at full alpha.
    /// </summary>
    public void Stop()
    {
        this.stopped = true;
    }

    public void Start()
    {
        this.stopped = false;
    }

    /// <summary>
    /// Builds the per-instance material and the shared static mesh and property block.
    /// </summary>
    public ClueUISpecialEffect(IGameEntityInvestigateable investigatingEntity)
    {
        this.entity                     = investigatingEntity;
        this.interactableEntity         = investigatingEntity as IGameEntityInteractable;
        if(this.clueMaterial == null)
        {
            this.clueMaterial           = UnityEngine.Object.Instantiate(SpecialEffectsManager.GetMaterial("ClueMaterial"));
        }

        if(ClueUISpecialEffect.propertyBlock == null)
        {
            ClueUISpecialEffect.propertyBlock  = new MaterialPropertyBlock();
        }

        if(ClueUISpecialEffect.clueMesh == null)
        {
            ClueUISpecialEffect.clueMesh       = SpecialEffectsManager.GetQuadMesh();
            // The shared quad is scaled to 0.2 before being cached.
            MeshUtilities.ScaleMesh(ref ClueUISpecialEffect.clueMesh, null, 0.2f);
        }
    }

    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        //Passthrough.
        blocking                    = false;
        delay                       = 0.0f;
        // The marker first appears one second after the effect is added.
        startDelay                  = 1.0f;
    }

    public override void OnStart(ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget, float time, float deltaTime)
    {
        // Starts rising, but alpha starts at the maximum, so the first update clamps at 1 and
        // turns the pulse downward.
        this.step = this.pulseAlphaStep;
    }

    public override bool OnUpdate(ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget, float time, float deltaTime)
    {
        // Once investigated the copied material is destroyed and nulled before the effect ends, so
        // OnRemove finds nothing left to destroy.
        if (this.entity.IsInvestigated)
        {
            UnityEngine.Object.Destroy(this.clueMaterial);
            this.clueMaterial           = null;
            return true;
        }

        //We need to make there is no separation between the marker position and the location they are drawn.
        if ((this.entity as GameEntity).SeenState != GameEntity.SeenStates.Full)
        {
            // Returning false keeps the effect waiting until the entity is fully seen again.
            return false;
        }

        Vector3 drawPosition            = this.entity.Position;
        if(this.interactableEntity != null)
        {
            // The interactor origin is added to the entity's position.
            drawPosition                += this.interactableEntity.InteractorWorldOrigin;
        }

        ClueUISpecialEffect.propertyBlock.Clear();

        if (!this.stopped)
        {
            this.pulseAlpha             = Mathf.Clamp(this.pulseAlpha + this.step * deltaTime, minPulseAlpha, maxPulseAlpha);
            //Ping pong the value.
            if (this.pulseAlpha <= this.minPulseAlpha && this.step < 0.0f ||
                this.pulseAlpha >= this.maxPulseAlpha && this.step > 0.0f)
            {
                // At the bottom new random values are picked and the step becomes 9.375 upward; at
                // the top it becomes 1.25 downward.
                if(this.pulseAlpha <= this.minPulseAlpha)
                {
                    this.randomValues.x = UnityEngine.Random.Range(-1.0f, 1.0f);
                    this.randomValues.y = UnityEngine.Random.Range(-1.0f, 1.0f);
                    ClueUISpecialEffect.propertyBlock.AddFloat("_RandomX", this.randomValues.x);
                    ClueUISpecialEffect.propertyBlock.AddFloat("_RandomY", this.randomValues.y);
                    this.step               = this.pulseAlphaStep * 7.5f;
                }
                else
                {
                    this.step               = -this.pulseAlphaStep;
                }
            }
        }
        else
        {
            // While stopped the alpha is pinned to the maximum.
            this.pulseAlpha                 = this.maxPulseAlpha;
        }

        ClueUISpecialEffect.propertyBlock.AddFloat("_Alpha", this.pulseAlpha);
        // Drawn in world space on the main camera on layer 0, unlike the UI-camera icons of the
        // other effects.
        Graphics.DrawMesh(ClueUISpecialEffect.clueMesh, drawPosition, Quaternion.identity, this.clueMaterial, 0, CameraManager.Camera, 0, propertyBlock);
        return false;
    }

    public override void OnRemove(ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget)
    {
        if (this.clueMaterial != null)
        {
            UnityEngine.Object.Destroy(this.clueMaterial);
        }
        // Nulled after destruction so a later removal does not destroy it again.
        this.clueMaterial               = null;
    }
    #endregion
}
