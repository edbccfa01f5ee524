/*
 * Drives the market list: hovering makes the item active and shows it on the equipment camera,
 * while clicking toggles it in the order, either removing an ordered item or adding an available
 * one the player can afford.
 */
using UnityEngine;

using MarketItem = LibraryDataDelegate.MarketItem;
using System.Linq;

public class MarketListBox : ViewControlInputHandler
{
	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
		var selectedObject = GetComponent<ContainerViewControl>().SelectedObject as MarketItem;
		if (selectedObject != null)
        {
            LibraryWorldControl.ActiveMarketItem = selectedObject.Item;
			UserInterfaceManager.PlayUserInterfaceClickSoundEffect();

			if (selectedObject.MarketItemType == MarketItem.MarketItemTypes.Ordered)
			{
				LibraryWorldControl.RemoveItemFromMarketOrder(selectedObject.Item);
			}
			else if (selectedObject.MarketItemType == MarketItem.MarketItemTypes.Available)
			{
				// Enforce the cost of items is equal to or less than the KA available otherwise we end up with negative KA.
				if (this.CanAfford(selectedObject.Item))
				{
					LibraryWorldControl.AddItemToMarketOrder(selectedObject.Item);
				}
			}
		}
    }

	public override void ProcessMouseOver()
	{
		var selectedObject = GetComponent<ContainerViewControl>().SelectedObject as MarketItem;
		if (selectedObject != null)
		{
			LibraryWorldControl.ActiveMarketItem = selectedObject.Item;
			EquipmentCamera.SetActiveEquipmentBasedOnArtifact(selectedObject.Item);
		}
	}

	/// <summary>
	/// Affordable when the available knowledge, minus everything already in the cart, minus this
	/// item's cost, stays at or above zero; for example, with 100 available and 60 in the cart, a
	/// cost of 40 leaves 0 and is allowed, while 41 is refused.
	/// </summary>
	private bool CanAfford(ArtifactGameModel item)
	{
		int     currentKA = DomainGameEntity.CurrentDomain.KnowledgeManager.KnowledgeAvailable;
		int     cartKA = LibraryWorldControl.OrderedMarketItems.Sum(x => x.Cost);
		if (currentKA - cartKA - item.Cost >= 0)
			return true;

		return false;
	}
}
