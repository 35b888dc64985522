using System.Collections.Generic;
using Cyrotor;
using UnityEngine;

/// <summary>
/// One setting of a game's options in the session screens: its title and the control its option
/// definition asks for (a drop list of its items, a toggle between its two items, or a text
/// field). A choice of the player is sent to the client as "OnChangeStandardOption" with the option
/// and the item chosen. A group's master setting may stand for no option (InitializeSimple).
/// Titles and tooltips are localization keys built from the option's kind ("GameOption" for a
/// GameOptionDefinition), its name and its items' names.
/// </summary>
public class MenuSetting : MonoBehaviour
{
	public AgeTransform AgeTransform;

	public AgePrimitiveLabel Title;

	public AgeControlDropList DropList;

	public AgeControlToggle Toggle;

	public AgeControlTextField TextField;

	private GameObject client;

	public OptionDefinition OptionDefinition { get; private set; }

	/// <summary>
	/// The name of the item the option has (as last refreshed).
	/// </summary>
	public string Value { get; private set; }

	public bool ReadOnly { get; private set; }

	public static string GetLocalizationPrefix(OptionDefinition optionDefinition)
	{
		string typeName = optionDefinition.GetType().Name;
		if (typeName.EndsWith("Definition"))
		{
			typeName = typeName.Substring(0, typeName.Length - "Definition".Length);
		}
		return "%" + typeName + optionDefinition.Name;
	}

	public void InitializeContent(OptionDefinition optionDefinition, GameObject client)
	{
		this.OptionDefinition = optionDefinition;
		this.client = client;
		this.Value = null;
		string prefix = MenuSetting.GetLocalizationPrefix(optionDefinition);
		this.SetTitle(prefix + "Title", prefix + "Description");
		OptionDefinition.ItemDefinition[] items = optionDefinition.ItemDefinitions ?? new OptionDefinition.ItemDefinition[0];
		string controlType = (string)optionDefinition.GuiControlType;
		this.ShowControl(this.DropList, controlType == "DropList");
		this.ShowControl(this.Toggle, controlType == "Checkbox" || controlType == "Toggle");
		this.ShowControl(this.TextField, controlType == "TextField");
		if (this.DropList != null)
		{
			string[] titles = new string[items.Length];
			string[] tooltips = new string[items.Length];
			for (int index = 0; index < items.Length; index++)
			{
				titles[index] = prefix + items[index].Name + "Title";
				tooltips[index] = prefix + items[index].Name + "Description";
			}
			this.DropList.ItemTable = titles;
			this.DropList.TooltipTable = tooltips;
			this.DropList.OnSelectionObject = base.gameObject;
			this.DropList.OnSelectionMethod = "OnDropListSelectionCB";
		}
		if (this.Toggle != null)
		{
			this.Toggle.OnSwitchObject = base.gameObject;
			this.Toggle.OnSwitchMethod = "OnToggleCB";
		}
		if (this.TextField != null)
		{
			if (optionDefinition.TextMaxLength > 0)
			{
				this.TextField.TextMaxLength = optionDefinition.TextMaxLength;
			}
			if (!string.IsNullOrEmpty(optionDefinition.ValidChars))
			{
				this.TextField.ValidChars = optionDefinition.ValidChars;
			}
		}
	}

	/// <summary>
	/// A setting that stands for no option: only its title (the sub-category's).
	/// </summary>
	public void InitializeSimple(StaticString name)
	{
		this.OptionDefinition = null;
		this.client = null;
		this.Value = null;
		this.SetTitle("%" + name + "Title", "%" + name + "Description");
		this.ShowControl(this.DropList, false);
		this.ShowControl(this.Toggle, false);
		this.ShowControl(this.TextField, false);
	}

	public void RefreshContent(Dictionary<string, string> optionValuesByName, bool readOnly)
	{
		this.ReadOnly = readOnly;
		if (this.OptionDefinition == null)
		{
			return;
		}
		string value;
		this.Value = (optionValuesByName != null && optionValuesByName.TryGetValue(this.OptionDefinition.Name, out value)) ? value : (string)this.OptionDefinition.DefaultName;
		int index = this.IndexOf(this.Value);
		if (this.DropList != null)
		{
			if (index >= 0)
			{
				this.DropList.SelectedItem = index;
			}
			this.DropList.ReadOnly = readOnly;
		}
		if (this.Toggle != null)
		{
			this.Toggle.State = (index > 0);
			this.Toggle.AgeTransform.Enable = !readOnly;
		}
		if (this.TextField != null)
		{
			this.TextField.ReadOnly = readOnly;
		}
	}

	private int IndexOf(string itemName)
	{
		OptionDefinition.ItemDefinition[] items = this.OptionDefinition.ItemDefinitions;
		if (items == null || string.IsNullOrEmpty(itemName))
		{
			return -1;
		}
		for (int index = 0; index < items.Length; index++)
		{
			if (items[index].Name == itemName)
			{
				return index;
			}
		}
		return -1;
	}

	private void SetTitle(string title, string description)
	{
		if (this.Title == null)
		{
			return;
		}
		this.Title.Text = title;
		if (this.Title.AgeTransform.AgeTooltip != null)
		{
			this.Title.AgeTransform.AgeTooltip.Content = description;
		}
	}

	private void ShowControl(AgeControl control, bool show)
	{
		if (control != null)
		{
			control.AgeTransform.Visible = show;
		}
	}

	private void SendChange(int index)
	{
		OptionDefinition.ItemDefinition[] items = this.OptionDefinition.ItemDefinitions;
		if (this.ReadOnly || this.client == null || items == null || index < 0 || index >= items.Length)
		{
			return;
		}
		this.client.SendMessage("OnChangeStandardOption", new object[]
		{
			this.OptionDefinition,
			items[index]
		});
	}

	private void OnDropListSelectionCB(GameObject obj)
	{
		if (this.OptionDefinition != null && this.DropList != null)
		{
			this.SendChange(this.DropList.SelectedItem);
		}
	}

	private void OnToggleCB(GameObject obj)
	{
		if (this.OptionDefinition != null && this.Toggle != null)
		{
			this.SendChange(this.Toggle.State ? 1 : 0);
		}
	}
}
