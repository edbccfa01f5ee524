/*
 * Gathers the main menu's news frame and label, update button, and Steam frame and label, set in
 * the inspector, behind read-only properties so other code can reach them through one component.
 */
using UnityEngine;

/// <summary>
/// Convenient holder for main menu UI elements so they are easily injectable
/// </summary>
public class MainMenuUIHolder : MonoBehaviourBase {

    /// <summary>
    /// The fields stay private and only the getters below are public, so other code can read them
    /// but not reassign them.
    /// </summary>
    [SerializeField]
    private FrameViewControl newsFrame;

    public FrameViewControl NewsFrame { get { return newsFrame; } }

    [SerializeField]
    private LabelViewControl newsTextLabel;

    public LabelViewControl NewsTextLabel { get { return newsTextLabel; } }

    [SerializeField]
    private ButtonViewControl updateAvailableButton;

    public ButtonViewControl UpdateAvailableButton { get { return updateAvailableButton; } }
    
    [SerializeField]
    private FrameViewControl steamFrame;
    
    public FrameViewControl SteamFrame { get { return steamFrame; } }
    
    [SerializeField]
    private LabelViewControl steamText;

    public LabelViewControl SteamText { get { return steamText; } }

}
