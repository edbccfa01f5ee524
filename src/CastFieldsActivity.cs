using System.Linq;

/// <summary>
/// Keeps a field on every listed target within visual range and line of sight, draining the
/// caster's power for each living target.
/// </summary>
public class CastFieldsActivity : Activity<AgentGameEntity>
{
	const float shieldDecayRate = 1.0f;
	const float shieldPowerRate = 2.5f;
	const float rangeModifier = 0.5f;
	const float baseTargetPowerDrain = 8.0f; //point per second

	/// <summary>
	/// The value stays null until an effect has been made for that target.
	/// </summary>
	System.Collections.Generic.Dictionary<AgentGameEntity, ShieldSpecialEffect> fieldTargets = new System.Collections.Generic.Dictionary<AgentGameEntity, ShieldSpecialEffect>();

	//The system tries to connect all targets forever, but it is possible that a target may not be fielded 
	//if for example there is not enough power. The disconnected targets are the ones that will not be fielded
	System.Collections.Generic.Dictionary<AgentGameEntity, ShieldSpecialEffect> disconnectedFieldTargets = new System.Collections.Generic.Dictionary<AgentGameEntity, ShieldSpecialEffect>();

	bool ranOutOfPower = false;

	public CastFieldsActivity(AgentGameEntity target) 
	{
		fieldTargets.Add(target, null);
	}

	public CastFieldsActivity(AgentGameEntity[] initialTargets)
	{
		for (int i = 0; i < initialTargets.Length; i++)
		{
			fieldTargets.Add(initialTargets[i], null);
		}
	}

	public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
	{
		blocking = false;
		delay = 0.05f;
		startDelay = 0.0f;
	}

	public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		if (MonoBehaviourBase.IsNullOrDestroyed(activityTarget))
		{
			CancelAllFields(true);
			return true;
		}

		if (activityTarget.GetEquippedField() == null)
		{
			CancelAllFields(true);
			return true;
		}

		bool useDisabled = false;
		float friendlyCount = 0;
		float enemyCount = 0;

		foreach (var thingToField in fieldTargets.Keys)
		{
			if (thingToField && !thingToField.IsDead)
			{
				if (thingToField is DeadnautAgentGameEntity)
				{
					friendlyCount++;
				}
				else if (thingToField is EnemyAgentGameEntity)
				{
					enemyCount++;
				}
			}
		}

		// Enemies cost half again as much as allies: two allies and one enemy cost (2×8 + 1×8×1.5)
		// = 28 points per second, multiplied here by deltaTime.
		float powerDrain = (friendlyCount * baseTargetPowerDrain) + (enemyCount * baseTargetPowerDrain * 1.5f);
		powerDrain *= deltaTime; //per second
		if(fieldTargets.Count == 0)
		{
			powerDrain = 0f;
		}

		//technically this is the same as UsePowerForItem, but this way we only report a problem when chargin the player for the effect
		//if we only use thr UsePower function and the two items are set up to supply each other, the player doesn't see any message
		if (fieldTargets.Count > 0 && !ranOutOfPower)
		{
			useDisabled |=  !activityTarget.UsePower(powerDrain, false);
		}

		if(useDisabled)
		{
			ranOutOfPower = true;
		}

		ArtifactGameModel equippedField = activityTarget.GetEquippedField();

		// When the item can be supplied again, the out-of-power state is cleared.
		if (activityTarget.UsePowerForItem(equippedField, true))
		{
			ranOutOfPower = false;
		}

		// Iterates over a copy because entries are removed inside the loop.
		foreach (var kvp in fieldTargets.ToArray())
		{
			AgentGameEntity target = kvp.Key;
			ShieldSpecialEffect shieldEffect = kvp.Value;

			if (!target)
			{
				//player disconnected target or something happened
				if (shieldEffect != null)
				{
					shieldEffect.Destroy();
				}

				disconnectedFieldTargets.Remove(target);
				fieldTargets.Remove(target);

				continue;
			}

			bool visibilityResult = false;
			bool isVisible = LocationGameEntity.CurrentLocation.AreWorldPointsVisible(activityTarget.transform.position, target.transform.position, out visibilityResult);

			var range = activityTarget.GetVisualRange();
			var agentRange = UnityEngine.Vector3.Distance(activityTarget.transform.position, target.transform.position);

			bool isDisconnected = disconnectedFieldTargets.ContainsKey(target);
			bool inRange = agentRange <= range;

			// Running out of power is treated as out of sight and out of range, so every field
			// starts to decay rather than stopping at once.
			if (ranOutOfPower)
			{
				isVisible = false;
				inRange = false;
			}

			bool targetIsAlive = !target.IsDead;

			// A new effect is only made when none exists yet, so the effect and ReceiveField each
			// happen once per connection.
			if (targetIsAlive && isVisible && inRange && shieldEffect == null)
			{
				//create a new effect and connect it
				if (target is EnemyAgentGameEntity)
				{
					shieldEffect = new ShieldSpecialEffect(activityTarget, target, "ShieldDebuffMaterial");
				}
				else
				{
					shieldEffect = new ShieldSpecialEffect(activityTarget, target, null);
				}
				fieldTargets[target] = shieldEffect;
				shieldEffect.Play();

				target.ReceiveField(activityTarget);
			}

			if (shieldEffect != null)
			{
				if (!targetIsAlive || !target)
				{
					//remove the effect and the target
					target.RemoveField();
					shieldEffect.Destroy();

					disconnectedFieldTargets.Remove(target);
					fieldTargets.Remove(target);
				}
				else if (isDisconnected || !isVisible || !inRange)
				{
					shieldEffect.ShieldStrength -= shieldDecayRate * deltaTime;
					shieldEffect.IsBroken = true;

					// This exact-zero test only matches if ShieldStrength clamps at zero; decay
					// alone never goes below it here.
					if (shieldEffect.ShieldStrength == 0)
					{
						shieldEffect.Destroy();

						disconnectedFieldTargets.Remove(target);
						fieldTargets.Remove(target);

						target.RemoveField();
					}
				}
				else if(!isDisconnected)
				{
					shieldEffect.IsBroken = false;

					// Full strength next to the caster, falling to zero at the edge of visual
					// range: at half of range this gives 0.5.
					float proximityStrength = UnityEngine.Mathf.Lerp(1f, 0f, agentRange / range);
					shieldEffect.ShieldStrength += shieldPowerRate * deltaTime;
					shieldEffect.ShieldRange = proximityStrength;
				}
			}
		}

		return false;
	}

	public bool IsCurrentFieldTarget(AgentGameEntity entity)
	{
		return fieldTargets.ContainsKey(entity);
	}

	/// <summary>
	/// Returns true if any squad member with a field item and an active cast is fielding the entity.
	/// </summary>
	public static bool IsEntityFielded(AgentGameEntity entity)
	{
		var allAgents = EntityManager.GetEntitiesOfType(typeof(DeadnautAgentGameEntity));

		foreach (DeadnautAgentGameEntity agent in allAgents)
		{
			if (agent.GetEquippedField() != null)
			{
				var castFieldForAgent = agent.Activities.GetPerformingActivity<CastFieldsActivity>(-1);

				if (castFieldForAgent == null)
				{
					continue;
				}

				if (castFieldForAgent.IsCurrentFieldTarget(entity))
				{
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// When immediate is true, every field and effect is torn down now. Otherwise each target that
	/// is still connected is marked disconnected, so its field decays over the following updates.
	/// </summary>
	public void CancelAllFields(bool immediate = false)
	{
		foreach (var kvp in fieldTargets.ToArray())
		{
			AgentGameEntity target = kvp.Key;
			ShieldSpecialEffect shieldEffect = kvp.Value;

			if (immediate)
			{
				if (!MonoBehaviourBase.IsNullOrDestroyed(target))
				{
					target.RemoveField();
				}

				if (shieldEffect != null)
				{
					shieldEffect.Destroy();
				}

				disconnectedFieldTargets.Remove(target);
				fieldTargets.Remove(target);
			}
			else if (!disconnectedFieldTargets.ContainsKey(target))
			{
				UpdateFieldTarget(target);
			}
		}

		if (immediate)
		{
			fieldTargets.Clear();
			disconnectedFieldTargets.Clear();
		}
	}

	/// <summary>
	/// Toggles a target: a new target is added, a disconnected one can be fielded again, and a
	/// connected one is marked disconnected.
	/// </summary>
	public void UpdateFieldTarget(AgentGameEntity target)
	{
		if (!fieldTargets.ContainsKey(target))
		{
			fieldTargets.Add(target, null);

			disconnectedFieldTargets.Remove(target);
		}
		else
		{
			//this will allow it to be fielded again if it is in range next update
			if (disconnectedFieldTargets.ContainsKey(target))
			{
				disconnectedFieldTargets.Remove(target);
			}
			else
			{
				ShieldSpecialEffect shieldEffect;
				if (fieldTargets.TryGetValue(target, out shieldEffect))
				{
					if (!disconnectedFieldTargets.ContainsKey(target))
					{
						disconnectedFieldTargets.Add(target, shieldEffect);
					}
				}
			}
		}
	}

	public override void OnRemove(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget)
	{
		CancelAllFields(true);
	}
}
