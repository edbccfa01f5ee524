/*
 * Drives the crew roster screen from the main menu: creating, naming, deleting and selecting
 * characters, moving through backstory phases, spending points, and importing and cropping a
 * portrait through the file browser. Every test runs in GameRun.Isolated and clicks the screen's
 * buttons as a player would. The helpers build on each other: OpenRoster opens the screen,
 * OpenAndCreate adds a character, and MakeValid names it and picks trainers until it counts as
 * valid. Restart tests run two sessions on one data folder. Stored rows are counted directly in
 * User.db with SQLite.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>The crew roster: character generation from the main menu, kept in the User database.</summary>
	public class RosterTests
	{
		/// <summary>Boots to the main menu and opens the roster screen through its button.</summary>
		static string OpenRoster(string data = null)
		{
			GameRun.WatchErrors();
			data = GameRun.StartToMainMenu(data);
			// Waits for transitions and camera rotation to end so the roster button is clicked on
			// a settled menu.
			GameRun.RunUntil(() => !TransitionManager.AreTransitionsRunning && !CameraManager.IsWorldCameraRotating);
			GameRun.Click<CrewRosterMenuButton>("RosterButtonEnabled");
			GameRun.RunUntil(() => GameStateManager.IsGameStateActive<CharacterGenerationGameState>() && !CameraManager.IsWorldCameraRotating);
			// Five more frames let the screen settle before callers read its crew boxes.
			EngineLoop.Run(5);
			return data;
		}

		[Fact]
		public void RosterScreenOpensFromTheMainMenu() => GameRun.Isolated(Open);

		static void Open()
		{
			OpenRoster();
			// A fresh run has no crew boxes and no current character.
			Assert.Empty(CrewBoxContainerViewControl.LinkedGenerators);
			Assert.Null(CharacterGenerationGameState.CurrentCharacter);
			GameRun.AssertNoErrors();
		}
	
		[Fact]
		public void NewCharacterIsABlankSlateOnTheRoster() => GameRun.Isolated(CreateNew);

		static void CreateNew()
		{
			OpenRoster();
			GameRun.Click<CharGenCreateNew>("CharGenCreateNew");
			// Five frames let the new crew box and its character appear before they are checked.
			EngineLoop.Run(5);

			// Creating a character adds one box, makes it current and adds one roster entry.
			CharacterGenerator created = Assert.Single(CrewBoxContainerViewControl.LinkedGenerators);
			Assert.Same(created, CharacterGenerationGameState.CurrentCharacter);
			Assert.Equal(AgentTemplate.Genders.FEMALE, created.DeadnautInProgress.gender);
			Assert.Equal("Enter Name", created.DeadnautInProgress.FullName);
			Assert.Single(Singleton<RootTemplateManager>.Instance.rosterManager.GetRoster());
			// The placeholder name fails validation, so the new character is not yet valid.
			Assert.Contains("Name is not valid.", CharacterGenerationGameState.GetRequirements());
			Assert.False(CharacterGenerationGameState.IsValidCharacter(created));
			Assert.Equal(CharacterGenerationGameState.Phases.Birth, CharacterGenerationGameState.CurrentPhase);
			GameRun.AssertNoErrors();
		}
	
		/// <summary>Opens the roster screen and creates a character, which becomes the current one when it is alone.</summary>
		static CharacterGenerator OpenAndCreate(string data = null)
		{
			OpenRoster(data);
			GameRun.Click<CharGenCreateNew>("CharGenCreateNew");
			// Two frames let the new character become current before it is read.
			EngineLoop.Run(2);
			return CharacterGenerationGameState.CurrentCharacter;
		}

		/// <summary>Types into the name field as the player would: clears it, types the text and presses Return.</summary>
		static void TypeName(string text)
		{
			GameRun.Click<CharGenEditName>("CharGenEditName");
			EngineLoop.Run(1);
			// Forty backspaces clear any name of up to forty characters, and the closing newline
			// acts as Return and commits the text.
			Input.SetInputString(new string('\b', 40) + text + "\n");
			EngineLoop.Run(2);
		}

		/// <summary>
		/// The roster held by the root template manager, read by several tests to count or check
		/// entries.
		/// </summary>
		static RosterManager Roster => Singleton<RootTemplateManager>.Instance.rosterManager;

		[Fact]
		public void EscapeWhileTypingANameCancelsTheTypingAndKeepsTheCharacter() => GameRun.Isolated(EscapeTyping);

		static void EscapeTyping()
		{
			CharacterGenerator gen = OpenAndCreate();
			GameRun.Click<CharGenEditName>("CharGenEditName");
			EngineLoop.Run(1);
			// Text with no newline leaves the edit open, so the Escape that follows cancels it.
			Input.SetInputString("ines");
			MapTests.Press(KeyCode.Escape);

			Assert.False(TextInputViewControl.EditInProgress);
			Assert.True(GameStateManager.IsGameStateActive<CharacterGenerationGameState>());
			Assert.Same(gen, Assert.Single(CrewBoxContainerViewControl.LinkedGenerators));
			// The typed text is dropped and the placeholder name stays.
			Assert.Equal("Enter Name", gen.DeadnautInProgress.FullName);
			GameRun.AssertNoErrors();
		}

		[Fact]
		public void RenameNormalisesTheNameAndGenderToggles() => GameRun.Isolated(Rename);

		static void Rename()
		{
			CharacterGenerator gen = OpenAndCreate();

			// Leading, trailing and doubled spaces are dropped and each word is capitalised; the
			// first word becomes the first name and the rest the second name.
			TypeName("  mary  ann smith ");
			Assert.Equal("Mary", gen.DeadnautInProgress.FirstName);
			Assert.Equal("Ann Smith", gen.DeadnautInProgress.SecondName);
			Assert.Equal("Mary Ann Smith", GameObject.Find("CharGenEditName").GetComponent<ButtonViewControl>().Label.Text);
			Assert.False(TextInputViewControl.EditInProgress);

			// A single word becomes a mononymous name in capitalised form, whatever its case.
			TypeName("zED");
			Assert.True(gen.DeadnautInProgress.IsMononymous);
			Assert.Equal("Zed", gen.DeadnautInProgress.FullName);

			// Each click flips the gender, so two clicks return to female.
			GameRun.Click<CharGenChangeGender>("CharGenChangeGender");
			Assert.Equal(AgentTemplate.Genders.MALE, gen.DeadnautInProgress.gender);
			GameRun.Click<CharGenChangeGender>("CharGenChangeGender");
			Assert.Equal(AgentTemplate.Genders.FEMALE, gen.DeadnautInProgress.gender);
			GameRun.AssertNoErrors();
		}

		[Fact]
		public void DeleteTakesTwoClicks() => GameRun.Isolated(Delete);

		static void Delete()
		{
			CharacterGenerator gen = OpenAndCreate();
			GameRun.Click<CharGenDelete>("CharGenDelete");
			// The first click only arms the button and changes its text; the roster is unchanged.
			Assert.Equal("Click to confirm deletion", GameObject.Find("CharGenDelete").GetComponent<ButtonViewControl>().Text);
			Assert.Single(Roster.GetRoster());

			// The second click deletes the character, its box and the current selection.
			GameRun.Click<CharGenDelete>("CharGenDelete");
			Assert.Empty(Roster.GetRoster());
			Assert.Empty(CrewBoxContainerViewControl.LinkedGenerators);
			Assert.Null(CharacterGenerationGameState.CurrentCharacter);
			GameRun.AssertNoErrors();
		}
	
		/// <summary>The current phase's option list, as the screen shows it.</summary>
		static ContainerViewControl PhaseOptions()
		{
			// The screen keeps one interface per phase in a private field, read here by reflection
			// to find the one for the current phase.
			var world = Object.FindObjectOfType<CharacterGenerationWorldControl>();
			var phases = (System.Array)typeof(CharacterGenerationWorldControl).GetField("phases", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(world);
			return phases.Cast<CharacterGenerationWorldControl.PhaseUserInterface>().Single(p => p.Phase == CharacterGenerationGameState.CurrentPhase).OptionContainer;
		}

		/// <summary>Points at the first shown option that matches, and clicks it.</summary>
		static BackstoryOption PickOption(System.Func<BackstoryOption, bool> match)
		{
			// Ten frames let the option list fill before it is searched.
			EngineLoop.Run(10);
			ContainerViewControl options = PhaseOptions();
			// Takes the first active control whose object is a BackstoryOption that matches; First
			// throws when none does.
			var shown = options.ControlsToObjects.First(kv => kv.Key.gameObject.activeSelf && kv.Value is BackstoryOption o && match(o));
			// Hovering sets the control the input handler acts on; its mouse-down then picks that
			// option.
			options.OnViewControlMouseOver(shown.Key);
			options.GetComponent<CharacterGenerationChildhoodOptions>().ProcessMouseDownInput(new UserInterfaceObject.MouseInputState { LeftMouseButton = true });
			EngineLoop.Run(2);
			return (BackstoryOption)shown.Value;
		}

		static void NextPhase()
		{
			GameRun.Click<CharGenNextPhaseButton>("CharGenNextPhaseButton");
			EngineLoop.Run(2);
		}

		/// <summary>Names the character and takes it to Early Career with a trainer: a valid character.</summary>
		static void MakeValid(string name)
		{
			// Two NextPhase calls from Birth reach Young Adult, where a trainer must be picked
			// before moving on.
			TypeName(name);
			NextPhase();
			NextPhase();
			Assert.Equal(CharacterGenerationGameState.Phases.YoungAdult, CharacterGenerationGameState.CurrentPhase);
			PickOption(o => o is BackstoryTrainer && CharacterGenerationGameState.GetOptionState(o) == CharacterGenerationGameState.OptionStates.Available);
			NextPhase();
			Assert.Equal(CharacterGenerationGameState.Phases.EarlyCareer, CharacterGenerationGameState.CurrentPhase);
			// An available Early Career trainer completes what IsValidCharacter asks for.
			PickOption(o => o is BackstoryTrainer && CharacterGenerationGameState.GetOptionState(o) == CharacterGenerationGameState.OptionStates.Available);
			Assert.True(CharacterGenerationGameState.IsValidCharacter(CharacterGenerationGameState.CurrentCharacter));
		}

		[Fact]
		public void RewindingLateCareerKeepsTheEarlyCareerOption() => GameRun.Isolated(RewindLateCareer);

		static void RewindLateCareer()
		{
			CharacterGenerator gen = OpenAndCreate();
			MakeValid("ines varga");
			// Remembers the Early Career trainer so the same option can be picked in Late Career.
			BackstoryOption career = CharacterGenerationGameState.CurrentTrainerForPhase;
			NextPhase();
			Assert.Equal(CharacterGenerationGameState.Phases.LateCareer, CharacterGenerationGameState.CurrentPhase);
			PickOption(o => o == career);

			// Going back to Early Career must not drop the option picked there.
			GameRun.Click<CharGenPreviousPhaseButton>("CharGenPreviousPhaseButton");
			EngineLoop.Run(2);
			Assert.Equal(CharacterGenerationGameState.Phases.EarlyCareer, CharacterGenerationGameState.CurrentPhase);
			Assert.Contains(career, gen.DeadnautInProgress.BackstoryOptions[gen.GetCurrentPhase()]);
			Assert.True(CharacterGenerationGameState.IsValidCharacter(gen));
			GameRun.AssertNoErrors();
		}

		static void Leave()
		{
			GameRun.Click<CharGenToMainMenuButton>("CharGenToMainMenuButton");
			GameRun.RunUntil(() => GameStateManager.IsGameStateActive<MainMenuGameState>() && !CameraManager.IsWorldCameraRotating);
		}

		[Fact]
		public void LeavingPrunesInvalidCharactersAndARestartShowsTheSameRoster()
		{
			// The first session saves two characters, one valid and one left unnamed; the second
			// reopens the same folder and returns the surviving name.
			string data = GameRun.Isolated(BuildRoster);
			Assert.Equal("Ada Vance", GameRun.Isolated(ReopenRoster, data));
		}

		static string BuildRoster(string data)
		{
			data = OpenRoster(data);
			GameRun.Click<CharGenCreateNew>("CharGenCreateNew");
			MakeValid("ada vance");
			// The second character is left unnamed, so it is invalid.
			GameRun.Click<CharGenCreateNew>("CharGenCreateNew");
			EngineLoop.Run(2);
			Assert.Equal(2, Roster.GetRoster().Count);

			// Leaving removes the invalid character from the roster.
			Leave();
			Assert.Equal("Ada Vance", Assert.Single(Roster.GetRoster()).FullName);
			GameRun.AssertNoErrors();
			return data;
		}

		static string ReopenRoster(string data)
		{
			OpenRoster(data);
			CharacterGenerator gen = Assert.Single(CrewBoxContainerViewControl.LinkedGenerators);
			// The saved character comes back at the phase it reached before the restart.
			Assert.Equal("early career", gen.GetCurrentPhase().name.ToLower());
			Assert.True(CharacterGenerationGameState.IsValidCharacter(gen));
			GameRun.AssertNoErrors();
			return gen.DeadnautInProgress.FullName;
		}
	
		/// <summary>
		/// Reads the points left for the current character each time it is used.
		/// </summary>
		static int Points => CharacterGenerationGameState.GetPointsRemaining();

		[Fact]
		public void PointsAreSpentWithinTheBudget() => GameRun.Isolated(SpendPoints);

		static void SpendPoints()
		{
			CharacterGenerator gen = OpenAndCreate();
			// A new character starts with a budget of 30.
			Assert.Equal(30, Points);

			// An attribute point costs two (each change also adds an affordable backstory option of the phase).
			int vigor = CharacterGenerationGameState.GetStat(CharacterGenerationGameState.Stats.Vigor);
			GameRun.Click<CharGenChangeStat>("CharGenChangeStat Vigor +");
			Assert.Equal(vigor + 1, CharacterGenerationGameState.GetStat(CharacterGenerationGameState.Stats.Vigor));
			// The range allows for the extra backstory option the change adds, whose cost is not
			// fixed here.
			Assert.InRange(Points, 0, 28);
			GameRun.Click<CharGenChangeStat>("CharGenChangeStat Vigor -");
			Assert.Equal(vigor, CharacterGenerationGameState.GetStat(CharacterGenerationGameState.Stats.Vigor));

			// A situation preference costs a point; going back to neutral returns it.
			int before = Points;
			GameRun.Click<CharGenStabilityOption>("CharGenStabilityOption COMBAT Positive");
			Assert.Equal(1, gen.DeadnautInProgress.SituationPreference[AgentManager.SituationFactors.COMBAT]);
			Assert.True(Points < before);
			int spent = Points;
			GameRun.Click<CharGenStabilityOption>("CharGenStabilityOption COMBAT Neutral");
			// Neutral is stored as -1, and the point spent on Positive comes back.
			Assert.Equal(-1, gen.DeadnautInProgress.SituationPreference[AgentManager.SituationFactors.COMBAT]);
			Assert.Equal(spent + 1, Points);

			// Raising every attribute as far as it goes never overspends, nor passes the template's limits.
			foreach (CharacterGenerationGameState.Stats stat in System.Enum.GetValues(typeof(CharacterGenerationGameState.Stats)))
				for (int i = 0; i < 20; i++)
				{
					GameRun.Click<CharGenChangeStat>("CharGenChangeStat " + stat + " +");
					Assert.InRange(Points, 0, 30);
				}
			// Index 0 of each limit pair is the minimum and index 1 the maximum.
			foreach (var limits in gen.DeadnautInProgress.template.MinMaxAttributes)
				Assert.InRange(gen.DeadnautInProgress.VAWGBase[limits.Key], limits.Value[0], limits.Value[1]);
			GameRun.AssertNoErrors();
		}

		[Fact]
		public void PhasesNeedATrainerToMoveOnAndCanBeRewound() => GameRun.Isolated(Phases);

		static void Phases()
		{
			CharacterGenerator gen = OpenAndCreate();
			TypeName("ada vance");
			NextPhase();
			NextPhase();
			Assert.Equal(CharacterGenerationGameState.Phases.YoungAdult, CharacterGenerationGameState.CurrentPhase);
			// Without a trainer, Young Adult cannot be left, and the next-phase click changes
			// nothing.
			Assert.False(CharacterGenerationGameState.CanMoveToNextPhase);
			NextPhase();
			Assert.Equal(CharacterGenerationGameState.Phases.YoungAdult, CharacterGenerationGameState.CurrentPhase);
			Assert.False(CharacterGenerationGameState.IsValidCharacter(gen));

			// The picked trainer becomes the current phase's trainer, which lets the phase be
			// left.
			BackstoryOption trainer = PickOption(o => o is BackstoryTrainer && CharacterGenerationGameState.GetOptionState(o) == CharacterGenerationGameState.OptionStates.Available);
			Assert.Same(trainer, CharacterGenerationGameState.CurrentTrainerForPhase);
			int age = gen.DeadnautInProgress.age;
			NextPhase();
			Assert.Equal(CharacterGenerationGameState.Phases.EarlyCareer, CharacterGenerationGameState.CurrentPhase);
			// Moving on ages the character.
			Assert.True(gen.DeadnautInProgress.age > age);
			Assert.Contains("Select an Early Career option.", CharacterGenerationGameState.GetRequirements());

			GameRun.Click<CharGenPreviousPhaseButton>("CharGenPreviousPhaseButton");
			EngineLoop.Run(2);
			Assert.Equal(CharacterGenerationGameState.Phases.YoungAdult, CharacterGenerationGameState.CurrentPhase);
			GameRun.AssertNoErrors();
		}

		/// <summary>
		/// The crew box linked to the character; Single throws if there is none or more than one.
		/// </summary>
		static CrewBoxViewControl BoxOf(CharacterGenerator gen)
		{
			return Object.FindObjectsOfType<CrewBoxViewControl>().Single(b => b.LinkedCharacterGenerator == gen);
		}

		[Fact]
		public void CrewBoxesSelectAndMarkActiveAndNamesStayUnique() => GameRun.Isolated(CrewBoxes);

		static void CrewBoxes()
		{
			CharacterGenerator first = OpenAndCreate();
			TypeName("ada vance");
			GameRun.Click<CharGenCreateNew>("CharGenCreateNew");
			EngineLoop.Run(2);
			CharacterGenerator second = CrewBoxContainerViewControl.LinkedGenerators.Single(g => g != first);
			// Creating a second character leaves the first one current while both exist.
			Assert.Same(first, CharacterGenerationGameState.CurrentCharacter);

			// Selecting the second box makes it the one edited.
			CrewBoxContainerViewControl container = CharacterGenerationWorldControl.CrewBoxContainer;
			var click = new UserInterfaceObject.MouseInputState { LeftMouseButton = true };
			// Clicking the second box in the container selects it.
			container.OnViewControlMouseButtonDown(click, BoxOf(second));
			Assert.Same(second, CharacterGenerationGameState.CurrentCharacter);

			// A first or second name already on the roster is refused (without regard to case).
			TypeName("ADA smith");
			// The first name clashes with the first character's first name in another case, so
			// only the second name is taken and the first name stays at the placeholder's "Enter".
			Assert.Equal("Enter", second.DeadnautInProgress.FirstName);
			Assert.Equal("Smith", second.DeadnautInProgress.SecondName);
			TypeName("bo vance");
			// Now the second name clashes, so only the first name changes and the second name
			// stays "Smith".
			Assert.Equal("Bo", second.DeadnautInProgress.FirstName);
			Assert.Equal("Smith", second.DeadnautInProgress.SecondName);

			// The active toggle flips the roster flag and its label.
			CrewBoxViewControl box = BoxOf(first);
			// The toggle is a private field of the crew box, read by reflection so the box's own
			// button-down path can be driven.
			var activeButton = (ButtonViewControl)typeof(CrewBoxViewControl).GetField("activeButton", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(box);
			// A new character starts active.
			Assert.True(Roster.IsActive(first.DeadnautInProgress));
			box.OnViewControlMouseButtonDown(click, activeButton);
			EngineLoop.Run(2);
			Assert.False(Roster.IsActive(first.DeadnautInProgress));
			Assert.Equal("Inactive", activeButton.Text);
			box.OnViewControlMouseButtonDown(click, activeButton);
			EngineLoop.Run(2);
			Assert.True(Roster.IsActive(first.DeadnautInProgress));
			Assert.Equal("Active", activeButton.Text);
			GameRun.AssertNoErrors();
		}

		static long Rows(string data, string table)
		{
			// Opens the User.db file in the data folder and counts the rows of one table.
			using (var connection = new System.Data.SQLite.SQLiteConnection("Data Source=" + System.IO.Path.Combine(data, "User.db")))
			{
				connection.Open();
				using (var command = connection.CreateCommand())
				{
					command.CommandText = "SELECT COUNT(*) FROM " + table;
					return (long)command.ExecuteScalar();
				}
			}
		}

		[Fact]
		public void DeletingACharacterDeletesItsBackstoryRows() => GameRun.Isolated(DeleteCascades);

		static void DeleteCascades()
		{
			string data = OpenRoster();
			GameRun.Click<CharGenCreateNew>("CharGenCreateNew");
			MakeValid("ada vance");
			Leave();
			// Leaving saves one crew row with at least two trainer rows, one for Young Adult and
			// one for Early Career.
			Assert.Equal(1, Rows(data, "rostered_crew"));
			Assert.True(Rows(data, "rostered_crew_backstory_trainers") >= 2);

			GameRun.Click<CrewRosterMenuButton>("RosterButtonEnabled");
			GameRun.RunUntil(() => GameStateManager.IsGameStateActive<CharacterGenerationGameState>() && !CameraManager.IsWorldCameraRotating);
			CharacterGenerator gen = Assert.Single(CrewBoxContainerViewControl.LinkedGenerators);
			// Selecting the box makes its character the one the delete button acts on.
			CharacterGenerationWorldControl.CrewBoxContainer.OnViewControlMouseButtonDown(new UserInterfaceObject.MouseInputState { LeftMouseButton = true }, BoxOf(gen));
			GameRun.Click<CharGenDelete>("CharGenDelete");
			// Deletion takes two clicks: the first arms the button and the second deletes.
			GameRun.Click<CharGenDelete>("CharGenDelete");

			Assert.Equal(0, Rows(data, "rostered_crew"));
			// None of the five backstory tables keeps a row for the deleted character.
			foreach (string table in new[] { "trainers", "flaws", "relmods", "attrib_adj", "situation_adj" })
				Assert.Equal(0, Rows(data, "rostered_crew_backstory_" + table));
			GameRun.AssertNoErrors();
		}

		/// <summary>A fresh folder on disk with a small picture, a text file and a sub-folder.</summary>
		static string Pictures(string data)
		{
			// Besides the two pictures, the folder holds an empty "Holiday" sub-folder and a text
			// file.
			string folder = System.IO.Path.Combine(data, "Pictures");
			System.IO.Directory.CreateDirectory(System.IO.Path.Combine(folder, "Holiday"));
			// A 6 by 4 picture whose 24 pixels all have red 200, values ReopenPortrait checks
			// later.
			var picture = new Texture2D(6, 4);
			picture.SetPixels32(Enumerable.Repeat(new Color32(200, 40, 10, 255), 24).ToArray());
			System.IO.File.WriteAllBytes(System.IO.Path.Combine(folder, "face.png"), picture.EncodeToPNG());
			// PNG bytes under an upper-case ".JPG" name, to check whether the listing goes by
			// extension regardless of case.
			System.IO.File.WriteAllBytes(System.IO.Path.Combine(folder, "photo.JPG"), picture.EncodeToPNG());
			System.IO.File.WriteAllText(System.IO.Path.Combine(folder, "notes.txt"), "not a picture");
			return folder;
		}

		static ContainerViewControl BrowserList => GameObject.Find("FileBrowserListBox").GetComponent<ContainerViewControl>();

		/// <summary>
		/// The list's bound objects as text; folders appear in brackets, as in "[Holiday]".
		/// </summary>
		static string[] Listed => BrowserList.ControlsToObjects.Values.Select(o => o.ToString()).ToArray();

		/// <summary>
		/// A fresh data folder with the pictures in it, its saved preferences pointing the file browser at them (as a
		/// previous session leaves them).
		/// </summary>
		static string DataWithPictures()
		{
			// A unique temporary folder per call, so runs do not share files.
			string data = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-tests-" + System.Guid.NewGuid().ToString("N"));
			System.IO.Directory.CreateDirectory(data);
			Application.persistentDataPath = data;
			// The browser opens at the stored path, so it starts in the pictures folder.
			PlayerPrefs.SetString("LastFileBrowserPath", Pictures(data));
			PlayerPrefs.Save();
			return data;
		}

		/// <summary>Opens the file browser from the character window and waits for its listing.</summary>
		static void OpenBrowser()
		{
			GameRun.Click<CharGenImportPictureButton>("CharGenImportPictureButton");
			// The listing is filled asynchronously, so the helper waits until a known picture
			// shows up.
			GameRun.RunUntil(() => Listed.Contains("face.png"));
		}

		/// <summary>Points at the listed entry and clicks it, then waits for the listing to show the expected entry.</summary>
		static void Browse(string entry, string then)
		{
			ContainerViewControl list = BrowserList;
			ViewControl shown = list.ControlsToObjects.First(kv => kv.Value.ToString() == entry).Key;
			// The list box's mouse-over handling runs before the control is marked as hovered, so
			// the click that follows acts on that entry.
			list.GetComponent<FileBrowserListBox>().ProcessMouseOver();
			list.OnViewControlMouseOver(shown);
			GameRun.Click<FileBrowserListBox>("FileBrowserListBox");
			// A null expected entry means waiting for an empty listing, as in the empty "Holiday"
			// folder.
			GameRun.RunUntil(() => then == null ? Listed.Length == 0 : Listed.Contains(then));
		}

		[Fact]
		public void FileBrowserListsFoldersAndPicturesOnly() => GameRun.Isolated(BrowseFolders);

		static void BrowseFolders()
		{
			OpenRoster(DataWithPictures());
			GameRun.Click<CharGenCreateNew>("CharGenCreateNew");
			OpenBrowser();
			Assert.True(CharacterGenerationWorldControl.IsFileBrowserWindowVisible);
			// Ordinal order puts '[' before lower-case letters, giving a fixed order; the text
			// file is not listed.
			Assert.Equal(new[] { "[Holiday]", "face.png", "photo.JPG" }, Listed.OrderBy(x => x, System.StringComparer.Ordinal));

			// A folder opens; back returns to where it was entered from; a folder is not a picture to import.
			Browse("[Holiday]", null);
			GameRun.Click<FileBrowserBackButton>("FileBrowserBackButton");
			GameRun.RunUntil(() => Listed.Contains("face.png"));
			// With a folder listing and no picture chosen, import leaves the window open and sets
			// no portrait.
			GameRun.Click<FileBrowserImportButton>("FileBrowserImportButton");
			Assert.True(CharacterGenerationWorldControl.IsFileBrowserWindowVisible);
			Assert.Equal("", CharacterGenerationGameState.CurrentCharacter.GetPortraitFilename());

			GameRun.Click<FileBrowserCancelButton>("FileBrowserCancelButton");
			Assert.False(CharacterGenerationWorldControl.IsFileBrowserWindowVisible);
			GameRun.AssertNoErrors();
		}

		[Fact]
		public void ImportedAndCroppedPortraitComesBackAfterARestart()
		{
			// Starts the first session with no folder; the folder it returns is used for the
			// restarted session.
			string data = GameRun.Isolated(ImportPortrait, null);
			GameRun.Isolated(ReopenPortrait, data);
		}

		static string ImportPortrait(string data)
		{
			// The passed folder is not used; the session starts from a new folder with pictures,
			// and that folder is returned for the restart.
			data = OpenRoster(DataWithPictures());
			GameRun.Click<CharGenCreateNew>("CharGenCreateNew");
			MakeValid("ada vance");
			CharacterGenerator gen = CharacterGenerationGameState.CurrentCharacter;
			OpenBrowser();
			Browse("face.png", "face.png");
			GameRun.Click<FileBrowserImportButton>("FileBrowserImportButton");
			Assert.False(CharacterGenerationWorldControl.IsFileBrowserWindowVisible);
			string key = gen.GetPortraitFilename();
			// The import copies the picture into UserResources under the portrait key with a
			// "_userresource" suffix.
			Assert.Single(System.IO.Directory.GetFiles(System.IO.Path.Combine(data, "UserResources"), key + "_userresource.*"));

			// Crop: the crop button starts editing, a drag on the preview pans the picture, the button again keeps it.
			GameRun.RunUntil(() => GameObject.Find("CharGenCropPictureButton") != null);
			GameRun.Click<CharGenCropPictureButton>("CharGenCropPictureButton");
			Assert.True(CharacterGenerationWorldControl.IsEditingPortrait);
			PortraitViewControl preview = CharacterGenerationWorldControl.PortraitPreviewViewControl;
			var left = new UserInterfaceObject.MouseInputState { LeftMouseButton = true };
			// Drags from (100, 100) to (60, 80), a move of 40 and 20 pixels, which is expected to
			// store crop offsets of 0.2 and 0.1.
			Input.SetMousePosition(new Vector3(100, 100, 0));
			preview.OnViewControlMouseButtonDown(left);
			Input.SetMousePosition(new Vector3(60, 80, 0));
			EngineLoop.Run(2);
			preview.OnViewControlMouseButtonUp(left);
			GameRun.Click<CharGenCropPictureButton>("CharGenCropPictureButton");
			Assert.False(CharacterGenerationWorldControl.IsEditingPortrait);
			Vector4 edit;
			string file;
			// The stored portrait filename holds both the file key and the crop values.
			CharacterGenerationGameState.ParsePortraitFilename(gen.GetPortraitFilename(), out file, out edit);
			Assert.Equal(key, file);
			Assert.Equal(0.2f, edit.z, 3);
			Assert.Equal(0.1f, edit.w, 3);

			Leave();
			GameRun.AssertNoErrors();
			return data;
		}

		static string ReopenPortrait(string data)
		{
			OpenRoster(data);
			CrewBoxViewControl box = BoxOf(Assert.Single(CrewBoxContainerViewControl.LinkedGenerators));
			// After the restart, the portrait is loaded from the copied file with the same size,
			// colour and crop.
			Texture2D portrait = box.LinkedCharacterPortrait;
			Assert.Equal(6, portrait.width);
			Assert.Equal(4, portrait.height);
			Assert.Equal(200, portrait.GetPixels32()[0].r);
			Assert.Equal(0.2f, box.PortraitControl.GetImageEditData().z, 3);
			GameRun.AssertNoErrors();
			return data;
		}
	}
}
