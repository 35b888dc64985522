/*
 * Binds an option to a drop list whose entries come from the option's drop-list attribute.
 * Initialize builds the entry and tooltip tables, and RefreshContent selects the entry equal to
 * the current value. A selection writes that entry's item string back and notifies the parent
 * panel.
 */
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class OptionAttributeDropList : OptionAttributeItem
{
	public AgeControlDropList DropList;

	private Cyrotor.Unity.Options.OptionTypeDropListAttribute optionTypeDropListAttribute;

	public override void Initialize(Cyrotor.Unity.Options.Option option, OptionsModalPanel parent)
	{
		base.Initialize(option, parent);
		this.optionTypeDropListAttribute = (base.Option.OptionTypeAttribute as Cyrotor.Unity.Options.OptionTypeDropListAttribute);
		Cyrotor.Diagnostics.Assert(this.optionTypeDropListAttribute != null);
		List<string> itemTable = new List<string>();
		List<string> tooltipTable = new List<string>();
		// With no items, the list shows only the current value, and selecting it does nothing.
		if (this.optionTypeDropListAttribute.Items.Length == 0)
		{
			itemTable.Add(option.GetValue().ToString());
			tooltipTable.Add(option.GetValue().ToString());
		}
		else
		{
			for (int i = 0; i < this.optionTypeDropListAttribute.Items.Length; i++)
			{
				string item = this.optionTypeDropListAttribute.Items[i];
				// Resolution items are shown as they are. Other items become localization keys, so
				// title Quality and item High give %QualityHighTitle and %QualityHighDescription.
				if (this.optionTypeDropListAttribute.Title == "Resolution")
				{
					itemTable.Add(item);
					tooltipTable.Add(item);
				}
				else
				{
					itemTable.Add("%" + this.optionTypeDropListAttribute.Title + item + "Title");
					tooltipTable.Add("%" + this.optionTypeDropListAttribute.Title + item + "Description");
				}
			}
		}
		this.DropList.ItemTable = itemTable.ToArray();
		this.DropList.TooltipTable = tooltipTable.ToArray();
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		// Compares item strings with the value's text. If several items match, the last one wins,
		// and if none matches, the selection stays as it was.
		for (int i = 0; i < this.optionTypeDropListAttribute.Items.Length; i++)
		{
			if (this.optionTypeDropListAttribute.Items[i] == base.Option.GetValue().ToString())
			{
				this.DropList.SelectedItem = i;
			}
		}
	}

	private void OnEntrySelectedCB(GameObject obj)
	{
		if (this.optionTypeDropListAttribute.Items.Length == 0)
		{
			return;
		}
		int selectedItem = this.DropList.SelectedItem;
		// An out-of-range index is logged and ignored, so the option stays unchanged.
		if (selectedItem < 0 || selectedItem >= this.optionTypeDropListAttribute.Items.Length)
		{
			Cyrotor.Diagnostics.LogError("The selected entry is out of bounds in {0}", new object[]
			{
				base.Option.PropertyName
			});
			return;
		}
		base.Option.Value = this.optionTypeDropListAttribute.Items[selectedItem];
		this.parent.OnOptionChanged(base.Option);
	}
}
