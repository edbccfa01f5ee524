/*
 * Animates a watcher entity's skinned mesh and fades its material. On start it copies the shared
 * mesh, collects the vertices whose first bone slot is the points-anchor bone, and gives each a
 * randomly scaled target. A self-enabling coroutine then steps about every 0.02 s. Each step
 * pulses the base anchor between a shrink target and a grow target, and moves every collected
 * vertex toward its target, picking a new one on arrival. It also fades alpha toward a cap set by
 * watcher power, or down when hidden. An aggro value mixing Aggressiveness and
 * SignalDampeningStrength speeds up and enlarges all of this motion.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WatcherUserInterfaceObject : GameEntityUserInterfaceObject<WatcherGameEntity>
{
    [SerializeField]
    private Transform pointsAnchor;
    [SerializeField]
    private Transform baseAnchor;
    /// <summary>
    /// Vertex movement rate in mesh units per second, scaled up to double at full aggro.
    /// </summary>
    [SerializeField, Range(0.1f, 5.0f)]
    private float speed = 0.1f;

    private SkinnedMeshRenderer meshRenderer;
    private Mesh mesh;

    /// <summary>
    /// Rest-pose positions that every new target is scaled from; currentVertPositions is the array
    /// written back to the mesh each step.
    /// </summary>
    private Vector3[] meshVerticies;
    private Vector3[] currentVertPositions;
    private Vector3[] vertTargets;

    /// <summary>
    /// Indices of the vertices the coroutine moves.
    /// </summary>
    private List<int> points;

    private Vector3 baseAnchorOriginalScale;
    private Vector3 baseAnchorTargetScale;
    private bool baseExpanding = false;

    private bool isVisible = false;


    protected override void OnGameEntityUserInterfaceObjectStart()
    {
        // Mesh setup runs only in play mode, but the base target, the coroutine and the zero alpha
        // are applied in both cases.
        if (Application.isPlaying)
        {
            baseAnchorOriginalScale = baseAnchor.localScale;

            meshRenderer = (SkinnedMeshRenderer)renderer;
            // Instantiate gives this object its own mesh copy, so vertex edits leave the shared
            // asset untouched.
            mesh = Instantiate(meshRenderer.sharedMesh);
            meshVerticies = mesh.vertices;
            currentVertPositions = mesh.vertices;
            vertTargets = mesh.vertices;

            meshRenderer.sharedMesh = mesh;

            points = new List<int>();

            // If pointsAnchor is not among the bones, groupId stays 0 and bone 0's vertices are
            // used.
            int groupId = 0;
            for (int i = 0; i < meshRenderer.bones.Length; i++)
            {
                if (meshRenderer.bones[i] == pointsAnchor)
                {
                    groupId = i;
                    break;
                }
            }

            for (int i = 0; i < mesh.boneWeights.Length; i++)
            {
                BoneWeight weight = mesh.boneWeights[i];

                // Only the first bone slot of each vertex is checked, and it needs a positive
                // weight.
                if (weight.boneIndex0 == groupId && weight.weight0 > 0)
                    points.Add(i);
            }

            currentVertPositions = mesh.vertices;

            // Init targets
            for (int i = 0; i < points.Count; i++)
            {
                int vertIndex = points[i];
                SetNewVertexTarget(vertIndex);
            }
        }

        SetNewBaseTargetScale();

        StartSelfEnablingCoroutine(DoWatcherAnimation());

        ApplyPerMaterialProperty("_Alpha", 0f);
    }


    public void SetVisibility(bool visible)
    {
        this.isVisible = visible;
    }


    private IEnumerator DoWatcherAnimation()
    {
        var wfs = new WaitForSeconds(0.02f);

        Vector3 baseScaleVelocity = Vector3.zero;

        while (true)
        {
            // Strength is mapped over 0 to 8 and clamped by Lerp, then averaged with
            // Aggressiveness. For example, 0.6 and 4 give (0.6 + 0.5) / 2 = 0.55.
            float aggro = (Entity.Aggressiveness + Mathf.Lerp(0.0f, 1.0f, Entity.SignalDampeningStrength / 8.0f)) / 2.0f;

            // Smoothing time falls from 0.5 s at aggro 0 to 0.35 s at aggro 1.
            baseAnchor.localScale = Vector3.SmoothDamp(baseAnchor.localScale, baseAnchorTargetScale, ref baseScaleVelocity, 0.5f * Mathf.Lerp(1.0f, 0.7f, aggro));

            // Within 0.05 of the target, the next call flips to the opposite target.
            if (Vector3.Distance(baseAnchor.localScale, baseAnchorTargetScale) <= 0.05f)
                SetNewBaseTargetScale();

            foreach (int point in points)
            {
                currentVertPositions[point] = Vector3.MoveTowards(currentVertPositions[point],
                                                                  vertTargets[point],
                                                                  speed * Time.deltaTime * Mathf.Lerp(1.0f, 2.0f, aggro));

                // The exact comparison works because MoveTowards returns the target itself once it
                // is within reach.
                if (currentVertPositions[point] == vertTargets[point])
                    SetNewVertexTarget(point);
            }

            // The whole array is assigned back, then bounds and normals are recomputed to match
            // the moved vertices.
            mesh.vertices = currentVertPositions;
            mesh.RecalculateBounds();
            mesh.RecalculateNormals();

            if (isVisible)
            {
                float currentAlpha = this.MaterialBlockAlpha;
                // The alpha cap runs from 0.25 at WatcherPower 0 to 1 at 1; alpha moves toward it
                // by 5 per second.
                float maxAlpha = Mathf.Lerp(0.25f, 1.0f, Entity.WatcherPower);
                if (currentAlpha > maxAlpha) // Fade out
                {
                    float alphaDelta = 5.0f * Time.deltaTime;
                    Fade(-alphaDelta, 0.0f, maxAlpha);
                }
                else if (currentAlpha < maxAlpha) // Fade in
                {
                    float alphaDelta = 5.0f * Time.deltaTime;
                    Fade(alphaDelta, 0.0f, maxAlpha);
                }
            }
            else
            {
                float alphaDelta = -5.0f * Time.deltaTime;
                Fade(alphaDelta, 0.0f, float.NaN);
            }

            yield return wfs;
        }
    }


    private void SetNewVertexTarget(int index)
    {
        float aggro = (Entity.Aggressiveness + Mathf.Lerp(0.0f, 1.0f, Entity.SignalDampeningStrength / 8.0f)) / 2.0f;

        // The random factor of 0.8 to 1.2 is multiplied by up to 1.5, so at aggro 1 a vertex
        // targets 1.2 to 1.8 times its rest position.
        float randoScale = UnityEngine.Random.Range(0.8f, 1.2f) * Mathf.Lerp(1.0f, 1.5f, aggro);
        Vector3 scale = new Vector3(randoScale, randoScale, randoScale);
        vertTargets[index] = Vector3.Scale(meshVerticies[index], scale);
    }
    private void SetNewBaseTargetScale()
    {
        float aggro = (Entity.Aggressiveness + Mathf.Lerp(0.0f, 1.0f, Entity.SignalDampeningStrength / 8.0f)) / 2.0f;

        // Alternates between 0.9 and 1.1 of the original scale, both multiplied by 1 down to 0.8
        // with aggro; at aggro 1 the targets are 0.72 and 0.88.
        if (baseExpanding)
        {
            baseAnchorTargetScale = baseAnchorOriginalScale * 0.9f;
            baseAnchorTargetScale *= Mathf.Lerp(1.0f, 0.8f, aggro);
        }
        else
        {
            baseAnchorTargetScale = baseAnchorOriginalScale * 1.1f;
            baseAnchorTargetScale *= Mathf.Lerp(1.0f, 0.8f, aggro);
        }

        baseExpanding = !baseExpanding;
    }
}
