using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using UnityEngine;

/// <summary>
/// The forge of the unit design panel: the items of the empire that fit a slot of the design shown
/// (shown with it), one ForgeGuiItem an item, enabled when the empire may equip it. The player drags
/// an item onto the equipment panel (the drag receiver) or double-clicks it to put it in the first
/// slot it fits.
/// </summary>
public class ForgePanel : GuiPanel
{
	public AgeTransform ItemsTable;

	public Transform ForgeGuiItemPrefab;

	/// <summary>
	/// The panel told of the drags (the unit's equipment panel).
	/// </summary>
	public GameObject DragReceiver;

	/// <summary>
	/// The cover shown over the forge while it may not be used.
	/// </summary>
	public AgeTransform Foreground;

	private readonly List<ItemDefinition> items = new List<ItemDefinition>();

	public Empire Empire { get; private set; }

	public UnitDesign UnitDesign { get; private set; }

	/// <summary>
	/// The items listed (as last refreshed).
	/// </summary>
	public IList<ItemDefinition> Items
	{
		get
		{
			return this.items.AsReadOnly();
		}
	}

	public void Bind(Empire empire)
	{
		this.Empire = empire;
	}

	public void Unbind()
	{
		this.Empire = null;
		this.UnitDesign = null;
		this.items.Clear();
	}

	/// <summary>
	/// Lets the player take items from the forge again.
	/// </summary>
	public void Enable()
	{
		this.AgeTransform.Enable = true;
	}

	/// <summary>
	/// Keeps the player from taking items from the forge; a drag in progress is dropped.
	/// </summary>
	public void Disable()
	{
		this.CancelDrag();
		this.AgeTransform.Enable = false;
	}

	/// <summary>
	/// Drops the drag of an item in progress without putting the item anywhere: the dragged image
	/// goes (the drag receiver cancels its own side of the drag).
	/// </summary>
	public void CancelDrag()
	{
		ImageDragPanel imageDragPanel = (base.GuiService != null) ? base.GuiService.GetGuiPanel<ImageDragPanel>() : null;
		if (imageDragPanel != null && imageDragPanel.IsVisible)
		{
			imageDragPanel.Hide(true);
		}
	}

	/// <summary>
	/// Whether the item fits one of the slots of the design.
	/// </summary>
	public bool Fits(ItemDefinition itemDefinition)
	{
		if (itemDefinition == null || itemDefinition.Slots == null || this.UnitDesign == null || this.UnitDesign.UnitEquipmentSet == null || this.UnitDesign.UnitEquipmentSet.Slots == null)
		{
			return false;
		}
		UnitEquipmentSet.Slot[] slots = this.UnitDesign.UnitEquipmentSet.Slots;
		for (int index = 0; index < itemDefinition.Slots.Length; index++)
		{
			StaticString slotType = itemDefinition.Slots[index].SlotType;
			if (slots.Any((UnitEquipmentSet.Slot slot) => slot.SlotType == slotType))
			{
				return true;
			}
		}
		return false;
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		this.items.Clear();
		DepartmentOfIndustry departmentOfIndustry = (this.Empire != null) ? this.Empire.GetAgency<DepartmentOfIndustry>() : null;
		if (departmentOfIndustry == null || this.UnitDesign == null)
		{
			return;
		}
		ConstructibleElement[] elements = departmentOfIndustry.ConstructibleElementDatabase.GetAvailableConstructibleElements(ItemDefinition.ReadOnlyCategory);
		for (int index = 0; index < elements.Length; index++)
		{
			ItemDefinition itemDefinition = elements[index] as ItemDefinition;
			if (itemDefinition != null && this.Fits(itemDefinition) && DepartmentOfTheTreasury.CheckConstructiblePrerequisites(this.Empire, itemDefinition, ConstructionFlags.Discard))
			{
				this.items.Add(itemDefinition);
			}
		}
		if (this.ItemsTable != null && this.ForgeGuiItemPrefab != null)
		{
			this.ItemsTable.Height = 0f;
			this.ItemsTable.ReserveChildren(this.items.Count, this.ForgeGuiItemPrefab, "Item");
			this.ItemsTable.RefreshChildrenIList(this.items, this.RefreshForgeGuiItem, true, false);
			this.ItemsTable.ArrangeChildren();
		}
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.UnitDesign = (parameters != null && parameters.Length > 0) ? (parameters[0] as UnitDesign) : null;
		this.RefreshContent();
	}

	protected override IEnumerator OnHide(bool instant)
	{
		ImageDragPanel imageDragPanel = (base.GuiService != null) ? base.GuiService.GetGuiPanel<ImageDragPanel>() : null;
		if (imageDragPanel != null && imageDragPanel.IsVisible)
		{
			imageDragPanel.Hide(true);
		}
		yield return base.OnHide(instant);
	}

	private void RefreshForgeGuiItem(AgeTransform tableitem, ItemDefinition itemDefinition, int index)
	{
		ForgeGuiItem forgeGuiItem = tableitem.GetComponent<ForgeGuiItem>();
		if (forgeGuiItem == null)
		{
			return;
		}
		bool enable = DepartmentOfTheTreasury.CheckConstructiblePrerequisites(this.Empire, itemDefinition, ConstructionFlags.Prerequisite);
		forgeGuiItem.RefreshContent(this.Empire, itemDefinition, base.gameObject, enable);
		if (forgeGuiItem.DragArea != null)
		{
			forgeGuiItem.DragArea.OnDragStartedMethod = "OnForgeDragStartedCB";
			forgeGuiItem.DragArea.OnDragCompletedMethod = "OnForgeDragCompletedCB";
		}
		if (forgeGuiItem.AutoAssignButton != null)
		{
			forgeGuiItem.AutoAssignButton.OnDoubleClickMethod = "OnForgeDoubleClickCB";
		}
	}

	private void OnForgeDragStartedCB(GameObject obj)
	{
		ForgeGuiItem forgeGuiItem = (obj != null) ? obj.GetComponentInParent<ForgeGuiItem>() : null;
		if (forgeGuiItem == null || forgeGuiItem.ItemDefinition == null || !forgeGuiItem.AgeTransform.Enable)
		{
			return;
		}
		ImageDragPanel imageDragPanel = base.GuiService.GetGuiPanel<ImageDragPanel>();
		if (imageDragPanel != null)
		{
			imageDragPanel.Show(new object[]
			{
				forgeGuiItem.ItemDefinition
			});
		}
		if (this.DragReceiver != null)
		{
			this.DragReceiver.SendMessage("OnForgeDragStartedCB", forgeGuiItem.ItemDefinition);
		}
	}

	private void OnForgeDragCompletedCB(GameObject obj)
	{
		if (this.DragReceiver != null)
		{
			this.DragReceiver.SendMessage("OnForgeDragCompletedCB");
		}
		ImageDragPanel imageDragPanel = base.GuiService.GetGuiPanel<ImageDragPanel>();
		if (imageDragPanel != null)
		{
			imageDragPanel.Hide(true);
		}
	}

	private void OnForgeDoubleClickCB(GameObject obj)
	{
		AgeControlButton button = (obj != null) ? obj.GetComponent<AgeControlButton>() : null;
		ItemDefinition itemDefinition = (button != null) ? this.items.FirstOrDefault((ItemDefinition item) => item.Name == button.OnDoubleClickData) : null;
		if (itemDefinition != null && this.DragReceiver != null)
		{
			this.DragReceiver.SendMessage("OnAutoAssignItem", itemDefinition);
		}
	}
}
