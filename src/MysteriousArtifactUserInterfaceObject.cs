/*
 * Drives how an artifact looks on the map. Start picks the mesh, greys the colour if the
 * artifact's partition is inaccessible, and copies the material. A coroutine then checks crew
 * distance every 0.02 s and sets the colour pulse, the shake and the close flag. While a crew
 * member is close, the per-frame update draws an extra steady copy of the mesh, and the static
 * property reports whether any artifact has one close.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MysteriousArtifactUserInterfaceObject : GameEntityUserInterfaceObject<MysteriousArtifactGameEntity> {

    Color startColour;

    float pulseTarget = 1f;        

    float pulseLerp;
    
    Mesh mesh;
    Material material;
    /// <summary>
    /// This block is static and created on the first start, so all artifacts share it; it is
    /// cleared and refilled before each draw.
    /// </summary>
    static MaterialPropertyBlock propertyBlock;

    [SerializeField]
    Mesh ghostTotemMesh;

    protected override void OnGameEntityUserInterfaceObjectStart() {
        if (DomainGameEntity.CurrentDomain.CurrentCampaign.template.category == CampaignTemplateManager.CampaignCategories.KILLEDTHECAT) {
            GetComponent<MeshFilter>().sharedMesh = ghostTotemMesh;
        }
        Color usedColour = Renderer.sharedMaterial.color;
        if (LocationGameEntity.IsLocationLoaded && ! LocationGameEntity.CurrentLocation.GetPartitionForWorldPosition(transform.position).IsAccessible) {
            usedColour = new Color(0.4f, 0.4f, 0.4f, 0.5f);
        }
        if (propertyBlock == null) {
            propertyBlock = new MaterialPropertyBlock();
        }
        ApplyPerMaterialProperty("_Color", usedColour);
        mesh = GetComponent<MeshFilter>().sharedMesh;
        // This is a separate material instance for the extra draw in OnUserInterfaceObjectUpdate,
        // apart from the renderer's own material.
        material = Instantiate(Renderer.sharedMaterial);
        startColour = usedColour;

        StartSelfEnablingCoroutine(DoArtifactEffects());

    }

    public static bool IsDeadnautCloseToArtifact {
        get {
            if (!LocationGameEntity.IsLocationLoaded) { 
                return false; 
            }
            // Reads each artifact's flag as last set by its coroutine; the result is false if no
            // location is loaded or no artifact has a crew member in range.
            foreach(GameEntity entity in EntityManager.GetEntitiesOfType(typeof(MysteriousArtifactGameEntity))) {
                if (!IsNullOrDestroyed(entity) && entity.GetUserInterfaceObject<MysteriousArtifactUserInterfaceObject>().deadnautIsClose) {
                    return true;
                }
            } 
            return false;
        }
    } 

    /// <summary>
    /// Every 0.02 s, finds the nearest crew member; within 0.75 the colour pulses between the start
    /// colour and red and the mesh shakes, stronger when closer.
    /// </summary>
    IEnumerator DoArtifactEffects() {

        var wfs = new WaitForSeconds(0.02f);

        while (true) {

            deadnautIsClose = false;

            float distanceMax = 0.75f;
            HashSet<GameEntity> deadnauts = EntityManager.GetUncastEntitiesOfType<DeadnautAgentGameEntity>();
            // Starts at 1000 so that, with no crew present, the artifact counts as out of range.
            float closestDeadnaut = 1000f;
            foreach(GameEntity deadnaut in deadnauts) {
                closestDeadnaut = Mathf.Min(Vector3.Distance(transform.position, deadnaut.transform.position), closestDeadnaut);
            }

            if (closestDeadnaut <= distanceMax) {
                // The pulse step per second grows with distance, from 0.5 at contact to 1.25 at
                // the 0.75 edge; pulseLerp goes back and forth between 0 and 1 as the target flips
                // below.
                pulseLerp = Mathf.MoveTowards(pulseLerp, pulseTarget, Mathf.Lerp(.5f, 1.25f, closestDeadnaut / distanceMax) * Time.deltaTime);
            } else {
                // Outside range the pulse resets to zero, so the colour returns to startColour and
                // the next approach climbs toward 1.
                pulseLerp = 0f;
            }
            Color usedHighlight = Color.Lerp(startColour, UserInterfaceManager.Colours.Red, pulseLerp);

            ApplyPerMaterialProperty("_Color", usedHighlight);
            ApplyPerMaterialProperty("_Alpha", 0.75f);

            if (pulseLerp == 1) { 
                pulseTarget = 0; 
            }
            if (pulseLerp == 0) {
                pulseTarget = 1;
            }

            Vector4 usedRandom = new Vector4(0, 0, 0, 0);

            renderStatue = false;

            if (closestDeadnaut <= distanceMax) {
                // The shake amplitude shrinks with distance: ±0.025 at contact, ±0.0125 at 0.375
                // away, and zero at the edge.
                float randomise = Mathf.Lerp(0.025f, 0, closestDeadnaut / distanceMax);
                usedRandom.x = UnityEngine.Random.Range(-randomise, randomise);
                usedRandom.y = UnityEngine.Random.Range(-randomise, randomise);
                deadnautIsClose = true;
                renderStatue = true;
            }

            ApplyPerMaterialProperty("_RumbleRandom", usedRandom);
            

            yield return wfs;

        }


    }

    bool renderStatue;

    protected override void OnUserInterfaceObjectUpdate() {
        if (renderStatue) {
            // The extra copy uses a zero rumble vector, so it stays still while the renderer's
            // mesh shakes.
            propertyBlock.Clear();
            propertyBlock.AddFloat("_Alpha", 0.75f);
            propertyBlock.AddFloat("_Random", 0.7f);
            propertyBlock.AddVector("_RumbleRandom", Vector4.zero);
            Graphics.DrawMesh(mesh, transform.position, Quaternion.identity, material, 0, CameraManager.Camera, 0, propertyBlock);
        }
    }

    public override void UpdateGameEntityVisibility() {
        if (Entity != null) {
            bool visible = Entity.Visibility == GameEntity.GameEntityVisibilityStates.Visible;
            // Only the Visible state shows the renderer; every other state hides it.
            Renderer.enabled = visible;
        }
    }

    public void RevealArtifact() {
        PlayUISpecialEffect(new PartitionRevealUISpecialEffect(this), false);
    }

    bool deadnautIsClose = false;

}
