/*
 * Sets one of three audio volumes from a percentage drop-down, with the serialized volumeType
 * choosing master, sound effect or music.
 */
using UnityEngine;

public class VolumeDropDown : ViewControlInputHandler
{
    [SerializeField]
    private VolumeTypes volumeType;

    public enum VolumeTypes { Master, Sound, Music };

    public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
    {
        if (inputState.LeftMouseButton)
        {
            var dropDownButtonViewControl = GetComponent<DropDownButtonViewControl>();
            // The percent sign is stripped and the number read with the invariant culture, so
            // "75%" gives 0.75, with '.' as the decimal point on any system locale.
            float volumeAmount = float.Parse(dropDownButtonViewControl.SelectedOption.Replace("%", ""), System.Globalization.CultureInfo.InvariantCulture) / 100.0f;

            // Each instance writes only the volume chosen by its serialized type.
            switch (volumeType)
            {
                case VolumeTypes.Master:
                {
                    OptionsMenuGameState.AudioSettings.MasterVolume = volumeAmount;
                }
                break;
                case VolumeTypes.Sound:
                {
                    OptionsMenuGameState.AudioSettings.SoundEffectVolume = volumeAmount;
                }
                break;
                case VolumeTypes.Music:
                {
                    OptionsMenuGameState.AudioSettings.MusicVolume = volumeAmount;
                }
                break;
            }
        }
    }
}
