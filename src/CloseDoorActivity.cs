/*
 * Closes an open door on an agent's behalf. OnStart starts the close, shows the agent's ring
 * progress bar and fires a reaction naming the room on the other side. OnUpdate then keeps this
 * blocking activity alive until the door reports Closed. If the door cannot be closed, the
 * activity ends on its first update.
 */
using System.Linq;

public class CloseDoorActivity : Activity<AgentGameEntity>
{
	private DoorGameEntity door;
    private bool abort;

	public CloseDoorActivity(DoorGameEntity targetDoor)
	{
		door = targetDoor;
	}

	public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
	{
		blocking = true;
		delay = 0.05f;
		startDelay = 0.0f;
	}

	public override void OnStart(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		var doorUI = door.GetComponent<DoorUserInterfaceObject>();

		// If the door is not open or its UI is still animating, nothing is started here, and
		// OnUpdate simply waits for the Closed state.
		if (door.DoorState == DoorGameEntity.DoorStates.Open && !doorUI.IsAnimating)
		{
			if (!door.CanDoorBeClosed())
			{
				//abort this action - the door can't close for some reason
				abort = true;
				return;
			}

			DeadnautAgentGameEntity agent = activityTarget as DeadnautAgentGameEntity;

			if (agent != null)
			{
				// The bar runs 0.15 longer than the door's own DoorTime.
				agent.GetUserInterfaceObject<DeadnautAgentUserInterfaceObject>().ShowRingProgressBarForSeconds(doorUI.DoorTime + 0.15f);

				PartitionGameEntity agentPartition = agent.OccupiedPartition;
				
				// Takes the first connected partition that is not the agent's own. When there is
				// none, the reaction is skipped.
				PartitionGameEntity notMyPartition = door.ConnectedPartitions.Where((x) => x != agentPartition).FirstOrDefault();
				if (notMyPartition != null)
				{
					agent.TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.DOOR_CLOSED_TO_ROOM, notMyPartition);
				}
			}
			
			doorUI.SwitchDoorState(false);
		}
	}

	public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
        if (abort)
        {
            return true;
        }

		if(door.DoorState == DoorGameEntity.DoorStates.Closed)
		{
			// Only squad agents stamp the door's interaction time, and it is stamped on
			// completion, not at start.
			if (activityTarget is DeadnautAgentGameEntity)
			{
				door.SetLastInteractionTimestamp(time);
			}

			return true;
		}
		else
		{
			return false;
		}
	}
}
