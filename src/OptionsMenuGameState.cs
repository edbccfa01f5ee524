/*
 * Holds the options menu state, together with static audio and video settings that are stored in
 * PlayerPrefs and applied to the engine. Each setter applies its value and writes the matching
 * preference in memory. The preferences reach disk only when SaveSettings runs, which leaving the
 * menu triggers. On load, each getter reads the saved value, falling back to the engine's current
 * value or a fixed default, and the matching setter reapplies it, which also rewrites the
 * preference. Entering and leaving the menu turn the world view right and then left by the same
 * amount.
 */
using System.Linq;
using UnityEngine;

public class OptionsMenuGameState : GameState
{
    /// <summary>
    /// Static, so the logo effect plays only on the first entry to this menu in a run.
    /// </summary>
    private static bool gameLogoActivitySet;

    public static class AudioSettings
    {
        private static float masterVolume = 1.0f;
        private static float soundEffectVolume = 1.0f;
        private static float musicVolume = 1.0f;

        /// <summary>
        /// Volumes are stored as whole percentages. A missing key gives 100, which loads as 1.0.
        /// </summary>
        public static void LoadSettings()
        {
            masterVolume   = PlayerPrefs.GetInt("Volume.Master", 100) / 100.0f;
            soundEffectVolume = PlayerPrefs.GetInt("Volume.SoundEffects", 100) / 100.0f;
            musicVolume     = PlayerPrefs.GetInt("Volume.Music", 100) / 100.0f;
        }

        public static float MasterVolume
        {
            get { return masterVolume; }
            set
            {
                // Values are clamped to 0..1 and floored to a whole percent. Setting 0.457 stores
                // 45 and the next load gives 0.45, while 1.3 is held as 1.0 and stored as 100.
                masterVolume = Mathf.Clamp01(value);
                PlayerPrefs.SetInt("Volume.Master", Mathf.FloorToInt(masterVolume * 100.0f));
            }
        }

        public static float SoundEffectVolume
        {
            get { return soundEffectVolume; }
            set
            {
                soundEffectVolume = Mathf.Clamp01(value);
                PlayerPrefs.SetInt("Volume.SoundEffects", Mathf.FloorToInt(soundEffectVolume * 100.0f));
            }
        }
        
        public static float MusicVolume
        {
            get { return musicVolume; }
            set
            {
                musicVolume = Mathf.Clamp01(value);
                PlayerPrefs.SetInt("Volume.Music", Mathf.FloorToInt(musicVolume * 100.0f));
            }
        }
    }

    public static class VideoSettings
    {
        /// <summary>
        /// Values are the number of mipmap levels dropped by masterTextureLimit. A larger number
        /// means lower quality, so High is 0.
        /// </summary>
        public enum TextureQualityLevels
        {
            Low     = 2,
            Medium  = 1,
            High    = 0,
        };

        /// <summary>
        /// Each value is the sample count handed straight to QualitySettings.antiAliasing, with 0
        /// turning it off.
        /// </summary>
        public enum AntiAliasingModes
        {
            Disabled = 0,
            MSAA2x = 2,
            MSAA4x = 4,
            MSAA8x = 8,
        };

        public static void LoadSettings()
        {
            // Despite the variable's name, this is the saved resolution; it falls back to the
            // highest available only when nothing was saved.
            Resolution highestRes = GetResolution();
            SetResolution(highestRes.width, highestRes.height);

            SetAntiAliasingMode(GetAntiAliasingMode());
            SetDisplayMode(GetDisplayMode());

            int vSync;
            int vQueue;
            GetVerticalSync(out vSync, out vQueue);
            // Any positive stored vSync count is treated as enabled, and the stored queue length
            // is passed through.
            SetVerticalSync(vSync > 0, vQueue);

            SetFramerateLimit(GetFramerateLimit());
            SetTextureQuality(GetTextureQuality());
            SetShadowQuality(GetShadowQuality());
            SetBloomEffect(GetBloomEffect());
            SetSSAOEffect(GetSSAOEffect());
            SetVignetteEffect(GetVignettingEffect());
        }

        public static void SetResolution(int width, int height)
        {
            // Changes the screen only when the size differs, keeping the current full-screen flag.
            // The preference is written either way.
            if (Screen.width != width || Screen.height != height)
            {
                Screen.SetResolution(width, height, Screen.fullScreen);
            }

            PlayerPrefs.SetInt("Resolution.Width", width);
            PlayerPrefs.SetInt("Resolution.Height", height);
        }

        public static Resolution GetResolution()
        {
            Resolution resolution;
            resolution = new Resolution();

            Resolution bestResolution = GetHighestResolution();
            resolution.width = PlayerPrefs.GetInt("Resolution.Width", bestResolution.width);
            resolution.height = PlayerPrefs.GetInt("Resolution.Height", bestResolution.height);

            return resolution;
        }

        /// <summary>
        /// Returns one "width x height" label per entry of Screen.resolutions, in the same order.
        /// An extra "1280 x 768" label is inserted once, right after the first entry whose width is
        /// 1280.
        /// </summary>
        public static string[] GetAvailableResolutions()
        {
            using (PooledList<string> resolutions = PooledList<string>.GetFreeCollection(Screen.resolutions.Length))
            {
                bool add1280x768 = false;

                for (int index = 0; index < Screen.resolutions.Length; index++)
                {
                    Resolution res = Screen.resolutions[index];
                    resolutions.Add(string.Format("{0} x {1}", res.width, res.height));

                    if (!add1280x768 && res.width == 1280)
                    {
                        resolutions.Add("1280 x 768");
                        add1280x768 = true;
                    }
                }

                return resolutions.ToArray();
            }
        }

        public static Resolution GetHighestResolution()
        {
            Resolution resolution;
            resolution = new Resolution();

            resolution.width = Screen.width;
            resolution.height = Screen.height;

            Resolution[] resolutions = Screen.resolutions;

            // Uses the last entry of Screen.resolutions, and falls back to the current screen size
            // when the list is empty.
            if (resolutions.Length > 0)
            {
                resolution.width = resolutions.Last().width;
                resolution.height = resolutions.Last().height;
            }

            return resolution;
        }

        public static void SetAntiAliasingMode(AntiAliasingModes aaMode)
        {
            QualitySettings.antiAliasing = (int)aaMode;

            PlayerPrefs.SetInt("QualitySettings.antiAliasing", (int)aaMode);
        }

        public static AntiAliasingModes GetAntiAliasingMode()
        {
            // The fallback is the engine's current setting, so without a saved value, loading
            // reapplies what is already in force.
            return Cast<AntiAliasingModes>.From(PlayerPrefs.GetInt("QualitySettings.antiAliasing", QualitySettings.antiAliasing));
        }

        public static void SetDisplayMode(bool windowed)
        {
            // Toggles full screen only when the current mode differs from the one requested.
            if ((Screen.fullScreen == true && windowed == true) || (Screen.fullScreen == false && windowed == false))
            {
                Screen.fullScreen = !windowed;
            }

            PlayerPrefs.SetInt("Windowed", windowed ? 1 : 0);
        }

        public static bool GetDisplayMode()
        {
            // A missing key reads as 0, so the default is full screen.
            return PlayerPrefs.GetInt("Windowed", 0) == 1;
        }

        public static void SetVerticalSync(bool enabled, int frameQueue)
        {
            // Disabling also forces the frame queue to 0, whatever was passed. The preferences are
            // then read back from QualitySettings, so they record the values the engine holds.
            if (enabled == true)
            {
                QualitySettings.vSyncCount = 1;
                QualitySettings.maxQueuedFrames = frameQueue;
            }
            else
            {
                QualitySettings.vSyncCount = 0;
                QualitySettings.maxQueuedFrames = 0;
            }

            PlayerPrefs.SetInt("QualitySettings.vSyncCount", QualitySettings.vSyncCount);
            PlayerPrefs.SetInt("QualitySettings.maxQueuedFrames", QualitySettings.maxQueuedFrames);
        }

        public static void GetVerticalSync(out int vSyncCount, out int maxQueuedFrames)
        {
            vSyncCount = PlayerPrefs.GetInt("QualitySettings.vSyncCount", QualitySettings.vSyncCount);
            maxQueuedFrames = PlayerPrefs.GetInt("QualitySettings.maxQueuedFrames", QualitySettings.maxQueuedFrames);
        }

        public static void SetFramerateLimit(int limit)
        {
            // The preference is stored by reading Application.targetFrameRate back after the
            // assignment, so it records the value the engine holds.
            Application.targetFrameRate = limit;
            PlayerPrefs.SetInt("Application.targetFrameRate", Application.targetFrameRate);
        }

        public static int GetFramerateLimit()
        {
            return PlayerPrefs.GetInt("Application.targetFrameRate", Application.targetFrameRate);
        }

        public static void SetTextureQuality(TextureQualityLevels level)
        {
            QualitySettings.masterTextureLimit = (int)level;
            PlayerPrefs.SetInt("QualitySettings.masterTextureLimit", QualitySettings.masterTextureLimit);
        }

        public static TextureQualityLevels GetTextureQuality()
        {
            return Cast<TextureQualityLevels>.From(PlayerPrefs.GetInt("QualitySettings.masterTextureLimit", QualitySettings.masterTextureLimit));
        }

        public static void SetShadowQuality(LightingManager.ShadowQualityLevels level)
        {
            LightingManager.SetShadowQuality(level);

            PlayerPrefs.SetInt("LightingManager.SetShadowQuality", (int)level);
        }

        public static LightingManager.ShadowQualityLevels GetShadowQuality()
        {
            return Cast<LightingManager.ShadowQualityLevels>.From(PlayerPrefs.GetInt("LightingManager.SetShadowQuality", (int)LightingManager.GetShadowQuality()));
        }

        public static void SetBloomEffect(bool enabled)
        {
            ((UnityEngine.MonoBehaviour)CameraManager.WorldCamera.GetComponent("FastBloom")).enabled = enabled;

            PlayerPrefs.SetInt("Bloom", enabled ? 1 : 0);
        }

        /// <summary>
        /// Bloom and vignetting default to on, and SSAO to off, when nothing is saved. Any stored
        /// value other than 1 reads as off.
        /// </summary>
        public static bool GetBloomEffect()
        {
            if (PlayerPrefs.GetInt("Bloom", 1) != 1)
            {
                return false;
            }

            return true;
        }

        public static void SetSSAOEffect(bool enabled)
        {
            CameraManager.WorldCamera.GetComponent<SSAOPro>().enabled = enabled;

            PlayerPrefs.SetInt("SSAO", enabled ? 1 : 0);
        }

        public static bool GetSSAOEffect()
        {
            if (PlayerPrefs.GetInt("SSAO", 0) != 1)
            {
                return false;
            }

            return true;
        }

        public static void SetVignetteEffect(bool enabled)
        {
            ((UnityEngine.MonoBehaviour)CameraManager.WorldCamera.GetComponent("Vignetting")).enabled = enabled;

            PlayerPrefs.SetInt("Vignette", enabled ? 1 : 0);
        }

        public static bool GetVignettingEffect()
        {
            if (PlayerPrefs.GetInt("Vignette", 1) != 1)
            {
                return false;
            }

            return true;
        }
    }

    public override void OnPostGameStateActivation()
    {
        if(gameLogoActivitySet == false)
        {
            gameLogoActivitySet = true;

            GameObject[] logos = GameObject.FindGameObjectsWithTag("GameLogo");

            foreach (GameObject logo in logos)
            {   
                UserInterfaceObject obj = logo.GetComponent<UserInterfaceObject>();
                obj.PlayUISpecialEffect(new NoiseUISpecialEffect(), false);
            }
        }

        // The same 0.55 turn is reversed on deactivation, so the view returns to where it started.
        CameraManager.Commands.TurnWorldViewRight(0.55f);
        LightingManager.TransitionBetweenGameStates(GameStateManager.GetPreviousGameState().GetType(), typeof(OptionsMenuGameState));
    }

    public override void OnPostGameStateDeactivation()
    {
        // Flushes to disk every preference the setters wrote in memory.
        SaveSettings();

        CameraManager.Commands.TurnWorldViewLeft(0.55f);
    }

    public static void SaveSettings()
    {
        PlayerPrefs.Save();
    }

    public static void LoadSettings()
    {
        VideoSettings.LoadSettings();
        AudioSettings.LoadSettings();
    }

    public override void OnInput()
    {
        // Escape is ignored while the world camera is still turning, so the menu cannot be left
        // mid-rotation.
        if( Input.GetKeyDown(KeyCode.Escape) == true && CameraManager.IsWorldCameraRotating == false)
        {
            GameStateManager.BackUpGameState();
        }
    }
}
