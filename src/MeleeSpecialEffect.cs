using UnityEngine;
using System.Collections.Generic;
using Combat;

/// <summary>
/// Class object containing all special effect logic to create a single melee special effect instance.
/// </summary>
public class MeleeSpecialEffect : SpecialEffect
{
    /// <summary>
    /// Cache of render materials keyed by attacker type, shared by every melee effect; each entry
    /// is a copy made once per type and kept for the life of the program.
    /// </summary>
    private static Dictionary<System.Type, Material> attackerMaterials = new Dictionary<System.Type, Material>();

    /// <summary>
    /// The combat attacker entity which is launching the attack.
    /// </summary>
    private ICombatAttacker meleeAttacker = null;

    /// <summary>
    /// The combat target entity which is being attacked.
    /// </summary>
    private ICombatTarget meleeTarget = null;

    /// <summary>
    /// Reference to the quad mesh instance used to render this special effect instance.
    /// </summary>
    private Mesh quadMesh = null;

    /// <summary>
    /// Reference to the attacking entity material used to render this special effect instance.
    /// </summary>
    private Material attackMaterial = null;

    /// <summary>
    /// Material colour blended three quarters of the way to white; computed once on the first
    /// rendered frame.
    /// </summary>
    private Color attackColour;

    /// <summary>
    /// World position of this special effect instance.
    /// </summary>
    private Vector3 specialEffectPosition = new Vector3();

    /// <summary>
    /// Starting world position of this special effect instance.
    /// </summary>
    private Vector3 startingPosition = new Vector3();

    /// <summary>
    /// End world position of this special effect instance.
    /// </summary>
    private Vector3 endPosition = new Vector3();

    /// <summary>
    /// Whether this melee special effect context is invalid.
    /// </summary>
    private bool attackInvalid = false;

    /// <summary>
    /// Whether this melee special effect instance has been initialised.
    /// </summary>
    private bool initialised = false;

    /// <summary>
    /// The total distance that needs to be travelled by this special effect instance for the attack to land.
    /// </summary>
    private float totalDistance = 0.0f;

    /// <summary>
    /// Default constructor.
    /// </summary>
    public MeleeSpecialEffect(ICombatAttacker attacker, ICombatTarget target)
    {
        this.meleeAttacker = attacker;
        this.meleeTarget = target;
        // Validation runs at construction, but the effect is only destroyed on its first rendered
        // frame.
        CheckEffectParameters();
    }

    /// <summary>
    /// Initialise any additional logic here.
    /// </summary>
    protected override void Initialise()
    {
        //NOP
    }

    /// <summary>
    /// Checks whether this attack instance is performed by a valid attack by game entity.
    /// </summary>
    private void CheckEffectParameters()
    {
        if (this.meleeAttacker == null || this.meleeTarget == null)
        {
            this.attackInvalid = true;
            return;
        }
        // Both sides must also be GameEntity instances, because material lookup and positions rely
        // on the entity objects.
        if(this.meleeAttacker as GameEntity == null)
        {
            this.attackInvalid = true;
            return;
        }
        if(this.meleeTarget as GameEntity == null)
        {
            this.attackInvalid = true;
            return;
        }
    }

    /// <summary>
    /// Attack method occurring every frame while the effect plays.
    /// </summary>
    /// <param name="deltaTime">Delta time to next frame.</param>
    protected override void RenderEffect(float deltaTime)
    {
        if(this.attackInvalid)
        {
            this.Destroy();
            return;
        }
        if(!this.initialised)
        {
            this.quadMesh = SpecialEffectsManager.GetQuadMesh();
            MeshUtilities.ScaleMesh(ref this.quadMesh, null, 0.35f);

            // The cache key defaults to the attacker's runtime type, so all attackers of one type
            // share one material.
            System.Type attackerType = this.meleeAttacker.GetType();

            // if its a robot, pull material for their zombie if they are one
            if(this.meleeAttacker is EnemyAgentGameEntity &&
               (this.meleeAttacker as EnemyAgentGameEntity).IsZombieDeadnaut)
            {
                // A zombie robot is keyed as a Deadnaut, so it reuses the Deadnaut material from
                // the cache when one exists.
                attackerType = typeof(DeadnautAgentGameEntity);
            }

            if(!attackerMaterials.TryGetValue(attackerType, out this.attackMaterial))
            {
                this.attackMaterial = Object.Instantiate((this.meleeAttacker as GameEntity).GetUserInterfaceObject<UserInterfaceObject>().Renderer.sharedMaterial);
                // Drawing one queue slot later makes the strike render after the attacker's own
                // material.
                this.attackMaterial.renderQueue = this.attackMaterial.renderQueue + 1;
                attackerMaterials.Add(attackerType, attackMaterial);
            }

            this.attackColour = Color.Lerp(attackMaterial.color, Color.white, 0.75f);

            this.startingPosition = this.meleeAttacker.Position;
            this.endPosition = this.meleeTarget.Position;

            this.specialEffectPosition = this.startingPosition;
            // Captured once, so a target that moves afterwards does not retarget the strike; a
            // zero distance makes alpha divide by zero on the next line.
            this.totalDistance = Vector3.Distance(this.startingPosition, this.endPosition);

            this.initialised = true;
        }

        float distanceLeft = Vector3.Distance(this.specialEffectPosition, this.endPosition);
        // Fraction of the path still to travel, for example 0.5 when half way; it fades the quad
        // from 1.0 down to 0.1.
        float alpha = distanceLeft / this.totalDistance;
        // The effect ends on arrival, or straight away when more than 0.25 world units remain, so
        // only strikes that start within that distance are drawn.
        if (alpha == 0.0f || this.specialEffectPosition == this.endPosition || distanceLeft > 0.25f)
        {
            // attack is over, release this special effect and terminate the excution
            this.Destroy();
            return;
        }
        else
        {
            MaterialPropertyBlock propertyBlock = SpecialEffectsManager.SharedMaterialBlock;
            propertyBlock.Clear();
            propertyBlock.AddFloat("_Alpha", Mathf.Lerp(0.1f, 1.0f, alpha));
            propertyBlock.AddColor("_Color", attackColour);

            // Moves 1.5 world units per second, so a 0.25 unit strike lasts about a sixth of a
            // second.
            this.specialEffectPosition = Vector3.MoveTowards(this.specialEffectPosition, this.endPosition, 1.5f * deltaTime);
            Graphics.DrawMesh(this.quadMesh,
                              this.specialEffectPosition,
                              Quaternion.identity,
                              this.attackMaterial,
                              0,
                              CameraManager.Camera,
                              0,
                              propertyBlock);
        }
    }

    /// <summary>
    /// Clean up any additional logic here.
    /// </summary>
    protected override void CleanUp()
    {
        if(this.quadMesh != null)
        {
            // The mesh is handed back only if it was taken, which happens only after the first
            // valid frame.
            SpecialEffectsManager.ReleaseQuadMesh(quadMesh);
        }
    }
}
