/*
 * On left click, squelches the alert on the linked Deadnaut card and then hides this button.
 */
using UnityEngine;

public class SquelchAlertButton : ViewControlInputHandler
{
    [SerializeField]
    private CardViewControl deadnautCard;

    public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
    {
        if (inputState.LeftMouseButton)
        {
            deadnautCard.SquelchAlert();
            gameObject.SetActive(false);
        }
    }
}
