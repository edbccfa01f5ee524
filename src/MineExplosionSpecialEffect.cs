using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Combat;

/// <summary>
/// Class object containing all special effect logic for mine explosion special effects.
/// </summary>
public class MineExplosionSpecialEffect : SpecialEffect
{
    private ScalableMesh waveMesh = null;
    private ScalableMesh ringMesh = null;

    private Material waveMaterial = null;
    private Material ringMaterial = null;

    private float ringExplosionSize = 0.0f;
    private float waveExplosionSize = 0.0f;

    /// <summary>
    /// Both alphas start at startingAlpha and are overwritten with a 0 to 1 value at the end of the
    /// first frame.
    /// </summary>
    private float ringAlpha = startingAlpha;
    private float waveAlpha = startingAlpha;

    private const float startingAlpha = 3.5f;

    private float fallOff = 1.0f;
    /// <summary>
    /// The radius at which both alphas reach zero and the effect ends; it must be above zero.
    /// </summary>
    private float radiusTarget = 0.6f;

    private bool damageStarted = false;
    private bool exploding = false;
    private float range = 0.0f;
    private float currentRadius = 0.0f;

    /// <summary>
    /// Set the exploding radius targeted by this mine explosion.
    /// </summary>
    /// <param name="value">The radius to target.</param>
    public void SetRadiusTarget(float value)
    {
        this.radiusTarget = value;
    }

    /// <summary>
    /// Sets all critical effects which are to be applied to this mine blast explosion if gone off.
    /// </summary>
    /// <param name="effects">List of damage critical effect templates.</param>
    public void SetCriticalEffects(List<ArtifactTemplateManager.DamageCriticals> effects)
    {
        // The effects are appended rather than replaced, so calling this twice stacks both lists.
        this.critEffects.AddRange(effects);
    }

    /// <summary>
    /// Sets the explosion damage bonus which affects the rings, explosion damage, durations of bleeds, ect.
    /// </summary>
    public void SetEffectStrength(int bonus)
    {
        this.strength = bonus;
    }

    /// <summary>
    /// Only the values 20, 40 and 60 add to the explosion scaling; any other value adds nothing.
    /// </summary>
    private int strength = 10;
    private List<ArtifactTemplateManager.DamageCriticals> critEffects = new List<ArtifactTemplateManager.DamageCriticals>();

    /// <summary>
    /// Initialise method.
    /// </summary>
    protected override void Initialise()
    {
        this.waveMesh = new ScalableMesh(SpecialEffectsManager.GetQuadMesh(), false);
        this.ringMesh = new ScalableMesh(SpecialEffectsManager.GetQuadMesh(), false);
    }

    private float deadnautBonus = 0.0f;
    public void SetDeadnautBonus(float bonus)
    {
        this.deadnautBonus = bonus;
    }

    /// <summary>
    /// Shared by every mine explosion instance and cleared before each draw.
    /// </summary>
    static MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();

    /// <summary>
    /// Main render loop of this explosion special effect.
    /// </summary>
    /// <param name="deltaTime">Delta time of time to next frame.</param>
    protected override void RenderEffect(float deltaTime)
    {
        if(this.waveMaterial == null)
        {
            this.waveMaterial = SpecialEffectsManager.GetMaterial("ShockwaveMaterial");
        }
        if(this.ringMaterial == null)
        {
            this.ringMaterial = SpecialEffectsManager.GetMaterial("ShockwaveMineRingMaterial");
        }

        // First frame
        if(!this.damageStarted)
        {
            this.damageStarted = true;
            this.exploding = true;
            // The damage coroutine is started once, on the first rendered frame, and runs each
            // frame until exploding becomes false.
            LocationGameEntity.CurrentLocation.StartCoroutine(DoExplosionDamage());
        }

        this.ringExplosionSize += 0.7f * deltaTime;
        // The wave grows faster than the ring, 1.1 against 0.7 units per second.
        this.waveExplosionSize += 1.1f * deltaTime;
        this.currentRadius = this.ringExplosionSize;

        // The damage radius is 45% of the ring size, for example 0.27 when the ring is 0.6.
        this.range = this.ringExplosionSize * 0.45f;
        this.fallOff = this.ringAlpha / MineExplosionSpecialEffect.startingAlpha;

        this.waveMesh.Scale(this.waveExplosionSize);
        this.ringMesh.Scale(this.ringExplosionSize);

        Quaternion meshRotation = Quaternion.Euler(90.0f, 0.0f, 0.0f);
        if(this.waveAlpha > 0.0f)
        {
            propertyBlock.Clear();

            propertyBlock.AddFloat("_Alpha", this.waveAlpha * 2.0f);
            // The wave colour comes from the ring material, not the wave material.
            propertyBlock.AddColor("_Color", Color.Lerp(this.ringMaterial.color, Color.white, 0.65f));

            Graphics.DrawMesh(this.waveMesh.Mesh,
                              this.Position,
                              meshRotation,
                              this.waveMaterial,
                              0,
                              CameraManager.Camera,
                              0,
                              propertyBlock);
        }

        if(this.ringAlpha > 0.0f)
        {
            propertyBlock.Clear();

            propertyBlock.AddFloat("_Alpha", ringAlpha * 2.0f);

            Graphics.DrawMesh(this.ringMesh.Mesh,
                              this.Position,
                              meshRotation,
                              this.ringMaterial,
                              0,
                              CameraManager.Camera,
                              0,
                              propertyBlock);
        }

        // This check sees the alphas from the previous frame, so the frame on which both reach
        // zero is still drawn once before destruction.
        if(this.ringAlpha == 0.0f && this.waveAlpha == 0.0f)
        {
            this.exploding = false;
            this.Destroy();
        }

        // Fades linearly with the ring radius, for example 0.5 at half of radiusTarget with a 0.7
        // growth rate.
        this.ringAlpha = Mathf.Clamp01(1.0f - (currentRadius / this.radiusTarget));
        this.waveAlpha = this.ringAlpha;
    }

    /// <summary>
    /// Clean up method.
    /// </summary>
    protected override void CleanUp()
    {
        SpecialEffectsManager.ReleaseQuadMesh(this.waveMesh.Mesh);
        SpecialEffectsManager.ReleaseQuadMesh(this.ringMesh.Mesh);
    }

    /// <summary>
    /// Applies the explosion damage and critical effects to all targets in range.
    /// </summary>
    private IEnumerator DoExplosionDamage()
    {
        var hitEntities = new HashSet<ICombatTarget>();
        // The target list is taken once, so entities created after the blast starts are never hit.
        var entities = EntityManager.GetUncastEntitiesOfType<GameEntity>().OfType<ICombatTarget>().ToArray();

        // A deadnaut bonus between 0 and 1 contributes up to 0.2 before squaring.
        float explosionS = Mathf.Lerp(0.0f, 0.2f, this.deadnautBonus);
        if(this.strength == 20)
        {
            explosionS += 0.2f;
        }
        else if(this.strength == 40)
        {
            explosionS += 0.5f;
        }
        else if(this.strength == 60)
        {
            explosionS += 0.8f;
        }
        // Squared and clamped, for example strength 40 with no bonus gives 0.25, which scales
        // duration by 1.75, potency by 2.75 and damage to 13.25.
        explosionS = Mathf.Clamp01(Mathf.Pow(explosionS, 2.0f));

        float durationModifier = Mathf.Lerp(1.0f, 4.0f, explosionS);
        float potencyModifier = Mathf.Lerp(1.0f, 8.0f, explosionS);

        float tokenDamage = Mathf.Lerp(1.0f, 50.0f, explosionS);
        while(this.exploding)
        {
            if(!LocationGameEntity.IsLocationLoaded)
            {
                // Destroying here does not stop the loop; it ends only when exploding is cleared.
                this.Destroy();
            }
            // explode logic
            for(int i = entities.Length - 1; i >= 0; i--)
            {
                var entity = entities[i];
                if (!hitEntities.Contains(entity) && entity.IsValidTarget &&
                    Vector3.Distance(this.Position, entity.Position) <= this.range)
                {
                    // Each target is hit at most once per blast, even though the radius keeps
                    // growing.
                    hitEntities.Add(entity);
                    float damage = tokenDamage;
                    if (entity is EnemyAgentGameEntity ||
                       entity is SentinelGameEntity)
                    {
                        // The modifier changes a per-target copy of the damage value, so every
                        // enemy or sentinel in the same blast is given the same modified damage.
                        CampaignConfigurationUI.ApplyDeadnautDamageModifer(ref damage);
                    }
                    entity.TakeDamage(damage);
                    // Crits are applied only to targets that survive the damage.
                    if(entity.IsValidTarget)
                    {
                        if (entity is DeadnautAgentGameEntity ||
                            entity is EnemyAgentGameEntity)
                        {
                            (entity as AgentGameEntity).ApplyCritsWithModifiedDuration(critEffects, durationModifier, potencyModifier);
                        }
                    }
                }
            }
            yield return null;
        }
    }
}
