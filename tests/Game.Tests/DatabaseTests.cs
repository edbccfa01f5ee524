/*
 * Each test runs in isolation, and Boot starts the game and then waits for the template manager's
 * completion event before handing the manager back. The tests cover four things: templates load
 * without logged errors, and a failing package load never raises completion; roster names are
 * compared ignoring letter case; active flags survive a restart; and a failed full save leaves the
 * earlier session data in place. The restart test chains two isolated runs, with the first writing
 * the User database to file and passing its persistent data path to the second.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>The databases: templates loaded at startup, the roster kept in the User database, the campaign save.</summary>
	public class DatabaseTests
	{
		/// <summary>Starts the game (persistent data in the folder given, or a fresh one) until the templates are loaded.</summary>
		static RootTemplateManager Boot(string data = null)
		{
			GameRun.Start(data);
			RootTemplateManager rtm = Singleton<RootTemplateManager>.Instance;
			bool loaded = false;
			// The handler is attached before RunUntil runs any frames, so a completion raised
			// during those frames is caught.
			rtm.OnTemplateInitialisationComplete += () => loaded = true;
			GameRun.RunUntil(() => loaded);
			return rtm;
		}

		static CharacterGenerator Recruit(string firstName, string secondName)
		{
			CharacterGenerator generator = new CharacterGenerator();
			Assert.Equal("", generator.SetFirstName(firstName));
			Assert.Equal("", generator.SetSecondName(secondName));
			generator.SaveToRoster();
			return generator;
		}

		[Fact]
		public void StartupLoadsTheTemplatesWithoutError() => GameRun.Isolated(LoadTemplates);

		static void LoadTemplates()
		{
			var loadErrors = new List<string>();
			Debug.Logged += (type, text) =>
			{
				// Only entries that are neither Log nor Warning and that mention the template
				// manager or an .sql file count as load errors; the lock guards the list against
				// calls from more than one thread.
				if (type != LogType.Log && type != LogType.Warning && (text.Contains("RootTemplateManager") || text.Contains(".sql")))
					lock (loadErrors) loadErrors.Add(text);
			};

			RootTemplateManager rtm = Boot();

			Assert.Empty(loadErrors);
			Assert.NotNull(rtm.agents.DeadnautTemplate);
			Assert.Equal(RootTemplateManager.SaveGameStates.ERROR_NO_GAME_IN_PROGRESS, rtm.GetSaveGameState());

			// A load that fails, here for a package the database does not hold, is logged and not announced as complete.
			bool announced = false;
			rtm.OnTemplateInitialisationComplete += () => announced = true;
			rtm.Initialise(99);
			GameRun.RunUntil(() => Debug.ErrorCount > 0);
			// Three more frames give a late completion event time to arrive before the check.
			EngineLoop.Run(3);
			Assert.False(announced);
		}

		[Fact]
		public void RosterNamesMustBeUnique() => GameRun.Isolated(UniqueNames);

		static void UniqueNames()
		{
			Boot();
			Recruit("Ada", "Vance");

			CharacterGenerator twin = new CharacterGenerator();
			// This name differs from the saved recruit only in letter case, and the first assert
			// expects it to count as taken.
			twin.DeadnautInProgress.FirstName = "ADA";
			twin.DeadnautInProgress.SecondName = "vance";
			Assert.False(twin.HasUniqueName());
			twin.DeadnautInProgress.SecondName = "Moss";
			Assert.True(twin.HasUniqueName());
		}

		[Fact]
		public void RosterActiveFlagsSurviveARestart()
		{
			string data = GameRun.Isolated(SaveTwoRecruits);
			GameRun.Isolated(ReadRosterBack, data);
		}

		static string SaveTwoRecruits(string data)
		{
			RootTemplateManager rtm = Boot(data);
			Recruit("Ada", "Vance");
			CharacterGenerator bo = Recruit("Bo", "Reyes");
			// Setting Bo inactive while Ada stays as saved makes the two flags differ when they
			// are read back.
			rtm.rosterManager.SetActive(bo.DeadnautInProgress, false);
			// Writing the User database to file is what carries the roster into the second run.
			DatabaseManager.EncryptInMemoryDatabaseToFile(DatabaseManager.Databases.User);
			return Application.persistentDataPath;
		}

		static string ReadRosterBack(string data)
		{
			RosterManager roster = Boot(data).rosterManager;

			// ToDictionary throws on a repeated key, so a recruit stored twice would also fail
			// here.
			Dictionary<string, DeadnautAgentGameModel> byName = roster.GetRoster().ToDictionary(dn => dn.FirstName + " " + dn.SecondName);
			Assert.Equal(new[] { "Ada Vance", "Bo Reyes" }, byName.Keys.OrderBy(n => n));
			Assert.True(roster.IsActive(byName["Ada Vance"]));
			Assert.False(roster.IsActive(byName["Bo Reyes"]));
			return data;
		}

		[Fact]
		public void FailedFullSaveRestoresThePreviousSave() => GameRun.Isolated(FailedSave);

		static void FailedSave()
		{
			GameRun.Start();
			DatabaseManager.Initialise();
			RootTemplateManager rtm = Singleton<RootTemplateManager>.Instance;
			rtm.SaveMiscSessionData("mission", "2", true);
			// The file now holds mission "2", the earlier save that must come back after the
			// failed full save.
			DatabaseManager.EncryptInMemoryDatabaseToFile(DatabaseManager.Databases.Session);

			// A domain with no campaign: the save throws after the session was emptied and the domain row written.
			rtm.FullSave(new DomainGameModel { name = "Unfinished" });

			Assert.Equal("2", rtm.LoadMiscSessionData("mission"));
			Assert.Equal(RootTemplateManager.SaveGameStates.ERROR_NO_GAME_IN_PROGRESS, rtm.GetSaveGameState());
		}
	}
}
