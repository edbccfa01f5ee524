/*
 * Drives the on-screen object of an agent. On start it loads a selection marker that is shared per
 * agent type, and for enemy agents it starts a polling coroutine that shows or hides four
 * critical-effect particle systems as the agent's visibility changes. SetCriticalEffect plays or
 * stops those same systems directly. Each frame a flat marker is drawn under a selected agent. The
 * sealed base callbacks forward to virtual hooks for subclasses, and the remaining properties read
 * straight through to the agent entity.
 */
using System;
using System.Collections;

using UnityEngine;

public class AgentUserInterfaceObject<T> : GameEntityUserInterfaceObject<AgentGameEntity> where T : AgentGameEntity
{
	/// <summary>
	/// The base entity cast to T, or null when the entity is not a T.
	/// </summary>
	public T Entity
	{
		get
		{
			return base.Entity as T;
		}
	}

	/// <summary>
	/// Sealed so the shared assets are always set up before a subclass runs its own start logic in
	/// OnAgentUserInterfaceObjectStart.
	/// </summary>
	protected sealed override void OnGameEntityUserInterfaceObjectStart()
	{
		// Static fields belong to each closed generic type, so each T loads its own material and
		// mesh once, on the first start of an object of that type.
		if (AgentUserInterfaceObject<T>.agentSelectionMaterial == null)
		{
			AgentUserInterfaceObject<T>.agentSelectionMaterial = SpecialEffectsManager.GetMaterial("AgentSelectionMaterial", false);
		}
		if (AgentUserInterfaceObject<T>.agentSelectionMesh == null)
		{
			AgentUserInterfaceObject<T>.agentSelectionMesh = SpecialEffectsManager.GetQuadMesh();
			// The quad is scaled to 0.15 once and reused for every selected agent of this T.
			MeshUtilities.ScaleMesh(ref AgentUserInterfaceObject<T>.agentSelectionMesh, null, 0.15f);
		}
		// Only enemy agents poll critical effects, and the coroutine runs for the entity's
		// lifetime.
		if (this is EnemyAgentUserInterfaceObject)
		{
			base.Entity.StartEntityLifetimeCoroutine(this.CheckCriticalEffectVisibility());
		}
		this.OnAgentUserInterfaceObjectStart();
	}

	/// <summary>
	/// Polls every 0.1 seconds without end. While the agent is visible, each assigned system is
	/// activated and played if its matching activity is running. While hidden, all of them are
	/// deactivated. This loop never stops a system; SetCriticalEffect does that.
	/// </summary>
	private IEnumerator CheckCriticalEffectVisibility()
	{
		WaitForSeconds wfs = new WaitForSeconds(0.1f);
		for (; ; )
		{
			if (base.Entity.Visibility == GameEntity.GameEntityVisibilityStates.Visible)
			{
				if (this.coldParticleEffect != null)
				{
					this.coldParticleEffect.gameObject.SetActive(true);
					if (base.Entity.Activities.IsPerformingActivity<CriticalEffectSlowActivity>(-1))
					{
						this.coldParticleEffect.Play();
					}
				}
				if (this.flameParticleEffect != null)
				{
					this.flameParticleEffect.gameObject.SetActive(true);
					if (base.Entity.Activities.IsPerformingActivity<CriticalEffectFlamingActivity>(-1))
					{
						this.flameParticleEffect.Play();
					}
				}
				if (this.toxicParticleEffect != null)
				{
					this.toxicParticleEffect.gameObject.SetActive(true);
					if (base.Entity.Activities.IsPerformingActivity<CriticalEffectDissolveActivity>(-1))
					{
						this.toxicParticleEffect.Play();
					}
				}
				if (this.mentalParticleEffect != null)
				{
					this.mentalParticleEffect.gameObject.SetActive(true);
					// One particle system covers three activities, so any one of them plays it.
					if (base.Entity.Activities.IsPerformingOneOfActivity(new Type[]
					{
						typeof(CriticalEffectConfusionActivity),
						typeof(CriticalEffectFleeActivity),
						typeof(CriticalEffectStunActivity)
					}))
					{
						this.mentalParticleEffect.Play();
					}
				}
			}
			else
			{
				if (this.coldParticleEffect != null)
				{
					this.coldParticleEffect.gameObject.SetActive(false);
				}
				if (this.flameParticleEffect != null)
				{
					this.flameParticleEffect.gameObject.SetActive(false);
				}
				if (this.toxicParticleEffect != null)
				{
					this.toxicParticleEffect.gameObject.SetActive(false);
				}
				if (this.mentalParticleEffect != null)
				{
					this.mentalParticleEffect.gameObject.SetActive(false);
				}
			}
			yield return wfs;
		}
	}

	/// <summary>
	/// Maps SLOW to cold, FLAMING to flame, DISSOLVE to toxic, and CONFUSION, PANIC or STUN to
	/// mental. Any other critical does nothing. A critical whose system is unassigned falls through
	/// the chain to the mental branch, where the switch finds no match, so SLOW with no cold system
	/// also does nothing.
	/// </summary>
	public void SetCriticalEffect(ArtifactTemplateManager.DamageCriticals critical, bool enabled)
	{
		if (critical == ArtifactTemplateManager.DamageCriticals.SLOW && this.coldParticleEffect != null)
		{
			if (enabled)
			{
				this.coldParticleEffect.Play();
				return;
			}
			this.coldParticleEffect.Stop();
			return;
		}
		else if (critical == ArtifactTemplateManager.DamageCriticals.FLAMING && this.flameParticleEffect != null)
		{
			if (enabled)
			{
				this.flameParticleEffect.Play();
				return;
			}
			this.flameParticleEffect.Stop();
			return;
		}
		else if (critical == ArtifactTemplateManager.DamageCriticals.DISSOLVE && this.toxicParticleEffect != null)
		{
			if (enabled)
			{
				this.toxicParticleEffect.Play();
				return;
			}
			this.toxicParticleEffect.Stop();
			return;
		}
		else if (this.mentalParticleEffect != null)
		{
			switch (critical)
			{
			case ArtifactTemplateManager.DamageCriticals.CONFUSION:
			case ArtifactTemplateManager.DamageCriticals.PANIC:
			case ArtifactTemplateManager.DamageCriticals.STUN:
				if (enabled)
				{
					this.mentalParticleEffect.Play();
				}
				else
				{
					this.mentalParticleEffect.Stop();
				}
				break;
			}
		}
	}

	protected sealed override void OnUserInterfaceObjectMouseButtonDown(UserInterfaceObject.MouseInputState inputState)
	{
		this.OnAgentUserInterfaceObjectMouseDown(inputState);
	}

	protected sealed override void OnUserInterfaceObjectUpdate()
	{
		// Graphics.DrawMesh draws for one frame only, so the marker is requested again on every
		// update while the agent is selected.
		if (UserInterfaceManager.IsGameObjectSelected(base.gameObject))
		{
			Vector3 position = base.transform.position;
			// Setting y to zero puts the marker on the ground under the agent, and the 90 degree X
			// rotation lays the quad flat.
			position.y = 0f;
			Graphics.DrawMesh(AgentUserInterfaceObject<T>.agentSelectionMesh, position, Quaternion.Euler(90f, 0f, 0f), AgentUserInterfaceObject<T>.agentSelectionMaterial, 0, CameraManager.Camera);
		}
		this.OnAgentUserInterfaceObjectUpdate();
	}

	protected sealed override void OnUserInterfaceObjectLateUpdate()
	{
		this.OnAgentUserInterfaceObjectLateUpdate();
	}

	protected virtual void OnAgentUserInterfaceObjectStart()
	{
	}

	protected virtual void OnAgentUserInterfaceObjectLateUpdate()
	{
	}

	protected virtual void OnAgentUserInterfaceObjectMouseDown(UserInterfaceObject.MouseInputState inputState)
	{
	}

	protected virtual void OnAgentUserInterfaceObjectUpdate()
	{
	}

	/// <summary>
	/// If a flash is already running, only its timer restarts and the new colour is not applied.
	/// Otherwise a new flash with this colour starts.
	/// </summary>
	public void DoFlashSpecialEffect(Color flashColour)
	{
		FlashColourUISpecialEffect uispecialEffect = base.GetUISpecialEffect<FlashColourUISpecialEffect>();
		if (uispecialEffect == null)
		{
			uispecialEffect = new FlashColourUISpecialEffect(flashColour);
			base.PlayUISpecialEffect(uispecialEffect, false);
			return;
		}
		uispecialEffect.ResetFlashTime();
	}

	public string SuitType
	{
		get
		{
			return base.Entity.SuitType;
		}
	}

	public string Name
	{
		get
		{
			return base.Entity.FullName;
		}
	}

	public string FirstName
	{
		get
		{
			return base.Entity.FirstName;
		}
	}

	public string Surname
	{
		get
		{
			return base.Entity.Surname;
		}
	}

	public string PrimaryItemName
	{
		get
		{
			return base.Entity.PrimaryItemName;
		}
	}

	public string PassiveItemName
	{
		get
		{
			return base.Entity.PassiveItemName;
		}
	}

	public string SideArmItemName
	{
		get
		{
			return base.Entity.SideArmItemName;
		}
	}

	public int AttackReactionState
	{
		get
		{
			return base.Entity.GetAttackReactionAsInteger();
		}
	}

	public int ActivityStanceState
	{
		get
		{
			return base.Entity.GetActivityStanceAsInteger();
		}
	}

	/// <summary>
	/// All four systems are optional, and every use checks for null.
	/// </summary>
	[SerializeField]
	private ParticleSystem coldParticleEffect;

	[SerializeField]
	private ParticleSystem flameParticleEffect;

	[SerializeField]
	private ParticleSystem toxicParticleEffect;

	[SerializeField]
	private ParticleSystem mentalParticleEffect;

	private static Material agentSelectionMaterial;

	private static Mesh agentSelectionMesh;
}
