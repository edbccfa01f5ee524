/*
 * Switches the options menu between its video, audio and credits frames when clicked, showing the
 * frame this button is linked to and hiding the others.
 */
using UnityEngine;

public class ChangeOptionFrameButton : ViewControlInputHandler
{
    [SerializeField]
    private ViewControl linkedOptionsFrame;

    [SerializeField]
    private ViewControl videoOptionsFrame;

    [SerializeField]
    private ViewControl audioOptionsFrame;

    [SerializeField]
    private ViewControl creditsOptionsFrame;

    public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
    {
        // Ignored unless left-clicked while the options menu state is active and the world camera
        // is not rotating.
        if (inputState.LeftMouseButton && GameStateManager.IsGameStateActive<OptionsMenuGameState>() && !CameraManager.IsWorldCameraRotating)
        {
            // Each frame other than the linked one is hidden, so if the linked frame is none of
            // the three, all three are hidden before it is shown.
            if (linkedOptionsFrame != videoOptionsFrame)
            {
                videoOptionsFrame.gameObject.SetActive(false);
            }

            if (linkedOptionsFrame != audioOptionsFrame)
            {
                audioOptionsFrame.gameObject.SetActive(false);
            }

            if (linkedOptionsFrame != creditsOptionsFrame)
            {
                creditsOptionsFrame.gameObject.SetActive(false);
            }

            linkedOptionsFrame.gameObject.SetActive(true);
            UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
        }
    }
}
