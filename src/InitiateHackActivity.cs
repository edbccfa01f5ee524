/*
 * Once no move is running, checks that the agent stands on a tile next to the artifact. If it
 * does, the code plays the artifact's hack sound, hands the artifact and agent to the map hacking
 * state and switches to that state. It returns false only while a move runs.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// Moves to use and hack an artifact.
/// </summary>
public class InitiateHackActivity : Activity<AgentGameEntity>
{
	ArtifactGameEntity artifactToHack;
    
	public InitiateHackActivity (ArtifactGameEntity hackableArtifact)
		: base ()
	{
		artifactToHack = hackableArtifact;
	}
    
	public override void OnInitialisation (out bool blocking,  out float delay, out float startDelay)
	{
		blocking = false;
		delay = 0.1f;
		startDelay = 0f;
	}
    
	#region Updating
	public override bool OnUpdate (ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		if (list.IsPerformingActivity<MoveActivity>())
			return false;

		if (activityTarget.IsNullOrDestroyed () || activityTarget.IsDead)
			return true;
		
		// Skips starting a second hack while the hacking state is already active.
		if (GameStateManager.IsGameStateActive<MapHackingGameState>())
			return true;

		Point hackPosition = LocationGameEntity.CurrentLocation.WorldToModelPosition (artifactToHack.transform.position);

		//check if at required position
		var targetPoints = LocationGameEntity.CurrentLocation.GetAccessiblePointsAroundPoint (hackPosition);
		if (targetPoints.Contains (activityTarget.ModelPosition)) {
			//play sound
			SoundEmitter artifactSoundEmitter = artifactToHack.GetComponent<SoundEmitter>();
			if(artifactSoundEmitter != null && artifactSoundEmitter.CanPlaySound("HackConsole"))
			{
				artifactSoundEmitter.PlaySound("HackConsole");
			}

			MapHackingGameState.CentreCameraOnObjectPostActivation (artifactToHack.gameObject);
			MapHackingGameState.SetHackSource (artifactToHack);
			// The cast requires the agent to be a DeadnautAgentGameEntity; any other agent type
			// throws here.
			MapHackingGameState.SetHackingDeadnaut((DeadnautAgentGameEntity)activityTarget);
			GameStateManager.SetGameState<MapHackingGameState>(true, true);
		}
        
		// Returns true even when the agent was not next to the artifact and no hack started.
		return true;
	}

	#endregion
}
