using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Manages the render update and memory pool tracking for <see cref="SpecialEffect"/> rendering instances.
/// </summary>
public class SpecialEffectsManager : Singleton<SpecialEffectsManager>
{
	/// <summary>
	/// The base <see cref="Mesh"/> for a quad.
	/// </summary>
	[SerializeField]
	private Mesh baseQuadMesh = null;
	/// <summary>
	/// The base set of quad mesh verticies used to reset the vertex positions of a quad mesh before pooling the object.
	/// </summary>
	private static Vector3[] baseQuadMeshVerticies;

	// The object pool for quad meshes
	private Stack<Mesh> quadMeshPool = new Stack<Mesh>(maxQuadMeshes);

	/// <summary>
	/// The base mesh for a pyramid.
	/// </summary>
	[SerializeField]
	private Mesh basePyramidMesh = null;

	/// <summary>
	/// The base mesh for a cube.
	/// </summary>
	[SerializeField]
	private Mesh baseCubeMesh = null;

	// Set of currently acive special effects instances
	private HashSet<SpecialEffect> activeSpecialEffects = new HashSet<SpecialEffect>();

	// Cached set of loaded special effects materials
	private Dictionary<string, Material> specialEffectsMaterialCache = new Dictionary<string, Material>();

	/// <summary>
	/// A globally update property block of shader rendering properties.
	/// </summary>
	public static MaterialPropertyBlock SharedMaterialBlock
	{
		get { return sharedMaterialBlock; }
	}
	/// <summary>
	/// The globally updated property block of shader rendering properties.
	/// </summary>
	private static MaterialPropertyBlock sharedMaterialBlock;

	// The maximum number of quad meshes allowed in the memory pool
	private const int maxQuadMeshes = 128;

	// Initializes the static member fields.
	private void Awake()
	{
		// Created in Awake so the block exists before any effect's Start or Render can use it.
		sharedMaterialBlock = new MaterialPropertyBlock();
	}

	/// <summary>
	/// Registers a new special effects object to be tracked by the manager, for internal rendering and memory cleanup operations.
	/// <para>This should typically not be called explicitly by the user.</para>
	/// </summary>
	/// <param name="specialEffect">The new special effect object to be tracked.</param>
	/// <remarks>The <see cref="activeSpecialEffects"/> is a hashset of all special effects currently running to avoid duplicate additions into the tracked set.</remarks>
	public static void RegisterSFX ( SpecialEffect specialEffect )
	{
		Instance.activeSpecialEffects.Add ( specialEffect );
	}

	/// <summary>
	/// Destroys and cleans up a special effect instance and expired structures on the GPU memory.
	/// </summary>
	/// <param name="specialEffect">The special effect instance to be destroyed.</param>
	/// <remarks>This method should always be used to flush out a special effect instance from memory.
	/// As such, it should not be called explicitly by the user unless the special effect instance is being explicitly managed by the user.</remarks>
	public static void DestroySFX ( SpecialEffect specialEffect )
	{
		Instance.activeSpecialEffects.Remove ( specialEffect );
		// Destroy is only called on effects that have not expired, so an effect is never destroyed
		// twice. Removing it from an empty or missing entry does nothing.
		if ( !specialEffect.HasExpired )
		{
			specialEffect.Destroy ();
		}
	}

	/// <summary>
	/// Destroys all currently running special effects, for when GPU mesh prefab clean-up is required and at load times.
	/// </summary>
	public static void DestroyAllSpecialEffects ()
	{
		// Destroy all the active special effects
		foreach ( var fx in Instance.activeSpecialEffects.ToArray () )
		{
			// Effects that expired but were never unregistered are only dropped from the set here,
			// not destroyed again.
			if ( !fx.HasExpired )
			{
				fx.Destroy ();
			}
		}
		// Clear the active special effects set
		Instance.activeSpecialEffects.Clear ();
	}

	// Sets up references and regular coroutine invokes
	void Start ()
	{
		// The coroutine reads pause state and delta from TimeManager, so the field must be set
		// before the coroutine is started below.
		time = Singleton<TimeManager>.Instance;

		// Set cached quad mesh verticies.
		baseQuadMeshVerticies = baseQuadMesh.vertices;

		StartCoroutine ( UpdateSpecialEffects () );
	}

	// Tracked time signature
	private ITimeProvider time;

	// Called through a coroutine to update the state of all active special effects and render the currently running FX
	private IEnumerator UpdateSpecialEffects ()
	{
		while ( true )
		{
			// While time is paused no effect is rendered or aged, because the delta comes from the
			// same time provider.
			if ( !time.Paused && Instance.activeSpecialEffects.Count > 0 )
			{
				var timeDelta = time.GetDeltaTime ();

				// Iterate thourgh the currently running special fx
				foreach ( SpecialEffect sfx in activeSpecialEffects.ToArray () )
				{
					// Effects that are not yet playing or have already expired are skipped, but
					// they stay registered until something calls DestroySFX or
					// DestroyAllSpecialEffects.
					if ( !sfx.HasExpired && sfx.IsPlaying )
					{
						sfx.Render ( timeDelta );
						// Render can push an effect past its lifetime, so expiry is checked again
						// right after rendering and the effect is unregistered on the same frame.
						if ( sfx.HasExpired )
						{
							DestroySFX ( sfx );
						}
					}
				}
			}

			// Yield until the next frame
			yield return null;
		}
	}

	/// <summary>
	/// Gets a quad mesh from the object pool or creates a new one if the pool is empty.
	/// </summary>
	/// <returns>A new quad mesh instance or a reused one from the memory pool.</returns>
	public static Mesh GetQuadMesh ()
	{
		if ( Instance.quadMeshPool.Count > 0 )
		{
			return Instance.quadMeshPool.Pop ();
		}
		else
		{
			// Each new quad is a separate clone, so changing its vertices never alters
			// baseQuadMesh.
			Mesh mesh = Instantiate ( Instance.baseQuadMesh );
			mesh.name = "Quad";
			return mesh;
		}
	}

	/// <summary>
	/// Releases a quad mesh into the object pool on <see cref="Destroy"/> calls of specific special effects.
	/// </summary>
	/// <param name="mesh">The quad mesh to be released into the object pool.</param>
	/// <remarks>Releases the <paramref name="mesh"/> if the quad mesh object pool limit, <see cref="maxQuadMeshes"/>, has been reached.</remarks>
	public static void ReleaseQuadMesh ( Mesh mesh )
	{
		// Reset quad mesh verticies
		mesh.vertices = baseQuadMeshVerticies;
		// Bounds are rebuilt from the reset vertices so a pooled quad doesn't keep the culling
		// bounds of its last deformed shape.
		mesh.RecalculateBounds ();
		// If the quad mesh pool limit has not been reached, add the quad mesh to the object pool
		if ( Instance.quadMeshPool.Count < maxQuadMeshes )
		{
			// The pool holds at most maxQuadMeshes (128) quads. Any mesh released past that limit
			// is destroyed, not kept.
			Instance.quadMeshPool.Push ( mesh );
		}
		else
		{   // Otherwise, destroy the mesh.
			Destroy ( mesh );
		}
	}

	/// <summary>
	/// Returns a instanced clone mesh of the base pyramid mesh prefab.
	/// </summary>
	/// <returns>An instanced mesh of the base pyramid mesh prefab.</returns>
	public static Mesh GetPyramidMesh ()
	{
		// A fresh clone on every call with no pooling. The caller owns the mesh and must destroy
		// it.
		return Instantiate ( Instance.basePyramidMesh );
	}

	/// <summary>
	/// Returns a instanced clone mesh of the base cube mesh prefab.
	/// </summary>
	/// <returns>An instanced mesh of the base cube mesh prefab.</returns>
	public static Mesh GetCubeMesh ()
	{
		return Instantiate ( Instance.baseCubeMesh );
	}

	/// <summary>
	/// Returns a <see cref="Material"/> instance, optionally a <paramref name="clone"/>, from the special fx material resources with a particular <paramref name="name"/>.
	/// </summary>
	/// <param name="name">The name of the material in the special fx material resources.</param>
	/// <param name="clone">(optional) If <c>true</c> than an instanced clone of the <see cref="Material"/> is returned 
	/// instead of the cached <see cref="Material"/>.</param>
	/// <returns>A <see cref="Material"/> instance, optionally a clone, of the material with the name <paramref name="name"/>.</returns>
	public static Material GetMaterial ( string name, bool clone = false )
	{
		// Check if the material has been cached
		Material material;
		if ( !Instance.specialEffectsMaterialCache.TryGetValue ( name, out material ) )
		{   // If not, load it from the resources and cache it
			material = Resources.Load<Material> ( "Materials/" + name );
			// A failed load is cached too, so a missing material name keeps returning the same
			// cached result without loading again.
			Instance.specialEffectsMaterialCache.Add ( name, material );
		}
		// Optionally clone the material
		if ( clone )
		{
			// A clone is owned by the caller. The uncached instance is shared, so any edit to it
			// affects every user of that name.
			return Instantiate<Material> ( material );
		}
		// Or else return cached material instance
		else
		{
			return material;
		}
	}
}
