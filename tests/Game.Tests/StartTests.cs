/*
 * Each test boots the game inside GameRun.Isolated and drives it to the main menu, then checks the
 * state stack, the menu's buttons, the news notice, the update offer or quitting. The news test
 * runs twice, feeding the string returned by the first run into the second. The update test sets
 * the game's build to Standalone before the menu appears. The exit test clicks only once
 * transitions have stopped.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>The start: boot to the main menu, the menu's buttons and notices, and quitting.</summary>
	public class StartTests
	{
		[Fact]
		public void BootReachesTheMainMenuWithNoSave() => GameRun.Isolated(Boot);

		static void Boot()
		{
			GameRun.StartToMainMenu();

			// The stack must hold exactly these two states, in this order.
			Assert.Equal(new[] { "MainMenuGameState", "StartupGameState" }, Singleton<GameStateManager>.Instance.GetGameStateStack().Select(s => s.GetType().Name));
			Assert.NotNull(GameObject.Find("ContinueButtonDisabled"));
			Assert.Null(GameObject.Find("ContinueButtonEnabled"));
			Assert.NotNull(GameObject.Find("RosterButtonEnabled"));
			Assert.Equal(Steam.SteamStates.OK, Steam.SteamState);
			Assert.Equal(0, Debug.ErrorCount);
		}

		[Fact]
		public void NewsFromTheFeedShowsOncePerMessage()
		{
			string data = GameRun.Isolated(NewsShown);
			// Started again with the first run's returned data, the same message must stay hidden.
			Assert.Equal("hidden", GameRun.Isolated(NewsShown, data));
		}

		static string NewsShown(string data)
		{
			data = GameRun.StartToMainMenu(data);
			var holder = Object.FindObjectOfType<MainMenuUIHolder>();
			// Returning "hidden" rather than data lets the caller tell an unshown notice apart.
			if (!holder.NewsFrame.gameObject.activeSelf)
				return "hidden";
			Assert.StartsWith("Welcome aboard", holder.NewsTextLabel.Text);
			return data;
		}

		[Fact]
		public void NewerVersionInTheFeedOffersTheUpdate() => GameRun.Isolated(Outdated);

		static void Outdated()
		{
			GameRun.Start();
			// The tests' namespace hides the game's Game class: its scene instance is given a build that reads the feed.
			Component game = Player.Blanks.SceneComponents[typeof(GameState).Assembly.GetType("Game")];
			Player.Scene.Field(game, "build", System.Enum.Parse(Player.Scene.ShippedBuild.GetType(), "Standalone"));
			GameRun.RunUntil(() => GameStateManager.IsGameStateActive<MainMenuGameState>());
			EngineLoop.Run(1);

			Assert.True(Object.FindObjectOfType<MainMenuUIHolder>().UpdateAvailableButton.gameObject.activeSelf);
			Assert.EndsWith(" (outdated)", Object.FindObjectOfType<VersionTextUpdater>().GetComponent<LabelViewControl>().Text);
			GameRun.Click<UpdateButton>("updateAvailableButton");
			Assert.True(EngineLoop.QuitRequested);
		}

		[Fact]
		public void ExitFromTheMainMenuQuits() => GameRun.Isolated(Exit);

		static void Exit()
		{
			GameRun.StartToMainMenu();
			// The exit click is sent only once no transition is running.
			GameRun.RunUntil(() => !TransitionManager.AreTransitionsRunning);

			GameRun.Click<ExitGameMenuButton>("ExitButton");
			// Five frames pass after the click before the quit request is checked.
			EngineLoop.Run(5);

			Assert.True(EngineLoop.QuitRequested);
		}
	}
}
