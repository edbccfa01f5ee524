using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Vectrosity;

public class PowerNodeUserInterfaceObject : GameEntityUserInterfaceObject<PowerNodeGameEntity>
{
    [SerializeField, Range(0f, 1f)]
    private float powerLevel = 0.5f;
    [SerializeField]
    private Transform scaleAnchor;
    [SerializeField]
    private Transform baseAnchor;
    [SerializeField]
    private Vector3 lowerBoundScale;
    [SerializeField]
    private Vector3 upperBoundScale;
    [SerializeField]
    private Material subPowerLineMaterial;

    private static Material sharedPowerNodeMaterial;
    public bool enableDebug;

    private bool nodeTypeSet;
    private float velocity;
    private float pulseVelocity;
    private float nodeAlpha = 1f;
    private bool alphaUp;
    private Color powerColour;
    private float damageDelay;

    /// <summary>
    /// Sets this user interface object as a minor node.
    /// </summary>
    public void SetAsMinorNode()
    {
    }

    /// <summary>
    /// Sets this user interface object to a major node.
    /// </summary>
    public void SetAsMajorNode()
    {
    }

    /// <summary>
    /// Updates the power level and scale of the user interface object to reflect the change.
    /// </summary>
    /// <param name="power">The desired power level.</param>
    public void UpdatePowerLevel(float power)
    {
        this.powerLevel = power;

        // Mod the scale anchor, if it exists, to reflect the new power level.
        if (this.scaleAnchor != null)
        {
            // Clamping means powers outside 0 to 1 still give a scale between the two bounds; 0.5
            // gives the midpoint of lowerBoundScale and upperBoundScale.
            this.scaleAnchor.localScale = Vector3.Lerp(this.lowerBoundScale, this.upperBoundScale, Mathf.Clamp01(this.powerLevel));
        }
    }

    /// <summary>
    /// Setup the user interface object.
    /// </summary>
    protected override void OnGameEntityUserInterfaceObjectStart()
    {
        if (sharedPowerNodeMaterial == null)
        {
            // One copy is shared by every power node, so the keyword is enabled once and the scene
            // material stays untouched; the first node to start decides the source material.
            sharedPowerNodeMaterial = Instantiate(this.Renderer.sharedMaterial);
            sharedPowerNodeMaterial.EnableKeyword("TWO_COLOUR");
        }

        // The colour must be read before the shared material replaces this renderer's, or every
        // node would pick up the shared copy's colour.
        this.powerColour = this.Renderer.sharedMaterial.GetColor("_Color");
        this.Renderer.sharedMaterial = sharedPowerNodeMaterial;
    }

    /// <summary>
    /// Update the power level shader uniform to reflect the power level field.
    /// </summary>
    protected override void OnUserInterfaceObjectValidate()
    {
        // Only editor tweaks outside play mode rescale the node; while playing, the update loop
        // drives the power level.
        if (Application.isPlaying == true)
        {
            return;
        }

        this.UpdatePowerLevel(this.powerLevel);
    }

    /// <summary>
    /// Generate a list of sub power lines.
    /// </summary>
    /// <param name="location">The location to generate the lines from.</param>
    public static Dictionary<GameEntity, VectorLine> GenerateSubPowerLines(LocationGameEntity location)
    {
        const int kEstimatedLineCount = 128;

        var subPowerTable = new Dictionary<GameEntity, VectorLine>(kEstimatedLineCount);

        var entities = new List<GameEntity>(kEstimatedLineCount);
        EntityManager.GetEntitiesOfTypes(entities, typeof(SentinelGameEntity), typeof(DoorGameEntity), typeof(PowerControllerGameEntity));

        var nodes = new HashSet<PowerNodeGameEntity>(EntityManager.GetEntitiesOfType<PowerNodeGameEntity>());
        // Callers get null rather than an empty table when the level has no power nodes.
        if (nodes.Count == 0)
        {
            // No lines can be drawn.
            return null;
        }

        // Every line uses the material set on the first node found, and the render queue is
        // changed on that asset itself rather than on a copy.
        var material = nodes.First().GetUserInterfaceObject<PowerNodeUserInterfaceObject>().subPowerLineMaterial;
        material.renderQueue = 2995;

        foreach (GameEntity entity in entities)
        {
            if (MonoBehaviourBase.IsNullOrDestroyed(entity) == true)
            {
                continue;
            }

            PartitionGameEntity entityPartition;
            // Doors don't have their partition set until the level has fully loaded, and the level is *finished* once all the sub power lines are loaded, therefore we just grab the partition they are set to occupy.
            if (entity is DoorGameEntity)
            {
                entityPartition = (entity as IGameEntityHackable).OccupiedPartition;
            }
            else
            {
                entityPartition = location.GetPartitionForWorldPosition(entity.transform.position);
            }

            if (entityPartition == null)
            {
                continue;
            }

            // The linked node is the one at the same model position as the partition's transform;
            // when several match, the first one found wins.
            var linkedPowerNode = nodes.FirstOrDefault(x => location.WorldToModelPosition(x.transform.position) == location.WorldToModelPosition(entityPartition.transform.position));
            if (linkedPowerNode == null) // A pylon can lack a power point in some cases, these are ignored.
            {
                continue;
            }

            var nodePosition = linkedPowerNode.transform.position;
            var linkedEntityPosition = entity.transform.position;

            var poweredInterface = entity as IGameEntityPowered;
            if (poweredInterface != null)
            {
                linkedEntityPosition += poweredInterface.PowerPointWorldOffset;
            }

            // The line rises from the node, runs across at that height and drops to the entity's
            // power point: node, raised point, corner, corner or end, end.
            var points = new Vector3[5];
            points[0] = nodePosition;

            if (entity is PowerControllerGameEntity || entity is SentinelGameEntity)
            {
                // Controllers and sentinels get a lower rise (0.075) than doors (0.15).
                points[1] = nodePosition + (Vector3.up * 0.075f);
            }
            else
            {
                points[1] = nodePosition + (Vector3.up * 0.15f);
            }

            points[2] = new Vector3(linkedEntityPosition.x, points[1].y, linkedEntityPosition.z);

            VectorLine line;
            // When the node and entity differ on both x and z, the run gets an extra corner so it
            // stays axis aligned. The first leg follows the longer difference: with dx 1 and dz 3
            // the corner keeps the node's x and so runs along z first.
            if (nodePosition.x != linkedEntityPosition.x && nodePosition.z != linkedEntityPosition.z)
            {
                points[3] = points[2];
                var test = new Vector3(Mathf.Abs(nodePosition.x - linkedEntityPosition.x), 0f, Mathf.Abs(nodePosition.z - linkedEntityPosition.z));
                if (test.x < test.z)
                {
                    points[2].x = nodePosition.x;
                }
                else
                {
                    points[2].z = nodePosition.z;
                }
            }
            else
            {
                // When they share x or z, one straight run is enough, and the last two points are
                // the same.
                points[3] = linkedEntityPosition;
            }

            points[4] = linkedEntityPosition;

            line = new VectorLine("Sub power line: " + entity.name, points, material, 5f, LineType.Continuous, Joins.Fill);
            line.renderCamera = CameraManager.Camera;
            line.continuousTexture = true;
            line.vectorObject.transform.parent = NodeGameEntity.GetNodeAnchor<PowerNodeGameEntity>().transform;

            // Add throws if an entity were listed twice, so each entity must appear only once in
            // the list.
            subPowerTable.Add(entity, line);
        }

        return subPowerTable;
    }

    /// <summary>
    /// Updates the visual interface state.
    /// </summary>
    protected override void OnUserInterfaceObjectUpdate()
    {
        if (this.enableDebug)
        {
            gameObject.name = string.Format("PowerNode: {0}", this.Entity.PowerLevel);
        }

        // Determine if the node type has been set.
        if (this.nodeTypeSet == false)
        {
            var nodeType = this.Entity.NodeType;
            // nodeTypeSet is never set to true here, so this check runs on every update.
            if (nodeType == NodeGameEntity.Node<Point>.NodeTypes.Major)
            {
                this.SetAsMajorNode();
            }
            else if (nodeType == NodeGameEntity.Node<Point>.NodeTypes.Minor)
            {
                this.SetAsMinorNode();
            }
            else if (nodeType == NodeGameEntity.Node<Point>.NodeTypes.Connection)
            {
                // Connection nodes are hidden because they have no visual.
                this.gameObject.SetActive(false);
            }
        }

        // Update the power level to reflect the entity's power level. This is used for animation effect.
        var realPowerLevel = this.Entity.PowerLevel;
        if (this.powerLevel != realPowerLevel)
        {
            // The shown level eases towards the real one over about 0.25 seconds and snaps once
            // within 0.01, so the scale stops being updated when it settles.
            this.powerLevel = Mathf.SmoothDamp(this.powerLevel, realPowerLevel, ref this.velocity, 0.25f);
            if (Mathf.Abs(this.powerLevel - realPowerLevel) <= 0.01f)
            {
                this.powerLevel = realPowerLevel;
            }

            this.UpdatePowerLevel(this.powerLevel);
        }

        if (this.Entity.IsDamaged == false)
        {
            // Nodes pulse to visually reflect power.
            this.ApplyPerMaterialProperty("_Color", Color.Lerp(this.powerColour * 0.75f, this.powerColour, this.nodeAlpha));
            if (this.alphaUp == true)
            {
                // The pulse gets faster as power rises: smooth time is 1.05 minus power, so 0.05 s
                // at full power and 1.05 s at none. Direction flips within 0.01 of each end.
                this.nodeAlpha = Mathf.SmoothDamp(this.nodeAlpha, 1f, ref this.pulseVelocity, 1.05f - this.powerLevel);
                if (Mathf.Abs(this.nodeAlpha - 1f) <= 0.01f)
                {
                    this.alphaUp = false;
                }
            }
            else
            {
                this.nodeAlpha = Mathf.SmoothDamp(this.nodeAlpha, 0f, ref this.pulseVelocity, 1.05f - this.powerLevel);
                if (Mathf.Abs(this.nodeAlpha) <= 0.01f)
                {
                    this.alphaUp = true;
                }
            }
        }
        else
        {
            // Damaged nodes drive _Alpha, not _Color, and jump to a random alpha between 0.4 and
            // 0.95 every 0.1 to 0.2 seconds to flicker.
            this.ApplyPerMaterialProperty("_Alpha", this.nodeAlpha);
            if (TimeManager.Time > this.damageDelay)
            {
                this.nodeAlpha = UnityEngine.Random.Range(0.4f, 0.95f);
                this.damageDelay = TimeManager.Time + UnityEngine.Random.Range(0.1f, 0.2f);
            }
        }
    }
}
