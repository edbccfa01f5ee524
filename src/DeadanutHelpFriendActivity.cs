/*
 * Makes a deadnaut join a fight for the visible deadnaut that rates it most highly. At most once
 * every 5 to 8 seconds, it keeps the living visible deadnauts whose relationship value toward this
 * agent is at least 3 and picks the highest. It then finds enemies attacking that friend which
 * this agent can also see. It swaps its attack for a remembered preferred target and fires
 * GAVE/RECEIVED_COMBAT_HELP reactions on both agents. The two static collections are scratch
 * buffers shared by every instance.
 */
using System.Collections.Generic;

public class DeadanutHelpFriendActivity : Activity<AgentGameEntity>
{
	private static System.Collections.Generic.List<DeadnautAgentGameEntity> visList = new System.Collections.Generic.List<DeadnautAgentGameEntity>(8);
	private static System.Collections.Generic.Dictionary<DeadnautAgentGameEntity, int> relationships = new System.Collections.Generic.Dictionary<DeadnautAgentGameEntity, int>(8);
	private float helpFriendTimer;
	private Combat.ICombatTarget lastHelpedAgainstEnemy;
	public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
	{
		blocking = false;
		delay = 1f;
		startDelay = 0.1f;
	}
	public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		if (MonoBehaviourBase.IsNullOrDestroyed(activityTarget) || activityTarget.IsDead)
		{
			return true;
		}
		if (time < helpFriendTimer)
		{
			return false;
		}
		activityTarget.GetVisibleGameEntities(visList);
		if (visList.Count == 0)
		{
			return false;
		}
		var deadnaut = activityTarget as DeadnautAgentGameEntity;
		relationships.Clear();
		// ToList only forces the lazy Where to run, and the list it builds is discarded. What the
		// code uses is the filter's side effect of filling relationships.
		System.Linq.Enumerable.ToList<DeadnautAgentGameEntity>(System.Linq.Enumerable.Where<DeadnautAgentGameEntity>(visList, (DeadnautAgentGameEntity x) =>
		{
			if (MonoBehaviourBase.IsNullOrDestroyed(x) || x.IsDead)
			{
				return false;
			}
			var friendRelationships = x.GetRelationships();
			if (friendRelationships == null || friendRelationships.Count == 0)
			{
				return false;
			}
			int relationship = 0;
			if (!friendRelationships.TryGetValue(deadnaut, out relationship) || relationship < 3)
			{
				return false;
			}
			relationships.Add(x, relationship);
			return true;
		}));
		if (relationships.Count == 0)
		{
			return false;
		}
		// The highest relationship wins. For example, with candidates at 5 and 3, and one at 2
		// already filtered out, the one at 5 is chosen.
		DeadnautAgentGameEntity target = System.Linq.Enumerable.First<KeyValuePair<DeadnautAgentGameEntity, int>>(System.Linq.Enumerable.OrderByDescending<KeyValuePair<DeadnautAgentGameEntity, int>, int>(relationships, (KeyValuePair<DeadnautAgentGameEntity, int> x) =>
		{
			return x.Value;
		})).Key;
		Combat.ICombatTarget friendAsTarget = target;
		var enemiesFightingFriend = System.Linq.Enumerable.ToList<EnemyAgentGameEntity>(System.Linq.Enumerable.OfType<EnemyAgentGameEntity>(System.Linq.Enumerable.Where<Combat.ICombatAttacker>(friendAsTarget.Attackers, (Combat.ICombatAttacker x) =>
		{
			if (!x.IsValidAttacker)
			{
				return false;
			}
			if (!activityTarget.CanSeeGameEntity(x as GameEntity))
			{
				return false;
			}
			Combat.ICombatTarget friendTarget;
			if (!x.GetCurrentTarget(out friendTarget))
			{
				return false;
			}
			if (friendTarget == friendAsTarget)
			{
				return true;
			}
			return false;
		})));
		if (enemiesFightingFriend.Count == 0)
		{
			return false;
		}
		EnemyAgentGameEntity enemy = enemiesFightingFriend[0];
		// Help is not given twice against the same enemy. The timer is not advanced here, so this
		// check repeats on every update until a different enemy turns up.
		if (!MonoBehaviourBase.IsNullOrDestroyed(lastHelpedAgainstEnemy) && enemy == lastHelpedAgainstEnemy)
		{
			return false;
		}
		list.RemoveAllActivitiesOfType<AttackActivity>(-1);
		RememberPreferredCombatTargetActivity activity = new RememberPreferredCombatTargetActivity(enemy);
		list.Add(activity, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, -1);
		deadnaut.TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.GAVE_COMBAT_HELP, target);
		target.TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.RECEIVED_COMBAT_HELP, deadnaut);
		lastHelpedAgainstEnemy = enemy;
		helpFriendTimer = time + UnityEngine.Random.Range(5f, 8f);
		// Returning false keeps the activity running; it only finishes once this agent is dead or
		// destroyed.
		return false;
	}
}
