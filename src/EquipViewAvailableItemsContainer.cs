/*
 * Handles the list of items that can be equipped: hovering shows the selected artifact in the
 * description and on the equipment camera, and a click equips it on the selected Deadnaut unless a
 * deployment is running.
 */
using UnityEngine;

public class EquipViewAvailableItemsContainer : ViewControlInputHandler
{
    /// <summary>
    /// Read-only; nothing here changes the text after it is initialized.
    /// </summary>
    public static string CurrentHoverText
    {
        get { return currentHoverText; }
    }
    static string currentHoverText = "Hover over an option for more information.";

    public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
    {
        if (TransitionManager.DoingDeployment) return;

        // The parent must be a ContainerViewControl for this cast to work; a selection of any
        // other type does nothing.
        var selectedObject = ((ContainerViewControl)ParentViewControl).SelectedObject as ArtifactGameModel;
        if (selectedObject != null)
        {
            CharacterBezelWorldControl.EquipItemForSelectedDeadnaut(selectedObject);
        }
    }

    public override void ProcessMouseOver()
    {
        var selectedObject = ((ContainerViewControl)ParentViewControl).SelectedObject as ArtifactGameModel;
        if (selectedObject != null)
        {
            CharacterBezelWorldControl.UpdateDescriptionWithItem(selectedObject);
            EquipmentCamera.SetActiveEquipmentBasedOnArtifact(selectedObject);
        }
    }
}
