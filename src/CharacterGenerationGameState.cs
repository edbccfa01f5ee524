/*
 * Runs the character creation screen through static state shared by every instance: one
 * CharacterGenerator at a time is the current character, and UI controls read and change its
 * stats, points, name, gender and backstory options through static accessors. On initialisation
 * each roster model is wrapped in a generator and given a crew box with its portrait, and a
 * coroutine saves the current character to the roster every second while this state is active.
 * Phase moves go through TryMoveNextPhase or TryMovePreviousPhase, which change the generator's
 * phase and then call UpdatePhase to map the generator's phase name onto Phases and refresh the
 * cached trainer and flaw. On deactivation, characters that fail IsValidCharacter are removed
 * together with any portrait no other crew box uses, and the user database is written to file.
 * Portraits are stored as "file,x,y,z,w" strings that carry image edit data.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;

using UnityEngine;
using UserResources;

using UVector2 = UnityEngine.Vector2;
using UVector3 = UnityEngine.Vector3;

public class CharacterGenerationGameState : GameState
{
	/// <summary>
	/// Values returned by GetOptionState, which returns Selected, Unavailable or Available but
	/// never None.
	/// </summary>
	public enum OptionStates
	{
		None,
		Available,
		Unavailable,
		Selected
	}

	/// <summary>
	/// UI-facing names that GetStat and ChangeStat map one to one onto AgentTemplate.Attributes.
	/// </summary>
	public enum Stats
	{
		Vigor,
		Acuity,
		Wits,
		Grit
	}

	/// <summary>
	/// UpdatePhase sets these from the generator's lower-cased phase names, for example "young
	/// adulthood" becomes YoungAdult.
	/// </summary>
	public enum Phases
	{
		Birth,
		Childhood,
		YoungAdult,
		EarlyCareer,
		LateCareer,
		Wisdom
	}

	/// <summary>
	/// Static, so the logo noise effect plays on the first activation of any instance of this state
	/// and not on later ones.
	/// </summary>
	private static bool gameLogoActivitySet = false;
	/// <summary>
	/// ClearMessageCoroutine resets this to empty 2.5 seconds after it starts.
	/// </summary>
	private static string generationMessage = "";

	private static Phases currentPhase;
	/// <summary>
	/// GetCurrentPhaseOptions fills this the first time it sees a phase; entries are keyed by phase
	/// alone, so later characters in the same phase get the stored array back.
	/// </summary>
	private static Dictionary<Phases, BackstoryOption[]> allPhaseOptions = new Dictionary<Phases, BackstoryOption[]>(16);
	/// <summary>
	/// Snapshots that GetCurrentPhaseOptions refills and UpdatePhase empties; GetOptionState reads
	/// them, so its answers follow the last GetCurrentPhaseOptions call.
	/// </summary>
	private static HashSet<BackstoryOption> selectedOptions = new HashSet<BackstoryOption>();
	private static HashSet<BackstoryOption> unavailableOptions = new HashSet<BackstoryOption>();

	private static int maximumPoints;
	private static CharacterGenerator currentCharacter;
	private static string currentOptionText;

	private static bool rosterLoaded;
	
	/// <summary>
	/// Reused by GetRequirements, GetSkills and GetFlawsAndRelationships; each one resets Length to
	/// 0 first, so one call's text must be read before the next call.
	/// </summary>
	private static StringBuilder sharedStringBuilder = new StringBuilder(256);

	/// <summary>
	/// Trainer and flaw chosen in the current phase; UpdatePhase reloads them from the generator,
	/// AddOption and RemoveOption keep them in step, and they drive the phase and validity checks.
	/// </summary>
	private static BackstoryOption flawSelected;
	private static BackstoryOption trainerSelected;

	public static string GenerationMessage { get { return generationMessage; } }
	public static Phases CurrentPhase { get { return currentPhase; } }
	
	public static int GetPointsRemaining()
	{
		return currentCharacter != null ? currentCharacter.GetPointsRemaining() : 0;
	}

	public static int GetMaximumPoints()
	{
		return maximumPoints;
	}

	public static int GetAge()
	{
		return currentCharacter != null ? currentCharacter.DeadnautInProgress.age : 0;
	}

	/// <summary>
	/// Returns 0 when there is no character and -1 only for a value outside the four enum members.
	/// </summary>
	public static int GetStat(Stats stat)
	{
		if (currentCharacter == null)
		{
			return 0;
		}

		switch (stat)
		{
			case Stats.Vigor:
				return currentCharacter.DeadnautInProgress.VAWGBase[AgentTemplate.Attributes.VIGOR];
			case Stats.Acuity:
				return currentCharacter.DeadnautInProgress.VAWGBase[AgentTemplate.Attributes.ACUITY];
			case Stats.Wits:
				return currentCharacter.DeadnautInProgress.VAWGBase[AgentTemplate.Attributes.WITS];
			case Stats.Grit:
				return currentCharacter.DeadnautInProgress.VAWGBase[AgentTemplate.Attributes.GRIT];
		}

		return -1;
	}

	public static CharacterGenerator CurrentCharacter { get { return currentCharacter; } }
	public static string CurrentOptionText { get { return currentOptionText; } }

	public static void SetCurrentOptionText(string text) { currentOptionText = text; }

	/// <summary>
	/// Never ends; it reuses one one-second WaitForSeconds and skips the save whenever another
	/// state is active or no character is selected.
	/// </summary>
	private IEnumerator SaveCurrentCharacter()
	{
		WaitForSeconds waitSaveInterval = new WaitForSeconds(1.0f);

		while (true)
		{
			if (GameStateManager.IsGameStateActive<CharacterGenerationGameState>() && currentCharacter != null)
			{
				currentCharacter.SaveToRoster();
			}

			yield return waitSaveInterval;
		}
	}

	public override void OnInitialisation()
	{
		foreach (DeadnautAgentGameModel deadnautModel in Singleton<RootTemplateManager>.Instance.rosterManager.GetRoster())
        {
			// A model whose first and second names are identical has its first name cleared before
			// a generator wraps it.
			if (deadnautModel.FirstName == deadnautModel.SecondName)
			{
				deadnautModel.FirstName = null;
			}

            CharacterGenerator generator = new CharacterGenerator(deadnautModel);
            // Look for portrait
            Texture2D portrait;
            string portraitFileName = "";
            // ParsePortraitFilename assigns both out values itself, starting from scale (1,1) and
            // offset (0,0).
            Vector4 imageEditData = new Vector4(1.0f, 1.0f, 0.0f, 0.0f);
            ParsePortraitFilename(generator.GetPortraitFilename(), out portraitFileName, out imageEditData);

            // Falls back to the default portrait when no file is named or the resource fails to
            // load.
            if (string.IsNullOrEmpty(portraitFileName) || !UserResourcesManager.LoadResource<Texture2D>(portraitFileName, out portrait))
            {
                portrait = CharacterGenerationWorldControl.DefaultPortrait;
            }

            CrewBoxContainerViewControl.AddCrewBox(generator, portrait, false, imageEditData);
        }

		// The autosave coroutine is started here, once per initialisation.
		UnityEvents.StartAsCoroutine(SaveCurrentCharacter());
	}

	public override void OnPostGameStateActivation()
	{
        if (!gameLogoActivitySet)
        {
            gameLogoActivitySet = true;

            foreach (GameObject logo in GameObject.FindGameObjectsWithTag("GameLogo"))
            {
                logo.GetComponent<UserInterfaceObject>().PlayUISpecialEffect(new NoiseUISpecialEffect(), false);
            }
        }

        // Matched by TurnWorldViewRight(0.55f) in OnPostGameStateDeactivation.
        CameraManager.Commands.TurnWorldViewLeft(0.55f);
        LightingManager.TransitionBetweenGameStates(GameStateManager.GetPreviousGameState().GetType(), typeof(CharacterGenerationGameState));
	}

	public override void OnPostGameStateDeactivation()
	{
		// Saves pending edits first so that the validity check below sees the latest name and
		// phase.
		if (currentCharacter != null)
		{
			currentCharacter.SaveToRoster();
		}

		HashSet<CharacterGenerator> characterGenerators = CrewBoxContainerViewControl.LinkedGenerators;

		foreach (var characterGenerator in characterGenerators)
		{
			if (!IsValidCharacter(characterGenerator))
			{
				CrewBoxContainerViewControl.RemoveCrewBox(characterGenerator);
				characterGenerator.DeleteFromRoster();

				// Delete the underlying portrait
				string portraitFileName = "";
				Vector4 imageEditDate = Vector4.zero;
				ParsePortraitFilename(characterGenerator.GetPortraitFilename(), out portraitFileName, out imageEditDate);
				// The character's own model is excluded so that its own entry does not count as
				// another user of the file.
				DoSafeDeleteOfPortraitImage(portraitFileName, characterGenerator.DeadnautInProgress);
			}
		}

		// The blank slate and the null current character leave the screen empty for the next
		// visit, and the encrypt call writes the roster changes to file.
		CharacterGenerationWorldControl.TransitionToBlankSlate();
		currentCharacter = null;

		DatabaseManager.EncryptInMemoryDatabaseToFile(DatabaseManager.Databases.User);
        CameraManager.Commands.TurnWorldViewRight(0.55f);
	}

	/// <summary>
	/// Deletes the resource only when no linked generator, other than the one holding
	/// excludedModel, parses to the same file name; for example "a.png,1,1,0,0" and "a.png" both
	/// parse to "a.png", so that file is kept.
	/// </summary>
	public static void DoSafeDeleteOfPortraitImage(string resourceKey, DeadnautAgentGameModel excludedModel = null)
	{
		if (string.IsNullOrEmpty(resourceKey))
		{
			return;
		}

		// This method does some checks to make sure we don't delete a portrait used by another unit in the roster
		HashSet<CharacterGenerator> characterGenerators = CrewBoxContainerViewControl.LinkedGenerators;
		if (characterGenerators.Where(x => x.DeadnautInProgress != excludedModel).Select(x => ParsePortraitFilename(x.GetPortraitFilename())).Where(x => x == resourceKey).Any())
		{
			return;
		}

		UserResourcesManager.DeleteResource(resourceKey);
	}

	public override void OnInput()
	{
		// Escape is ignored while the camera turns or text is being typed; otherwise it closes
		// portrait editing first, then the file browser, and only then leaves the state.
		if (Input.GetKeyDown(KeyCode.Escape) && !CameraManager.IsWorldCameraRotating && !TextInputViewControl.EditInProgress)
		{
			if (CharacterGenerationWorldControl.IsEditingPortrait)
			{
				CharacterGenerationWorldControl.EndPortraitEditing(true);
			}
			else if (CharacterGenerationWorldControl.IsFileBrowserWindowVisible)
			{
				CharacterGenerationWorldControl.BackOutFromFileBrowser();
			}
			else 
			{
				GameStateManager.BackUpGameState();
			}
		}
	}

	public static void CreateNewCharacter()
	{
		// Stop editing
		CharacterGenerationWorldControl.EndPortraitEditing(true);

		CharacterGenerator characterGenerator = new CharacterGenerator();
		characterGenerator.AssignPortraitFilename("");

		// Set defaults
		characterGenerator.DeadnautInProgress.gender = AgentTemplate.Genders.FEMALE;
		// With these placeholders FullName can match "enter name", which GetRequirements and
		// IsValidCharacter reject in any letter case.
		characterGenerator.DeadnautInProgress.FirstName = "Enter";
		characterGenerator.DeadnautInProgress.SecondName = "Name";

		CrewBoxContainerViewControl.AddCrewBox(characterGenerator, CharacterGenerationWorldControl.DefaultPortrait, false, Vector4.zero);
		// Saved before the count check below, so a roster of one means this is the first
		// character.
		characterGenerator.SaveToRoster();

		// The new character is selected automatically only when it is the first in the roster;
		// otherwise the current selection stays.
		if (Singleton<RootTemplateManager>.Instance.rosterManager.GetRoster().Count == 1)
		{
			currentCharacter = characterGenerator;
			UpdatePhase();
			CharacterGenerationWorldControl.TransitionFromBlankSlate();
			CharacterGenerationWorldControl.SetActivePhase(Phases.Birth);

			// Set the default image directly on character creation, don't call the change method because it also saves the image
			CharacterGenerationWorldControl.PortraitPreviewViewControl.LoadImage(CharacterGenerationWorldControl.DefaultPortrait);
		}
	}

	public static void SetCurrentCharacter(CharacterGenerator character, Texture2D portrait, Vector4 imageData)
	{
		// Stop editing
		CharacterGenerationWorldControl.EndPortraitEditing(true);

		// The outgoing character is saved before the switch so its edits reach the roster.
		if (currentCharacter != null)
		{
			currentCharacter.SaveToRoster();
		}

		currentCharacter = character;
		CharacterGenerationWorldControl.PortraitPreviewViewControl.LoadImage(portrait);
		CharacterGenerationWorldControl.PortraitPreviewViewControl.SetImageEditData(imageData);
		CharacterGenerationWorldControl.TransitionFromBlankSlate();
		// UpdatePhase needs currentCharacter to be set already, so it comes after the assignment.
		UpdatePhase();
	}

	// Handy method to call when we just want the filename without any image edit data
	public static string ParsePortraitFilename(string portraitFileName)
	{
		string fileName = "";
		Vector4 imageEditData = Vector4.zero;
		ParsePortraitFilename(portraitFileName, out fileName, out imageEditData);
		return fileName;
	}

	/// <summary>
	/// Splits "file,x,y,z,w" on commas, ignoring empty fields, so "face.png,1.2,1.2,0.1,-0.3" gives
	/// "face.png" and (1.2,1.2,0.1,-0.3), and "a.png,2" gives (2,1,0,0); returns false on null,
	/// empty or an unparsable field.
	/// </summary>
	public static bool ParsePortraitFilename(string portraitFileName, out string fileName, out Vector4 imageEditData)
	{
		fileName = "";
		imageEditData = new Vector4(1.0f, 1.0f, 0.0f, 0.0f);

		if (string.IsNullOrEmpty(portraitFileName))
		{
			return false;
		}

		try
		{
			string[] split = portraitFileName.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < split.Length; i++)
			{
				if (i == 0)
				{
					fileName = split[i];
				}
				else
				{
					// Field i holds component i-1 because field 0 is the file name, and the
					// invariant culture requires a '.' decimal point; a sixth field asks for index
					// 4, which the Vector4 indexer rejects by throwing, so false is returned.
					imageEditData[i - 1] = Convert.ToSingle(split[i], CultureInfo.InvariantCulture);
				}
			}
		}
		catch (Exception e)
		{
			Debug.LogError("Could not parse portrait filename! " + e);
			return false;
		}

		return true;
	}

	/// <summary>
	/// Rewrites the stored string as the file name plus the new edit data, for example
	/// "a.png,1,1,0,0" with (2,2,0.1,0) becomes "a.png,2,2,0.1,0"; nothing changes when there is no
	/// character or no file name.
	/// </summary>
	public static void UpdateCurrentCharacterPortraitFileNameWithEdit(Vector4 editData)
	{
		// Update the roster filename entry in the roster database
		if (currentCharacter != null && !string.IsNullOrEmpty(currentCharacter.GetPortraitFilename()))
		{
			string rosterFileName = currentCharacter.GetPortraitFilename();
			string[] rosterSplit = rosterFileName.Split(',');
			if (rosterSplit.Length == 1)
			{
				currentCharacter.AssignPortraitFilename(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4}", rosterFileName, editData.x, editData.y, editData.z, editData.w));
			}
			else
			{
				// Shouldn't be more than five entries, but if we're here, the roster already contains the image file name,
				// so we just have to replace the tailing edit data
				currentCharacter.AssignPortraitFilename(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4}", rosterSplit[0], editData.x, editData.y, editData.z, editData.w));
			}
		}
	}

	public static void DeleteCurrentCharacter()
	{
		// Needs a current character, since it is used without a null check.
		CrewBoxContainerViewControl.RemoveCrewBox(currentCharacter);
		CharacterGenerationWorldControl.TransitionToBlankSlate();
		currentCharacter.DeleteFromRoster();

		// Delete the underlying portrait
		string portraitFileName = "";
		Vector4 imageEditDate = Vector4.zero;
		// The file name is read from the generator after the roster deletion, and the shared-use
		// check then skips this character's own model.
		ParsePortraitFilename(currentCharacter.GetPortraitFilename(), out portraitFileName, out imageEditDate);
		DoSafeDeleteOfPortraitImage(portraitFileName, currentCharacter.DeadnautInProgress);

		currentCharacter = null;

		DatabaseManager.EncryptInMemoryDatabaseToFile(DatabaseManager.Databases.User);
	}

	/// <summary>
	/// Returns the cached options for the phase minus flaws assigned in other phases; the current
	/// phase's flaw stays in so it can show as selected, and the snapshots that GetOptionState
	/// reads are refreshed here.
	/// </summary>
	public static BackstoryOption[] GetCurrentPhaseOptions()
	{
		if (currentCharacter == null)
		{
			return new BackstoryOption[0];
		}

		BackstoryOption[] phaseOptions;
		if (!allPhaseOptions.TryGetValue(currentPhase, out phaseOptions))
		{
			phaseOptions = currentCharacter.GetAllOptions().ToArray();
			allPhaseOptions.Add(currentPhase, phaseOptions);
		}

		selectedOptions.Clear();
		selectedOptions.UnionWith(currentCharacter.GetSelectedOptions());

		unavailableOptions.Clear();
		unavailableOptions.UnionWith(currentCharacter.GetUnavailableOptions());

		// OfType turns the list of BackstoryFlaw into BackstoryOption values so Except can compare
		// them with the option array.
		IEnumerable<BackstoryOption> existingFlaws = currentCharacter.GetAssignedFlaws().Where(x => x != CurrentFlawForPhase).OfType<BackstoryOption>();
		return phaseOptions.Except(existingFlaws).ToArray();
	}

	public static OptionStates GetOptionState(BackstoryOption option)
	{
		// Selected is checked first, so an option found in both sets is reported as Selected.
		if (selectedOptions.Contains(option))
		{
			return OptionStates.Selected;
		}
		else if (unavailableOptions.Contains(option))
		{
			return OptionStates.Unavailable;
		}
		else
		{
			return OptionStates.Available;
		}
	}

	/// <summary>
	/// Adds or removes one point on the mapped attribute and needs a current character.
	/// </summary>
	public static void ChangeStat(Stats stat, bool decrease)
	{
		int value = 1;
		if (decrease)
		{
			value = -1;
		}

		switch (stat)
		{
			case Stats.Vigor:
				currentCharacter.AdjustVAWG(AgentTemplate.Attributes.VIGOR, value);
				break;
			case Stats.Acuity:
				currentCharacter.AdjustVAWG(AgentTemplate.Attributes.ACUITY, value);
				break;
			case Stats.Wits:
				currentCharacter.AdjustVAWG(AgentTemplate.Attributes.WITS, value);
				break;
			case Stats.Grit:
				currentCharacter.AdjustVAWG(AgentTemplate.Attributes.GRIT, value);
				break;
		}
	}

	public static bool ChangeSituationFactor(AgentManager.SituationFactors factor, int value)
	{
		if (currentCharacter == null)
		{
			return false;
		}

		// Make sure the value is guaranteed to be in the right range
		value = Mathf.Clamp(value, -1, 1);
		if (value == -1) // Goes to the neutral setting
		{
			return currentCharacter.ResetSituationPreference(factor);
		}

		// Everything else is just a straight application of the preference
		return currentCharacter.ApplySituationPreference(factor, value);
	}

	public static void TryMoveNextPhase()
	{
		CharacterGenerationWorldControl.EndPortraitEditing(true);

		if (!CanMoveToNextPhase)
		{
			return;
		}

		// Birth and Childhood always end after their first available option is added; later phases
		// end only when the generator's CanEndPhase allows it.
		if (currentPhase == Phases.Birth || currentPhase == Phases.Childhood || currentCharacter.CanEndPhase())
		{
			// Automatically assign a childhood entry for the player for simplicity
			if (currentPhase == Phases.Birth || currentPhase == Phases.Childhood)
			{
				// Add first option because it is the only option always available in these phases
				currentCharacter.AddOptionToCurrentPhase(currentCharacter.GetAvailableOptions().First(), false);
			}

			currentCharacter.EndCurrentPhase(true);
			// The generator is now in a new phase, so the cached phase, trainer and flaw are
			// refreshed from it.
			UpdatePhase();
		}
	}

	public static string GetRequirements()
	{
		if (currentCharacter == null)
		{
			return "";
		}

		// Each unmet requirement adds a sentence; for example a placeholder name in young
		// adulthood gives "Name is not valid. Reach Early Career and choose a career option. ",
		// and Late Career or Wisdom add nothing.
		sharedStringBuilder.Length = 0;

		if (currentCharacter.DeadnautInProgress.FullName.ToLower() == "enter name")
		{
			sharedStringBuilder.Append("Name is not valid. ");
		}

		string phaseName = currentCharacter.GetCurrentPhase().name.ToLower();
		if (phaseName == "birth" || phaseName == "childhood" || phaseName == "young adulthood")
		{
			sharedStringBuilder.Append("Reach Early Career and choose a career option. ");
		}
		else if (phaseName == "early career")
		{
			if (currentCharacter.GetOptionOfTypeInCurrentPhase<BackstoryTrainer>() == null)
			{
				sharedStringBuilder.Append("Select an Early Career option. ");
			}
		}

		if (sharedStringBuilder.Length == 0)
		{
			sharedStringBuilder.Append("This character is valid.");
		}

		return sharedStringBuilder.ToString();
	}

	/// <summary>
	/// Valid means a real name and either Late Career or Wisdom, or Early Career with a trainer in
	/// that phase; it reads the generator's own phase name, so it works for any generator, as the
	/// deactivation cleanup needs.
	/// </summary>
	public static bool IsValidCharacter(CharacterGenerator character)
	{
		if (character.DeadnautInProgress.FullName.ToLower() == "enter name")
		{
			return false;
		}

		string phaseName = character.GetCurrentPhase().name.ToLower();

		if (phaseName == "wisdom" || phaseName == "late career")
		{
			return true;
		}
		else if (phaseName == "early career")
		{
			if (character.GetOptionOfTypeInCurrentPhase<BackstoryTrainer>() != null)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Uses the cached currentPhase and trainerSelected, so it reflects the last UpdatePhase,
	/// AddOption or RemoveOption call.
	/// </summary>
	public static bool IsValidCharacter()
	{
		if (currentCharacter != null && currentCharacter.DeadnautInProgress.FullName.ToLower() == "enter name")
		{
			return false;
		}

		if (currentPhase == Phases.Wisdom || currentPhase == Phases.LateCareer)
		{
			return true;
		}
		else if (currentPhase == Phases.EarlyCareer && IsTrainerSelectedForCurrentPhase)
		{
			return true;
		}
		return false;
	}

	public static bool CanMoveToPreviousPhase
	{
		get
		{
			return currentPhase != Phases.Birth && currentCharacter != null;
		}
	}

	public static bool CanMoveToNextPhase
	{
		get 
		{ 
			if (currentCharacter == null)
			{
				return false;
			}

			if (currentPhase == Phases.Wisdom)
			{
				return false;
			}

			// User MUST select a trainer for the career entry level for this to be valid
			if (currentPhase != Phases.Birth && currentPhase != Phases.Childhood && !IsTrainerSelectedForCurrentPhase)
			{
				return false;
			}

			if (currentCharacter.GetCurrentPhase() == null)
			{
				return false;
			}
			
			return true;
		}
	}

    private static IEnumerator ClearMessageCoroutine()
    {
        yield return new WaitForSeconds(2.5f);
		generationMessage = "";
    }

	public static void TryMovePreviousPhase()
	{
		CharacterGenerationWorldControl.EndPortraitEditing(true);

		if (!CanMoveToPreviousPhase)
		{
			return;
		}

		// Prevent rewinding the only phase we have
		if (currentPhase != CharacterGenerationGameState.Phases.Birth)
		{
			currentCharacter.RewindHistory();
			UpdatePhase();
		}
	}

	private static void UpdatePhase()
	{
		// Needs a current character; a phase name outside the six cases leaves currentPhase
		// unchanged.
		string phaseName = currentCharacter.GetCurrentPhase().name.ToLower();

		switch (phaseName)
		{
		case "birth":
			currentPhase = CharacterGenerationGameState.Phases.Birth;
			break;
		case "childhood":
			currentPhase = CharacterGenerationGameState.Phases.Childhood;
			break;
		case "young adulthood":
			currentPhase = CharacterGenerationGameState.Phases.YoungAdult;
			break;
		case "early career":
			currentPhase = CharacterGenerationGameState.Phases.EarlyCareer;
			break;
		case "late career":
			currentPhase = CharacterGenerationGameState.Phases.LateCareer;
			break;
		case "wisdom":
			currentPhase = CharacterGenerationGameState.Phases.Wisdom;
			break;
		}

		selectedOptions.Clear();
		unavailableOptions.Clear();

		// Fetch our trainer and flaw that has already been selected (if any)
		trainerSelected = currentCharacter.GetOptionOfTypeInCurrentPhase<BackstoryTrainer>();
		flawSelected = currentCharacter.GetOptionOfTypeInCurrentPhase<BackstoryFlaw>();

		CharacterGenerationWorldControl.SetActivePhase(currentPhase);
	}

	public static string GetSkills()
	{
		if (currentCharacter == null)
		{
			return "";
		}

		Dictionary<BackstorySkill, int> skillBonuses = currentCharacter.GetSkillBonuses();
		// With no bonuses this returns "None."; otherwise one "name: value" line per skill, and
		// Trim removes the last newline.
		if (skillBonuses.Count == 0)
		{
			return "None.";
		}

		sharedStringBuilder.Length = 0;

		foreach (var pair in skillBonuses)
		{
			sharedStringBuilder.Append(string.Format("{0}: {1}\n", pair.Key.name, pair.Value));
		}

		return sharedStringBuilder.ToString().Trim();
	}

	public static string GetFlawsAndRelationships()
	{
		if (currentCharacter == null)
		{
			return "";
		}

		List<BackstoryFlaw> flaws = currentCharacter.GetAssignedFlaws();
		List<BackstoryRelMod> relToggles = currentCharacter.GetAssignedRelMods();

		if (flaws.Count == 0 && relToggles.Count == 0)
		{
			return "None.";
		}

		// Flaws are listed before relationships, one prefixed line each.
		sharedStringBuilder.Length = 0;

		foreach (BackstoryFlaw flaw in flaws)
		{
			sharedStringBuilder.Append(string.Format("Flaw: {0}\n", flaw.Name));
		}

		foreach (BackstoryRelMod rel in relToggles)
		{
			sharedStringBuilder.Append(string.Format("Relationship: {0}\n", rel.Name));
		}

		return sharedStringBuilder.ToString().Trim();
	}

	public static string GetName()
	{
		if (currentCharacter == null)
		{
			return "Enter name";
		}

		return currentCharacter.DeadnautInProgress.FullName;
	}

	public static string GetGender()
	{
		if (currentCharacter == null)
		{
			return "m";
		}

		// The first letter of the enum name, for example FEMALE gives "F"; the fallback with no
		// character is a lower-case "m".
		return currentCharacter.DeadnautInProgress.gender.ToString().Substring(0, 1);
	}

	public static void ToggleGender()
	{
		CharacterGenerationWorldControl.EndPortraitEditing(true);

		if (currentCharacter == null)
		{
			return;
		}

		currentCharacter.DeadnautInProgress.gender = currentCharacter.DeadnautInProgress.gender == AgentTemplate.Genders.FEMALE ? AgentTemplate.Genders.MALE : AgentTemplate.Genders.FEMALE;
	}

	/// <summary>
	/// On success the ref argument is replaced with the stored full name; input that is null, empty
	/// or only spaces returns false, and in the last case the argument is left as an empty string.
	/// </summary>
	public static bool SetName(ref string name)
	{
		if (currentCharacter == null)
		{
			return false;
		}

		if (string.IsNullOrEmpty(name))
		{
			return false;
		}

		name = name.Trim();

		if (name.Length == 0)
		{
			return false;
		}

		name = StringUtilities.SentenceToTitleCase(name, ' ');

		// Splits on spaces without empty entries, so "jane  van doe" gives three words; the pooled
		// list is given back by Dispose once the names are set.
		PooledList<string> split = PooledList<string>.GetFreeCollection(name.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries));
		int splitCount = split.Count;

		// A single word becomes the second name with the first name cleared, for example "mcKAY"
		// becomes "Mckay".
		if (splitCount == 1)
		{
			// Set the second name only, and first name to null
			currentCharacter.DeadnautInProgress.FirstName = null;
			if (split[0].Length > 1)
			{
				currentCharacter.SetSecondName(split[0].Substring(0, 1).ToUpper() + split[0].Substring(1).ToLower());
			}
			else
			{
				currentCharacter.SetSecondName(split[0].Trim());
			}
		}
		else if (splitCount > 1)
		{
			currentCharacter.SetFirstName(split[0].Trim());
			// The remaining words, joined with spaces, form the second name, for example "Van
			// Doe".
			split.RemoveAt(0);
			currentCharacter.SetSecondName(StringUtilities.JoinAsString(split, " ", false));
		}

		split.Dispose();

		CrewBoxContainerViewControl.UpdateCrewBox(currentCharacter);
		name = currentCharacter.DeadnautInProgress.FullName;
		return true;
	}

	public static BackstoryOption CurrentFlawForPhase { get { return flawSelected; } }
	public static bool IsFlawSelectedForCurrentPhase { get { return flawSelected != null; } }
	public static BackstoryOption CurrentTrainerForPhase { get { return trainerSelected; } }
	public static bool IsTrainerSelectedForCurrentPhase { get { return trainerSelected != null; } }

	public static void AddOption(BackstoryOption option)
	{
		// An option that costs more than the remaining points is ignored, for example cost 3 with
		// 2 points left; a trainer or flaw is recorded before it is added.
		if (option.GetCost() > GetPointsRemaining())
		{
			return;
		}

		if (option is BackstoryTrainer)
        {
            trainerSelected = option;
		}
		else if (option is BackstoryFlaw)
		{
			flawSelected = option;
		}

		currentCharacter.AddOptionToCurrentPhase(option, false);
	}

	public static void RemoveOption(BackstoryOption option)
	{
		if (option is BackstoryTrainer)
		{
			trainerSelected = null;
		}
		else if (option is BackstoryFlaw)
		{
			// A flaw stays when the remaining points plus its cost would fall below zero, for
			// example 1 + (-2) = -1; a trainer is cleared without any such check.
			if (currentCharacter.GetPointsRemaining() + option.GetCost() < 0)
			{
				return;
			}

			flawSelected = null;
		}

		currentCharacter.RemoveOption(option);
	}
}
