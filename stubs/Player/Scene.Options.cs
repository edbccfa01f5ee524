// Stand-in for the options screen's part of the first scene: the video, audio and credits frames, the buttons that
// switch between them and leave, and the settings drop-downs with their option lists, all blank art.
using System;
using UnityEngine;

namespace Player
{
	public static partial class Scene
	{
		/// <summary>The video drop-downs: object name (also the handler's type name), the option labels, the data that pre-selects one.</summary>
		static readonly (Type handler, string[] options, string onLoad)[] VideoDropDowns =
		{
			(typeof(ResolutionDropDown), null, "optionsMenuResolutionOnLoad"),
			(typeof(DisplayModeDropDown), new[] { "Fullscreen", "Windowed" }, "optionsMenuDisplayModeOnLoad"),
			(typeof(AntiAliasingDropDown), new[] { "Disabled", "MSAA 2x", "MSAA 4x", "MSAA 8x" }, "optionsMenuAntiAliasingOnLoad"),
			(typeof(VsyncDropDown), new[] { "Disabled", "Enabled (queue 1 frame)", "Enabled (queue 2 frames)", "Enabled (queue 3 frames)", "Enabled (no queue)" }, "optionsMenuVerticalSyncOnLoad"),
			(typeof(FPSCapDropDown), new[] { "Disabled", "30fps", "60fps", "120fps", "144fps" }, "optionsMenuFPSCapOnLoad"),
			(typeof(TextureDropDown), new[] { "Low", "Medium", "High" }, "optionsMenuTextureQualityOnLoad"),
			(typeof(ShadowsDropDown), new[] { "Disabled", "Low", "Medium", "High", "Very High" }, "optionsMenuShadowQualityOnLoad"),
			(typeof(BloomDropDown), new[] { "Enabled", "Disabled" }, "optionsMenuBloomOnLoad"),
			(typeof(SSAODropDown), new[] { "Enabled", "Disabled" }, "optionsMenuSSAOOnLoad"),
			(typeof(VignetteDropDown), new[] { "Enabled", "Disabled" }, "optionsMenuVignetteOnLoad"),
		};

		static readonly string[] VolumeOptions = { "0%", "10%", "20%", "30%", "40%", "50%", "60%", "70%", "80%", "90%", "100%" };

		static partial void ConfigureOptions()
		{
			// A drop-down's entries are copies of its option label, and take clicks through its collider.
			Blanks.Links[typeof(DropDownButtonViewControl)] = c =>
			{
				var label = (LabelViewControl)Get(c, "optionViewControl");
				if (label.GetComponent<Collider>() == null)
					label.gameObject.AddComponent<BoxCollider>();
			};
		}

		/// <summary>The options screen under the OptionsMenuGameState root: video shown, audio and credits hidden.</summary>
		static void OptionsMenu(GameObject root)
		{
			GameObject ui = Interface(root);
			var provider = (WorldControl)Blanks.SceneComponents[typeof(OptionsMenuWorldControl)];

			ViewControl video = Blanks.Add<FrameViewControl>(Blanks.Child(ui, "VideoOptionsFrame"));
			ViewControl audio = Blanks.Add<FrameViewControl>(Blanks.Child(ui, "AudioOptionsFrame"));
			ViewControl credits = Blanks.Add<FrameViewControl>(Blanks.Child(ui, "CreditsOptionsFrame"));
			audio.gameObject.SetActive(false);
			credits.gameObject.SetActive(false);

			foreach (ViewControl frame in new[] { video, audio, credits })
			{
				GameObject button = Button(ui, frame.name.Replace("Frame", "Button"), null).gameObject;
				var change = (ChangeOptionFrameButton)Blanks.AddWithCompanions(button, typeof(ChangeOptionFrameButton));
				Field(change, "linkedOptionsFrame", frame);
				Field(change, "videoOptionsFrame", video);
				Field(change, "audioOptionsFrame", audio);
				Field(change, "creditsOptionsFrame", credits);
			}
			Button(ui, "OptionsBackButton", typeof(OptionsMenuToMainMenuButton));

			foreach (var (handler, options, onLoad) in VideoDropDowns)
			{
				var dropDown = DropDown(video.gameObject, handler.Name, handler, options, onLoad, provider);
				if (handler == typeof(ResolutionDropDown))
					dropDown.dataProviderName = "optionsMenuResolutions";
			}

			foreach (VolumeDropDown.VolumeTypes type in Enum.GetValues(typeof(VolumeDropDown.VolumeTypes)))
			{
				var dropDown = DropDown(audio.gameObject, type + "VolumeDropDown", typeof(VolumeDropDown), VolumeOptions, "optionsMenu" + type + "VolumeOnLoad", provider);
				Field(dropDown.GetComponent<VolumeDropDown>(), "volumeType", type);
			}

			var text = Blanks.Add<LabelViewControl>(Blanks.Child(credits.gameObject, "CreditsText"));
			text.worldControlDataProvider = provider;
			text.dataProviderName = "extraCredits";
		}

		/// <summary>A drop-down whose chosen option reaches its handler through child input, pre-selected from the options data.</summary>
		static DropDownButtonViewControl DropDown(GameObject parent, string name, Type handler, string[] options, string onLoad, WorldControl provider)
		{
			GameObject go = Blanks.Child(parent, name);
			var view = Blanks.Add<DropDownButtonViewControl>(go);
			Blanks.Add(go, handler);
			view.ChildInputHandling = ViewControl.ChildInputHandlingTypes.MouseOverAndInputs;
			view.worldControlDataProvider = provider;
			Field(view, "options", options);
			Field(view, "defaultOptionDataProvider", onLoad);
			return view;
		}
	}
}
