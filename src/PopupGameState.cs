/*
 * Shows a popup chosen by key over a blurred, desaturated world, and closes it on any key or left
 * click. SetPopupsToShow must be called before activation, since activation reads the static key.
 */
using UnityEngine;

public class PopupGameState : GameState
{
    private float stopInputDelay;
    private PopupUIHolder popupUIHolder;
    private static string popupToShow;

    public static void SetPopupsToShow(string popupKey)
    {
        popupToShow = popupKey;
    }

    public override void OnPostGameStateActivation()
    {
        SetPopupUIHolderInstance();
        popupUIHolder.SetupPopupContainer(popupToShow);
        // Input is ignored for half a second after opening and while the blur transition runs.
        // This stops a key held from the previous state from closing the popup at once.
        stopInputDelay = Time.time + 0.5f;

        CameraManager.ClearValidCameraControls();
        CameraManager.DoBlurAndSaturationEffect(5.0f, 0.4f, true);
    }

    public override void OnInput()
    {
        if(Time.time > stopInputDelay && TransitionManager.IsTransitionRunning("blursat") == false)
        {
            if(Input.anyKeyDown || Input.GetMouseButtonDown(0))
            {
                GameStateManager.BackUpGameState();
            }
        }
    }

    public override void OnPostGameStateDeactivation()
    {
        CameraManager.UndoBlurAndSaturationEffect(5.0f);
    }

    private void SetPopupUIHolderInstance()
    {
        // Looked up once and cached for later activations.
        if (popupUIHolder == null)
        {
            popupUIHolder = UserInterfaceNode.GetComponent<PopupUIHolder>();
        }
    }
}
