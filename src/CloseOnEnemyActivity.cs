/// <summary>
/// Moves an attacker toward a combat target until it can strike, then queues the strike and ends.
/// OnStart records the target's model position and queues a first move. Each OnUpdate checks that
/// the target is still valid, then either chases the last seen point with a hunt, leaps for enemies
/// with that capability, starts an AttackActivity in range with line of sight, or refreshes the
/// approach move. In player-controlled mode, any other move replacing the one queued here ends it.
/// </summary>
public class CloseOnEnemyActivity : Activity<AgentGameEntity>
{
	public Combat.ICombatTarget Target { get { return target; } }

	private Combat.ICombatAttacker attacker;
	private Combat.ICombatTarget target;
	/// <summary>
	/// The target's model position, refreshed only while line of sight holds. A non-player attacker
	/// that loses sight heads for this point.
	/// </summary>
	private UnityEngine.Point lastTargetPoint;
	private LocationGameEntity location;
	/// <summary>
	/// The move most recently queued by UpdateMoveActivity, compared with the running move to
	/// detect a player command.
	/// </summary>
	private MoveActivity aiMoveActivity;
	private bool isPlayerControlled;
	private bool isAdjustingPosition;
	/// <summary>
	/// Until this time, UpdateMoveActivity queues nothing. At the default 0, the first call at any
	/// non-negative time queues a move.
	/// </summary>
	private float nextPositionCheck;

	public CloseOnEnemyActivity(Combat.ICombatTarget enemy, bool playerControlled = false)
	{
		target = enemy;
		isPlayerControlled = playerControlled;
	}

	public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
	{
		blocking = false;
		delay = 0.05f;
		startDelay = 0.0f;
	}

	public override void OnStart(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		if(!target.IsValidTarget)
		{
			// Clearing the target makes the first OnUpdate end the activity.
			target = null;
			return;
		}

		location = LocationGameEntity.CurrentLocation;
		lastTargetPoint = location.WorldToModelPosition(target.Position);

		attacker = (Combat.ICombatAttacker)activityTarget;

		UpdateMoveActivity(true, list, time, false);
	}

	public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		if (target == null)
		{
			return true;
		}

		if (!target.IsValidTarget)
		{
			return true;
		}

		if (isPlayerControlled && aiMoveActivity != null)
		{
			MoveActivity moveActivity = list.GetPerformingActivity<MoveActivity>(-1);
			if (aiMoveActivity != moveActivity)
			{
				//player has given a move command
				return true;
			}
		}

		// While a leap or drag runs, the activity waits without moving or attacking.
		if (list.IsPerformingActivity<LeapAtEnemyActivity>(-1))
		{
			return false;
		}

		if(list.IsPerformingActivity<DragTargetActivity>(-1))
		{
			return false;
		}

		bool hasLoS = attacker.HasLineOfSight(target);
		if (hasLoS)
		{
			lastTargetPoint = location.WorldToModelPosition(target.Position);
		}
		// Player-controlled attackers never start a chase. Without sight they fall through to the
		// approach move below.
		if (!hasLoS && !isPlayerControlled)
		{
			list.RemoveAllActivitiesOfType<MoveActivity>(0);

			var targetPosition = location.ModelToWorldPosition(lastTargetPoint);

			//move toward the last target position
			MoveActivity moveActivity = new MoveActivity(targetPosition, false, 1.0f, false);
			list.Add(moveActivity, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 0);

			//while moving try finding the target
			HuntForEnemiesActivity huntActivity = new HuntForEnemiesActivity(targetPosition, target.GetType());
			list.Add(huntActivity, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 0);

			return true;
		}

		if (activityTarget is EnemyAgentGameEntity)
		{
			EnemyCapabilitiesActivity enemyCapabilities = list.GetPerformingActivity<EnemyCapabilitiesActivity>(-1);
			if (enemyCapabilities != null && enemyCapabilities[EnemyCapabilitiesActivity.EnemyCapabilities.CanLeap] &&
				LeapAtEnemyActivity.CanLeapAtTarget(activityTarget as Combat.ICombatAttacker, activityTarget.transform.position, target.Position, LeapAtEnemyActivity.LeapMinRange, LeapAtEnemyActivity.LeapMaxRange))
			{
				list.RemoveAllActivitiesOfType<MoveActivity>(-1);

				MemoryActivity memory = list.GetPerformingActivity<MemoryActivity>(-1);
				if (memory != null) { memory.IntendedCombatTarget = target; }
				
				LeapAtEnemyActivity leap = new LeapAtEnemyActivity(target.Position);
				list.Add(leap, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 0);

				ReactToEnemiesActivity.SetAttackActivityForAgent(activityTarget, leap);
				return true;
			}
		}

		bool inRange = CheckTargetDistance();
		// Reaching this point without sight only happens in player-controlled mode, so such an
		// attacker keeps approaching rather than attacking.
		if(inRange && hasLoS)
		{
			list.RemoveAllActivitiesOfType<MoveActivity>(-1);

			MemoryActivity memory = list.GetPerformingActivity<MemoryActivity>(-1);
			if (memory != null) { memory.IntendedCombatTarget = target; }
			
			AttackActivity activity = new AttackActivity(target);
			list.Add(activity, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 0);

			ReactToEnemiesActivity.SetAttackActivityForAgent(activityTarget, activity);
			return true;
		}
		else
		{
			UpdateMoveActivity(false, list, time, false);
		}

		return false;
	}

	private bool CheckTargetDistance()
	{
		float ignored = 0.0f;
		if (attacker.IsInRange(target, out ignored))
		{
			return true;
		}

		return false;
	}

	private void UpdateMoveActivity(bool forceUpdate, ActivityList<AgentGameEntity> list, float time, bool useCurrentPosition)
	{
		//check to see if it would be better to approach the target from a different direction
		if (time >= nextPositionCheck)
		{
			// The destination sits 0.1 from the target, on the attacker's side. For example, an
			// attacker at (5,0,0) and a target at the origin give (0.1,0,0).
			UnityEngine.Vector3 direction = (attacker.Position - target.Position).normalized * 0.1f;
			UnityEngine.Vector3 startPosition = useCurrentPosition ? attacker.Position : target.Position + direction;

			//target has moved so find a new position
			MoveActivity moveActivity = new MoveActivity(startPosition, true, 1.0f, false);

			list.Add(moveActivity, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 0);
			aiMoveActivity = moveActivity;
			// This limits new moves to one per 0.1 of time. Calls in between change nothing.
			nextPositionCheck = time + 0.1f;
		}
	}
}
