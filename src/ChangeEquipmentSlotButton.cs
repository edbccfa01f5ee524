using UnityEngine;

/// <summary>
/// Left click selects the slot, or fires a stim on the map. Right click, or left click on an
/// unequip button, unequips the slot.
/// </summary>
public class ChangeEquipmentSlotButton : ViewControlInputHandler
{
    [SerializeField]
    private ArtifactTemplateManager.EquipTypes slotType;
    [SerializeField]
    private int slotNumber;
    [SerializeField]
    private bool isUnEquip;

    public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
    {
        // Unequip buttons never select a slot; their left clicks fall through to the unequip
        // branch.
        if (inputState.LeftMouseButton && !isUnEquip)
        {
            UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
            CharacterBezelWorldControl.SetCurrentEquipSlot(slotType, slotNumber);

			// When a Deadnaut is selected, trigger the magazine being pressed on the stim slot.
			// Don't do this when the stim item is active because the stim will be un-equipped by the left mouse click.
			if (slotType == ArtifactTemplateManager.EquipTypes.STIM &&
				(GameStateManager.IsGameStateActive<MapGameState>() || GameStateManager.IsGameStateActive<MapHackingGameState>()))
			{
				DeadnautAgentGameEntity     selectedEntity = UserInterfaceManager.GetSelectedObjectGameEntity<DeadnautAgentGameEntity>();

				// A stim fires only when the slot holds an item and ActivateStim succeeds; if it
				// fails, the slot stays selected as normal.
				if (selectedEntity != null &&
					selectedEntity.GetGameModel<DeadnautAgentGameModel>().EquippedStimItems[slotNumber] != null &&
					selectedEntity.ActivateStim(slotNumber, System.DateTime.Now))
				{
					UserInterfaceManager.PlayUseStimSound();
					// The return skips nothing else, since the unequip branch is an else and
					// cannot also run.
					return;
				}
			}
		}
        else if (inputState.RightMouseButton || (inputState.LeftMouseButton && isUnEquip))
        {
            // Before we let the user unequip the item, we make sure we're in Mission Setup mode for equipping.  The only
            // exception is in DebugManager mode where we allow it at all times.
            // Unequipping is not allowed while the transports are deploying.
            if ((GameStateManager.IsGameStateActive<MidMissionGameState>() && TransitionManager.DoingDeployment == false) ||
                DebugManager.EnableMapEquipping)
            {
                UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
                CharacterBezelWorldControl.UnequipItemAtSlotForSelectedDeadnaut(slotType, slotNumber);

                EquipmentCamera.ClearActiveEquipment();
            }
        }
    }

    /// <summary>
    /// Shows the item in the hovered slot in the description panel and the equipment camera, or
    /// clears both when the slot is empty.
    /// </summary>
    public override void ProcessMouseOver()
    {
        // Get the currently selected object (has to be a deadnaut because it's the only type of game object that gets
        // the equipment palette.
        DeadnautAgentGameEntity     entity = UserInterfaceManager.GetSelectedObjectGameEntity<DeadnautAgentGameEntity>();

        if (entity != null)
        {
            ArtifactGameModel   equippedArtifact = null;

            // Stim slots are indexed by slotNumber; the other types are keyed by slotType, one
            // item per type.
            if (slotType == ArtifactTemplateManager.EquipTypes.STIM)
            {
                equippedArtifact = entity.GetGameModel<DeadnautAgentGameModel>().EquippedStimItems[slotNumber];
                if (equippedArtifact != null)
                {
                    CharacterBezelWorldControl.UpdateDescriptionWithItem(equippedArtifact);
                    EquipmentCamera.SetActiveEquipmentBasedOnArtifact(equippedArtifact);
                }
                else
                {
                    CharacterBezelWorldControl.UpdateDescriptionWithItem(null);
                    EquipmentCamera.ClearActiveEquipment();
                }
            }
            else if (entity.GetGameModel<DeadnautAgentGameModel>().EquippedItems.TryGetValue(slotType, out equippedArtifact))
            {
                CharacterBezelWorldControl.UpdateDescriptionWithItem(equippedArtifact);
                EquipmentCamera.SetActiveEquipmentBasedOnArtifact(equippedArtifact);
            }

            // Covers a non-stim slot with no entry, where TryGetValue leaves equippedArtifact
            // null.
            if (equippedArtifact == null)
            {
                CharacterBezelWorldControl.UpdateDescriptionWithItem(null);
                EquipmentCamera.ClearActiveEquipment();
            }
        }
    }
}
