using UnityEngine;

/// <summary>
/// Draws the projectile of a ranged attack as one quad lying on the floor plane: a tracer that
/// travels with a bullet, a beam stretched from its origin to its head, an orb carried by a blast
/// charge, or the growing burst of a blast going off. Effects with a duration fade out over it.
/// </summary>
public class ProjectileSpecialEffect : SpecialEffect
{
    public enum Styles
    {
        Tracer,
        Beam,
        Orb,
        Burst
    }

    /// <summary>
    /// Name of the special effects material every projectile is drawn with.
    /// </summary>
    private const string materialName = "ProjectileMaterial";

    private Styles style;

    /// <summary>
    /// Width of a tracer or beam, or the diameter of an orb or (fully grown) burst.
    /// </summary>
    private float size;

    private Color colour;

    /// <summary>
    /// Seconds over which the effect fades; infinite for effects that last as long as their
    /// projectile.
    /// </summary>
    private float duration;

    private ScalableMesh quad = null;

    private Material material = null;

    private bool materialLoaded = false;

    public ProjectileSpecialEffect(Styles effectStyle, float effectSize, Color effectColour, float effectDuration = float.PositiveInfinity)
    {
        style = effectStyle;
        size = effectSize;
        colour = effectColour;
        duration = effectDuration;

        if (!float.IsInfinity(duration))
        {
            SetLifetime(duration);
        }
    }

    /// <summary>
    /// Nothing to prepare: the mesh and material are taken on the first rendered frame.
    /// </summary>
    protected override void Initialise()
    {
    }

    protected override void RenderEffect(float deltaTime)
    {
        if (!materialLoaded)
        {
            material = SpecialEffectsManager.GetMaterial(materialName);
            materialLoaded = true;
        }

        if (material == null)
        {
            return;
        }

        if (quad == null)
        {
            quad = new ScalableMesh(SpecialEffectsManager.GetQuadMesh(), false);
        }

        float alpha = (float.IsInfinity(duration) || duration <= 0f) ? 1f : Mathf.Clamp01(Lifetime / duration);

        // The quad lies in its XY plane; this turns it flat with its Y axis pointing forward.
        Quaternion flat = Quaternion.Euler(90f, 0f, 0f);
        Vector3 position = Position;
        Quaternion rotation = flat;
        Vector3 scale = new Vector3(size, size, 1f);

        switch (style)
        {
            case Styles.Tracer:
                {
                    Vector3 heading = Target - Origin;
                    if (heading != Vector3.zero)
                    {
                        rotation = Quaternion.LookRotation(heading) * flat;
                    }
                    scale = new Vector3(size, size * 4f, 1f);
                }
                break;

            case Styles.Beam:
                {
                    Vector3 span = Position - Origin;
                    float length = Vector3.Distance(Origin, Position);
                    position = (Origin + Position) * 0.5f;
                    if (span != Vector3.zero)
                    {
                        rotation = Quaternion.LookRotation(span) * flat;
                    }
                    scale = new Vector3(size, Mathf.Max(size, length), 1f);
                }
                break;

            case Styles.Burst:
                {
                    // Grows from a quarter of its size to full size as it fades.
                    float grown = size * Mathf.Lerp(0.25f, 1f, 1f - alpha);
                    scale = new Vector3(grown, grown, 1f);
                }
                break;
        }

        quad.Scale(scale);

        MaterialPropertyBlock propertyBlock = SpecialEffectsManager.SharedMaterialBlock;
        propertyBlock.Clear();
        propertyBlock.AddFloat("_Alpha", alpha);
        propertyBlock.AddColor("_Color", colour);

        Graphics.DrawMesh(quad.Mesh, position, rotation, material, 0, CameraManager.Camera, 0, propertyBlock);
    }

    protected override void CleanUp()
    {
        if (quad != null)
        {
            SpecialEffectsManager.ReleaseQuadMesh(quad.Mesh);
            quad = null;
        }
    }
}
