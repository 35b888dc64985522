/*
 * Draws one slot of a unit's equipment set: the equipped item's icon, material symbols, tier name
 * and tooltip, or the empty slot's icon when nothing is equipped. RefreshContent must run before
 * SlotIndex-based access, because EquipementSlot reads the set and index it stores. Drag start and
 * completion and the unassign double-click are routed to the supplied client, while drag moves go
 * to this slot's own GameObject.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System;
using UnityEngine;

public class EquipmentGuiSlot : MonoBehaviour
{
	public AgeTransform AgeTransform;

	public AgeTransform ItemGroup;

	public AgePrimitiveImage SlotImage;

	public AgePrimitiveImage ItemImage;

	public AgePrimitiveLabel ItemResourceName;

	public AgePrimitiveLabel ItemTierName;

	public AgeControlDragArea DragArea;

	public AgeTransform DropHighlight;

	public AgeControlButton AutoUnassignButton;

	private UnitEquipmentSet equipmentSet;

	private int slotIndex;

	public int SlotIndex
	{
		get
		{
			return this.slotIndex;
		}
	}

	/// <summary>
	/// Throws if RefreshContent has not yet stored an equipment set.
	/// </summary>
	public UnitEquipmentSet.Slot EquipementSlot
	{
		get
		{
			return this.equipmentSet.Slots[this.slotIndex];
		}
	}

	public void RefreshContent(Empire empire, UnitEquipmentSet equipementSet, int equipmentSlotIndex, GameObject dragClient)
	{
		IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
		global::Cyrotor.Diagnostics.Assert(guiPanelHelper != null, "Unable to access GuiPanelHelper");
		this.equipmentSet = equipementSet;
		this.slotIndex = equipmentSlotIndex;
		GuiElement guiElement;
		// If the slot type has no GUI element, none of the visuals are changed, but the drag and
		// button wiring below still runs.
		if (guiPanelHelper.TryGetGuiElement(this.EquipementSlot.SlotType, out guiElement))
		{
			if (!global::Cyrotor.StaticString.IsNullOrEmpty(this.EquipementSlot.ItemName))
			{
				this.ItemGroup.Visible = true;
				this.SlotImage.Image = null;
				this.SlotImage.AgeTransform.Visible = false;
				// Only the text before the first item separator is used as the definition and GUI
				// element key.
				global::Cyrotor.StaticString itemName = this.EquipementSlot.ItemName.ToString().Split(DepartmentOfDefense.ItemSeparators)[0];
				IDatabase<ItemDefinition> database = Databases.GetDatabase<ItemDefinition>(false);
				Texture2D image;
				ItemDefinition itemDefinition;
				GuiElement itemGuiElement;
				// When no definition matches, the item group is visible but the image, labels and
				// tooltip keep whatever they held before.
				if (database.TryGetValue(itemName, out itemDefinition))
				{
					if (guiPanelHelper.TryGetGuiElement(itemName, out itemGuiElement) && guiPanelHelper.TryGetTextureFromIcon(itemGuiElement, GuiPanel.IconSize.Small, out image))
					{
						this.ItemImage.Image = image;
					}
					this.ItemResourceName.Text = string.Empty;
					// Every ItemMaterial descriptor contributes its symbol, so an item with two
					// materials shows both symbols side by side.
					for (int i = 0; i < itemDefinition.Descriptors.Length; i++)
					{
						if (itemDefinition.Descriptors[i].Type == "ItemMaterial")
						{
							this.ItemResourceName.Text += Services.GetService<IGuiService>().FormatSymbol(itemDefinition.Descriptors[i].Name);
						}
					}
					this.ItemTierName.Text = string.Empty;
					// Only the first ItemTier descriptor that has a GUI element sets the tier
					// name.
					for (int j = 0; j < itemDefinition.Descriptors.Length; j++)
					{
						GuiElement tierGuiElement;
						if (itemDefinition.Descriptors[j].Type == "ItemTier" && guiPanelHelper.TryGetGuiElement(itemDefinition.Descriptors[j].Name, out tierGuiElement))
						{
							this.ItemTierName.Text = AgeLocalizer.Instance.LocalizeString(tierGuiElement.Title);
							break;
						}
					}
					if (this.AgeTransform.AgeTooltip != null)
					{
						this.AgeTransform.AgeTooltip.Class = ItemDefinition.ReadOnlyCategory;
						this.AgeTransform.AgeTooltip.Content = itemName.ToString();
						this.AgeTransform.AgeTooltip.ClientData = new ConstructibleTooltipData(empire, null, itemDefinition);
					}
				}
			}
			else
			{
				this.ItemGroup.Visible = false;
				this.ItemImage.Image = null;
				this.SlotImage.AgeTransform.Visible = true;
				Texture2D slotImage;
				if (guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out slotImage))
				{
					this.SlotImage.Image = slotImage;
				}
				if (this.AgeTransform.AgeTooltip != null)
				{
					this.AgeTransform.AgeTooltip.Class = "Simple";
					this.AgeTransform.AgeTooltip.Content = this.EquipementSlot.SlotType;
				}
			}
		}
		this.DragArea.OnDragStartedObject = dragClient;
		this.DragArea.OnDragMovedObject = base.gameObject;
		this.DragArea.OnDragCompletedObject = dragClient;
		this.AutoUnassignButton.OnDoubleClickObject = dragClient;
		// The double-click carries the slot's name, which lets the client tell which slot to
		// unassign.
		this.AutoUnassignButton.OnDoubleClickData = (string)this.EquipementSlot.Name;
		this.DropHighlight.Visible = false;
	}

	protected virtual void OnDestroy()
	{
		// Clears the tooltip's content and client data when the slot is destroyed.
		if (this.AgeTransform.AgeTooltip != null)
		{
			this.AgeTransform.AgeTooltip.Content = string.Empty;
			this.AgeTransform.AgeTooltip.ClientData = null;
		}
	}

	/// <summary>
	/// Shifts the drag area's transform by the negated offset on each drag move.
	/// </summary>
	private void OnEquipmentDragMovedCB(Vector2 offset)
	{
		if (this.DragArea != null)
		{
			this.DragArea.AgeTransform.X -= offset.x;
			this.DragArea.AgeTransform.Y -= offset.y;
		}
	}
}
