/*
 * Drives new campaigns from the main menu through each test body run under GameRun.Isolated, and
 * checks the result against the game state stack, the domain model and the stored state data.
 * OpenSetUp boots to the menu and opens the set-up panels, so the set-up buttons exist only after
 * it. The test then configures mode and difficulty through clicks or CampaignConfigurationUI, and
 * calls StartConfigured last to run until the first mission's screen is up. The unlock test
 * carries the saved-data string returned by one isolated run into a second one, as a restart
 * would.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>A new campaign from the main menu: the set-up panels, the universe, the crew and the first mission; each
	/// campaign kind's story; abandon; unlocks; the difficulty rules.</summary>
	public class CampaignTests
	{
		/// <summary>Boots to the main menu and opens the campaign set-up panels with the new-game button.</summary>
		internal static string OpenSetUp(string data = null)
		{
			GameRun.WatchErrors();
			// The passed data is null for a fresh start; the value returned here is handed back to
			// the caller, which is how Unlock passes saved state on to UnlockKept.
			data = GameRun.StartToMainMenu(data);
			// The new-game click is made only once no transition runs, so it lands on a settled
			// menu.
			GameRun.RunUntil(() => !TransitionManager.AreTransitionsRunning);
			GameRun.Click<StartGameMenuButton>("NewGameButton");
			// Two frames let the panels appear before callers look their buttons up by name, as
			// SetUpPanels does at once.
			EngineLoop.Run(2);
			return data;
		}

		/// <summary>Starts the configured campaign and runs until the first mission's screen is up.</summary>
		internal static void StartConfigured()
		{
			GameRun.Click<StartConfiguredCampaignButton>("StartConfiguredCampaignButton");
			// At most 300 frames; the loop stops early as soon as the mission screen is reached.
			for (int i = 0; i < 300 && !OnFirstMission(); i++)
				EngineLoop.RunFrame();
			GameRun.AssertNoErrors();
			// The failure message lists the state type names, top of the stack first.
			Assert.True(OnFirstMission(), "not on the first mission: " + string.Join(",", States()));
			// Thirty more frames pass before the caller's checks begin.
			EngineLoop.Run(30);
		}

		/// <summary>
		/// Top of the stack comes first, so NewCampaign expects MidMission, Universe, MainMenu,
		/// Startup in that order.
		/// </summary>
		static IEnumerable<string> States() => Singleton<GameStateManager>.Instance.GetGameStateStack().Select(s => s.GetType().Name);

		/// <summary>The between-missions screen is up (the new campaign's introduction popup may sit over it).</summary>
		static bool OnFirstMission() => States().SkipWhile(s => s == "PopupGameState").FirstOrDefault() == "MidMissionGameState";

		static Campaign CurrentCampaign => DomainGameEntity.CurrentDomain.CurrentCampaign;

		[Fact]
		public void SetUpPanelsOpenAndCancel() => GameRun.Isolated(SetUpPanels);

		static void SetUpPanels()
		{
			OpenSetUp();
			Assert.NotNull(GameObject.Find("randomCampaignButton"));
			Assert.NotNull(GameObject.Find("StartConfiguredCampaignButton"));
			// Freshly opened panels select the random campaign at normal difficulty.
			Assert.Equal(DebugManager.CampaignConfigs.RANDOM, CampaignConfigurationUI.SelectedCampaignMode);
			Assert.Equal(DomainGameEntity.DifficultyModes.Normal, CampaignConfigurationUI.SelectedDifficulty);

			// Locked campaigns ignore the click; difficulties can all be chosen.
			GameRun.Click<CampaignSelectButton>("horrorCampaignButton");
			// The click on a locked kind leaves the selection on RANDOM.
			Assert.Equal(DebugManager.CampaignConfigs.RANDOM, CampaignConfigurationUI.SelectedCampaignMode);
			// A locked kind's label is masked; UnlockKept expects the real label once it is
			// unlocked.
			Assert.Equal("?????", GameObject.Find("horrorCampaignButton").GetComponent<ButtonViewControl>().Label.Text);
			GameRun.Click<DifficultySelectButton>("extremeDifficultyButton");
			Assert.Equal(DomainGameEntity.DifficultyModes.Extreme, CampaignConfigurationUI.SelectedDifficulty);

			GameRun.Click<CancelConfiguredCampaignButton>("CancelConfiguredCampaignButton");
			Assert.Null(GameObject.Find("randomCampaignButton"));
			Assert.True(GameStateManager.IsGameStateActive<MainMenuGameState>());
			GameRun.AssertNoErrors();
		}

		[Fact]
		public void NewCampaignReachesTheFirstMission() => GameRun.Isolated(NewCampaign);

		static void NewCampaign()
		{
			OpenSetUp();
			GameRun.Click<DifficultySelectButton>("hardDifficultyButton");
			StartConfigured();

			// Leading PopupGameState entries are skipped, since the campaign's introduction popup
			// may sit over the mission screen.
			Assert.Equal(new[] { "MidMissionGameState", "UniverseGameState", "MainMenuGameState", "StartupGameState" },
				States().SkipWhile(s => s == "PopupGameState"));
			var domain = DomainGameEntity.CurrentDomain.GetGameModel<DomainGameModel>();
			Assert.Single(domain.sectors);
			Assert.Equal(4, domain.sectors.First().locations.Count);
			Assert.Equal(4, CurrentCampaign.Missions.Count);
			Assert.NotNull(CurrentCampaign.CurrentMission);
			// The difficulty is stored as the enum's integer value in text form.
			Assert.Equal(((int)DomainGameEntity.DifficultyModes.Hard).ToString(), DomainGameEntity.GetGameStateData("game_difficulty"));

			// The five crew, each docked on its card, with its hash under the card's key.
			var cards = GameObject.FindGameObjectsWithTag("Cards").Select(c => c.GetComponent<CardViewControl>()).OrderBy(c => c.OrderID).ToList();
			// The cards are sorted by OrderID, so card i is compared with the state entry under
			// the key "card" followed by i.
			Assert.Equal(5, cards.Count);
			for (int i = 0; i < 5; i++)
			{
				var crew = cards[i].DockedGameObject.GetComponent<DeadnautAgentGameEntity>();
				Assert.NotNull(crew);
				Assert.Equal(crew.GetGameModel<DeadnautAgentGameModel>().GetHash(), DomainGameEntity.GetGameStateData("card" + i));
			}
			// Five distinct crew across all sectors means no crew member is counted twice.
			Assert.Equal(5, domain.sectors.SelectMany(s => s.AllDeadnauts).Distinct().Count());
			GameRun.AssertNoErrors();
		}
			/// <summary>The campaign kinds of the set-up, with the campaign story each one plays.</summary>
		public static readonly TheoryData<string, string, string> Kinds = new TheoryData<string, string, string>
		{
			{ "DISEASED", "TRANSCENDENCE", "eugenics" },
			{ "ENHANCED", "TRANSCENDENCE", "genetic" },
			{ "HORROR", "MANHATTAN", "harness" },
			{ "PORTAL", "PORTAL", "wormhole" },
			{ "SPECTRE", "KILLEDTHECAT", "graverobbers" },
		};

		[Theory]
		[MemberData(nameof(Kinds))]
		public void EveryCampaignKindProducesItsStory(string kind, string category, string story) =>
			GameRun.Isolated(KindStory, kind + " " + category + " " + story);

		static string KindStory(string arguments)
		{
			// Isolated passes one string, so the three theory values are joined with spaces and
			// split back: "PORTAL PORTAL wormhole" gives the config name, the category and the
			// story template name.
			string[] kind = arguments.Split(' ');
			OpenSetUp();
			var mode = (DebugManager.CampaignConfigs)Enum.Parse(typeof(DebugManager.CampaignConfigs), kind[0]);
			CampaignConfigurationUI.SetCampaign(mode);
			StartConfigured();

			// The template is read from the campaign's field named "template" through
			// Player.Scene.Get.
			var template = (CampaignTemplate)Player.Scene.Get(CurrentCampaign, "template");
			Assert.Equal(kind[1], CurrentCampaign.AssignedCategory.ToString());
			var category = (CampaignTemplateManager.CampaignCategories)Enum.Parse(typeof(CampaignTemplateManager.CampaignCategories), kind[1]);
			// Assert.Same demands the very template instance the manager holds for that category
			// and name, not an equal copy.
			Assert.Same(Singleton<RootTemplateManager>.Instance.campaigns.GetCampaignTemplate(category, kind[2]), template);
			Assert.Equal(mode, CampaignConfigurationUI.SelectedCampaignMode);
			AssertStory();
			// Nothing needs passing to a later run, so null is returned.
			return null;
		}

		/// <summary>Every mission has its event cards, its ship's log and crew logs among its location's crew.</summary>
		static void AssertStory()
		{
			// Four missions per campaign, as NewCampaign also expects.
			Assert.Equal(4, CurrentCampaign.Missions.Count);
			foreach (Mission mission in CurrentCampaign.Missions)
			{
				Assert.NotEmpty(mission.Events);
				Assert.NotEmpty(mission.ShipLog);
				Assert.Contains(mission.Location.Crew, c => c.CrewLog != null);
			}
			GameRun.AssertNoErrors();
		}

		/// <summary>A diseased campaign's locations hold no offensive furniture, so enemies that found no room in the
		/// first pass are left out rather than put in the crew's origin (deployment) room or the destination room.</summary>
		[Fact]
		public void DiseasedCampaignPlacesNoEnemyInTheDeploymentOrDestinationRoom() => GameRun.Isolated(DiseasedEnemies);

		static void DiseasedEnemies()
		{
			OpenSetUp();
			CampaignConfigurationUI.SetCampaign(DebugManager.CampaignConfigs.DISEASED);
			StartConfigured();

			foreach (Mission mission in CurrentCampaign.Missions)
			{
				LocationGameModel location = mission.Location;
				// Before deployment each enemy waits on its start marker.
				foreach (var marker in location.ArtifactPositions.Where(a => a.Value.GetAgentOnStartMarker() is EnemyAgentGameModel))
				{
					// The marker's key is its cell; PointsToPartitions gives the room that holds
					// that cell.
					PartitionGameModel room = location.PointsToPartitions[marker.Key];
					Assert.False(room == location.MissionOrigin || room == location.MissionDestination,
						"level " + mission.Level + ": an enemy starts at " + marker.Key + " in " + room.FullName + ", the origin or destination room");
				}
			}
			GameRun.AssertNoErrors();
		}

		[Fact]
		public void RandomCampaignPlaysALockedKind() => GameRun.Isolated(RandomKind);

		static void RandomKind()
		{
			OpenSetUp();
			// Four kinds unlocked: the random campaign must be the fifth.
			foreach (var unlocked in new[] { DebugManager.CampaignConfigs.HORROR, DebugManager.CampaignConfigs.SPECTRE, DebugManager.CampaignConfigs.DISEASED, DebugManager.CampaignConfigs.ENHANCED })
				CampaignConfigurationUI.UnlockCampaign(unlocked, DomainGameEntity.DifficultyModes.Normal);
			// With the other four kinds unlocked, all 20 draws must give PORTAL.
			for (int i = 0; i < 20; i++)
				Assert.Equal(DebugManager.CampaignConfigs.PORTAL, CampaignConfigurationUI.GetAvailableRandomCampaign());
			// Drawing a random kind does not change the selected mode.
			Assert.Equal(DebugManager.CampaignConfigs.RANDOM, CampaignConfigurationUI.SelectedCampaignMode);
			StartConfigured();

			var template = (CampaignTemplate)Player.Scene.Get(CurrentCampaign, "template");
			Assert.Same(Singleton<RootTemplateManager>.Instance.campaigns.GetCampaignTemplate(CampaignTemplateManager.CampaignCategories.PORTAL, "wormhole"), template);
			AssertStory();

			// With every kind unlocked, any of the five real kinds, and never RANDOM or UNDEFINED.
			CampaignConfigurationUI.UnlockCampaign(DebugManager.CampaignConfigs.PORTAL, DomainGameEntity.DifficultyModes.Normal);
			var picked = new HashSet<DebugManager.CampaignConfigs>();
			for (int i = 0; i < 200; i++)
				picked.Add(CampaignConfigurationUI.GetAvailableRandomCampaign());
			// The check relies on 200 draws reaching every one of the five kinds.
			Assert.Equal(5, picked.Count);
			Assert.DoesNotContain(DebugManager.CampaignConfigs.RANDOM, picked);
			Assert.DoesNotContain(DebugManager.CampaignConfigs.UNDEFINED, picked);
		}
			[Fact]
		public void DifficultyModifiersFollowTheTables() => GameRun.Isolated(Modifiers);

		static void Modifiers()
		{
			// The modifiers are read through static calls, so booting to the menu is enough and no
			// set-up panels are opened.
			GameRun.StartToMainMenu();
			var modes = new[] { DomainGameEntity.DifficultyModes.Easy, DomainGameEntity.DifficultyModes.Normal, DomainGameEntity.DifficultyModes.Hard, DomainGameEntity.DifficultyModes.Extreme };
			// Expected results for a base of 10, in the order Easy, Normal, Hard, Extreme: enemy
			// damage 10 becomes 4 on Easy and 15 on Extreme.
			float[] enemy = { 4f, 7f, 10f, 15f }, deadnaut = { 17.5f, 15f, 10f, 5f }, environment = { 0f, 5f, 7.5f, 10f }, sentinel = { 2.5f, 5f, 7.5f, 10f }, knowledge = { 10f, 10.5f, 11f, 11.5f };
			for (int i = 0; i < modes.Length; i++)
			{
				CampaignConfigurationUI.SetDifficulty(modes[i]);
				// A base of 10 makes each table entry ten times the multiplier; small starts at 1
				// to probe the lower bound of deadnaut damage.
				float e = 10, d = 10, v = 10, s = 10, k = 10, small = 1;
				CampaignConfigurationUI.ApplyEnemyDamageModifer(ref e);
				CampaignConfigurationUI.ApplyDeadnautDamageModifer(ref d);
				CampaignConfigurationUI.ApplyEnvironmentDamageModifer(ref v);
				CampaignConfigurationUI.ApplySentinelDamageModifer(ref s);
				CampaignConfigurationUI.ApplyKnowledgeBonusModifer(ref k);
				CampaignConfigurationUI.ApplyDeadnautDamageModifer(ref small);
				// The comparison is to three decimal places.
				Assert.Equal(enemy[i], e, 3);
				Assert.Equal(deadnaut[i], d, 3);
				Assert.Equal(environment[i], v, 3);
				Assert.Equal(sentinel[i], s, 3);
				Assert.Equal(knowledge[i], k, 3);
				// Deadnaut damage never falls below 1.
				Assert.True(small >= 1);
			}
		}

		[Fact]
		public void UnlocksOnlyGoUpAndSurviveARestart()
		{
			// The first run's returned saved data boots the second run, as a restart of the game
			// would.
			string data = GameRun.Isolated(Unlock);
			Assert.Equal("kept", GameRun.Isolated(UnlockKept, data));
		}

		static string Unlock(string data)
		{
			data = OpenSetUp(data);
			Assert.False(CampaignConfigurationUI.IsCampaignModeUnlocked(DebugManager.CampaignConfigs.HORROR));
			// Hard is unlocked before Easy; the stored level stays Hard, so a later, lower unlock
			// does not lower it.
			CampaignConfigurationUI.UnlockCampaign(DebugManager.CampaignConfigs.HORROR, DomainGameEntity.DifficultyModes.Hard);
			CampaignConfigurationUI.UnlockCampaign(DebugManager.CampaignConfigs.HORROR, DomainGameEntity.DifficultyModes.Easy);
			Assert.True(CampaignConfigurationUI.IsCampaignModeUnlocked(DebugManager.CampaignConfigs.HORROR));
			// The unlock is stored as user state data under "unlocked_campaign_" plus the kind's
			// name, holding the difficulty's integer value.
			Assert.Equal(((int)DomainGameEntity.DifficultyModes.Hard).ToString(), DomainGameEntity.GetUserStateData("unlocked_campaign_HORROR"));
			// An unlocked campaign can be chosen.
			GameRun.Click<CampaignSelectButton>("horrorCampaignButton");
			Assert.Equal(DebugManager.CampaignConfigs.HORROR, CampaignConfigurationUI.SelectedCampaignMode);
			GameRun.AssertNoErrors();
			return data;
		}

		static string UnlockKept(string data)
		{
			OpenSetUp(data);
			Assert.True(CampaignConfigurationUI.IsCampaignModeUnlocked(DebugManager.CampaignConfigs.HORROR));
			// PORTAL was never unlocked in this data, so it must still read as locked after the
			// restart.
			Assert.False(CampaignConfigurationUI.IsCampaignModeUnlocked(DebugManager.CampaignConfigs.PORTAL));
			Assert.Equal(((int)DomainGameEntity.DifficultyModes.Hard).ToString(), DomainGameEntity.GetUserStateData("unlocked_campaign_HORROR"));
			Assert.Equal("HORRORS", GameObject.Find("horrorCampaignButton").GetComponent<ButtonViewControl>().Label.Text);
			GameRun.AssertNoErrors();
			// The caller checks for this exact string, which confirms the second run reached its
			// end.
			return "kept";
		}
	}
}
