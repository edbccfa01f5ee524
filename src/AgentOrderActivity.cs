/// <summary>
/// Wraps another activity as an order that reaches the activity list only after Execute has been
/// called while its wait condition held. Execute just raises a flag. The next OnUpdate adds the
/// wrapped activity on lane 0, overwriting any existing one, and the order then stays alive until
/// that activity reports HasFinished.
/// </summary>
public class AgentOrderActivity : Activity<AgentGameEntity>
{
	private Activity<AgentGameEntity> activityToStart;

	private System.Func<bool> waitCondition;

	private int priority;

	private UnityEngine.Vector3 target;

	private string orderName;

	private bool execute;

	private bool executed;

	public Activity<AgentGameEntity> ActivityToStart { get { return activityToStart; } }

	public UnityEngine.Vector3 Position { get { return target; } }

	public string OrderName { get { return orderName; } }

	public bool HasExecuted { get { return executed; } }

	public AgentOrderActivity(Activity<AgentGameEntity> orderActivity, string name, UnityEngine.Vector3 targetPosition,
		System.Func<bool> waitForCondition = null)
	{
		activityToStart = orderActivity;
		orderName = name;
		target = targetPosition;

		// A null condition is replaced by one that always returns true, so Execute arms the order
		// at once.
		if (waitForCondition == null)
		{
			waitCondition = () =>
			{
				return true;
			};
		}
		else
		{
			waitCondition = waitForCondition;
		}
	}

	public void Execute()
	{
		if (executed)
		{
			return;
		}

		// The condition is tested only here, so a false result leaves the order idle until Execute
		// is called again.
		if (waitCondition())
		{
			execute = true;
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
		//if they are currently moving, cancel it out for the new order
		MoveActivity moveActivity = list.GetPerformingActivity<MoveActivity>(-1);
		// If a different MoveActivity is already running and this order wraps a move, lane 2 is
		// cleared and the order ends without adding its own activity.
		if (moveActivity != null && activityToStart is MoveActivity && moveActivity != activityToStart)
		{
			list.ClearLane(2);
			return true;
		}

		if (executed)
		{
			if (activityToStart.HasFinished)
			{
				return true;
			}
		}
		else if (execute)
		{
			list.Add(activityToStart, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, -1);
			executed = true;
		}

		return false;
	}
}
