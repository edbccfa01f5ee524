/*
 * Draws a small status icon over a deadnaut's UI object every frame: a drag icon while the
 * deadnaut is the target of a drag, otherwise a disconnect icon only while it cannot receive
 * orders. OnStart fetches both materials, puts them in the transparent queue and builds one
 * quarter-scale quad mesh that all instances share. OnUpdate keeps a disconnected flag in step
 * with the order status, tints the icon toward red while a flash started by FlashDisconnectIcon
 * counts down, and draws it on the UI camera at the target's projected position. OnEnd and
 * OnRemove both destroy the two materials.
 */
using UnityEngine;
using System;

public class AgentDisconnectUISpecialEffect : Activity<UserInterfaceObject>
{
    #region Instance Variables
    /// <summary>
    /// Fetched in OnStart and destroyed in OnRemove; drawn whenever the deadnaut is not being
    /// dragged.
    /// </summary>
    private Material    signalDisconnectMaterial;
    private Material    dragMaterial;
    /// <summary>
    /// Static, so every instance draws the same mesh; it is built only by the first OnStart that
    /// finds it null.
    /// </summary>
    private static Mesh signalDisconnectMesh;

    /// <summary>
    /// Set true on the frame the deadnaut is first seen unable to receive orders and false when it
    /// can again, so each disconnect is handled exactly once.
    /// </summary>
    private bool        disconnected;
    /// <summary>
    /// Counts down from 1 after FlashDisconnectIcon at 1.5 per second; zero means no flash and a
    /// plain white tint.
    /// </summary>
    private float       flashTimer;

    private float       randomAlphaTarget = 0.5f;

    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        //Passthrough.
        blocking                    = false;
        // Zero delays let the icon appear on the same update the effect is added.
        delay                       = 0.0f;
        startDelay                  = 0.0f;
    }

    public override void OnStart(ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget, float time, float deltaTime)
    {
        // Both materials are moved to queue 3000 so the icons draw with the transparent geometry.
        this.signalDisconnectMaterial       = SpecialEffectsManager.GetMaterial("DisconnectMaterial", true);
        this.signalDisconnectMaterial.renderQueue = (int)UserInterfaceObject.RenderQueues.Transparent;

        this.dragMaterial                   = SpecialEffectsManager.GetMaterial("DragMaterial", true);
        this.dragMaterial.renderQueue       = (int)UserInterfaceObject.RenderQueues.Transparent;

        if (AgentDisconnectUISpecialEffect.signalDisconnectMesh == null)
        {
            var scalableMesh = new ScalableMesh(SpecialEffectsManager.GetQuadMesh());
            // Shrinks the shared quad to a quarter of its size before it is cached in the static
            // field.
            scalableMesh.Scale(0.25f);
            AgentDisconnectUISpecialEffect.signalDisconnectMesh = scalableMesh.Mesh;
        }
    }

    public override bool OnUpdate(ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget, float time, float deltaTime)
    {
        // A missing target, a target that is not a deadnaut UI object, or a dead deadnaut returns
        // true; every drawing path returns false.
        if (!activityTarget)
        {
            return true;
        }

        DeadnautAgentUserInterfaceObject deadnautUIObject = activityTarget as DeadnautAgentUserInterfaceObject;
        if (deadnautUIObject == null)
        {
            return true;
        }

        if (deadnautUIObject.Entity.IsDead)
        {
            return true;
        }


        // Defaults to the disconnect icon; the drag branch below swaps it.
        Material renderMaterial = this.signalDisconnectMaterial;

        //We need to know two things - if the deadnaut is currently being dragged, then no animation needed and just the partial icon.
        if (deadnautUIObject.Entity.Activities != null && deadnautUIObject.Entity.Activities.IsPerformingActivity<TargetOfDragActivity>())
        {
            // The drag branch skips the disconnect bookkeeping entirely, so the drag icon is drawn
            // whether or not the deadnaut is connected and the flag keeps its last value.
            renderMaterial = this.dragMaterial;
        }
        //If the deadnaut is NOT being dragged, show the normal icon when they're disconnected.
        else
        {
            //Only update the disconnect state if the status of the deadnaut has changed.
            bool gameReceivingOrders = GlitchManager.CanDeadnautReceiveOrders(deadnautUIObject.Entity);
            // Only the two status changes are acted on; a steady status leaves the flag and the
            // entity's activities untouched.
            if (this.disconnected && gameReceivingOrders)
            {
                this.disconnected = false;
            }
            else if (!this.disconnected && !gameReceivingOrders)
            {
                this.disconnected = true;
                if (deadnautUIObject.Entity.Activities != null)
                {
                    // Added only on the connected-to-disconnected transition, with the
                    // UniqueDontOverwrite rule, so repeated disconnects go through that rule
                    // rather than stacking copies blindly.
                    deadnautUIObject.Entity.Activities.Add(new IgnoreOrderCooldownActivity(5.0f, 3.0f), 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueDontOverwrite, -1);
                }
            }

            //No point continuing if they are reconnected. Save some time here. The alternative is we move the if check above higher but it's not as clean.
            if (!this.disconnected)
            {
                // Returning false keeps the effect alive but draws nothing while connected.
                return false;
            }
        }

        float originalAlpha             = activityTarget.MaterialBlockAlpha;
        Color originalColour            = Color.white;
        Color disconnectedColour        = UserInterfaceManager.Colours.Red;

        float flashLerp                 = 0.0f;
        // Example with the timer starting at 1.0: at 1.0 the lerp is 0 (white), at 0.75 it is 0.5,
        // at 0.5 it is 1 (full red), at 0.25 it is 0.5 again, so the icon pulses red and back over
        // about 0.67 seconds.
        if (this.flashTimer > 0.0f)
        {
            //Flash out.
            if(this.flashTimer >= 0.5f)
            {
                flashLerp = Mathf.Lerp(0.0f, 1.0f, (1.0f - this.flashTimer)/0.5f);
            }
            //Flash in.
            else if(this.flashTimer < 0.5f)
            {
                flashLerp = Mathf.Lerp(0.0f, 1.0f, this.flashTimer / 0.5f);
            }

            // Clamped at zero so the timer cannot go negative and restart the flash.
            this.flashTimer = Mathf.Max(0.0f, this.flashTimer - 1.5f * deltaTime);
        }

        // The icon is drawn half an alpha unit above the target's current block alpha.
        renderMaterial.SetFloat("_Alpha", originalAlpha + 0.5f);
        renderMaterial.SetColor("_Color", Color.Lerp(originalColour, disconnectedColour, flashLerp));

        // World position is projected to the screen by the main camera, then back into the UI
        // camera's space, with z pinned to the UI anchor's depth so the icon sits on the UI plane.
        Vector3 screenPosition      = CameraManager.Camera.WorldToScreenPoint(activityTarget.transform.position);
        Vector3 uiPosition          = CameraManager.UserInterfaceCamera.ScreenToWorldPoint(screenPosition);
        uiPosition.z                = UserInterfaceManager.UserInterfaceAnchor.transform.position.z;

        // Graphics.DrawMesh only draws for the current frame, which is why this runs on every
        // update.
        Graphics.DrawMesh(AgentDisconnectUISpecialEffect.signalDisconnectMesh, uiPosition,
                          Quaternion.identity , renderMaterial, UserInterfaceManager.UserInterfaceLayer, CameraManager.UserInterfaceCamera);

        return false;
    }

    /// <summary>
    /// Plays the audio cue and restarts the flash at full length; a call during a flash starts it
    /// over.
    /// </summary>
    public void FlashDisconnectIcon()
    {
        UserInterfaceManager.PlayAudioDownSoundEffect();
        this.flashTimer = 1.0f;
    }

    public override void OnEnd(ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget, float time, float deltaTime)
    {
        // Shares the material cleanup with OnRemove.
        this.OnRemove(list, activityTarget);
    }

    public override void OnRemove(ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget)
    {
        // The null checks cover an effect removed before OnStart fetched its materials.
        if (this.signalDisconnectMaterial != null)
        {
            UnityEngine.Object.Destroy(this.signalDisconnectMaterial);
        }

        if (this.dragMaterial != null)
        {
            UnityEngine.Object.Destroy(this.dragMaterial);
        }
    }
    #endregion
}
