/*
 * Fills one draggable forge item entry from an ItemDefinition: its icon, material symbols, tier
 * name and tooltip. It also wires the drag area and the auto-assign button to a drag client.
 * RefreshContent does all of this setup and can be called again for another item. OnDestroy drops
 * the tooltip data and the item reference.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class ForgeGuiItem : MonoBehaviour
{
	#region Const
	/// <summary>
	/// Colour markup placed in front of the tier label for items tagged NeverObsolete.
	/// </summary>
	public const string NeverObsoleteColor = "#F3D07B#";
	#endregion

	#region Exposed in editor
	public AgeTransform AgeTransform;
	public AgePrimitiveImage ItemImage;
	public AgePrimitiveLabel ItemResourceName;
	public AgePrimitiveLabel ItemTierName;

	public AgeControlDragArea DragArea;
	public AgeControlButton AutoAssignButton;
	#endregion

	#region Properties
	public ItemDefinition ItemDefinition { get; private set; }
	#endregion

	#region Methods

	public void RefreshContent(Empire empire, ItemDefinition itemDefinition, GameObject dragClient, bool enable)
	{
		AgeTransform.Enable = enable;
		IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
		Diagnostics.Assert(guiPanelHelper != null, "Unable to access GuiPanelHelper");

		ItemDefinition = itemDefinition;
		GuiElement item;
		Texture2D img;

		// The icon is the small texture of the GUI element named after the item. If no such
		// element exists, the image is cleared.
		if (guiPanelHelper.TryGetGuiElement(ItemDefinition.Name, out item))
		{
			if (guiPanelHelper.TryGetTextureFromIcon(item, GuiPanel.IconSize.Small, out img))
			{
				ItemImage.Image = img;
			}
		}
		else
		{
			ItemImage.Image = null;
		}

		ItemResourceName.Text = string.Empty;
		// Every ItemMaterial descriptor adds its symbol, so an item with two materials shows two
		// symbols in a row.
		for (int i = 0; i < itemDefinition.Descriptors.Length; i++)
		{
			if (itemDefinition.Descriptors[i].Type == (StaticString)"ItemMaterial")
			{
				ItemResourceName.Text += Services.GetService<IGuiService>().FormatSymbol((string)itemDefinition.Descriptors[i].Name);
			}
		}

		ItemTierName.Text = string.Empty;
		// Only the first ItemTier descriptor that has a GUI element sets the label. Its localized
		// title gets NeverObsoleteColor in front when the item carries that tag.
		for (int i = 0; i < itemDefinition.Descriptors.Length; i++)
		{
			if (itemDefinition.Descriptors[i].Type == (StaticString)"ItemTier" && guiPanelHelper.TryGetGuiElement(itemDefinition.Descriptors[i].Name, out item))
			{
				if (itemDefinition.Tags.Contains("NeverObsolete"))
				{
					ItemTierName.Text = NeverObsoleteColor + AgeLocalizer.Instance.LocalizeString(item.Title);
				}
				else
				{
					ItemTierName.Text = AgeLocalizer.Instance.LocalizeString(item.Title);
				}
				break;
			}
		}

		// Drag start and drag end go to the drag client, while move events go to this object.
		this.DragArea.OnDragStartedObject = dragClient;
		this.DragArea.OnDragMovedObject = this.gameObject;
		this.DragArea.OnDragCompletedObject = dragClient;

		this.AutoAssignButton.OnDoubleClickObject = dragClient;
		// A double click sends the item name to the drag client as data.
		this.AutoAssignButton.OnDoubleClickData = (string)this.ItemDefinition.Name;

		AgeTooltip tooltip = GetComponent<AgeTooltip>();
		if (tooltip != null)
		{
			tooltip.Class = itemDefinition.TooltipClass;
			tooltip.Content = itemDefinition.Name;
			tooltip.AnchorMode = AgeTooltipAnchorMode.BottomLeftOverlapsScreen;
			// When a tooltip exists, dragClient is dereferenced here to anchor it.
			tooltip.Anchor = dragClient.GetComponent<AgeTransform>();
			tooltip.ClientData = new ConstructibleTooltipData(empire, null, itemDefinition);
		}
	}

	protected virtual void OnDestroy()
	{
		if (this.AgeTransform.AgeTooltip != null)
		{
			this.AgeTransform.AgeTooltip.Content = string.Empty;
			this.AgeTransform.AgeTooltip.ClientData = null;
		}
		this.ItemDefinition = null;
	}

	/// <summary>
	/// Moves the drag area against the reported offset. An offset of (5, -2) lowers X by 5 and
	/// raises Y by 2.
	/// </summary>
	private void OnForgeDragMovedCB(Vector2 offset)
	{
		if(DragArea != null)
		{
			DragArea.AgeTransform.X -= offset.x;
			DragArea.AgeTransform.Y -= offset.y;
		}
	}
	#endregion
}
