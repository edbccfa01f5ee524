/*
 * Holds the new game's campaign and difficulty choice as a singleton and drives the menu panels
 * that set them. Static members reach the one scene instance: game code reads SelectedCampaignMode
 * and SelectedDifficulty and scales damage and knowledge through the Apply methods, while menu
 * buttons call the Change methods. Unlocked campaigns, and the best difficulty each was completed
 * on, are kept in two collections. UnlockCampaign saves them as user state keys, and
 * LoadUnlockedCampaigns reads them back the first time the panels are shown. After any change
 * SelectButton redraws a whole button group, so highlights, lock icons, star icons and colliders
 * all follow the unlocked set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public class CampaignConfigurationUI : Singleton<CampaignConfigurationUI>
{
	/// <summary>
	/// Tint given to the star icons of unlocked campaigns.
	/// </summary>
	[SerializeField] private Color starGold;
	[SerializeField] private Texture2D lockIconTexture;
	/// <summary>
	/// Indexed by a completion difficulty's integer value minus one. Index 0 also covers unlocked
	/// campaigns that have no recorded difficulty.
	/// </summary>
	[SerializeField] private List<Texture2D> starIconTextures;

	[SerializeField] private TextureViewControl gameLogo;

	[SerializeField] private FrameViewControl campaignSelect;
	[SerializeField] private FrameViewControl difficultySelect;
	[SerializeField] private FrameViewControl startCancelMiniFrame;
	[SerializeField] private FrameViewControl mainMenuFrame;

	[SerializeField] private ButtonViewControl randomCampaignButton;
	[SerializeField] private ButtonViewControl horrorCampaignButton;
	[SerializeField] private ButtonViewControl ghostsCampaignButton;
	[SerializeField] private ButtonViewControl mutantsCampaignButton;
	[SerializeField] private ButtonViewControl portalsCampaignButton;
	[SerializeField] private ButtonViewControl soldiersCampaignButton;
	[SerializeField] private ButtonViewControl easyDifficultyButton;
	[SerializeField] private ButtonViewControl normalDifficultyButton;
	[SerializeField] private ButtonViewControl hardDifficultyButton;
	[SerializeField] private ButtonViewControl extremeDifficultyButton;

	[SerializeField] private LabelViewControl campaignModeText;
	[SerializeField] private LabelViewControl difficultyModeText;

	/// <summary>
	/// Holds RANDOM once LoadUnlockedCampaigns has run, so its count minus one is the number of
	/// real campaigns unlocked. UpdateRandomButtonText and GetAvailableRandomCampaign both rely on
	/// that.
	/// </summary>
	HashSet<DebugManager.CampaignConfigs> unlockedCampaigns = new HashSet<DebugManager.CampaignConfigs>(EnumComparer<DebugManager.CampaignConfigs>.Comparer);
	/// <summary>
	/// Highest difficulty each campaign was completed on. A campaign can be unlocked with no entry
	/// here if its stored value failed to parse.
	/// </summary>
	Dictionary<DebugManager.CampaignConfigs, DomainGameEntity.DifficultyModes> campaignCompleteDifficulties = new Dictionary<DebugManager.CampaignConfigs, DomainGameEntity.DifficultyModes>(EnumComparer<DebugManager.CampaignConfigs>.Comparer);

	DebugManager.CampaignConfigs currentCampaign;
	/// <summary>
	/// Normal matches the difficulty button highlighted the first time the panels open.
	/// </summary>
	DomainGameEntity.DifficultyModes currentDifficulty = DomainGameEntity.DifficultyModes.Normal;
	/// <summary>
	/// Set by the first ShowCampaignConfigurationPanels, so loading and the default selection
	/// happen once; later showings keep the player's choice.
	/// </summary>
	bool seenOnce = false;

	/// <summary>
	/// Until the panels are first shown, this only knows about campaigns added by UnlockCampaign
	/// since the instance started.
	/// </summary>
	static public bool IsCampaignModeUnlocked(DebugManager.CampaignConfigs mode)
	{
		return Singleton<CampaignConfigurationUI>.Instance.unlockedCampaigns.Contains(mode);
	}

	/// <summary>
	/// Marks a campaign unlocked, raises its recorded completion difficulty if the new one is
	/// higher, and saves at once. On Steam builds it may also grant the all-campaigns achievement.
	/// </summary>
	static public void UnlockCampaign(DebugManager.CampaignConfigs mode, DomainGameEntity.DifficultyModes difficulty)
	{
		Singleton<CampaignConfigurationUI>.Instance.unlockedCampaigns.Add(mode);

		DomainGameEntity.DifficultyModes currentCompletedMode;
		if (!Singleton<CampaignConfigurationUI>.Instance.campaignCompleteDifficulties.TryGetValue(mode, out currentCompletedMode))
		{
			Singleton<CampaignConfigurationUI>.Instance.campaignCompleteDifficulties.Add(mode, difficulty);
		}
		else if ((int)difficulty > (int) currentCompletedMode)
		{
			// Reached only when the new difficulty's integer value is larger than the stored one,
			// so finishing again on a lower difficulty never lowers the star shown.
			Singleton<CampaignConfigurationUI>.Instance.campaignCompleteDifficulties[mode] = difficulty;
		}

		Singleton<CampaignConfigurationUI>.Instance.SaveUnlockedCampaigns();

		if (Game.Build == Game.Builds.Steam)
		{
			// Needs all five named campaigns unlocked, and the currently selected difficulty (not
			// the one passed in) to be something other than Easy.
			if (Singleton<CampaignConfigurationUI>.Instance.unlockedCampaigns.Contains(DebugManager.CampaignConfigs.HORROR) == true &&
				Singleton<CampaignConfigurationUI>.Instance.unlockedCampaigns.Contains(DebugManager.CampaignConfigs.SPECTRE) == true &&
				Singleton<CampaignConfigurationUI>.Instance.unlockedCampaigns.Contains(DebugManager.CampaignConfigs.DISEASED) == true &&
				Singleton<CampaignConfigurationUI>.Instance.unlockedCampaigns.Contains(DebugManager.CampaignConfigs.PORTAL) == true &&
				Singleton<CampaignConfigurationUI>.Instance.unlockedCampaigns.Contains(DebugManager.CampaignConfigs.ENHANCED) == true &&
				SelectedDifficulty != DomainGameEntity.DifficultyModes.Easy)
			{
				// All campaigns unlocked!
				Steam.DoAchievementAction("DN_ALL_CAMPAIGNS_UNLOCKED", Steam.AchievementActions.Complete, null);
			}
		}
	}

	/// <summary>
	/// Writes one user state key per unlocked campaign, such as unlocked_campaign_HORROR, holding
	/// the completion difficulty as an integer string and falling back to Normal. RANDOM is in the
	/// set, so it gets a key too. The whole user state is then handed to the save and the user
	/// database is encrypted to file.
	/// </summary>
	void SaveUnlockedCampaigns()
	{
		// Default campaigns
		foreach (var unlockedCampaign in this.unlockedCampaigns)
		{
			var key = string.Format("unlocked_campaign_{0}", unlockedCampaign);
			DomainGameEntity.DifficultyModes difficulty;
			if (this.campaignCompleteDifficulties.TryGetValue(unlockedCampaign, out difficulty) == true)
			{
				DomainGameEntity.SetUserStateData(key, ((int)difficulty).ToString());
			}
			else
			{
				DomainGameEntity.SetUserStateData(key, ((int)DomainGameEntity.DifficultyModes.Normal).ToString());
			}
		}

		Singleton<RootTemplateManager>.Instance.SaveMiscUserData(DomainGameEntity.GetAllUserStateData(), true);
		DatabaseManager.EncryptInMemoryDatabaseToFile(DatabaseManager.Databases.User);
	}

	/// <summary>
	/// Rebuilds both collections from user state. RANDOM is always unlocked, and every campaign
	/// whose key holds a non-empty value is unlocked, whatever that value is.
	/// </summary>
	void LoadUnlockedCampaigns()
	{
		this.unlockedCampaigns.Clear();
		this.unlockedCampaigns.Add(DebugManager.CampaignConfigs.RANDOM);

		this.campaignCompleteDifficulties.Clear();
		foreach (var unlockedCampaign in ((DebugManager.CampaignConfigs[])Enum.GetValues(typeof(DebugManager.CampaignConfigs))))
		{
			var value = DomainGameEntity.GetUserStateData(string.Format("unlocked_campaign_{0}", unlockedCampaign));
			if (string.IsNullOrEmpty(value) == false)
			{
				this.unlockedCampaigns.Add(unlockedCampaign);

				// A value that is not a valid integer throws here. The error is logged and the
				// campaign stays unlocked with no completion difficulty, so its icon falls back to
				// the first star.
				try
				{
					var difficultyMode = (DomainGameEntity.DifficultyModes)Convert.ToInt32(value);
					this.campaignCompleteDifficulties.Add(unlockedCampaign, difficultyMode);
				}
				catch (Exception ex)
				{
					UnityEngine.Debug.LogError(ex.Message);
				}
			}
		}
	}

	/// <summary>
	/// Holds the enum's default value until the first ShowCampaignConfigurationPanels sets RANDOM.
	/// </summary>
	static public DebugManager.CampaignConfigs SelectedCampaignMode
	{
		get
		{
			return Singleton<CampaignConfigurationUI>.Instance.currentCampaign;
		}
	}

	static public DomainGameEntity.DifficultyModes SelectedDifficulty
	{
		get
		{
			return Singleton<CampaignConfigurationUI>.Instance.currentDifficulty;
		}
	}

	/// <summary>
	/// Changes only the stored difficulty; button highlights update only when SelectButton next
	/// runs.
	/// </summary>
	static public void SetDifficulty(DomainGameEntity.DifficultyModes mode)
	{
		Singleton<CampaignConfigurationUI>.Instance.currentDifficulty = mode;
	}

	/// <summary>
	/// Changes only the stored campaign; the next later showing of the panels highlights it through
	/// the SelectedCampaignMode switch.
	/// </summary>
	static public void SetCampaign(DebugManager.CampaignConfigs mode)
	{
		Singleton<CampaignConfigurationUI>.Instance.currentCampaign = mode;
	}

	List<ButtonViewControl> modeButtons;
	List<string> modeDescriptions;
	List<ButtonViewControl> difficultyButtons;
	List<string> difficultyDescriptions;

	/// <summary>
	/// Builds the lookup lists SelectButton walks. List order is the contract, since a button's
	/// position picks its description: the third mode button shows the third mode description.
	/// </summary>
	void Start()
	{
		this.modeButtons = new List<ButtonViewControl>() { this.randomCampaignButton, this.horrorCampaignButton, this.ghostsCampaignButton, this.mutantsCampaignButton, this.portalsCampaignButton, this.soldiersCampaignButton, };
		// Keeps each mode button's icon child out of the button flash.
		this.modeButtons.ForEach(x => x.ExcludeChildFromButtonFlash(x.GetComponentInChildren<TextureViewControl>()));

		this.modeDescriptions = new List<string>() { "Embark on a random campaign. If you complete the campaign successfully, it will become unlocked.",
													 "Axe-wielding madmen, deranged cultists and psychokinetic demons await your team in this campaign. <b><#11ffff>Base difficulty: Easy</color></b>",
													 "Incorporeal spectres of those long dead haunt the derelicts, making no room safe. <b><#11ffff>Base difficulty: Normal</color></b>", 
													 "Take down resurrecting, shambling terrors infected by a ship-wide disease. <b><#11ffff>Base difficulty: Normal</color></b>",
													 "Fight hordes of fast-moving aliens that constantly spawn from dimensional portals. <b><#11ffff>Base difficulty: Hard</color></b>",
													 "Go toe-to-toe with enhanced super soldiers, armed with weapons and gear better than your own. <b><#11ffff>Base difficulty: Extreme</color></b>"};

		this.difficultyButtons = new List<ButtonViewControl>() { this.easyDifficultyButton, this.normalDifficultyButton, this.hardDifficultyButton, this.extremeDifficultyButton };

		// Each entry is the percentage change of the matching Apply multiplier. For example, Easy
		// enemy damage 0.4 shows as -60% and Easy environment damage 0.0 shows as Disabled.
		string description = "<b>Enemy damage:</b> {0} | <b>Deadnaut damage:</b> {1}\n<b>Sentinel damage:</b> {2} | <b>Environmental damage:</b> {3}\n<b>Knowledge bonus:</b> {4} | {5}";
		// Outside Steam builds the format has only five placeholders, so string.Format ignores the
		// sixth, achievement, argument.
		if (Game.Build != Game.Builds.Steam)
		{
			description = "<b>Enemy damage:</b> {0} | <b>Deadnaut damage:</b> {1}\n<b>Sentinel damage:</b> {2} | <b>Environmental damage:</b> {3}\n<b>Knowledge bonus:</b> {4}";
		}

		// Ordered Easy, Normal, Hard, Extreme to line up with difficultyButtons.
		this.difficultyDescriptions = new List<string>()
		{
			string.Format(description, "-60%", "+75%", "-75%", "Disabled", "0%", "<b><#ffff11>Steam achievements disabled</color></b>"),
			string.Format(description, "-30%", "+50%", "-50%", "-50%", "+5%", "<b><#11ffff>Steam achievements enabled</color></b>"),
			string.Format(description, "0%", "0%", "-25%", "-25%", "+10%", "<b><#11ffff>Steam achievements enabled</color></b>"),
			string.Format(description, "+50%", "-50%", "0%", "0%", "+15%", "<b><#11ffff>Steam achievements enabled</color></b>"),
		};

		// Inactive frames get 30% of the active alpha: 0.5714 × 0.3 ≈ 0.171.
		this.activeButtonAlpha = 0.5714f;
		this.inactiveButtonAlpha = this.activeButtonAlpha * 0.3f;
	}

	/// <summary>
	/// Each Apply method scales the value in place by the currently selected difficulty. A
	/// difficulty outside the four cases leaves the value unchanged.
	/// </summary>
	static public void ApplyEnemyDamageModifer(ref float damage)
	{
		switch (SelectedDifficulty)
		{
			case DomainGameEntity.DifficultyModes.Easy: { damage *= 0.4f; } break;
			case DomainGameEntity.DifficultyModes.Normal: { damage *= 0.7f; } break;
			case DomainGameEntity.DifficultyModes.Hard: { damage *= 1.0f; } break;
			case DomainGameEntity.DifficultyModes.Extreme: { damage *= 1.5f; } break;
		}
	}

	static public void ApplyDeadnautDamageModifer(ref float damage)
	{
		switch (SelectedDifficulty)
		{
			case DomainGameEntity.DifficultyModes.Easy: { damage *= 1.75f; } break;
			case DomainGameEntity.DifficultyModes.Normal: { damage *= 1.5f; } break;
			case DomainGameEntity.DifficultyModes.Hard: { damage *= 1.0f; } break;
			case DomainGameEntity.DifficultyModes.Extreme: { damage *= 0.5f; } break;
		}
		// Applied after scaling, so any input, even 0, ends at 1 or more. For example, 0.4 on
		// Extreme becomes 0.2 and is raised to 1.
		damage = Mathf.Max(1, damage);	// More than a move should always result in at least 1 damage.
	}

	static public void ApplyEnvironmentDamageModifer(ref float damage)
	{
		switch (SelectedDifficulty)
		{
			// Easy removes environmental damage entirely.
			case DomainGameEntity.DifficultyModes.Easy: { damage *= 0.0f; } break;
			case DomainGameEntity.DifficultyModes.Normal: { damage *= 0.5f; } break;
			case DomainGameEntity.DifficultyModes.Hard: { damage *= 0.75f; } break;
			case DomainGameEntity.DifficultyModes.Extreme: { damage *= 1.0f; } break;
		}
	}

	static public void ApplySentinelDamageModifer(ref float damage)
	{
		switch (SelectedDifficulty)
		{
			case DomainGameEntity.DifficultyModes.Easy: { damage *= 0.25f; } break;
			case DomainGameEntity.DifficultyModes.Normal: { damage *= 0.5f; } break;
			case DomainGameEntity.DifficultyModes.Hard: { damage *= 0.75f; } break;
			case DomainGameEntity.DifficultyModes.Extreme: { damage *= 1.0f; } break;
		}
	}

	static public void ApplyKnowledgeBonusModifer(ref float kn)
	{
		switch (SelectedDifficulty)
		{
			case DomainGameEntity.DifficultyModes.Easy: { kn *= 1.0f; } break;
			case DomainGameEntity.DifficultyModes.Normal: { kn *= 1.05f; } break;
			case DomainGameEntity.DifficultyModes.Hard: { kn *= 1.1f; } break;
			case DomainGameEntity.DifficultyModes.Extreme: { kn *= 1.15f; } break;
		}
	}

	void Update()
	{
		// Both shortcuts act only while the main menu game state is active, the main menu frame is
		// hidden and the campaign panel is open.
		if (Input.GetKeyDown(KeyCode.Escape) &&
			GameStateManager.IsGameStateActive<MainMenuGameState>() &&
			!Singleton<CampaignConfigurationUI>.Instance.mainMenuFrame.gameObject.activeSelf &&
			Singleton<CampaignConfigurationUI>.Instance.campaignSelect.gameObject.activeSelf == true)
		{
			HideCampaignConfigurationPanels();
		}

		// Non-retail only: Tab unlocks a random real campaign at a random difficulty other than
		// Easy. It then redraws the campaign buttons and the random button's label so the unlock
		// shows at once.
		if (Game.IsRetail == false &&
			Input.GetKeyDown(KeyCode.Tab) &&
			GameStateManager.IsGameStateActive<MainMenuGameState>() &&
			!Singleton<CampaignConfigurationUI>.Instance.mainMenuFrame.gameObject.activeSelf &&
			Singleton<CampaignConfigurationUI>.Instance.campaignSelect.gameObject.activeSelf == true)
		{
			// Unlock a random campaign
			var mode = ((DebugManager.CampaignConfigs[])Enum.GetValues(typeof(DebugManager.CampaignConfigs))).Where(x => x != DebugManager.CampaignConfigs.RANDOM && x != DebugManager.CampaignConfigs.UNDEFINED).Random();
			var difficulty = ((DomainGameEntity.DifficultyModes[])Enum.GetValues(typeof(DomainGameEntity.DifficultyModes))).Where(x => x != DomainGameEntity.DifficultyModes.Easy).Random();
			UnlockCampaign(mode, difficulty);
			this.SelectButton(this.randomCampaignButton, DebugManager.CampaignConfigs.RANDOM);
			this.UpdateRandomButtonText();
		}
	}

	/// <summary>
	/// Swaps the main menu frame for the three configuration frames.
	/// </summary>
	static public void ShowCampaignConfigurationPanels()
	{
		Singleton<CampaignConfigurationUI>.Instance.mainMenuFrame.gameObject.SetActive(false);

		Singleton<CampaignConfigurationUI>.Instance.campaignSelect.gameObject.SetActive(true);
		Singleton<CampaignConfigurationUI>.Instance.difficultySelect.gameObject.SetActive(true);
		Singleton<CampaignConfigurationUI>.Instance.startCancelMiniFrame.gameObject.SetActive(true);

		// First showing only: loads saved unlocks, then selects RANDOM and Normal.
		if (Singleton<CampaignConfigurationUI>.Instance.seenOnce == false)
		{
			Singleton<CampaignConfigurationUI>.Instance.seenOnce = true;

			Singleton<CampaignConfigurationUI>.Instance.LoadUnlockedCampaigns();

			Singleton<CampaignConfigurationUI>.Instance.SelectButton(Singleton<CampaignConfigurationUI>.Instance.randomCampaignButton, DebugManager.CampaignConfigs.RANDOM);
			Singleton<CampaignConfigurationUI>.Instance.currentCampaign = DebugManager.CampaignConfigs.RANDOM;

			// SelectButton reads the campaign argument only for mode buttons, so the RANDOM passed
			// here has no effect on the difficulty group.
			Singleton<CampaignConfigurationUI>.Instance.SelectButton(Singleton<CampaignConfigurationUI>.Instance.normalDifficultyButton, DebugManager.CampaignConfigs.RANDOM);
			Singleton<CampaignConfigurationUI>.Instance.currentDifficulty = DomainGameEntity.DifficultyModes.Normal;
		}
		else
		{
			// Later showings reselect the current campaign's button, redrawing icons for anything
			// unlocked since. The difficulty highlight is left as it was.
			switch (SelectedCampaignMode)
			{
				case DebugManager.CampaignConfigs.HORROR: Singleton<CampaignConfigurationUI>.Instance.SelectButton(Singleton<CampaignConfigurationUI>.Instance.horrorCampaignButton, SelectedCampaignMode); break;
				case DebugManager.CampaignConfigs.SPECTRE: Singleton<CampaignConfigurationUI>.Instance.SelectButton(Singleton<CampaignConfigurationUI>.Instance.ghostsCampaignButton, SelectedCampaignMode); break;
				case DebugManager.CampaignConfigs.DISEASED: Singleton<CampaignConfigurationUI>.Instance.SelectButton(Singleton<CampaignConfigurationUI>.Instance.mutantsCampaignButton, SelectedCampaignMode); break;
				case DebugManager.CampaignConfigs.PORTAL: Singleton<CampaignConfigurationUI>.Instance.SelectButton(Singleton<CampaignConfigurationUI>.Instance.portalsCampaignButton, SelectedCampaignMode); break;
				case DebugManager.CampaignConfigs.ENHANCED: Singleton<CampaignConfigurationUI>.Instance.SelectButton(Singleton<CampaignConfigurationUI>.Instance.soldiersCampaignButton, SelectedCampaignMode); break;
				case DebugManager.CampaignConfigs.RANDOM: Singleton<CampaignConfigurationUI>.Instance.SelectButton(Singleton<CampaignConfigurationUI>.Instance.randomCampaignButton, SelectedCampaignMode); break;
			}
		}

		Singleton<CampaignConfigurationUI>.Instance.UpdateRandomButtonText();

		// Remembers the logo alpha before dimming it to a quarter; HideCampaignConfigurationPanels
		// restores the value captured by the last showing.
		Singleton<CampaignConfigurationUI>.Instance.gameLogoAlpha = Singleton<CampaignConfigurationUI>.Instance.gameLogo.MaterialBlockAlpha;
		Singleton<CampaignConfigurationUI>.Instance.gameLogo.ApplyPerMaterialProperty("_Alpha", Singleton<CampaignConfigurationUI>.Instance.gameLogoAlpha * 0.25f);
	}

	/// <summary>
	/// Picks the random button's label from the number of real campaigns unlocked.
	/// </summary>
	void UpdateRandomButtonText()
	{
		// For example, RANDOM plus two others gives a count of 3, so case 2 applies. Counts
		// outside 0 to 5 leave the label unchanged.
		switch (Singleton<CampaignConfigurationUI>.Instance.unlockedCampaigns.Count - 1)
		{
			case 0: Singleton<CampaignConfigurationUI>.Instance.randomCampaignButton.SetText("EXPLORE THE VAST UNKNOWN [RANDOM LOCKED CAMPAIGN]"); break;
			case 1: Singleton<CampaignConfigurationUI>.Instance.randomCampaignButton.SetText("CONTINUE SEARCHING AMONG THE STARS [RANDOM LOCKED CAMPAIGN]"); break;
			case 2: Singleton<CampaignConfigurationUI>.Instance.randomCampaignButton.SetText("BRAVE NEW, UNFATHOMABLE DANGERS [RANDOM LOCKED CAMPAIGN]"); break;
			case 3: Singleton<CampaignConfigurationUI>.Instance.randomCampaignButton.SetText("EMBRACE THE MADNESS OF SPACE [RANDOM LOCKED CAMPAIGN]"); break;
			case 4: Singleton<CampaignConfigurationUI>.Instance.randomCampaignButton.SetText("FACE THE UNIVERSE'S DARKEST SECRET [FINAL LOCKED CAMPAIGN]"); break;
			case 5: Singleton<CampaignConfigurationUI>.Instance.randomCampaignButton.SetText("RELIVE YOUR INTERSTELLAR ADVENTURES [RANDOM CAMPAIGN]"); break;
		}
	}

	/// <summary>
	/// Returns a random locked campaign, or a random one from all of them once every real campaign
	/// is unlocked. RANDOM and UNDEFINED are never returned.
	/// </summary>
	static public DebugManager.CampaignConfigs GetAvailableRandomCampaign()
	{
		var allCampaigns = new HashSet<DebugManager.CampaignConfigs>((DebugManager.CampaignConfigs[])Enum.GetValues(typeof(DebugManager.CampaignConfigs)));
		allCampaigns.Remove(DebugManager.CampaignConfigs.RANDOM);
		allCampaigns.Remove(DebugManager.CampaignConfigs.UNDEFINED);
		// Equality means every real campaign is unlocked, with RANDOM as the extra member. Removal
		// is then skipped so the set is not left empty.
		if (allCampaigns.Count != Singleton<CampaignConfigurationUI>.Instance.unlockedCampaigns.Count - 1)
		{
			foreach (var unlockedCampaign in Singleton<CampaignConfigurationUI>.Instance.unlockedCampaigns)
			{
				allCampaigns.Remove(unlockedCampaign);
			}
		}
		return allCampaigns.Random();
	}

	static public void HideCampaignConfigurationPanels()
	{
		Singleton<CampaignConfigurationUI>.Instance.mainMenuFrame.gameObject.SetActive(true);

		Singleton<CampaignConfigurationUI>.Instance.campaignSelect.gameObject.SetActive(false);
		Singleton<CampaignConfigurationUI>.Instance.difficultySelect.gameObject.SetActive(false);
		Singleton<CampaignConfigurationUI>.Instance.startCancelMiniFrame.gameObject.SetActive(false);
		Singleton<CampaignConfigurationUI>.Instance.gameLogo.ApplyPerMaterialProperty("_Alpha", Singleton<CampaignConfigurationUI>.Instance.gameLogoAlpha);
	}

	/// <summary>
	/// Clicks on locked campaigns do nothing; SelectButton also disables their colliders.
	/// </summary>
	static public void ChangeConfiguredCampaignMode(ButtonViewControl sender, DebugManager.CampaignConfigs mode)
	{
		if (IsCampaignModeUnlocked(mode) == false)
		{
			return;
		}

		Singleton<CampaignConfigurationUI>.Instance.SelectButton(sender, mode);
		Singleton<CampaignConfigurationUI>.Instance.currentCampaign = mode;
	}

	/// <summary>
	/// Difficulty has no lock check.
	/// </summary>
	static public void ChangeConfiguredDifficultyMode(ButtonViewControl sender, DomainGameEntity.DifficultyModes mode)
	{
		Singleton<CampaignConfigurationUI>.Instance.SelectButton(sender, DebugManager.CampaignConfigs.RANDOM);
		Singleton<CampaignConfigurationUI>.Instance.currentDifficulty = mode;
	}

	/// <summary>
	/// Redraws the whole group the button belongs to. The chosen button is highlighted and fills
	/// the description label; every other button is dimmed and, for campaigns, shown as locked or
	/// unlocked. The difficulty list is checked first.
	/// </summary>
	void SelectButton(ButtonViewControl button, DebugManager.CampaignConfigs mode)
	{
		List<ButtonViewControl> list = null;
		Boolean isCampaign = false;

		if (this.difficultyButtons.Contains(button) == true)
		{
			list = this.difficultyButtons;
		}
		else if (this.modeButtons.Contains(button) == true || button == this.randomCampaignButton)
		{
			isCampaign = true;
			list = this.modeButtons;
		}

		if (list == null)
		{
			// In config menu.
			return;
		}

		// count is the button's position in its list and indexes the description lists built in
		// Start.
		int count = 0;
		foreach (var other in list)
		{
			var innerText = other.GetComponentInChildren<TextMeshPro>();
			var textColor32 = innerText.color;

			var frame = other.Frame;

			if (other == button)
			{
				textColor32.a = 255;
				innerText.color = textColor32;
				frame.ApplyPerMaterialProperty("_Color", this.activeButtonColour);
				frame.ApplyPerMaterialProperty("_Alpha", this.activeButtonAlpha);
				if (isCampaign == true)
				{
					this.campaignModeText.Text = this.modeDescriptions[count];

					var texture = other.GetComponentInChildren<TextureViewControl>();
					if (texture != null)
					{
						// The selected campaign shows a star chosen by completion difficulty and
						// its display name. A locked one shows the lock icon and ?????.
						if (this.unlockedCampaigns.Contains(mode) == true)
						{
							var textureSource = this.starIconTextures[0];
							DomainGameEntity.DifficultyModes completeDifficultyMode;
							if (this.campaignCompleteDifficulties.TryGetValue(mode, out completeDifficultyMode) == true)
							{
								// The difficulty enum's integer values and the order of
								// starIconTextures must line up for this index.
								textureSource = this.starIconTextures[(int) completeDifficultyMode - 1];
							}

							texture.SetTexture(textureSource);
							texture.SetColour(this.starGold);

							switch (mode)
							{
								// The display name differs from the enum name, e.g. DISEASED shows
								// as MUTANTS.
								case DebugManager.CampaignConfigs.DISEASED: other.SetText("MUTANTS"); break;
								case DebugManager.CampaignConfigs.ENHANCED: other.SetText("SOLDIERS"); break;
								case DebugManager.CampaignConfigs.SPECTRE: other.SetText("GHOSTS"); break;
								case DebugManager.CampaignConfigs.PORTAL: other.SetText("PORTALS"); break;
								case DebugManager.CampaignConfigs.HORROR: other.SetText("HORRORS"); break;
							}
						}
						else
						{
							texture.SetTexture(this.lockIconTexture);
							texture.SetColour(Color.white);
							other.SetText("?????");
						}
					}
				}
				else
				{
					this.difficultyModeText.Text = this.difficultyDescriptions[count];
				}
			}
			else
			{
				textColor32.a = Convert.ToByte(255 * 0.3f);
				frame.ApplyPerMaterialProperty("_Alpha", this.inactiveButtonAlpha);

				// Stays RANDOM for the difficulty group. LoadUnlockedCampaigns always adds RANDOM,
				// so difficulty buttons take the unlocked branch below.
				DebugManager.CampaignConfigs campaignMode = DebugManager.CampaignConfigs.RANDOM;

				if (isCampaign)
				{
					// Unselected campaign buttons get their campaign from their
					// CampaignSelectButton component, not from the mode argument.
					campaignMode = other.GetComponent<CampaignSelectButton>().CampaignMode;
				}

				if (isCampaign && !this.unlockedCampaigns.Contains(campaignMode))
				{
					frame.ApplyPerMaterialProperty("_Color", this.disabledButtonColour);

					var texture = other.GetComponentInChildren<TextureViewControl>();
					if (texture != null)
					{
						texture.SetTexture(this.lockIconTexture);
						texture.SetColour(Color.white);
						other.SetText("?????");
					}

					// Disabling the collider stops clicks on locked campaigns.
					other.GetComponent<BoxCollider>().enabled = false;
				}
				else
				{
					frame.ApplyPerMaterialProperty("_Color", this.activeButtonColour);

					var texture = other.GetComponentInChildren<TextureViewControl>();
					// The random button keeps its own icon; only named campaigns get a star.
					if (texture != null && other != this.randomCampaignButton)
					{
						var textureSource = this.starIconTextures[0];
						DomainGameEntity.DifficultyModes completeDifficultyMode;
						if (this.campaignCompleteDifficulties.TryGetValue(campaignMode, out completeDifficultyMode) == true)
						{
							textureSource = this.starIconTextures[(int) completeDifficultyMode - 1];
						}

						texture.SetTexture(textureSource);
						texture.SetColour(this.starGold);

						switch (campaignMode)
						{
							case DebugManager.CampaignConfigs.DISEASED: other.SetText("MUTANTS"); break;
							case DebugManager.CampaignConfigs.ENHANCED: other.SetText("SOLDIERS"); break;
							case DebugManager.CampaignConfigs.SPECTRE: other.SetText("GHOSTS"); break;
							case DebugManager.CampaignConfigs.PORTAL: other.SetText("PORTALS"); break;
							case DebugManager.CampaignConfigs.HORROR: other.SetText("HORRORS"); break;
						}
					}

					other.GetComponent<BoxCollider>().enabled = true;
				}

				innerText.color = textColor32;
			}

			count++;
		}
	}

	/// <summary>
	/// Frames of enabled buttons, selected or not, use this colour; locked campaigns use the grey
	/// below.
	/// </summary>
	private Color activeButtonColour = new Color32(76, 221, 221, 180); 
	private Color disabledButtonColour = new Color(0.4f, 0.4f, 0.4f, 0.7f);
	private float activeButtonAlpha;
	private float inactiveButtonAlpha;
	private float gameLogoAlpha;
}
