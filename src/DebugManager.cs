using System;
using UnityEngine;

/// <summary>
/// Debug options of the game. Every option is off in a normal game: the main menu is shown,
/// campaigns start at their first mission with the player's chosen campaign, paths are
/// optimised and location outlines are generated.
/// </summary>
public class DebugManager : Singleton<DebugManager>
{
	/// <summary>
	/// The campaigns that can be configured. The names are stored in player preferences, so they
	/// must not change. UNDEFINED means no campaign is chosen.
	/// </summary>
	public enum CampaignConfigs
	{
		UNDEFINED,
		RANDOM,
		HORROR,
		SPECTRE,
		DISEASED,
		PORTAL,
		ENHANCED
	}

	/// <summary>
	/// Where a new game starts: the whole campaign, or a single mission of the given level.
	/// </summary>
	public enum LevelStart
	{
		Campaign = 0,
		Level1 = 1,
		Level2 = 2,
		Level3 = 3,
		Level4 = 4
	}

	[Serializable]
	public class MiscOptions
	{
		public LevelStart LevelStart = LevelStart.Campaign;
		public CampaignConfigs CampaignConfig = CampaignConfigs.UNDEFINED;
	}

	[Serializable]
	public class MapOptions
	{
		public bool DisablePathOptimisation = false;
	}

	/// <summary>
	/// Goes straight from one game to the next without the main menu.
	/// </summary>
	public static bool SkipMainMenu = false;

	/// <summary>
	/// Allows changing equipment while on a mission map.
	/// </summary>
	public static bool EnableMapEquipping = false;

	/// <summary>
	/// Skips building the outline of locations.
	/// </summary>
	public static bool DisableOutlineGeneration = false;

	/// <summary>
	/// Runs the start-up checks of the content.
	/// </summary>
	public static bool PerformCheckTests = false;

	[SerializeField]
	private MiscOptions miscDebugOptions = new MiscOptions();

	[SerializeField]
	private MapOptions mapDebugOptions = new MapOptions();

	public MiscOptions MiscDebugOptions => miscDebugOptions;

	public MapOptions MapDebugOptions => mapDebugOptions;
}
