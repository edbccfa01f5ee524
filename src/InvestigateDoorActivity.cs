	/*
	 * Makes an agent react to visible doors that were interacted with recently. When the nearest
	 * such door is closed, not being hacked and close by, the agent switches its state; otherwise
	 * the agent walks toward it. After either action it waits 2.5 time units before acting again.
	 * It never returns true.
	 */
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;

public class InvestigateDoorActivity : Activity<AgentGameEntity>
{
	DoorGameEntity investigatingDoor;
	List<DoorGameEntity> doorList = new List<DoorGameEntity> (16);
	float cooldown = 0f;

	public bool IsInvestigatingDoor 
	{
		get { return investigatingDoor != null; }
	}

	public override void OnInitialisation (out bool blocking,  out float delay, out float startDelay)
	{
		blocking = false;
		delay = 0.2f;
		startDelay = 0f;
	}

	#region Updating
	public override bool OnUpdate (ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		// cooldown holds the time of the next allowed action; it starts at zero, so the first
		// update can act.
		if (time < cooldown)
			return false;

		if (list.IsPerformingActivity<AttackActivity>() || list.IsPerformingActivity<CloseOnEnemyActivity> ())
			return false;
		
		activityTarget.GetVisibleGameEntities<DoorGameEntity> (doorList);
		// Keeps doors whose last interaction was at most 2.5 before the current time, nearest
		// first.
		var investigateDoors = doorList.Where(x => time - x.LastInteractionTimestamp <= 2.5f).OrderBy (x => Vector3.Distance (x.transform.position, activityTarget.transform.position));
		
		investigatingDoor = investigateDoors.FirstOrDefault();
		if (investigatingDoor != null)
		{
			// Close means within 1.25 grid increments; with an increment of 0.25 that is 0.3125.
			if(investigatingDoor.DoorState == DoorGameEntity.DoorStates.Closed && !investigatingDoor.IsBeingManuallyHacked && Vector3.Distance(investigatingDoor.transform.position, activityTarget.transform.position) <= LocationGameEntity.GetWorldGridIncrement() * 1.25f)
			{
				investigatingDoor.GetUserInterfaceObject<DoorUserInterfaceObject>().SwitchDoorState(false);
				cooldown = time + 2.5f;
			}
			else
			{
				list.RemoveAllActivitiesOfType<MoveActivity>();
				list.Add(new MoveActivity(investigatingDoor.transform.position,false,0.7f),0,ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite,0);
				cooldown = time + 2.5f;
			}
		}

		return false;
	}

	#endregion
}
