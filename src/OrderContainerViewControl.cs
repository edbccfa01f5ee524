/*
 * Holds the order menu's buttons as one scene-wide popup reached through a static accessor. Show
 * stores the entity and position, enables the first activeButtonCount buttons, places the menu and
 * hides all tags. Hide, which a left click on any child button triggers, reverses both.
 */
using UnityEngine;

public class OrderContainerViewControl : ViewControl
{
    /// <summary>
    /// The first instance FindObjectOfType returns is cached and used by every static method.
    /// </summary>
    private static OrderContainerViewControl orderViewControlContainer;
    
    private DeadnautAgentGameEntity orderingDeadnaut;
    private Vector3 menuPosition;
    /// <summary>
    /// Number of buttons that Show enables from the start of orderButtons; ResetButtons sets it to
    /// zero.
    /// </summary>
    private int activeButtonCount;

    [SerializeField]
    private ButtonViewControl[] orderButtons;

    public static OrderContainerViewControl OrderViewControl
    {
        get
        {
            if (orderViewControlContainer == null)
            {
                orderViewControlContainer = FindObjectOfType<OrderContainerViewControl>();
            }

            return orderViewControlContainer;
        }
    }

    public override void OnViewControlStart()
    {
        if (!Application.isPlaying)
        {
            return;
        }

        // In play mode each button is registered for MapGameState, and then the container starts
        // hidden.
        foreach (var orderButton in orderButtons)
        {
            UserInterfaceManager.RegisterUserInterfaceObjectForGameState<MapGameState>(orderButton);
        }

        OrderViewControl.gameObject.SetActive(false);
    }

    public override void OnViewControlMouseButtonDown(UserInterfaceObject.MouseInputState inputState, ViewControl child = null)
    {
        // A click on the container itself, with no child, leaves the menu open.
        if (child == null)
        {
            return;
        }

        if (inputState.LeftMouseButton)
        {
            HideOrderUserInterface();
        }
    }

    public static void ResetButtons()
    {
        OrderViewControl.activeButtonCount = 0;
    }

    public static void ShowOrderUserInterface(Vector3 position, DeadnautAgentGameEntity forDeadnaut)
    {
        OrderViewControl.orderingDeadnaut = forDeadnaut;
        OrderViewControl.menuPosition = position;

        for (int buttonIndex = 0; buttonIndex < OrderViewControl.orderButtons.Length; buttonIndex++)
        {
            // With five buttons and a count of 3, indices 0 to 2 are shown and 3 to 4 are hidden.
            OrderViewControl.orderButtons[buttonIndex].gameObject.SetActive(buttonIndex < OrderViewControl.activeButtonCount);
        }

        OrderViewControl.PositionAtPoint(position);
        OrderViewControl.gameObject.SetActive(true);
        TagViewControl.SetGlobalTagVisibility(false);
    }

    public static void HideOrderUserInterface()
    {
        OrderViewControl.gameObject.SetActive(false);
        TagViewControl.SetGlobalTagVisibility(true);
    }
}
