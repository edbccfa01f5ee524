/*
 * Registers named values for the options menu: the credits text, the available resolutions, and
 * readable labels for each current video and audio setting. The labels are read from VideoSettings
 * and OptionsMenuGameState.AudioSettings when each lambda runs. The credits text is loaded from
 * Resources once and held in a field.
 */
using UnityEngine;
using static OptionsMenuGameState;

public class OptionsMenuDataDelegate : DataDelegate
{
    /// <summary>
    /// Credits text read from the Text/Credits resource; null until the first
    /// InitialiseDataDelegates call.
    /// </summary>
    private string credits = null;

    public override void InitialiseDataDelegates()
    {
        // The null check loads the resource only the first time. The string is kept in the field,
        // so the asset can be unloaded right after.
        if (credits == null)
        {
            var creditsFile = Resources.Load<TextAsset>(@"Text/Credits");
            credits = creditsFile.text;
            Resources.UnloadAsset(creditsFile);
        }

        CreateDataDelegate("extraCredits", () =>
        {
            return credits;
        }, true);

        CreateDataDelegate("optionsMenuResolutions", () =>
        {
            return VideoSettings.GetAvailableResolutions();
        }, true);

        CreateDataDelegate("optionsMenuResolutionOnLoad", () =>
        {
            var currentResolution = VideoSettings.GetResolution();
            return $"{currentResolution.width} x {currentResolution.height}";
        }, true);

        CreateDataDelegate("optionsMenuAntiAliasingOnLoad", () =>
        {
            var optionValue = VideoSettings.GetAntiAliasingMode();

            // Any mode other than the four listed falls back to "Disabled".
            return optionValue == VideoSettings.AntiAliasingModes.Disabled ? "Disabled" :
                optionValue == VideoSettings.AntiAliasingModes.MSAA2x ? "MSAA 2x" :
                optionValue == VideoSettings.AntiAliasingModes.MSAA4x ? "MSAA 4x" :
                optionValue == VideoSettings.AntiAliasingModes.MSAA8x ? "MSAA 8x" : "Disabled";
        }, true);

        CreateDataDelegate("optionsMenuDisplayModeOnLoad", () =>
        {
            // GetDisplayMode returns true for windowed mode.
            return VideoSettings.GetDisplayMode() ? "Windowed" : "Fullscreen";
        }, true);

        CreateDataDelegate("optionsMenuVerticalSyncOnLoad", () =>
        {
            VideoSettings.GetVerticalSync(out int optionEnabled, out int vSyncValue);

            // A disabled option wins over the queue value. A value of -1 means no queue. Otherwise
            // the frame count is pluralised, giving "queue 1 frame" or "queue 2 frames".
            if (optionEnabled == 0)
                return "Disabled";
            
            else if (vSyncValue == -1)
                return "Enabled (no queue)";
            
            else
                return $"Enabled (queue {vSyncValue} frame{((vSyncValue == 1) ? "" : "s")})";
        }, true);

        CreateDataDelegate("optionsMenuFPSCapOnLoad", () =>
        {
            var fps = VideoSettings.GetFramerateLimit();
            return $"{fps}fps";
        }, true);

        CreateDataDelegate("optionsMenuTextureQualityOnLoad", () =>
        {
            return VideoSettings.GetTextureQuality().ToString();
        }, true);

        CreateDataDelegate("optionsMenuShadowQualityOnLoad", () =>
        {
            var selection = VideoSettings.GetShadowQuality();

            // Only VeryHigh needs a spaced label; every other level prints its enum name.
            if (selection == LightingManager.ShadowQualityLevels.VeryHigh)
                return "Very High";
            else
                return selection.ToString();
        }, true);

        CreateDataDelegate("optionsMenuVignetteOnLoad", () =>
        {
            return VideoSettings.GetVignettingEffect() ? "Enabled" : "Disabled";
        }, true);

        CreateDataDelegate("optionsMenuSSAOOnLoad", () =>
        {
            return VideoSettings.GetSSAOEffect() ? "Enabled" : "Disabled"; 
        }, true);

        CreateDataDelegate("optionsMenuBloomOnLoad", () =>
        {
            return VideoSettings.GetBloomEffect() ? "Enabled" : "Disabled";
        }, true);

        CreateDataDelegate("optionsMenuMasterVolumeOnLoad", () =>
        {
            float volume = OptionsMenuGameState.AudioSettings.MasterVolume;
            // The volume is scaled by 100 and floored, so 0.755 shows as "75%".
            return $"{Mathf.FloorToInt(volume * 100f)}%";
        });

        CreateDataDelegate("optionsMenuSoundVolumeOnLoad", () =>
        {
            float volume = OptionsMenuGameState.AudioSettings.SoundEffectVolume;
            return $"{Mathf.FloorToInt(volume * 100f)}%";
        });

        CreateDataDelegate("optionsMenuMusicVolumeOnLoad", () =>
        {
            float volume = OptionsMenuGameState.AudioSettings.MusicVolume;
            return $"{Mathf.FloorToInt(volume * 100f)}%";
        });
    }
}
