using UnityEngine;

/// <summary>
/// Holds inspector references to the game-win frames, controls and end-game text for other code to
/// read.
/// </summary>
public class GameWinUIHolder : MonoBehaviourBase
{
    #region Unity Editor Attributes
    /// <summary>
    /// The frame view controls for the UI
    /// </summary>
    [SerializeField]
    private FrameViewControl[] gameWinFrames;

    /// <summary>
    /// The controls that are associated with this UI
    /// </summary>
    [SerializeField]
    private ViewControl[] gameWinControls;

    /// <summary>
    /// The ViewControl for the EndGameState UI
    /// </summary>
    [SerializeField]
    private ScrollingTextViewControl endGameText;
    #endregion


    #region Class Properties
    public FrameViewControl[] GameWinFrames
    {
        get { return this.gameWinFrames; }
    }

    public ViewControl[] GameWinControls
    {
        get { return this.gameWinControls; }
    }

    public ScrollingTextViewControl EndGameTextControl
    {
        get { return endGameText; }
    }
    #endregion
}
