/*
 * Sets up an artifact's look on its first update instead of at start. Artifacts in an inaccessible
 * partition are greyed out and get no effects. Hatches get their own transparent, noisy, cyan
 * material. Non-dummy artifacts start coroutines that show a clue effect while deadnauts can see
 * them and brighten them when they are interactable.
 */
using System;
using System.Collections;
using UnityEngine;

public class ArtifactUserInterfaceObject : GameEntityUserInterfaceObject<ArtifactGameEntity>
{
	public bool IsHatch
	{
		get
		{
			return this.isHatch;
		}
	}

	/// <summary>
	/// Integer Random.Range excludes its upper bound, so with three variants the roll is 0 to 3. A
	/// roll of 0 keeps the current mesh, and a roll of 2 picks variants[1].
	/// </summary>
	public void PickVariantMesh()
	{
		if (this.variants == null || this.variants.Length == 0)
		{
			return;
		}
		this.selectedVariant = UnityEngine.Random.Range(0, this.variants.Length + 1);
		if (this.selectedVariant > 0)
		{
			this.selectedVariant--;
			base.GetComponent<MeshFilter>().sharedMesh = this.variants[this.selectedVariant];
		}
	}

	protected override void OnGameEntityUserInterfaceObjectStart()
	{
	}

	protected override void OnUserInterfaceObjectUpdate()
	{
		// The initialised flag makes this block run only on the first update.
		if (!this.initialised)
		{
			this.initialised = true;
			if (!base.Entity.OccupiedPartition.IsAccessible)
			{
				base.ApplyPerMaterialProperty("_Color", new Color(0.4f, 0.4f, 0.4f, 0.5f));
				this.inaccessible = true;
				return;
			}
			if (this.isHatch)
			{
				base.CreateOwnMaterial(UserInterfaceObject.RenderQueues.Transparent, -1);
				this.Renderer.sharedMaterial.EnableKeyword("NO_XRAY");
				NoiseUISpecialEffect uispecialEffect = new NoiseUISpecialEffect(this.Renderer.sharedMaterial);
				base.PlayUISpecialEffect(uispecialEffect, false);
				base.ApplyPerMaterialProperty("_Color", UserInterfaceManager.Colours.Cyan);
			}
			if (!this.isDummyArtifact)
			{
				if (!this.isHatch)
				{
					this.clueEffect = new ClueUISpecialEffect(base.Entity);
					base.PlayUISpecialEffect(this.clueEffect, false);
					base.Entity.StartEntityLifetimeCoroutine(this.CheckVisibility());
				}
				// This runs for hatches as well as for the other non-dummy artifacts.
				base.Entity.StartEntityLifetimeCoroutine(this.CheckInteractableVisibility());
			}
		}
	}

	/// <summary>
	/// Every 0.1 seconds, sets _PowerLevel to 6 for an interactable artifact while the static
	/// switch is on, and to 1 otherwise.
	/// </summary>
	private IEnumerator CheckInteractableVisibility()
	{
		IGameEntityInteractable interactor = base.Entity;
		WaitForSeconds wfs = new WaitForSeconds(0.1f);
		for (;;)
		{
			if (ArtifactUserInterfaceObject.ShowIncreasedVisibilityForInteractables && interactor.IsInteractable)
			{
				base.ApplyPerMaterialProperty("_PowerLevel", 6f);
			}
			else
			{
				base.ApplyPerMaterialProperty("_PowerLevel", 1f);
			}
			yield return wfs;
		}
	}

	private IEnumerator CheckVisibility()
	{
		WaitForSeconds wfs = new WaitForSeconds(0.2f);
		for (;;)
		{
			if (base.Entity.GetVisibilityToEntityType<DeadnautAgentGameEntity>() == GameEntity.GameEntityVisibilityStates.NotVisible)
			{
				this.clueEffect.Stop();
			}
			else
			{
				this.clueEffect.Start();
			}
			yield return wfs;
		}
	}

	/// <summary>
	/// Shared by all artifacts and read on each poll, so a change reaches every artifact within 0.1
	/// seconds.
	/// </summary>
	public static bool ShowIncreasedVisibilityForInteractables;

	private bool inaccessible;

	[SerializeField]
	private bool isDummyArtifact;

	[SerializeField]
	private bool isHatch;

	[SerializeField]
	private Mesh[] variants;

	private ClueUISpecialEffect clueEffect;

	private bool initialised;

	private int selectedVariant = -1;
}
