/*
 * Shows a ghost agent with a pulsing ghost effect and a floating name that hides and shows with
 * the ghost. Each LateUpdate the name is placed above the ghost in UI camera space, with its face
 * colour's alpha set from MaterialBlockAlpha. A coroutine usually shows the dead character's name,
 * but at pulse minimums it sometimes swaps in a short phrase for 1–1.5 s. The phrases come from a
 * shuffle bag, and the last one can include the OS user name.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using UnityEngine;
using TMPro;

public class GhostAgentUserInterfaceObject : AgentUserInterfaceObject<GhostAgentGameEntity>
{
    #region Unity Editor Attributes
    /// <summary>
    /// The text that is displayed when floating over the ghost
    /// </summary>
    [SerializeField]
    private TextMeshPro floatingNameText;
    #endregion

    #region Private Variables
    /// <summary>
    /// Its AtMinimumAlpha state times the name swaps in CheckGhostName.
    /// </summary>
    private PulseUISpecialEffect pulseEffect;

    private bool isVisible;

    #endregion

    protected override void OnAgentUserInterfaceObjectStart()
    {
        // A copy is made so this ghost's material changes do not affect others sharing it.
        this.Renderer.material = UnityEngine.Object.Instantiate(this.Renderer.sharedMaterial);

        this.pulseEffect = new PulseUISpecialEffect(0.05f);
        this.pulseEffect.DoGhostEffects = true;
        this.PlayUISpecialEffect(this.pulseEffect);
        this.Renderer.enabled = false;
        // The name is hidden together with the body until the first transition to Visible.
        this.floatingNameText.renderer.enabled = false;
        StartSelfEnablingCoroutine(CheckGhostName());
    }

    protected override void OnUserInterfaceDrawGizmos()
    {
        Gizmos.color = new Color(0.5f, 0.5f, 0.5f, 0.75f);
        Gizmos.DrawCube(this.transform.position, new Vector3(0.1f, 0.1f, 0.1f));
    }

    /// <summary>
    /// Acts only on transitions and toggles the body and name renderers together.
    /// </summary>
    public override void UpdateGameEntityVisibility()
    {
        GhostAgentGameEntity entity = this.Entity;

        if (entity.Visibility == GameEntity.GameEntityVisibilityStates.Visible && !this.isVisible)
        {
            this.isVisible = true;
            this.Renderer.enabled = true;
            this.floatingNameText.renderer.enabled = true;
        }
        else if (entity.Visibility == GameEntity.GameEntityVisibilityStates.NotVisible && this.isVisible)
        {
            this.isVisible = false;
            this.Renderer.enabled = false;
            this.floatingNameText.renderer.enabled = false;
        }
    }

    protected override void OnAgentUserInterfaceObjectLateUpdate()
    {
        PositionFloatingText();
    }

    /// <summary>
    /// Projects the ghost's world position to the screen with the main camera and back through the
    /// UI camera, then sets it to the UI anchor's depth and raises it 0.13 units. The shared
    /// property block is cleared before use.
    /// </summary>
    void PositionFloatingText()
    {
        Vector3 screenPosition = CameraManager.Camera.WorldToScreenPoint(this.transform.position);
        Vector3 worldPosition = CameraManager.UserInterfaceCamera.ScreenToWorldPoint(screenPosition);
        worldPosition.z = UserInterfaceManager.UserInterfaceAnchor.transform.position.z;

        worldPosition.y += 0.13f;

        floatingNameText.transform.position = worldPosition;

        var materialPropertyBlock = SpecialEffectsManager.SharedMaterialBlock;
        materialPropertyBlock.Clear();
        var color = Color.white;
        color.a = MaterialBlockAlpha;
        materialPropertyBlock.AddColor("_FaceColor", color);
        floatingNameText.GetComponent<MeshRenderer>().SetPropertyBlock(materialPropertyBlock);
    }

    /// <summary>
    /// Sets the dead character's name, waits 0.1 s, builds the phrase list, then loops once per
    /// frame for the ghost's lifetime.
    /// </summary>
    private IEnumerator CheckGhostName()
    {
        var floatingText = this.floatingNameText;
        floatingText.text = Entity.DeadCharacterName;
        yield return new WaitForSeconds(0.1f); //Delay to make sure the name has been cached, it should but just in-case

        string username = "";
        try
        {
            // Reading the user name can throw; on failure, or if it is empty, the last phrase is
            // added without a name.
            username = Environment.UserName;
        }
        catch
        {
            username = null;
        }

        List<string> randomNames = new List<string>() {
            "WHY?",
            "RELEASE ME",
            "WHERE AM I?",
            "I BLAME YOU",
            "CAN YOU HEAR ME?",
            "PAIN IS GONE",
            "YOU KILLED ME",
        };

        if (!string.IsNullOrEmpty(username))
        {
            randomNames.Add("YOU LIED " + username);
        }
        else
        {
            randomNames.Add("YOU LIED");
        }

        // Refilled with a shuffled copy of all phrases when empty, so every phrase is shown once
        // before any repeats.
        List<string> shuffleBag = new List<string>(8);
        var originalName = Entity.DeadCharacterName;
        float randomNameTimer = -1f;
        while (true)
        {
            if (shuffleBag.Count == 0)
            {
                shuffleBag.AddRange(randomNames.Shuffle());
            }
            // Checked at each pulse minimum, or once a phrase's timer has run out. A timer of -1
            // means no phrase is showing.
            if ((this.pulseEffect != null && this.pulseEffect.AtMinimumAlpha) ||
                (randomNameTimer >= 0 && TimeManager.Time > randomNameTimer))
            {
                // While the real name is showing, each check has a 5% chance to swap in the next
                // phrase for 1–1.5 s.
                if (floatingText.text == originalName && UnityEngine.Random.Range(0f,1f) <= 0.05f)
                {
                    floatingText.text = shuffleBag[0];
                    shuffleBag.RemoveAt(0);
                    randomNameTimer = TimeManager.Time + UnityEngine.Random.Range(1f, 1.5f);
                }
                else if (floatingText.text != originalName)
                {
                    // A phrase is replaced by the real name at the next check, which can come at a
                    // pulse minimum before the timer runs out.
                    floatingText.text = originalName;
                    randomNameTimer = -1f;
                }
            }
            yield return null;
        }

    }

}
