/*
 * A placed mine that explodes either when its countdown runs out or shortly after a living enemy
 * comes within 0.25 units of it. OnStart launches a polling coroutine that looks for enemies,
 * while OnGameTick checks the deadline set by SetDetonationCountdown. Both routes end in Detonate,
 * whose detonating flag lets only the first call act. The Set methods store the explosion
 * parameters that Detonate passes to the special effect, so they must be called before detonation
 * to count. After exploding, the mine hides its renderer and is removed and recycled 1.5 seconds
 * later.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MineGameEntity : GameEntity
{
	private List<ArtifactTemplateManager.DamageCriticals> critEffects = new List<ArtifactTemplateManager.DamageCriticals>();
	private float effectRadius;
	private int effectStrength;
	private float deadnautBonus;
	private float startTime;
	private float timeUntilDetonation;
	private bool triggered;
	private bool detonating;

	public bool IsTriggered
	{
		get	{ return triggered; }
	}

	protected override void OnStart()
	{
		StartSelfEnablingCoroutine(CheckForEnemies());
	}
	
	public float TimeUntilDetonationInSeconds
	{
		get { return Mathf.Max(0, timeUntilDetonation - TimeManager.Time); }
	}

	public float TimeUntilDetonationAsPercentage
	{
		// Remaining time over the full countdown, for example 0.6 when 4 of 10 seconds have
		// passed. Unlike the seconds property it is not clamped, so it goes negative after the
		// deadline.
		get { return (timeUntilDetonation - TimeManager.Time) / startTime; }
	}

	public void SetDetonationCountdown(float time)
	{
		startTime = time;
		// The deadline is stored as an absolute game time, so the countdown follows
		// TimeManager.Time rather than frames.
		timeUntilDetonation = TimeManager.Time + time;
	}

	public void SetRadius(float radius)
	{
		effectRadius = radius;
	}
	
	public void SetEffectStrength(int bonus)
	{
		effectStrength = bonus;
	}
	
	public void SetDeadnautBonus(float bonus)
	{
		deadnautBonus = bonus;
	}

	public void SetCriticalEffects(IEnumerable<ArtifactTemplateManager.DamageCriticals> effects)
	{
		critEffects.Clear();
		critEffects.AddRange(effects);
	}
	
	protected override void OnGameTick()
	{
		if (!detonating && TimeManager.Time >= timeUntilDetonation)
		{
			Detonate();
		}
	}

	public bool IsDetonating
	{
		get { return detonating; }
	}

	public void Detonate()
	{
		if (detonating)
		{
			return;
		}

		if (!IsNullOrDestroyed(this))
		{
			detonating = true;
			
			MineExplosionSpecialEffect mineExplosion = new MineExplosionSpecialEffect();
			mineExplosion.SetCriticalEffects(critEffects);
			mineExplosion.SetRadiusTarget(effectRadius);
			mineExplosion.SetEffectStrength(effectStrength);
			mineExplosion.SetDeadnautBonus(deadnautBonus);
			mineExplosion.Position = transform.position + new Vector3(0,0.025f,0);
			mineExplosion.Play();

			SoundEmitter emitter = this.GetComponent<SoundEmitter>();
			if (emitter != null && emitter.CanPlaySound("ExplodeMine"))
			{
				emitter.PlaySound("ExplodeMine", 0.0f, 0.8f);
			}
			
			TransitionManager.DoGameCameraShake(0.25f, 0.025f);

			// The model disappears at once, but the entity stays alive 1.5 seconds longer so the
			// cleanup coroutine can run before removal.
			GetUserInterfaceObject().Renderer.enabled = false;
			
			StartCoroutine(CleanupMine());
		}
	}
	
	private IEnumerator CleanupMine()
	{
		yield return new WaitForSeconds(1.5f);
		
		PlaceMineInteractionMode.RemoveMine(this);
		Recycle();
	}
	
	private IEnumerator CheckForEnemies()
	{
		while (true)
		{
			// The loop ends without detonating if the location unloads or the mine is destroyed.
			if (!LocationGameEntity.IsLocationLoaded || IsNullOrDestroyed(this))
			{
				yield break;
			}
			
			HashSet<GameEntity> enemies = EntityManager.GetEntitiesOfType(typeof(EnemyAgentGameEntity));
			
			foreach (GameEntity enemy in enemies)
			{
				if (!IsNullOrDestroyed(enemy) && !(enemy as EnemyAgentGameEntity).IsDead)
				{
					// The first living enemy found in range triggers the mine. Dead or destroyed
					// enemies are skipped.
					if (Vector3.Distance(transform.position, enemy.transform.position) <= 0.25f)
					{
						triggered = true;

						SoundEmitter emitter = GetComponent<SoundEmitter>();
						if (emitter != null && emitter.CanPlaySound("TriggerMine"))
						{
							emitter.PlaySound("TriggerMine", 0.0f, 0.8f);
						}

						// The half-second pause lets the trigger sound play before the blast. If
						// the countdown expires meanwhile, Detonate's flag stops a second
						// explosion.
						yield return new WaitForSeconds(0.5f);
						
						Detonate();

                        yield break;
					}
				}
			}
			
			yield return new WaitForSeconds(0.05f);
		}
	}
}
