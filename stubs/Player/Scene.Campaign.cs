// Stand-in for the campaign set-up's part of the first scene: the campaign and difficulty panels with their buttons,
// the start and cancel buttons, and the star and lock icons, all blank art.
using System.Collections.Generic;
using UnityEngine;

namespace Player
{
	public static partial class Scene
	{
		/// <summary>The campaign buttons, by CampaignConfigurationUI field, with the campaign each selects.</summary>
		static readonly (string field, DebugManager.CampaignConfigs mode)[] CampaignButtons =
		{
			("randomCampaignButton", DebugManager.CampaignConfigs.RANDOM),
			("horrorCampaignButton", DebugManager.CampaignConfigs.HORROR),
			("ghostsCampaignButton", DebugManager.CampaignConfigs.SPECTRE),
			("mutantsCampaignButton", DebugManager.CampaignConfigs.DISEASED),
			("portalsCampaignButton", DebugManager.CampaignConfigs.PORTAL),
			("soldiersCampaignButton", DebugManager.CampaignConfigs.ENHANCED),
		};

		/// <summary>The difficulty buttons, by field, with the difficulty each selects.</summary>
		static readonly (string field, DomainGameEntity.DifficultyModes mode)[] DifficultyButtons =
		{
			("easyDifficultyButton", DomainGameEntity.DifficultyModes.Easy),
			("normalDifficultyButton", DomainGameEntity.DifficultyModes.Normal),
			("hardDifficultyButton", DomainGameEntity.DifficultyModes.Hard),
			("extremeDifficultyButton", DomainGameEntity.DifficultyModes.Extreme),
		};

		/// <summary>
		/// The set-up panels are the configuration UI's frames, hidden until the main menu's new-game button shows them:
		/// each campaign button carries its select handler, a collider and its star or lock icon; each difficulty button
		/// its handler and collider; the mini frame holds start and cancel.
		/// </summary>
		static partial void ConfigureCampaign()
		{
			Blanks.Links[typeof(CampaignConfigurationUI)] = c =>
			{
				var campaignSelect = (FrameViewControl)Get(c, "campaignSelect");
				var difficultySelect = (FrameViewControl)Get(c, "difficultySelect");
				var startCancel = (FrameViewControl)Get(c, "startCancelMiniFrame");
				foreach (var (field, mode) in CampaignButtons)
				{
					var button = (ButtonViewControl)Get(c, field);
					button.transform.parent = campaignSelect.transform;
					Blanks.Add<TextureViewControl>(Blanks.Child(button.gameObject, "TextureViewControl"));
					button.gameObject.AddComponent<BoxCollider>();
					Field(Blanks.Add<CampaignSelectButton>(button.gameObject), "campaignMode", mode);
				}
				foreach (var (field, mode) in DifficultyButtons)
				{
					var button = (ButtonViewControl)Get(c, field);
					button.transform.parent = difficultySelect.transform;
					button.gameObject.AddComponent<BoxCollider>();
					Field(Blanks.Add<DifficultySelectButton>(button.gameObject), "difficultyMode", mode);
				}
				Button(startCancel.gameObject, "StartConfiguredCampaignButton", typeof(StartConfiguredCampaignButton)).gameObject.AddComponent<BoxCollider>();
				Button(startCancel.gameObject, "CancelConfiguredCampaignButton", typeof(CancelConfiguredCampaignButton)).gameObject.AddComponent<BoxCollider>();

				// One star per completed difficulty, Easy to Extreme.
				var stars = new List<Texture2D>();
				foreach (var (field, mode) in DifficultyButtons)
					stars.Add((Texture2D)Blanks.Asset(typeof(Texture2D), "Star " + mode));
				Field(c, "starIconTextures", stars);

				campaignSelect.gameObject.SetActive(false);
				difficultySelect.gameObject.SetActive(false);
				startCancel.gameObject.SetActive(false);
			};

			// The star map has one waypoint per location of the sector, each with its coordinates label and click handler.
			Blanks.ArrayLengths["LibraryWorldControl.starMapWaypoints"] = 4;
			// A crew card plays its alarms through its own sound emitter.
			Blanks.Companions[typeof(CardViewControl)] = go => Once<SoundEmitter>(go);
			// The MFD has one tab per mode: mission, location, security, power and the no-data tab.
			Blanks.ArrayLengths["MFDWorldControl.viewControlTabs"] = 5;
			Blanks.Links[typeof(LibraryWorldControl)] = c =>
			{
				foreach (TextureViewControl waypoint in (TextureViewControl[])Get(c, "starMapWaypoints"))
				{
					Blanks.Add<LabelViewControl>(Blanks.Child(waypoint.gameObject, "LabelViewControl"));
					waypoint.gameObject.AddComponent<BoxCollider>();
					Blanks.Add<CampaignWaypointClick>(waypoint.gameObject);
				}
			};
		}

		static partial void BuildCampaign(Dictionary<string, GameObject> roots)
		{
		}
	}
}
