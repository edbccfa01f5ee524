/*
 * Runs the end-of-campaign win screen. Activation hides the win frames and controls, then
 * re-enables them at zero alpha, removes and recycles every remaining Deadnaut agent, pauses the
 * mission clock, unloads any loaded location, and sets glitch, camera and lighting for the win
 * view. Each foreground update first runs the campaign report refresh and achievement check once,
 * then fades the frames in. It starts fading the controls once any frame reaches 0.35 alpha,
 * tracking progress in fadeStage 0, 1 and 2. Deactivation fades everything out and turns spike
 * glitching back on, and the domain is unloaded afterwards.
 */
using UnityEngine;

public class GameWinGameState : GameState
{
	//--------------------------- INTERFACE IMPLEMENTATION

	private GameWinUIHolder uiHolder;

    private bool doCloneAchievement = false;

	public override void OnPreGameStateActivation()
	{
		// uiHolder is looked up once and cached; every later callback here dereferences it without
		// a null check except OnForegroundUpdate.
		if (uiHolder == null)
			uiHolder = UserInterfaceNode.GetComponent<GameWinUIHolder>();

		foreach (FrameViewControl frameControl in uiHolder.GameWinFrames)
			frameControl.gameObject.SetActive(false);

		foreach (ViewControl control in uiHolder.GameWinControls)
			control.gameObject.SetActive(false);

        CampaignReportWorldControl.SetMVP();

        // Both flags are reset on each entry, so the one-time report refresh and the fade replay
        // every time this state is activated.
        delegateUpdated = false;
        fadeStage = 0;
	}

	public override void OnPostGameStateActivation()
	{
		foreach (FrameViewControl frameControl in uiHolder.GameWinFrames)
		{
			// Frames start fully transparent so OnForegroundUpdate can fade them in from 0.
			frameControl.ApplyPerMaterialProperty("_Alpha", 0.0f);
			frameControl.gameObject.SetActive(true);
		}

		foreach (ViewControl control in uiHolder.GameWinControls)
        {
            // Portraits keep their own PortraitAlpha instead of the "_Alpha" material property, so
            // the reset here, the fade-in and the deactivation all branch on this type.
            if (control is PortraitViewControl)
                (control as PortraitViewControl).PortraitAlpha = (0);
            else
                control.ApplyPerMaterialProperty("_Alpha", 0.0f);

				control.gameObject.SetActive(true);
        }

        UserInterfaceManager.PlayGameWinSound();

        MissionClock.PauseMissionClock();

        // The clone achievement needs every agent still present to have nonzero Mutation; a single
        // agent at exactly 0 clears it, and with no agents it stays true.
        bool doCloneAch = true;
        //Recycle any agent running around.
        foreach (DeadnautAgentGameEntity deadnautEnt in EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>())
        {
            if (deadnautEnt.GetGameModel<DeadnautAgentGameModel>().Mutation == 0.0f)
                doCloneAch = false;

			deadnautEnt.RemoveFromModel();
			deadnautEnt.Recycle(true);
        }

        // Easy difficulty never earns this achievement.
        if (doCloneAch && CampaignConfigurationUI.SelectedDifficulty != DomainGameEntity.DifficultyModes.Easy)
        {
            Steam.DoAchievementAction("DN_CLONE_CAMPAIGN", Steam.AchievementActions.Complete);
        }

        if (LocationGameEntity.IsLocationLoaded)
			LocationGameEntity.UnloadLocation();

        //Make sure we go back to "full saturation" if needed.
        GlitchManager.SetSignalOverride(0.75f);
        GlitchManager.SetSpikeGlitchingState(false);
        CameraManager.ClearValidCameraControls();
        DistortionOverlayWorldControl.SetDistortionOverlayState(false, 2.5f);
        CameraManager.DoBlurAndSaturationEffect(0.5f, 1.0f);

        TransitionManager.ResetTransition();
        UserInterfaceManager.ClearGameObjectSelection();
        UserInterfaceManager.StopStructureAlarm();
        DebugManager.SkipMainMenu = false;

        // The lighting transition is keyed on the type of the state being left, so it varies with
        // where the win was reached from.
        LightingManager.TransitionBetweenGameStates(GameStateManager.GetPreviousGameState().GetType(), typeof(GameWinGameState));

		//Create database
        if (Game.IsRetail == true)
            DatabaseManager.CreateDatabase(DatabaseManager.Databases.Session, true, false);

        CameraManager.MakeWorldCameraLookAhead(0.25f);
    }

    bool delegateUpdated = false;
    int fadeStage;
    public override void OnForegroundUpdate()
	{
        // delegateUpdated makes the report refresh and achievement check run on the first
        // foreground update after activation, and only once.
        if (!delegateUpdated)
        {
            delegateUpdated = true;
            CampaignReportWorldControl.UpdateDataDelegate();
            CheckAchievements();
        }

        // Stage 2 means everything reached full alpha, so no further fading work is done.
        if (fadeStage == 2)
            return;

		if (uiHolder != null)
		{
            bool fadeComplete = true;
			for (int i=0; i<uiHolder.GameWinFrames.Length; i++)
			{
				FrameViewControl control = uiHolder.GameWinFrames[i];
				// The step is scaled by deltaTime, so the fade rate is per second rather than per
				// frame.
				control.Fade(0.2f * Time.deltaTime, 0f, 1f);
                if (control.MaterialBlockAlpha != 1f)
                    fadeComplete = false;

                // Any single frame at 0.35 or above is enough; nothing here sets the stage back to
                // 0.
                if (control.MaterialBlockAlpha >= 0.35f)
                    fadeStage = 1;
			}

            if (fadeStage == 1)
            {
                for (int i = 0; i < uiHolder.GameWinControls.Length; i++)
                {
                    var control = uiHolder.GameWinControls[i];
                    PortraitViewControl pvCtrl = (control as PortraitViewControl);

                    if (pvCtrl != null)
                    {
                        // Portrait alpha rises 0.5 per second and clamps at 1, so from 0 it takes
                        // about 2 seconds.
                        pvCtrl.PortraitAlpha = Mathf.Min(1f, pvCtrl.PortraitAlpha + (0.5f * Time.deltaTime));

                        // The exact comparison works because Mathf.Min returns exactly 1f once
                        // clamped.
                        if (pvCtrl.PortraitAlpha != 1f)
                            fadeComplete = false;
                    }
                    else
                    {
                        control.Fade(0.5f * Time.deltaTime, 0f, 1f);
                        if (control.MaterialBlockAlpha != 1f)
                            fadeComplete = false;
                    }
                }
            }

            // Stage 2 needs every frame and, from stage 1 on, every control at exactly 1.
            if (fadeComplete)
                fadeStage = 2;
		}
	}

    public override void OnPreGameStateDeactivation()
    {
		// Leaving the state fades frames and controls out with one large negative step.
		foreach (FrameViewControl control in uiHolder.GameWinFrames)
			control.Fade(-100f, 0f);

        foreach (ViewControl control in uiHolder.GameWinControls)
        {
            if (control is PortraitViewControl)
                (control as PortraitViewControl).PortraitAlpha = (0);
            else
                control.Fade(-100f, 0f);
        }

		//Make sure we go back to "full saturation"if needed.
        GlitchManager.SetSignalOverride(-1f);
        // Restores the spike glitching that activation turned off.
        GlitchManager.SetSpikeGlitchingState(true);
    }

    string GetWinGameText()
    {
        return "";
    }

	public override void OnPostGameStateDeactivation()
	{
		// The domain stays loaded until deactivation has finished, since CheckAchievements reads
		// DomainGameEntity.CurrentDomain.
		DomainGameEntity.UnloadDomain();
	}

    private void CheckAchievements()
    {
        // Only Steam builds check this achievement.
        if (Game.Build != Game.Builds.Steam)
            return;

        //ACH: keepalive. sober.
        if (DomainGameEntity.CurrentDomain.KnowledgeManager.StatTracker.GetTotalSumOfStat(StatTracker.Stats.DEATHS) == 0 &&
            CampaignConfigurationUI.SelectedDifficulty != DomainGameEntity.DifficultyModes.Easy)
        {
            Steam.DoAchievementAction("DN_KEEPALIVE_CAMPAIGN", Steam.AchievementActions.Complete);
        }
    }
}
