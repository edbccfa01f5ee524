/*
 * Supplies a close-door interaction: when the door is open and its UI object is not animating, the
 * agent is given a move to the interaction point and then the door-closing activity.
 */
using UnityEngine;

public class CloseDoorGameEntityInteraction : GameEntityInteraction<DoorGameEntity>
{
    public override void OnInitialisation(out string interationTextureName)
    {
        // The base constructor loads this name from Resources as Textures/closedoor and throws if
        // it is absent.
        interationTextureName = "closedoor";
    }

    public override void ApplyInteraction(AgentGameEntity agent, DoorGameEntity interactor, Point interactionPoint)
    {
        DoorUserInterfaceObject uiObj = interactor.GetUserInterfaceObject<DoorUserInterfaceObject>();

        if (interactor.DoorState == DoorGameEntity.DoorStates.Open && !uiObj.IsAnimating)
        {
            var agentToInteractionPointMove = new MoveActivity(LocationGameEntity.CurrentLocation.ModelToWorldPosition(interactionPoint));

            var closeDoor = new CloseDoorActivity(interactor);

            agent.Activities.Add(agentToInteractionPointMove, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 0);
            agent.Activities.Add(closeDoor, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 1);
        }
    }
}
