/*
 * Tests that drive a campaign to its end and check what survives: saving and continuing,
 * abandoning from the main menu, the escape menu or the map, losing the squad, and winning. Most
 * tests chain several GameRun.Isolated steps, passing the data string one step returns into the
 * next, so a save written in one run is read back in a later one. Helpers act as the player would:
 * they press keys, click, and dismiss popups, and they step the engine with EngineLoop and
 * GameRun.RunUntil, waiting for transitions to finish before each click. Shape turns the campaign
 * into one line of text so that a save and what loads back can be compared directly. ToMap and
 * ExtractFromMap are internal so other test classes can reuse the deploy and extract steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>The campaign's save and load, abandon, the escape menu, game over and game win.</summary>
	public class MissionEndTests
	{
		/// <summary>
		/// Names of the state types on the GameStateManager stack, in the order the stack
		/// enumerates them. Asserts compare this sequence, for example MainMenuGameState then
		/// StartupGameState, and the waits skip leading PopupGameState names to find the state
		/// under any popups.
		/// </summary>
		static IEnumerable<string> States() => Singleton<GameStateManager>.Instance.GetGameStateStack().Select(s => s.GetType().Name);

		/// <summary>
		/// Looked up on every access, so it follows whichever domain is current. After an abandon,
		/// game over or win, CurrentDomain is null and this must not be read.
		/// </summary>
		static DomainGameModel Domain => DomainGameEntity.CurrentDomain.GetGameModel<DomainGameModel>();

		/// <summary>A new campaign on its first mission, saved as the mission's end saves it.</summary>
		static string NewCampaignSaved(string data = null)
		{
			// OpenSetUp takes the data string and returns the one that later steps must carry
			// forward.
			data = CampaignTests.OpenSetUp(data);
			CampaignTests.StartConfigured();
			// Writes the save explicitly here, so a later isolated run can find a campaign to
			// continue.
			Singleton<RootTemplateManager>.Instance.FullSave(Domain);
			GameRun.AssertNoErrors();
			return data;
		}

		/// <summary>The campaign's shape and key fields, to compare a save with what loads back.</summary>
		static string Shape()
		{
			var domain = Domain;
			var campaign = DomainGameEntity.CurrentDomain.CurrentCampaign;
			// Distinct drops crew listed more than once across sectors. Ordering by hash and name
			// makes the text independent of enumeration order, so a save and its reload compare
			// equal.
			var crew = domain.sectors.SelectMany(s => s.AllDeadnauts).Distinct().OfType<DeadnautAgentGameModel>().Select(d => d.GetHash() + " " + d.FullName).OrderBy(h => h);
			// Fields are joined with '|' into a single line. Callers split on '\n' to separate the
			// data string from this shape.
			return string.Join("|", new[]
			{
				"sectors " + domain.sectors.Count,
				"locations " + string.Join(",", domain.sectors.SelectMany(s => s.locations).Select(l => l.Name)),
				"missions " + campaign.Missions.Count,
				"mission " + campaign.CurrentMissionIndex,
				"category " + campaign.AssignedCategory,
				"crew " + string.Join(",", crew),
				"difficulty " + DomainGameEntity.GetGameStateData("game_difficulty"),
				"complete " + string.Join(",", campaign.Missions.Select(m => m.IsComplete)),
				"knowledge " + DomainGameEntity.CurrentDomain.KnowledgeManager.KnowledgeEarned + "/" + DomainGameEntity.CurrentDomain.KnowledgeManager.KnowledgeSpent,
				"market " + string.Join(",", DomainGameEntity.CurrentDomain.KnowledgeManager.GetMarketItems().Select(a => a.name).OrderBy(n => n)),
				"known items " + DomainGameEntity.CurrentDomain.KnowledgeManager.GetKnownItems().Count,
				"damage " + DomainGameEntity.CurrentDomain.KnowledgeManager.StatTracker.GetTotalSumOfStat(StatTracker.Stats.DAMAGE_ON_ENEMY),
			});
		}

		[Fact]
		public void SavedCampaignContinuesAfterARestart()
		{
			// SaveAndShape returns the data string and the shape joined by '\n', so parts[0] is
			// the data and parts[1] is the shape.
			string first = GameRun.Isolated(SaveAndShape);
			string[] parts = first.Split('\n');
			// A second run continues from that data and must rebuild exactly the same shape.
			Assert.Equal(parts[1], GameRun.Isolated(ContinueAndShape, parts[0]));
		}

		static string SaveAndShape(string data)
		{
			data = NewCampaignSaved(data);
			return data + "\n" + Shape();
		}

		static string ContinueAndShape(string data)
		{
			// Starts counting errors before the game starts, so load failures are caught by
			// AssertNoErrors below.
			GameRun.WatchErrors();
			GameRun.StartToMainMenu(data);
			GameRun.RunUntil(() => !TransitionManager.AreTransitionsRunning);
			Assert.True(GameObject.Find("ContinueButtonEnabled").activeSelf);
			GameRun.Click<ContineGameMenuButton>("ContinueButtonEnabled");
			// Waits for MidMissionGameState under any popups, and stops early once an error is
			// logged, so a failed load is reported instead of waiting out the limit.
			GameRun.RunUntil(() => States().SkipWhile(s => s == "PopupGameState").FirstOrDefault() == "MidMissionGameState" || Debug.ErrorCount > 0);
			// Extra frames let the loaded scene settle before the cards are counted.
			EngineLoop.Run(30);
			GameRun.AssertNoErrors();
			// A new campaign's layout is four missions and a single sector with four locations, so
			// these counts must hold after loading too.
			Assert.Equal(4, DomainGameEntity.CurrentDomain.CurrentCampaign.Missions.Count);
			Assert.Single(Domain.sectors);
			Assert.Equal(4, Domain.sectors.First().locations.Count);
			var cards = GameObject.FindGameObjectsWithTag("Cards").Select(c => c.GetComponent<CardViewControl>()).OrderBy(c => c.OrderID).ToList();
			// Five cards with a docked deadnaut show that the crew is rebuilt in the UI as well as
			// in the model.
			Assert.Equal(5, cards.Count(c => c.DockedGameObject != null && c.DockedGameObject.GetComponent<DeadnautAgentGameEntity>() != null));
			return Shape();
		}
	
		/// <summary>A key pressed for one frame and let go, as a player's keystroke.</summary>
		static void Press(KeyCode key)
		{
			// One frame with the key down, then one with it up, so the key reads as pressed and
			// then released.
			Input.SetKey(key, true);
			EngineLoop.RunFrame();
			Input.SetKey(key, false);
			EngineLoop.RunFrame();
		}

		/// <summary>Dismisses the help popups over the screen, as a click does.</summary>
		static void DismissPopups()
		{
			// Clears at most five popups. Each pass waits 60 frames and for transitions to end,
			// then clicks the left mouse button down and up over two frames.
			for (int i = 0; i < 5 && GameStateManager.IsGameStateActive<PopupGameState>(); i++)
			{
				EngineLoop.Run(60);
				GameRun.RunUntil(() => !TransitionManager.AreTransitionsRunning);
				Input.SetMouseButton(0, true);
				EngineLoop.RunFrame();
				Input.SetMouseButton(0, false);
				EngineLoop.RunFrame();
			}
			// If popups remain after five clicks, this wait still requires them gone.
			GameRun.RunUntil(() => !GameStateManager.IsGameStateActive<PopupGameState>() && !TransitionManager.AreTransitionsRunning);
		}

		/// <summary>
		/// Checks for null before reading activeSelf, so an absent button counts as not offered
		/// instead of throwing.
		/// </summary>
		static bool ContinueOffered => GameObject.Find("ContinueButtonEnabled") != null && GameObject.Find("ContinueButtonEnabled").activeSelf;

		/// <summary>Restarts and tells whether the main menu offers to continue (the save's file).</summary>
		static string MainMenuOffers(string data)
		{
			// Errors are watched from the start, so a bad load of the save fails AssertNoErrors.
			GameRun.WatchErrors();
			GameRun.StartToMainMenu(data);
			GameRun.RunUntil(() => !TransitionManager.AreTransitionsRunning);
			string label = GameObject.Find("NewGameButton").GetComponent<ButtonViewControl>().Label.Text;
			GameRun.AssertNoErrors();
			// Yields, for example, "continue, Abandon Campaign" while a save exists, and "no
			// continue, New Campaign" after it is discarded.
			return (ContinueOffered ? "continue" : "no continue") + ", " + label;
		}

		[Fact]
		public void AbandonFromTheMainMenuDiscardsTheSave()
		{
			// Four isolated runs: save, check the menu, abandon, check again. The abandon in the
			// third run must persist into the fourth.
			string data = GameRun.Isolated(NewCampaignSaved);
			Assert.Equal("continue, Abandon Campaign", GameRun.Isolated(MainMenuOffers, data));
			GameRun.Isolated(AbandonOnMainMenu, data);
			Assert.Equal("no continue, New Campaign", GameRun.Isolated(MainMenuOffers, data));
		}

		static string AbandonOnMainMenu(string data)
		{
			GameRun.StartToMainMenu(data);
			GameRun.RunUntil(() => !TransitionManager.AreTransitionsRunning);
			var label = GameObject.Find("NewGameButton").GetComponent<ButtonViewControl>().Label;
			// The first click only asks for confirmation; the save is still offered.
			GameRun.Click<StartGameMenuButton>("NewGameButton");
			Assert.Equal("ARE YOU SURE?", label.Text);
			Assert.True(ContinueOffered);
			// The second click discards the save, hides Continue and restores the label.
			GameRun.Click<StartGameMenuButton>("NewGameButton");
			Assert.False(ContinueOffered);
			Assert.Equal("New Campaign", label.Text);
			Assert.Equal(RootTemplateManager.SaveGameStates.ERROR_NO_GAME_IN_PROGRESS, Singleton<RootTemplateManager>.Instance.GetSaveGameState());
			// After 200 frames the label must still read "New Campaign", so the confirmation state
			// does not come back.
			EngineLoop.Run(200);
			Assert.Equal("New Campaign", label.Text);

			// The next click sets up a new campaign.
			GameRun.Click<StartGameMenuButton>("NewGameButton");
			// Two frames are enough for the configuration screen to appear.
			EngineLoop.Run(2);
			Assert.NotNull(GameObject.Find("StartConfiguredCampaignButton"));
			return data;
		}

		[Fact]
		public void AbandonFromTheEscapeMenuDiscardsTheSave()
		{
			string data = GameRun.Isolated(AbandonInGame);
			Assert.Equal("no continue, New Campaign", GameRun.Isolated(MainMenuOffers, data));
		}

		static string AbandonInGame(string data)
		{
			data = NewCampaignSaved(data);
			// Clears the new campaign's help popups before the escape key is pressed.
			DismissPopups();
			Press(KeyCode.Escape);
			Assert.True(GameStateManager.IsGameStateActive<EscapeMenuGameState>());
			GameRun.RunUntil(() => !TransitionManager.AreTransitionsRunning);
			Assert.True(GameObject.Find("EscapeMenuAbandonButton").activeSelf);
			GameRun.Click<AbandonGameMenuButton>("EscapeMenuAbandonButton");
			// Like the main menu button, the abandon button asks first; the domain still exists
			// after this click.
			Assert.Equal("ARE YOU SURE?", GameObject.Find("EscapeMenuAbandonButton").GetComponent<ButtonViewControl>().Label.Text);
			Assert.NotNull(DomainGameEntity.CurrentDomain);
			GameRun.Click<AbandonGameMenuButton>("EscapeMenuAbandonButton");
			GameRun.RunUntil(() => GameStateManager.IsGameStateActive<MainMenuGameState>());
			GameRun.RunUntil(() => !TransitionManager.AreTransitionsRunning);
			// Only the main menu over the startup state remains, the domain is gone, and no
			// deadnaut entities are left.
			Assert.Equal(new[] { "MainMenuGameState", "StartupGameState" }, States());
			Assert.Null(DomainGameEntity.CurrentDomain);
			Assert.Empty(EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>());
			Assert.False(ContinueOffered);
			GameRun.AssertNoErrors();
			return data;
		}

		[Fact]
		public void EscapeMenuPausesReturnsOpensOptionsAndExits() => GameRun.Isolated(EscapeMenu);

		static void EscapeMenu()
		{
			// Runs without a save; only the menu behaviour is checked.
			CampaignTests.OpenSetUp();
			CampaignTests.StartConfigured();
			DismissPopups();
			Assert.False(TimeManager.IsTimePaused);

			// Esc pauses and shows the menu; Esc again returns.
			Press(KeyCode.Escape);
			Assert.True(GameStateManager.IsGameStateActive<EscapeMenuGameState>());
			Assert.True(TimeManager.IsTimePaused);
			// Between missions the exit button reads "EXIT GAME"; on the map it reads "ABANDON
			// GAME" (see AbandonOnMap).
			Assert.Equal("EXIT GAME", GameObject.Find("EscapeMenuExitButton").GetComponent<ButtonViewControl>().Label.Text);
			GameRun.RunUntil(() => !TransitionManager.AreTransitionsRunning);
			Press(KeyCode.Escape);
			Assert.True(GameStateManager.IsGameStateActive<MidMissionGameState>());
			Assert.False(TimeManager.IsTimePaused);

			// The return button does the same.
			GameRun.RunUntil(() => !TransitionManager.AreTransitionsRunning);
			Press(KeyCode.Escape);
			// The clicks below wait for the world camera to stop rotating as well as for
			// transitions to end.
			GameRun.RunUntil(() => !TransitionManager.AreTransitionsRunning && !CameraManager.IsWorldCameraRotating);
			GameRun.Click<ReturnToGameButton>("ReturnToGameButton");
			Assert.True(GameStateManager.IsGameStateActive<MidMissionGameState>());
			Assert.False(TimeManager.IsTimePaused);

			// Options open over the menu and Esc comes back to it.
			GameRun.RunUntil(() => !TransitionManager.AreTransitionsRunning);
			Press(KeyCode.Escape);
			GameRun.RunUntil(() => !TransitionManager.AreTransitionsRunning && !CameraManager.IsWorldCameraRotating);
			GameRun.Click<OptionsMenuButton>("EscapeMenuOptionsButton");
			Assert.True(GameStateManager.IsGameStateActive<OptionsMenuGameState>());
			GameRun.RunUntil(() => !TransitionManager.AreTransitionsRunning && !CameraManager.IsWorldCameraRotating);
			Press(KeyCode.Escape);
			// Leaving the options takes frames, so this waits for the escape menu instead of
			// asserting at once. Time stays paused throughout.
			GameRun.RunUntil(() => GameStateManager.IsGameStateActive<EscapeMenuGameState>());
			Assert.True(TimeManager.IsTimePaused);

			// Exit from the between-missions screen quits, after the options too.
			GameRun.RunUntil(() => !TransitionManager.AreTransitionsRunning);
			GameRun.Click<ExitGameMenuButton>("EscapeMenuExitButton");
			// The quit request is checked after five frames, not on the click itself.
			EngineLoop.Run(5);
			Assert.True(EngineLoop.QuitRequested);
			GameRun.AssertNoErrors();
		}

		/// <summary>Ends the current mission as a successful extraction does between missions (the location is not loaded here).</summary>
		static void EndMissionBetweenMissions()
		{
			var campaign = DomainGameEntity.CurrentDomain.CurrentCampaign;
			var knowledge = DomainGameEntity.CurrentDomain.KnowledgeManager;
			// The threats met aboard are known, as placing them on the derelict registers them.
			foreach (var threat in Domain.EnemyTypes.Values.Where(t => t.Knowledge == null))
				knowledge.Register<AgentTemplate>(threat);
			// The mission is completed before its knowledge is initialised and new items are
			// generated; the save comes last, so it holds all of these.
			campaign.CurrentMission.CompleteMission();
			knowledge.InitialiseMission(campaign.CurrentMission.Location.CampaignMission, false);
			knowledge.GenerateNewItems();
			Singleton<RootTemplateManager>.Instance.FullSave(Domain);
		}

		/// <summary>The report's text blocks as the campaign report's views receive them.</summary>
		static Dictionary<string, string> ReportReceivers()
		{
			var report = new Dictionary<string, string>();
			// DataDelegate is a private static property, so reflection is needed to attach
			// receivers to the report's data delegate.
			var property = typeof(WorldControlDataDelegate<CampaignReportWorldControl, CampaignReportDataDelegate>)
				.GetProperty("DataDelegate", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
			var reportDelegate = (CampaignReportDataDelegate)property.GetValue(null);
			// Each receiver stores its text under its own name when the report sends it. This must
			// run before the report is shown, and reading a name that was never sent throws.
			foreach (string name in new[] { "finalLogAndOverallStats", "mvpNote", "deadnautsKilled" })
				reportDelegate.RegisterDataReceiver<string>(name, text => report[name] = text);
			return report;
		}

		[Fact]
		public void WinningTheLastMissionShowsTheReport()
		{
			string data = GameRun.Isolated(Win);
			// Expects the save gone after the win and the DISEASED mode unlocked in a later run,
			// so the unlock persists beyond the run that won.
			Assert.Equal("no continue, New Campaign, DISEASED unlocked", GameRun.Isolated(MainMenuAfterWin, data));
		}

		static string MainMenuAfterWin(string data)
		{
			string offers = MainMenuOffers(data);
			// Opens the configuration screen, where the unlock is then checked.
			GameRun.Click<StartGameMenuButton>("NewGameButton");
			EngineLoop.Run(2);
			return offers + (CampaignConfigurationUI.IsCampaignModeUnlocked(DebugManager.CampaignConfigs.DISEASED) ? ", DISEASED unlocked" : "");
		}

		static string Win(string data)
		{
			data = CampaignTests.OpenSetUp(data);
			// DISEASED starts locked and is selected anyway; winning it is what unlocks it
			// (checked at the end).
			Assert.False(CampaignConfigurationUI.IsCampaignModeUnlocked(DebugManager.CampaignConfigs.DISEASED));
			CampaignConfigurationUI.SetCampaign(DebugManager.CampaignConfigs.DISEASED);
			GameRun.Click<DifficultySelectButton>("hardDifficultyButton");
			CampaignTests.StartConfigured();
			// Three missions, each reached by the jump and the scan and ended by extraction; the fourth is deployed to.
			for (int i = 0; i < 3; i++)
			{
				ToMap();
				ExtractFromMap();
				Assert.Equal(i + 1, DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMissionIndex);
			}
			ToMap();
			GameRun.AssertNoErrors();

			// The most damaging crew member, alive and unmutated, is the campaign's MVP.
			var crew = Domain.sectors.SelectMany(s => s.AllDeadnauts).Distinct().ToList();
			var stats = DomainGameEntity.CurrentDomain.KnowledgeManager.StatTracker;
			// crew[1] gets 40 damage and crew[3] gets 90, so crew[3] has the most and is expected
			// in the MVP note.
			stats.AddToStat(crew[1], StatTracker.Stats.DAMAGE_ON_ENEMY, 40f);
			stats.AddToStat(crew[3], StatTracker.Stats.DAMAGE_ON_ENEMY, 90f);

			// Extraction from the fourth mission wins the campaign.
			var report = ReportReceivers();
			ExtractFromMap();
			EngineLoop.Run(30);
			GameRun.AssertNoErrors();
			Assert.True(GameStateManager.IsGameStateActive<GameWinGameState>());
			// Winning discards the save and removes every deadnaut entity.
			Assert.Equal(RootTemplateManager.SaveGameStates.ERROR_NO_GAME_IN_PROGRESS, Singleton<RootTemplateManager>.Instance.GetSaveGameState());
			Assert.Empty(EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>());

			string status = report["finalLogAndOverallStats"];
			Assert.StartsWith("Completed: ", status);
			Assert.Contains("Live assets: ", status);
			// The rating must end in one of the listed bands in brackets.
			Assert.Matches(@"Final rating: .* \[(poor|average|good|excellent|perfect)\]", status);
			Assert.Contains(crew[3].FullName + " has been granted permission to return to Earth", report["mvpNote"]);
			Assert.Equal("No Deadnauts Killed", report["deadnautsKilled"]);
			Assert.True(CampaignConfigurationUI.IsCampaignModeUnlocked(DebugManager.CampaignConfigs.DISEASED));

			// Back to the main menu, which offers a new campaign.
			GameRun.RunUntil(() => !TransitionManager.AreTransitionsRunning);
			// The return button on the win screen leads to the main menu without a domain and
			// without a save to continue.
			GameRun.Click<ReturnToMainMenuFromGameOver>("GameWinReturnButton");
			GameRun.RunUntil(() => GameStateManager.IsGameStateActive<MainMenuGameState>());
			Assert.Null(DomainGameEntity.CurrentDomain);
			GameRun.RunUntil(() => !TransitionManager.AreTransitionsRunning);
			Assert.False(ContinueOffered);
			GameRun.AssertNoErrors();
			return data;
		}

		[Fact]
		public void RoundTripAfterAMissionKeepsTheCampaignsProgress()
		{
			string[] saved = GameRun.Isolated(SaveAfterAMission).Split('\n');
			// "mission 1" shows the current mission index advanced past the first mission before
			// saving.
			Assert.Contains("mission 1", saved[1]);
			Assert.Equal(saved[1], GameRun.Isolated(ContinueAndShape, saved[0]));
		}

		static string SaveAfterAMission(string data)
		{
			data = CampaignTests.OpenSetUp(data);
			CampaignTests.StartConfigured();
			var crew = Domain.sectors.SelectMany(s => s.AllDeadnauts).Distinct().ToList();
			// Twenty-five damage makes the shape's damage total non-zero, so the stat must survive
			// the reload.
			DomainGameEntity.CurrentDomain.KnowledgeManager.StatTracker.AddToStat(crew[2], StatTracker.Stats.DAMAGE_ON_ENEMY, 25f);
			EndMissionBetweenMissions();
			GameRun.AssertNoErrors();
			return data + "\n" + Shape();
		}

		/// <summary>The campaign report's final rating for a won campaign, as its data and the player's findings stand.</summary>
		static string FinalRating(bool everythingFound)
		{
			var knowledge = DomainGameEntity.CurrentDomain.KnowledgeManager;
			// Marks everything known, then investigates every corpse. Corpses are counted as
			// artifacts with a CorpseProperty over all missions' locations and credited to the
			// first crew member.
			if (everythingFound)
			{
				knowledge.ForceSetKnownAll();
				int corpses = DomainGameEntity.CurrentDomain.CurrentCampaign.Missions
					.SelectMany(m => m.Location.ArtifactPositions.Values).Count(a => a.HasComponentProperty(typeof(CorpseProperty)));
				// Requires at least one corpse, so the "everything found" case really investigates
				// something.
				Assert.True(corpses > 0);
				var crew = Domain.sectors.SelectMany(s => s.AllDeadnauts).First();
				knowledge.StatTracker.AddToStat(crew, StatTracker.Stats.CORPSES_INVESTIGATED, corpses);
			}
			// The true argument builds the end data for a won campaign.
			string status = new StatTracker.EndGameData(knowledge.StatTracker, true).GetStatusTextAsBlock();
			// Keeps only the Ship logs, Corpses and Final rating lines, each cut to the text from
			// its last '[', such as "[poor]".
			return string.Join(" | ", status.Split('\n').Where(l => l.StartsWith("Ship logs") || l.StartsWith("Corpses") || l.StartsWith("Final rating"))
				.Select(l => l.Trim().Substring(l.LastIndexOf('[') )));
		}

		[Fact]
		public void ScoreBandsRateTheCampaignsFindings() => GameRun.Isolated(ScoreBands);

		static void ScoreBands()
		{
			CampaignTests.OpenSetUp();
			CampaignTests.StartConfigured();
			// Ends three missions without loading their locations, so the stats hold no findings.
			for (int i = 0; i < 3; i++)
				EndMissionBetweenMissions();
			// Nothing found: no ship log, no corpse investigated, little known of the threats.
			Assert.Equal("[terrible] | [poor] | [poor]", FinalRating(false));
			// Everything found and every corpse investigated.
			Assert.Equal("[perfect] | [perfect] | [perfect]", FinalRating(true));
			GameRun.AssertNoErrors();
		}
		/// <summary>
		/// Deploys the squad to the current mission's derelict, as the deploy button does; after a mission's end the button
		/// first turns to the star map, where the mission's waypoint plots the course, then jumps, and skips the scan.
		/// </summary>
		internal static void ToMap()
		{
			DismissPopups();
			// After a mission's end, the deploy button first opens the star map. The waypoint
			// whose private waypointIndex equals the current mission index is clicked, and Single
			// throws unless exactly one matches. Then the course is plotted, a click jumps, and
			// once the scan starts a further click skips it.
			if (TransitionManager.MissionCompleted)
			{
				GameRun.Click<DeployDeadnautsButton>("DeployDeadnautsButton");
				int mission = DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMissionIndex;
				UnityEngine.Object.FindObjectsOfType<CampaignWaypointClick>().Single(w => (int)Player.Scene.Get(w, "waypointIndex") == mission)
					.ProcessMouseDownInput(new UserInterfaceObject.MouseInputState { LeftMouseButton = true });
				GameRun.Click<PlotCourseButton>("PlotCourseButton");
				GameRun.Click<DeployDeadnautsButton>("DeployDeadnautsButton");
				GameRun.RunUntil(() => TransitionManager.PerformingScan, 60);
				GameRun.Click<DeployDeadnautsButton>("DeployDeadnautsButton");
			}
			// From here both paths deploy. The wait looks under popups for the map state, a loaded
			// location and a finished deployment.
			TransitionManager.DoDeadnautDeployment();
			GameRun.RunUntil(() => States().SkipWhile(s => s == "PopupGameState").First() == "MapGameState" && LocationGameEntity.IsLocationLoaded && !TransitionManager.DoingDeployment, 60);
			DismissPopups();
			Assert.True(GameStateManager.IsGameStateActive<MapGameState>());
		}

		/// <summary>The mission's goals are met.</summary>
		static void MeetGoals()
		{
			var mission = DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMission;
			// Clears every goal flag and list so no goal is left, then waits until extraction is
			// allowed.
			mission.KillAllPortals = mission.KillAllArtifacts = mission.KillAllThreats = mission.RecoverShipLog = mission.InvestigateAllClues = mission.Purify = false;
			mission.KnowledgeTarget = null;
			mission.EnterRooms.Clear();
			mission.KillSpecificEnemy.Clear();
			GameRun.RunUntil(() => MapGameState.CanDeadnautsBeExtracted);
		}

		/// <summary>Meets the goals and extracts the squad, until the ship's screen (or the game win) is back.</summary>
		internal static void ExtractFromMap()
		{
			MeetGoals();
			GameRun.Click<ExtractDeadnautsButton>("extractButton");
			// The last mission's extraction ends on GameWinGameState instead of
			// MidMissionGameState, so either is accepted beneath popups.
			GameRun.RunUntil(() => States().SkipWhile(s => s == "PopupGameState").FirstOrDefault() is "MidMissionGameState" or "GameWinGameState" && !TransitionManager.DoingExtraction, 60);
		}

		[Fact]
		public void SquadLostEndsTheGameAndDiscardsTheSave()
		{
			string data = GameRun.Isolated(SquadLost);
			Assert.Equal("no continue, New Campaign", GameRun.Isolated(MainMenuOffers, data));
		}

		static string SquadLost(string data)
		{
			data = NewCampaignSaved(data);
			ToMap();
			// ToList takes a snapshot, so the loop does not enumerate the entity set while crew
			// are being killed.
			foreach (var crew in EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>().ToList())
				crew.KillAbandoned();
			GameRun.RunUntil(() => GameStateManager.IsGameStateActive<GameOverGameState>());
			// Game over unloads the location, clears the domain and discards the save.
			Assert.False(LocationGameEntity.IsLocationLoaded);
			Assert.Null(DomainGameEntity.CurrentDomain);
			Assert.Equal(RootTemplateManager.SaveGameStates.ERROR_NO_GAME_IN_PROGRESS, Singleton<RootTemplateManager>.Instance.GetSaveGameState());

			GameRun.RunUntil(() => !TransitionManager.AreTransitionsRunning);
			GameRun.Click<ReturnToMainMenuFromGameOver>("GameOverReturnButton");
			GameRun.RunUntil(() => GameStateManager.IsGameStateActive<MainMenuGameState>());
			// The game over return leaves only the main menu over startup, with no save to
			// continue.
			Assert.Equal(new[] { "MainMenuGameState", "StartupGameState" }, States());
			GameRun.RunUntil(() => !TransitionManager.AreTransitionsRunning);
			Assert.False(ContinueOffered);
			GameRun.AssertNoErrors();
			return data;
		}

		[Fact]
		public void ExtractionLeavesBehindTheCrewOutsideTheHatchRooms()
		{
			string data = GameRun.Isolated(Extract);
			// The continued save shows the mission index advanced, even though one crew member was
			// lost.
			Assert.Contains("mission 1", GameRun.Isolated(ContinueAndShape, data));
		}

		static string Extract(string data)
		{
			data = CampaignTests.OpenSetUp(data);
			CampaignTests.StartConfigured();
			ToMap();
			MeetGoals();

			// One crew member walks off to a room with no hatch.
			var location = LocationGameEntity.CurrentLocation;
			var model = location.GetGameModel<LocationGameModel>();
			var hatchRooms = model.HatchRooms;
			// Picks a partition that is not a hatch room, is not the starting partition, and has
			// at least one point, so crew[1] is placed away from where the squad deployed.
			var away = model.PartitionPoints.First(p => !hatchRooms.Contains(p.Key) && p.Key != location.StartingPartition.GetGameModel<PartitionGameModel>() && p.Value.Any());
			var crew = EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>().ToList();
			Point point = away.Value.First();
			Vector3 there = location.ModelToWorldPosition(point);
			// Keeps crew[1]'s own height and moves only x and z to the point's world position; the
			// model position is updated to match.
			there.y = crew[1].transform.position.y;
			crew[1].transform.position = there;
			crew[1].UpdateModelPosition(point, location);
			Assert.NotSame(location.StartingPartition, crew[1].OccupiedPartition);
			var lost = crew[1].GetGameModel<DeadnautAgentGameModel>();
			var kept = crew.Where(c => c != crew[1]).Select(c => c.GetGameModel<DeadnautAgentGameModel>()).ToList();

			GameRun.Click<ExtractDeadnautsButton>("extractButton");
			GameRun.RunUntil(() => States().SkipWhile(s => s == "PopupGameState").FirstOrDefault() == "MidMissionGameState" && !TransitionManager.DoingExtraction, 60);
			// Only the crew member outside the hatch rooms dies; the others come back alive.
			Assert.True(lost.IsDead);
			Assert.All(kept, k => Assert.False(k.IsDead));
			Assert.Equal(1, DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMissionIndex);
			// The save is kept after extraction, a popup is shown, and the ShowAutoSaveHelp
			// preference reads 1; it would read 0 if unset.
			Assert.Equal(RootTemplateManager.SaveGameStates.GAME_IN_PROGRESS, Singleton<RootTemplateManager>.Instance.GetSaveGameState());
			Assert.True(GameStateManager.IsGameStateActive<PopupGameState>());
			Assert.Equal(1, PlayerPrefs.GetInt("ShowAutoSaveHelp", 0));
			GameRun.AssertNoErrors();
			return data;
		}

		[Fact]
		public void EscapeMenuOnTheMapAbandonsTheCampaign()
		{
			string data = GameRun.Isolated(AbandonOnMap);
			Assert.Equal("no continue, New Campaign", GameRun.Isolated(MainMenuOffers, data));
		}

		static string AbandonOnMap(string data)
		{
			data = NewCampaignSaved(data);
			ToMap();
			Press(KeyCode.Escape);
			Assert.True(GameStateManager.IsGameStateActive<EscapeMenuGameState>());
			Assert.True(TimeManager.IsTimePaused);
			// On the map the abandon button is hidden or absent, and the exit button takes its
			// role, reading "ABANDON GAME".
			Assert.False(GameObject.Find("EscapeMenuAbandonButton") != null && GameObject.Find("EscapeMenuAbandonButton").activeSelf);
			var exit = GameObject.Find("EscapeMenuExitButton").GetComponent<ButtonViewControl>();
			Assert.Equal("ABANDON GAME", exit.Label.Text);
			// The options opened over the menu leave it acting for the map.
			GameRun.RunUntil(() => !TransitionManager.AreTransitionsRunning && !CameraManager.IsWorldCameraRotating);
			GameRun.Click<OptionsMenuButton>("EscapeMenuOptionsButton");
			GameRun.RunUntil(() => !TransitionManager.AreTransitionsRunning && !CameraManager.IsWorldCameraRotating);
			Press(KeyCode.Escape);
			GameRun.RunUntil(() => GameStateManager.IsGameStateActive<EscapeMenuGameState>() && !TransitionManager.AreTransitionsRunning);
			// After the round trip through options, the exit button still abandons: the first
			// click asks for confirmation and the second returns to the main menu.
			GameRun.Click<ExitGameMenuButton>("EscapeMenuExitButton");
			Assert.Equal("ARE YOU SURE?", exit.Label.Text);
			GameRun.Click<ExitGameMenuButton>("EscapeMenuExitButton");
			GameRun.RunUntil(() => GameStateManager.IsGameStateActive<MainMenuGameState>());
			// Abandoning from the map does not quit the game; it unloads the location and clears
			// the domain.
			Assert.False(EngineLoop.QuitRequested);
			Assert.False(LocationGameEntity.IsLocationLoaded);
			Assert.Null(DomainGameEntity.CurrentDomain);
			Assert.Equal(new[] { "MainMenuGameState", "StartupGameState" }, States());
			GameRun.AssertNoErrors();
			return data;
		}
}
}
