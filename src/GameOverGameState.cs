using UnityEngine;

public class GameOverGameState : GameState
{
	public override void OnPostGameStateActivation()
	{
        UserInterfaceManager.PlayGameOverSound();
        MissionClock.PauseMissionClock();

        // Currently this ensures that destroyed agents will send a notification to the crew box controllers to tell them we are completely done with the actual models,
        // removing a cyclical dependency and allowing the crew list control to actually be destroyed successfully (as it has a reference to a destroyed model).
        foreach (DeadnautAgentGameEntity agent in EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>())
        {
            agent.RemoveFromModel(null, false);
            agent.Recycle(true);
        }

        LocationGameEntity.UnloadLocation();
        GlitchManager.SetSignalOverride(0.75f);
        GlitchManager.SetSpikeGlitchingState(false);
        CameraManager.ClearValidCameraControls();
        DistortionOverlayWorldControl.SetDistortionOverlayState(false, 2.5f);
        CameraManager.DoBlurAndSaturationEffect(0.5f, 1.0f, false);
        DomainGameEntity.UnloadDomain();
        TransitionManager.ResetTransition();
        UserInterfaceManager.ClearGameObjectSelection();
        UserInterfaceManager.StopStructureAlarm();
        DebugManager.SkipMainMenu = false;

        LightingManager.TransitionBetweenGameStates(GameStateManager.GetPreviousGameState().GetType(), typeof(GameOverGameState));
        // Only retail builds recreate the session database.
        if (Game.IsRetail) { DatabaseManager.CreateDatabase(DatabaseManager.Databases.Session, true, false); }
		CameraManager.MakeWorldCameraLookAhead(0.25f);
	}

	/// <summary>
	/// Restores the default glitch settings changed on activation.
	/// </summary>
	public override void OnPreGameStateDeactivation()
	{
		GlitchManager.SetSignalOverride(-1f);
		GlitchManager.SetSpikeGlitchingState(true);
	}
}
