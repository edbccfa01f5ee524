/// <summary>
/// Used on an artifact as cover: adds a single move to the chosen point to the agent's activities,
/// with the UniqueAndOverwrite rule. No other activity is queued.
/// </summary>
public class UseCoverGameEntityInteraction : GameEntityInteraction<ArtifactGameEntity>
{
	public override void OnInitialisation(out string interationTextureName)
	{
		interationTextureName = "cover";
	}

	public override void ApplyInteraction(AgentGameEntity agent, ArtifactGameEntity interactor, UnityEngine.Point interactionPoint)
	{
		MoveActivity activity = new MoveActivity(LocationGameEntity.CurrentLocation.ModelToWorldPosition(interactionPoint), false, 1f, false);
		agent.Activities.Add(activity, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 0);
	}
}
