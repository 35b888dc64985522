/*
 * Builds one settings group: a master setting row followed by a table of setting rows for one
 * sub-category. SetContent drops hidden option definitions and picks the master's content from the
 * database entry keyed by the sub-category, or a simple header if there is none. It then takes the
 * group title and icon from a GUI element and fills the table through SetupAdvancedOption, which
 * starts each row with the stored client. RefreshContent pushes the current option values to the
 * master and every table row, so it relies on SetContent having filled the table first.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MenuSettingsGroup : MonoBehaviour
{
	public AgeTransform AgeTransform;

	public AgePrimitiveImage GroupImage;

	public AgeTransform MasterSettingFrame;

	public MenuSetting MasterSetting;

	public AgeTransform SettingsTable;

	public Transform SettingPrefab;

	public string SubCategory
	{
		get;
		private set;
	}

	private GameObject client;

	private AgeTransform.RefreshTableItem<OptionDefinition> setupAdvancedOptionDelegate;

	private string temp = string.Empty;

	public void SetContent(string subCategory, List<OptionDefinition> optionDefinitions, GameObject client, Dictionary<StaticString, OptionDefinition> database)
	{
		// Bad input returns before any field is touched, so the previous content and SubCategory
		// stay as they were.
		if (string.IsNullOrEmpty(subCategory) || optionDefinitions == null)
		{
			return;
		}
		List<OptionDefinition> visibleOptionDefinitions = (from optionDefinition in optionDefinitions
		where !optionDefinition.IsHidden
		select optionDefinition).ToList();
		// When every definition is hidden, nothing is built and client and SubCategory are left
		// unchanged.
		if (visibleOptionDefinitions.Count == 0)
		{
			return;
		}
		// Stored here because SetupAdvancedOption reads it for each table row.
		this.client = client;
		this.SubCategory = subCategory;
		IGuiPanelHelper guiPanelHelper = Cyrotor.Unity.Framework.Services.GetService<IGuiService>().GuiPanelHelper;
		Diagnostics.Assert(guiPanelHelper != null, "Unable to access GuiPanelHelper");
		OptionDefinition masterOptionDefinition = null;
		if (database != null)
		{
			database.TryGetValue((StaticString)subCategory, out masterOptionDefinition);
		}
		if (masterOptionDefinition != null)
		{
			this.MasterSetting.InitializeContent(masterOptionDefinition, client);
		}
		else
		{
			this.MasterSetting.InitializeSimple((StaticString)subCategory);
		}
		// The lookup key is the runtime type name of the first visible definition joined to the
		// sub-category: for type "OptionDefinition" and "Audio" it is "OptionDefinitionAudio".
		string nameOnly = visibleOptionDefinitions[0].GetType().Name + subCategory;
		Cyrotor.Unity.Gui.GuiElement guiElement;
		if (guiPanelHelper.TryGetGuiElement((StaticString)nameOnly, out guiElement))
		{
			// A master built from a database definition keeps the title that InitializeContent
			// gave it; only the simple header takes its title and tooltip from the GUI element.
			if (masterOptionDefinition == null)
			{
				// The localized title passes through AgeUtils.TruncateString against the Title
				// label, and the result comes back in temp.
				AgeUtils.TruncateString(AgeLocalizer.Instance.LocalizeString(guiElement.Title), this.MasterSetting.Title, out this.temp, '.');
				this.MasterSetting.Title.Text = this.temp;
				this.MasterSetting.Title.AgeTransform.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString(guiElement.Description);
			}
			Texture2D image;
			if (guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Large, out image))
			{
				this.GroupImage.Image = image;
			}
		}
		this.setupAdvancedOptionDelegate = this.SetupAdvancedOption;
		// The table height is reset to zero, then read back after ArrangeChildren has laid out the
		// new rows.
		this.SettingsTable.Height = 0f;
		this.SettingsTable.ReserveChildren(visibleOptionDefinitions.Count, this.SettingPrefab, "MenuSetting");
		this.SettingsTable.RefreshChildrenIList<OptionDefinition>(visibleOptionDefinitions, this.setupAdvancedOptionDelegate, true, false);
		this.SettingsTable.ArrangeChildren();
		// The group height is the master row plus the table: for example, 40 + 120 = 160.
		this.AgeTransform.Height = this.MasterSetting.AgeTransform.Height + this.SettingsTable.Height;
	}

	public void RefreshContent(Dictionary<string, string> optionValuesByName, bool readOnly)
	{
		this.MasterSetting.RefreshContent(optionValuesByName, readOnly);
		List<MenuSetting> children = this.SettingsTable.GetChildren<MenuSetting>(true);
		for (int i = 0; i < children.Count; i++)
		{
			children[i].RefreshContent(optionValuesByName, readOnly);
		}
	}

	private void SetupAdvancedOption(AgeTransform tableItem, OptionDefinition optionDefinition, int index)
	{
		MenuSetting component = tableItem.GetComponent<MenuSetting>();
		if (component != null)
		{
			component.InitializeContent(optionDefinition, this.client);
		}
	}
}
