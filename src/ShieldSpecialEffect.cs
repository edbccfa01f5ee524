/*
 * Draws a shield as a quad on the target agent each frame, plus a line from source to target when
 * the two differ. Materials and lines come from static pools keyed by material name, and CleanUp
 * returns them there for later shields. The effect destroys itself once the target is gone, the
 * source is gone or dead, or a self-shielded agent dies. A strength change sets a flag that
 * rescales the quad on the next render.
 */
using System;
using System.Collections.Generic;
using Vectrosity;
using UnityEngine;

public class ShieldSpecialEffect : SpecialEffect
{
	private const float shieldLineWidth = 10f;

	public float ShieldStrength
	{
		get
		{
			return this.shieldStrength;
		}
		set
		{
			// The raw value is compared before clamping, so setting 2 while the strength is 1
			// still flags a rescale.
			if (this.shieldStrength != value)
			{
				this.updateMesh = true;
			}
			this.shieldStrength = Mathf.Clamp01(value);
		}
	}

	public float ShieldRange
	{
		get
		{
			return this.shieldRange;
		}
		set
		{
			this.shieldRange = Mathf.Clamp01(value);
		}
	}

	public bool IsBroken { get; set; }

	/// <summary>
	/// The base constructor has already called the overridden Initialise with no source or target,
	/// which counts as a self shield and takes a material and quad for the default name. CleanUp
	/// returns those, then the fields are set and Initialise runs again with the real values and
	/// material name.
	/// </summary>
	public ShieldSpecialEffect(AgentGameEntity source, AgentGameEntity target, string shieldMaterialName = null)
	{
		this.CleanUp();
		this.shieldSource = source;
		this.shieldTarget = target;
		this.IsBroken = false;
		if (shieldMaterialName != null)
		{
			this.materialName = shieldMaterialName;
		}
		this.Initialise();
	}

	protected override void Initialise()
	{
		// One property block is shared by every shield and is cleared before each use.
		if (ShieldSpecialEffect.propertyBlock == null)
		{
			ShieldSpecialEffect.propertyBlock = new MaterialPropertyBlock();
		}
		Stack<Material> stack;
		if (!ShieldSpecialEffect.shieldMaterials.TryGetValue(this.materialName, out stack))
		{
			stack = new Stack<Material>(8);
			ShieldSpecialEffect.shieldMaterials.Add(this.materialName, stack);
		}
		// An empty pool gets a fresh copy of the named material, so no two live shields hold the
		// same pooled instance.
		if (stack.Count == 0)
		{
			this.shieldMaterial = UnityEngine.Object.Instantiate(SpecialEffectsManager.GetMaterial(this.materialName, false));
		}
		else
		{
			this.shieldMaterial = stack.Pop();
		}
		if (ShieldSpecialEffect.shieldLines == null)
		{
			ShieldSpecialEffect.shieldLines = new Stack<VectorLine>(8);
		}
		// Black marks the colour as not yet computed. It is worked out once, 40 percent of the way
		// from cyan toward white.
		if (ShieldSpecialEffect.altShieldColour == Color.black)
		{
			ShieldSpecialEffect.altShieldColour = Color.Lerp(UserInterfaceManager.Colours.Cyan, UserInterfaceManager.Colours.White, 0.4f);
		}
		this.quadMesh = SpecialEffectsManager.GetQuadMesh();
		this.quadMeshVerts = this.quadMesh.vertices;
		// Starts near zero, so the quad begins at about 0.35 scale. Because updateMesh starts
		// true, the first render rescales it to the real strength, for example 0.45 for a strength
		// of 0.5.
		this.shieldStrength = 0.001f;
		MeshUtilities.ScaleMesh(ref this.quadMesh, this.quadMeshVerts, Mathf.Lerp(0.35f, 0.55f, this.shieldStrength));
		this.isSelfShield = (this.shieldTarget == this.shieldSource);
		if (!this.isSelfShield)
		{
			// A pooled line is reused by moving its three points to the source, the midpoint and
			// the target.
			if (ShieldSpecialEffect.shieldLines.Count > 0)
			{
				this.shieldLine = ShieldSpecialEffect.shieldLines.Pop();
				this.shieldLine.points3[0] = this.shieldSource.transform.position;
				this.shieldLine.points3[2] = this.shieldTarget.transform.position;
				this.shieldLine.points3[1] = Vector3.Lerp(this.shieldLine.points3[0], this.shieldLine.points3[2], 0.5f);
			}
			else
			{
				Material lineMaterial = SpecialEffectsManager.GetMaterial("ShieldLineMaterial", false);
				this.shieldLine = new VectorLine("Shield line", new Vector3[]
				{
					this.shieldSource.transform.position,
					Vector3.Lerp(this.shieldSource.transform.position, this.shieldTarget.transform.position, 0.5f),
					this.shieldTarget.transform.position
				}, lineMaterial, shieldLineWidth, LineType.Continuous, Joins.None);
				this.shieldLine.renderCamera = CameraManager.Camera;
				this.shieldLine.continuousTexture = true;
				this.shieldLine.smoothWidth = true;
				this.shieldLine.SetWidth(25f);
				this.shieldLine.AttachToVectorLineHolder();
			}
			// Cached so the line's alpha and colour can be set each frame through the property
			// block.
			this.shieldLineRenderer = (this.shieldLine.vectorObject.renderer as MeshRenderer);
		}
	}

	protected override void RenderEffect(float deltaTime)
	{
		if (!LocationGameEntity.IsLocationLoaded)
		{
			return;
		}
		// The Unity object test is false once the target has been destroyed.
		if (!this.shieldTarget)
		{
			this.Destroy();
			return;
		}
		// A self shield ends when its agent dies. A shield on another agent ends only through the
		// source check below.
		if (this.isSelfShield && this.shieldTarget.IsDead)
		{
			this.Destroy();
			return;
		}
		if (!this.shieldSource || this.shieldSource.IsDead)
		{
			this.Destroy();
			return;
		}
		// The pause check comes after the end checks, so a dead source still removes the effect
		// while time is paused.
		if (TimeManager.IsTimePaused)
		{
			return;
		}
		DeadnautAgentGameEntity deadnautAgentGameEntity = this.shieldTarget as DeadnautAgentGameEntity;
		EnemyAgentGameEntity enemyAgentGameEntity = this.shieldTarget as EnemyAgentGameEntity;
		if (this.shieldLine != null)
		{
			// A broken shield hides its line but still draws the quad.
			this.shieldLine.active = (!this.IsBroken);
			if (!this.IsBroken)
			{
				ShieldSpecialEffect.propertyBlock.Clear();
				ShieldSpecialEffect.propertyBlock.AddFloat("_Alpha", this.shieldRange);
				if (this.shieldTarget is EnemyAgentGameEntity)
				{
					ShieldSpecialEffect.propertyBlock.AddColor("_Color", new Color(1f, 0.258f, 0.258f));
				}
				this.shieldLineRenderer.SetPropertyBlock(ShieldSpecialEffect.propertyBlock);
				this.shieldLine.points3[0] = this.shieldSource.transform.position;
				this.shieldLine.points3[2] = this.shieldTarget.transform.position;
				this.shieldLine.points3[1] = Vector3.Lerp(this.shieldLine.points3[0], this.shieldLine.points3[2], 0.5f);
				this.shieldLine.Draw3D();
			}
		}
		float valuePulse = 1f;
		Vector2 randomNumbers = Vector2.zero;
		// Pulse and random offsets come from the target's interface object so the shield follows
		// that agent's own pulse. Other agent types keep a pulse of 1 and zero offsets.
		if (deadnautAgentGameEntity != null)
		{
			this.shieldTarget.GetUserInterfaceObject<DeadnautAgentUserInterfaceObject>().GetPulseValues(out valuePulse, out randomNumbers);
		}
		else if (enemyAgentGameEntity != null)
		{
			this.shieldTarget.GetUserInterfaceObject<EnemyAgentUserInterfaceObject>().GetPulseValues(out valuePulse, out randomNumbers);
		}
		ShieldSpecialEffect.propertyBlock.Clear();
		if (this.isSelfShield)
		{
			if (deadnautAgentGameEntity != null)
			{
				ShieldSpecialEffect.propertyBlock.AddColor("_Color", ShieldSpecialEffect.altShieldColour);
			}
			ShieldSpecialEffect.propertyBlock.AddFloat("_Alpha", 0.75f);
		}
		else
		{
			if (deadnautAgentGameEntity != null)
			{
				ShieldSpecialEffect.propertyBlock.AddColor("_Color", UserInterfaceManager.Colours.Cyan);
			}
			// For example, a pulse of 1 and a strength of 0.5 give an alpha of 0.55.
			ShieldSpecialEffect.propertyBlock.AddFloat("_Alpha", valuePulse * 1.1f * this.shieldStrength);
		}
		ShieldSpecialEffect.propertyBlock.AddFloat("_RandomX", randomNumbers.x);
		ShieldSpecialEffect.propertyBlock.AddFloat("_RandomY", randomNumbers.y);
		// The scale runs from 0.35 at zero strength to 0.55 at full strength.
		if (this.updateMesh)
		{
			MeshUtilities.ScaleMesh(ref this.quadMesh, this.quadMeshVerts, Mathf.Lerp(0.35f, 0.55f, this.shieldStrength));
			this.updateMesh = false;
		}
		Graphics.DrawMesh(this.quadMesh, this.shieldTarget.transform.position, Quaternion.identity, this.shieldMaterial, 0, CameraManager.Camera, 0, ShieldSpecialEffect.propertyBlock);
	}

	/// <summary>
	/// Returns the deactivated line and the material to their static pools and releases the quad
	/// mesh. A material name with no pool yet gets one here.
	/// </summary>
	protected override void CleanUp()
	{
		if (this.shieldLine != null)
		{
			this.shieldLine.active = false;
			ShieldSpecialEffect.shieldLines.Push(this.shieldLine);
			this.shieldLine = null;
		}
		SpecialEffectsManager.ReleaseQuadMesh(this.quadMesh);
		Stack<Material> stack;
		if (!ShieldSpecialEffect.shieldMaterials.TryGetValue(this.materialName, out stack))
		{
			stack = new Stack<Material>(8);
			ShieldSpecialEffect.shieldMaterials.Add(this.materialName, stack);
		}
		stack.Push(this.shieldMaterial);
		this.shieldMaterial = null;
	}

	private bool updateMesh = true;

	private float shieldStrength = 1f;

	private float shieldRange = 1f;

	private string materialName = "ShieldMaterial";

	private static Dictionary<string, Stack<Material>> shieldMaterials = new Dictionary<string, Stack<Material>>(StringComparer.Ordinal);

	private static Color altShieldColour = Color.black;

	private static MaterialPropertyBlock propertyBlock;

	private static Stack<VectorLine> shieldLines;

	private Mesh quadMesh;

	private Vector3[] quadMeshVerts;

	private AgentGameEntity shieldSource;

	private AgentGameEntity shieldTarget;

	private Material shieldMaterial;

	private VectorLine shieldLine;

	private MeshRenderer shieldLineRenderer;

	private bool isSelfShield;
}
