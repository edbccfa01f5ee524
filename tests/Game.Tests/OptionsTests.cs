/*
 * Drives the game's options screen as a player would and checks what each choice changes: screen
 * size and quality settings, camera effects, the lit main light and the stored PlayerPrefs. Every
 * test runs inside GameRun.Isolated. OpenOptions has to come first so the drop-downs can be found
 * by name. The video test runs two sessions on one data folder: the first applies settings and
 * returns the folder, and the second starts from it to check that the settings are reloaded. The
 * achievement test queues Steam actions and polls SteamUserStats until they show up.
 */
using System.Linq;
using System.Threading;
using Steamworks;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>The options screen, the video and volume settings and their reload at start-up, and Steam achievements.</summary>
	public class OptionsTests
	{
		/// <summary>
		/// Shared mouse state with only the left button down, passed both to the drop-downs'
		/// button-down calls and to their input handlers.
		/// </summary>
		static readonly UserInterfaceObject.MouseInputState Left = new UserInterfaceObject.MouseInputState { LeftMouseButton = true };

		/// <summary>Starts to the main menu and opens the options screen from its button.</summary>
		static string OpenOptions(string data = null)
		{
			// Returns the data folder the run uses, so callers can check files in it or start a
			// later session from it.
			data = GameRun.StartToMainMenu(data);
			// Clicking before transitions and camera rotation have settled could hit a menu that
			// is not yet in place.
			GameRun.RunUntil(() => !TransitionManager.AreTransitionsRunning && !CameraManager.IsWorldCameraRotating);
			GameRun.Click<OptionsMenuButton>("OptionsButton");
			// Waiting for both the state and the camera means the options frames exist before
			// later GameObject.Find calls look for them.
			GameRun.RunUntil(() => GameStateManager.IsGameStateActive<OptionsMenuGameState>() && !CameraManager.IsWorldCameraRotating);
			return data;
		}

		/// <summary>Opens the drop-down, picks the option's entry and lets the handler apply it, as a click on the entry does.</summary>
		static void Choose(string dropDown, string option)
		{
			var view = GameObject.Find(dropDown).GetComponent<DropDownButtonViewControl>();
			// The first button-down, with no entry given, opens the list so its entry labels are
			// created.
			view.OnViewControlMouseButtonDown(Left);
			// Only active direct children whose names contain "Clone" qualify, so a label with the
			// same text anywhere else under the view is skipped.
			LabelViewControl entry = view.GetComponentsInChildren<LabelViewControl>(true)
				.First(l => l.Text == option && l.gameObject.activeSelf && l.transform.parent == view.transform && l.name.Contains("Clone"));
			// Marking the entry does not apply it; the handler's mouse-down on the next line does
			// that.
			view.OnViewControlMouseButtonDown(Left, entry);
			view.GetComponent<ViewControlInputHandler>().ProcessMouseDownInput(Left);
			Assert.Equal(option, view.SelectedOption);
		}

		/// <summary>
		/// Clicks the back button and waits until the main menu is active and the camera has
		/// stopped.
		/// </summary>
		static void Leave()
		{
			GameRun.Click<OptionsMenuToMainMenuButton>("OptionsBackButton");
			GameRun.RunUntil(() => GameStateManager.IsGameStateActive<MainMenuGameState>() && !CameraManager.IsWorldCameraRotating);
		}

		/// <summary>
		/// GameObject.Find only finds active objects, so the result names the frames currently
		/// shown.
		/// </summary>
		static string[] ActiveFrames()
		{
			return new[] { "VideoOptionsFrame", "AudioOptionsFrame", "CreditsOptionsFrame" }.Where(n => GameObject.Find(n) != null).ToArray();
		}

		[Fact]
		public void OptionsOpenSwitchFramesAndGoBack() => GameRun.Isolated(OpenSwitchBack);

		static void OpenSwitchBack()
		{
			string data = OpenOptions();
			// The video frame is the one shown when the screen opens.
			Assert.Equal(new[] { "VideoOptionsFrame" }, ActiveFrames());
			GameRun.Click<ChangeOptionFrameButton>("AudioOptionsButton");
			Assert.Equal(new[] { "AudioOptionsFrame" }, ActiveFrames());
			GameRun.Click<ChangeOptionFrameButton>("CreditsOptionsButton");
			Assert.Equal(new[] { "CreditsOptionsFrame" }, ActiveFrames());

			Leave();
			// Leaving the options writes PlayerPrefs.txt into the data folder in use.
			Assert.True(System.IO.File.Exists(System.IO.Path.Combine(data, "PlayerPrefs.txt")));

			GameRun.Click<OptionsMenuButton>("OptionsButton");
			GameRun.RunUntil(() => GameStateManager.IsGameStateActive<OptionsMenuGameState>() && !CameraManager.IsWorldCameraRotating);
			// Escape on the options screen also returns to the main menu.
			Input.SetKey(KeyCode.Escape, true);
			GameRun.RunUntil(() => GameStateManager.IsGameStateActive<MainMenuGameState>());
			Assert.Equal(0, Debug.ErrorCount);
		}

		[Fact]
		public void VideoOptionsApplyAndARestartKeepsThem()
		{
			// The folder returned by the first session is handed to the second, which starts with
			// the preferences the first one saved.
			string data = GameRun.Isolated(ChangeVideo);
			GameRun.Isolated(RestartKeepsVideo, data);
		}

		static string ChangeVideo(string data)
		{
			data = OpenOptions(data);
			// The list adds 1280 x 768 after the first 1280-wide mode; a label that is no size throws.
			Assert.Contains("1280 x 768", OptionsMenuGameState.VideoSettings.GetAvailableResolutions());
			// Apply skips the list, so it can feed in a label the list does not offer.
			Assert.ThrowsAny<System.FormatException>(() => Apply("ResolutionDropDown", "wide x tall"));
			Choose("ResolutionDropDown", "1366 x 768");
			Choose("DisplayModeDropDown", "Windowed");
			Choose("AntiAliasingDropDown", "MSAA 4x");
			Choose("VsyncDropDown", "Enabled (queue 2 frames)");
			Choose("FPSCapDropDown", "60fps");
			Choose("TextureDropDown", "Low");
			Choose("ShadowsDropDown", "Very High");
			Choose("BloomDropDown", "Disabled");
			Choose("SSAODropDown", "Enabled");
			Choose("VignetteDropDown", "Disabled");
			AssertVideo();
			// The stored keys hold plain integers, for example 1 for Windowed and 0 for Bloom set
			// to Disabled.
			Assert.Equal(1366, PlayerPrefs.GetInt("Resolution.Width", -1));
			Assert.Equal(1, PlayerPrefs.GetInt("Windowed", -1));
			Assert.Equal(60, PlayerPrefs.GetInt("Application.targetFrameRate", -1));
			Assert.Equal((int)LightingManager.ShadowQualityLevels.VeryHigh, PlayerPrefs.GetInt("LightingManager.SetShadowQuality", -1));
			Assert.Equal(0, PlayerPrefs.GetInt("Bloom", -1));
			// Leaving saves the preferences that RestartKeepsVideo reads at start-up.
			Leave();
			return data;
		}

		static string RestartKeepsVideo(string data)
		{
			OpenOptions(data);
			// The same checks as in the first session, now against values loaded at start-up.
			AssertVideo();
			Assert.Equal("Enabled (queue 2 frames)", GameObject.Find("VsyncDropDown").GetComponent<DropDownButtonViewControl>().SelectedOption);
			Assert.Equal("60fps", GameObject.Find("FPSCapDropDown").GetComponent<DropDownButtonViewControl>().SelectedOption);
			Assert.Equal("1366 x 768", GameObject.Find("ResolutionDropDown").GetComponent<DropDownButtonViewControl>().SelectedOption);

			// Disabled clears the vsync queue and lifts the frame cap.
			Choose("VsyncDropDown", "Disabled");
			Choose("FPSCapDropDown", "Disabled");
			// Unity reads a targetFrameRate of -1 as no cap.
			Assert.Equal((0, 0, -1), (QualitySettings.vSyncCount, QualitySettings.maxQueuedFrames, Application.targetFrameRate));

			// The stored shadow level's light is the lit main light, and another level keeps one main light lit.
			Assert.Equal(new[] { "MainLightVeryHighQuality (main)" }, LitMainLights());
			// After the switch, only the High variant is lit and it is the main light.
			Choose("ShadowsDropDown", "High");
			Assert.Equal(new[] { "MainLightHighQuality (main)" }, LitMainLights());
			return data;
		}

		/// <summary>The lit shadow-quality variants of the main light, the one in use marked.</summary>
		static string[] LitMainLights()
		{
			// Each named light is looked up on the lighting manager and kept when enabled; the one
			// that is the same object as "MainLight" gets the " (main)" suffix.
			var lighting = Singleton<LightingManager>.Instance;
			return new[] { "MainLightLowQuality", "MainLightMediumQuality", "MainLightHighQuality", "MainLightVeryHighQuality" }
				.Where(n => ((Light)Player.Scene.Get(lighting, n)).enabled)
				.Select(n => Player.Scene.Get(lighting, n) == Player.Scene.Get(lighting, "MainLight") ? n + " (main)" : n).ToArray();
		}

		static void AssertVideo()
		{
			// Expected values follow ChangeVideo's choices, so ChangeVideo and RestartKeepsVideo
			// assert the same state; for example, Low textures give a masterTextureLimit of 2.
			Assert.Equal((1366, 768, false), (Screen.width, Screen.height, Screen.fullScreen));
			Assert.Equal(4, QualitySettings.antiAliasing);
			Assert.Equal((1, 2), (QualitySettings.vSyncCount, QualitySettings.maxQueuedFrames));
			Assert.Equal(60, Application.targetFrameRate);
			Assert.Equal(2, QualitySettings.masterTextureLimit);
			Assert.Equal(LightingManager.ShadowQualityLevels.VeryHigh, LightingManager.GetShadowQuality());
			Camera camera = CameraManager.WorldCamera;
			Assert.False(camera.GetComponent<FastBloom>().enabled);
			Assert.True(camera.GetComponent<SSAOPro>().enabled);
			Assert.False(camera.GetComponent<Vignetting>().enabled);
		}

		[Fact]
		public void VolumeIsStoredAsWholePercents() => GameRun.Isolated(Volume);

		static void Volume()
		{
			OpenOptions();
			GameRun.Click<ChangeOptionFrameButton>("AudioOptionsButton");
			// Two frames let the audio frame set up before its drop-downs are found.
			EngineLoop.Run(2);
			Choose("MasterVolumeDropDown", "50%");
			Choose("SoundVolumeDropDown", "30%");
			Choose("MusicVolumeDropDown", "0%");
			// A 50% choice becomes a MasterVolume of 0.5.
			Assert.Equal(0.5f, OptionsMenuGameState.AudioSettings.MasterVolume);
			Assert.Equal(new[] { 50, 30, 0 }, new[] { "Volume.Master", "Volume.SoundEffects", "Volume.Music" }.Select(k => PlayerPrefs.GetInt(k, -1)));

			// Rounded down: 55.5% is stored as 55 and reloads as 0.55.
			Apply("MasterVolumeDropDown", "55.5%");
			Assert.Equal(55, PlayerPrefs.GetInt("Volume.Master", -1));
			// Reloading reads the stored 55 back and divides it by 100.
			OptionsMenuGameState.AudioSettings.LoadSettings();
			Assert.Equal(0.55f, OptionsMenuGameState.AudioSettings.MasterVolume);
		}

		/// <summary>What a handler does with a label, whether or not the list offers it.</summary>
		static void Apply(string dropDown, string label)
		{
			var view = GameObject.Find(dropDown).GetComponent<DropDownButtonViewControl>();
			((LabelViewControl)Player.Scene.Get(view, "optionViewControl")).Text = label;
			view.GetComponent<ViewControlInputHandler>().ProcessMouseDownInput(Left);
		}

		[Fact]
		public void SteamAchievementsCompleteCountUpAndClear() => GameRun.Isolated(Achievements);

		static void Achievements()
		{
			GameRun.StartToMainMenu();
			Assert.True(Steam.Initialised);
			// 199 increases toward a target of "200" leave the achievement one step short.
			for (int i = 0; i < 199; i++)
				Steam.DoAchievementAction("DN_KILL_TYPEA", Steam.AchievementActions.Increase, "200");
			Steam.DoAchievementAction("DN_FIND_GHOST", Steam.AchievementActions.Complete);
			// Completing DN_FIND_GHOST needs no count, so it is checked together with the stat.
			WaitFor(() => Stat("DN_KILL_TYPEA_STAT") == 199 && Achieved("DN_FIND_GHOST"));
			Assert.False(Achieved("DN_KILL_TYPEA"));

			// The 200th increase reaches the target and unlocks the achievement.
			Steam.DoAchievementAction("DN_KILL_TYPEA", Steam.AchievementActions.Increase, "200");
			WaitFor(() => Achieved("DN_KILL_TYPEA"));
			Assert.Equal(200, Stat("DN_KILL_TYPEA_STAT"));

			// Clear resets both the achievement and its stat to zero.
			Steam.DoAchievementAction("DN_KILL_TYPEA", Steam.AchievementActions.Clear);
			WaitFor(() => !Achieved("DN_KILL_TYPEA"));
			Assert.Equal(0, Stat("DN_KILL_TYPEA_STAT"));
			Steam.CleanUp();
		}

		static bool Achieved(string name)
		{
			// The call's return value is ignored, so a failed read returns the out value.
			SteamUserStats.GetAchievement(name, out bool achieved);
			return achieved;
		}

		static int Stat(string name)
		{
			SteamUserStats.GetStat(name, out int value);
			return value;
		}

		/// <summary>Waits for the Steam worker thread to apply the queued actions.</summary>
		static void WaitFor(System.Func<bool> condition)
		{
			// At most 500 tries of 10 ms each, about five seconds, before the final check fails
			// the test.
			for (int i = 0; i < 500 && !condition(); i++)
				Thread.Sleep(10);
			Assert.True(condition(), "Steam state not reached");
		}
	}
}
