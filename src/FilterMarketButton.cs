/*
 * Toggles one attachment-type filter on the market list. A left click adds or removes this
 * button's filter in the market container, keyed by the enum name. It tints the icon cyan and
 * brighter when the filter is on, and white and dimmer when it is off. Outside the suit category,
 * turning one filter on turns off every other button in allFilterButtons. Each button registers
 * itself by attachment type on start, so ResetAllButtonsAndClearFilters can switch them all off.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using MarketItem = LibraryDataDelegate.MarketItem;


public class FilterMarketButton : ViewControlInputHandler
{
    TextureViewControl textureViewControl;
    string id;

    [SerializeField]
	private FilterMarketButton[]		allFilterButtons;
	[SerializeField]
	private ArtifactTemplateManager.AttachmentTypes attachmentFilter;
	[SerializeField]
	private ContainerViewControl		marketContainerViewControl;

    /// <summary>
    /// Built on the first read of itemFilter and reused after that, so each toggle adds the same
    /// delegate.
    /// </summary>
    System.Func<object, bool> filter;

    TextureViewControl icon
    {
        get
        {
            if (this.textureViewControl == null)
            {
                this.textureViewControl = GetComponent<TextureViewControl>();
            }
            return this.textureViewControl;
        }
    }

    string filterID
    {
        get
        {
            if (this.id == null)
            {
                this.id = this.attachmentFilter.ToString();
            }
            return this.id;
        }
    }

    static Dictionary<ArtifactTemplateManager.AttachmentTypes, FilterMarketButton> allButtons =
            new Dictionary<ArtifactTemplateManager.AttachmentTypes, FilterMarketButton>();

    public static void ResetAllButtonsAndClearFilters()
    {
        foreach (var button in allButtons.Values)
        {
            button.TurnOffFilter();
        }
    }

    public void TurnOffFilter()
    {
		this.icon.ApplyPerMaterialProperty("_Alpha", 0.7f);
        this.icon.ApplyPerMaterialProperty("_Color", UserInterfaceManager.Colours.White);
		this.marketContainerViewControl.RemoveItemFilter(this.filterID);
    }

    public void TurnOnFilter()
    {
		this.icon.ApplyPerMaterialProperty("_Alpha", 0.9f);
		this.icon.ApplyPerMaterialProperty("_Color", UserInterfaceManager.Colours.Cyan);
        this.marketContainerViewControl.AddItemFilter(this.filterID, this.itemFilter);
    }

	private void OnHover()
	{
		this.icon.ApplyPerMaterialProperty("_Alpha", 1.0f);
	}

	private void OnExit()
	{
		// Restores the resting alpha after a hover: 0.9 if this filter is active and 0.7 if not,
		// matching TurnOnFilter and TurnOffFilter.
		if (this.marketContainerViewControl.HasItemFilter(this.filterID))
		{
			this.icon.ApplyPerMaterialProperty("_Alpha", 0.9f);
		}
		else
		{
			this.icon.ApplyPerMaterialProperty("_Alpha", 0.7f);
		}
	}

    System.Func<object, bool> itemFilter
	{
		get
		{
            if (this.filter == null)
            {
                this.filter = x =>
                {
                    if (x == null)
                    {
                        return false;
                    }

                    // Every non-null entry in the market container must be a MarketItem for this
                    // cast to yield an item.
                    var item = (x as MarketItem).Item;
                    Dictionary<ArtifactTemplateManager.AttachmentTypes, int> items;

                    //Item provides the attachment
                    var isSuit = item.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.SUIT);
                    // Suits are matched on the attachment points they provide, and other items on
                    // the points they require.
                    if (isSuit)
                    {
                        items = item.GetAttachPointsProvided();
                    }
                    else
                    {
                        items = item.GetAttachPointsRequired();
                    }

                    if (items.Count == 0)
                    {
                        return false;
                    }
                    if (!items.ContainsKey(this.attachmentFilter))
                    {
                        return false;
                    }
                    if (isSuit)
                    {
                        // For suits, the TECH filter needs a count above 1 and any other type
                        // needs a count above 0; for example, a suit providing TECH 1 is hidden
                        // under TECH.
                        int     itemCount = 0;

                        // A suit must provide at least two points of NEURAL.
                        if (attachmentFilter == ArtifactTemplateManager.AttachmentTypes.TECH)
                            return items.TryGetValue(this.attachmentFilter, out itemCount) && itemCount > 1;
                        else
                            return items.TryGetValue(this.attachmentFilter, out itemCount) && itemCount > 0;
                    }

                    // Non-suit items pass only when the filtered type has the smallest required
                    // count; for example, requiring {TECH:2, X:1} sorts X first, so the item shows
                    // only under X.
                    return items.OrderBy(y => y.Value).First().Key == this.attachmentFilter;
                };
            }

			return this.filter;
		}
	}

	public override void OnStart()
	{
		// Remove before Add, so a newer button for the same attachment type replaces the old entry
		// instead of Add throwing on a duplicate key.
		allButtons.Remove(this.attachmentFilter);
		allButtons.Add(this.attachmentFilter, this);
	}

	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
    {
        if (inputState.LeftMouseButton)
        {
            // Whether the container holds this filter ID decides the toggle direction, so the
            // on/off state lives in the container rather than in the button.
            if (this.marketContainerViewControl.HasItemFilter(this.filterID))
            {
                this.TurnOffFilter();
            }
            else
            {
                this.TurnOnFilter();

				// In the suit category several filters may be active together; in any other
				// category, the filter just turned on becomes the only active one.
				if (LibraryWorldControl.ActiveMarketCategory != ArtifactTemplateManager.EquipTypes.SUIT)
				{
					foreach (var otherButton in this.allFilterButtons)
					{
						if (otherButton != this)
						{
							otherButton.TurnOffFilter();
						}
					}
				}
            }
        }
    }

    public override void ProcessMouseOver()
    {
        this.OnHover();
    }

    public override void ProcessMouseExit()
    {
        this.OnExit();
    }
}
