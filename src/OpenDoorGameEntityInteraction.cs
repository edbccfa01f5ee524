/// <summary>
/// Used on a door: when the door is closed and its interface object is not animating, it queues a
/// move to the interaction point followed by an open-door activity. Both are added with the
/// UniqueAndOverwrite rule, the move with last argument 0 and the open with 1. In any other door
/// state nothing is queued.
/// </summary>
public class OpenDoorGameEntityInteraction : GameEntityInteraction<DoorGameEntity>
{
	public override void OnInitialisation(out string interationTextureName)
	{
		interationTextureName = "opendoor";
	}

	public override void ApplyInteraction(AgentGameEntity agent, DoorGameEntity interactor, UnityEngine.Point interactionPoint)
	{
		DoorUserInterfaceObject userInterfaceObject = interactor.GetUserInterfaceObject<DoorUserInterfaceObject>();
		if (interactor.DoorState == DoorGameEntity.DoorStates.Closed && !userInterfaceObject.IsAnimating)
		{
			MoveActivity moveActivity = new MoveActivity(LocationGameEntity.CurrentLocation.ModelToWorldPosition(interactionPoint), false, 1f, false);
			OpenDoorActivity openDoorActivity = new OpenDoorActivity(interactor);
			agent.Activities.Add(moveActivity, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 0);
			agent.Activities.Add(openDoorActivity, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 1);
		}
	}
}
