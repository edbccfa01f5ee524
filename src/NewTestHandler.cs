/*
 * Routes mouse-down input on its view control by button. The left button switches the game state
 * to the universe state, the right button toggles between the Expand and Shrink animations, and
 * the middle button fades the control out and then back in five seconds later.
 */
using UnityEngine;

public class NewTestHandler : ViewControlInputHandler
{
    public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
    {
        if (inputState.LeftMouseButton)
        {
            GameStateManager.SetGameState<UniverseGameState>(true);
        }
        else if (inputState.RightMouseButton)
        {
            ViewControl parent = ParentViewControl;
            
            if (parent.GetNameOfLastPlayedAnimation() != "Expand")
                parent.PlayAnimation("Expand");
            else
                parent.PlayAnimation("Shrink");
        }
        else if (inputState.MiddleMouseButton)
        {
            this.ParentViewControl.SetVisibility(ViewControl.VisibilityStates.FadeOut);
            // Invoke finds the method by its name string, so this text must match testfadein
            // exactly.
            Invoke("testfadein", 5.0f);
        }
    }

    private void testfadein()
    {
        this.ParentViewControl.SetVisibility(ViewControl.VisibilityStates.FadeIn);
    }
}
