using UnityEngine;

/// <summary>
/// A drop list: it shows its selected entry (the text of ItemTable, or the image of ImageTable,
/// on its first label or image child, with the tooltip of TooltipTable); a click (unless
/// ReadOnly) selects the next entry, cycling, and sends OnSelectionMethod to OnSelectionObject
/// with the list's game object.
/// </summary>
[ExecuteInEditMode]
public class AgeControlDropList : AgeControl
{
	public string[] ItemTable;
	public string[] TooltipTable;
	public Texture2D[] ImageTable;

	public GameObject OnSelectionObject;
	public string OnSelectionMethod = string.Empty;

	public bool ReadOnly;

	[SerializeField]
	private int selectedItem;

	public int SelectedItem
	{
		get
		{
			return this.selectedItem;
		}

		set
		{
			this.selectedItem = value;
			this.ShowSelection();
		}
	}

	public override void MouseDown(AgeMouseEventData mouseEventData)
	{
		int count = this.EntryCount();
		if (mouseEventData.MouseButtonIndex == 0 && !this.ReadOnly && count > 0)
		{
			this.SelectedItem = (this.selectedItem + 1) % count;
			if (this.OnSelectionObject != null && !string.IsNullOrEmpty(this.OnSelectionMethod))
			{
				this.OnSelectionObject.SendMessage(this.OnSelectionMethod, this.gameObject, SendMessageOptions.RequireReceiver);
			}
		}

		base.MouseDown(mouseEventData);
	}

	private int EntryCount()
	{
		if (this.ItemTable != null && this.ItemTable.Length > 0)
		{
			return this.ItemTable.Length;
		}

		return (this.ImageTable != null) ? this.ImageTable.Length : 0;
	}

	private void ShowSelection()
	{
		if (this.AgeTransform == null)
		{
			return;
		}

		AgePrimitiveLabel label = this.GetComponentInChildren<AgePrimitiveLabel>();
		if (label != null && this.ItemTable != null && this.selectedItem >= 0 && this.selectedItem < this.ItemTable.Length)
		{
			label.Text = this.ItemTable[this.selectedItem];
		}

		AgePrimitiveImage image = this.GetComponentInChildren<AgePrimitiveImage>();
		if (image != null && this.ImageTable != null && this.selectedItem >= 0 && this.selectedItem < this.ImageTable.Length)
		{
			image.Image = this.ImageTable[this.selectedItem];
		}

		AgeTooltip tooltip = this.AgeTransform.AgeTooltip;
		if (tooltip != null && this.TooltipTable != null && this.selectedItem >= 0 && this.selectedItem < this.TooltipTable.Length)
		{
			tooltip.Content = this.TooltipTable[this.selectedItem];
		}
	}
}
