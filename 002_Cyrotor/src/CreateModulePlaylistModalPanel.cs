/*
 * Shows a modal where the player names, describes and picks a portrait for a playlist built from a
 * given list of enabled modules, then passes the result to MenuModuleSetupScreen. OnShow expects
 * exactly two parameters: the enabled modules and an optional existing playlist used to prefill
 * the fields. With any other count, it hides itself. It fills a table with module titles, puts
 * localized placeholders in empty fields, and builds the portrait list from module portraits
 * followed by the default textures. The text-field callbacks keep the name and description
 * properties in sync and swap the placeholders on focus. The portrait arrows cycle through the
 * list with wrap-around.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class CreateModulePlaylistModalPanel : GuiPlayerControllerModalPanel
{
	/// <summary>
	/// Number of default portrait textures appended after the module portraits, loaded with
	/// suffixes 0 to 14.
	/// </summary>
	public static readonly int DefaultPlaylistPortraitCount = 15;

	public Transform ModuleNameLinePrefab;

	public AgeControlTextField ModulePlaylistNameTextField;

	public AgeControlTextArea ModulePlaylistDescriptionTextField;

	public AgePrimitiveImage ModulePlaylistPortraitImage;

	public AgeTransform EnabledModuleNamesTable;

	public AgeControlScrollView EnabledModuleNamesScrollView;

	public AgeTransform ValidateButton;

	/// <summary>
	/// Created in OnLoad and cleared in OnUnload. RefreshChildrenIList calls it for each table
	/// line.
	/// </summary>
	private AgeTransform.RefreshTableItem<GuiModule> setupEnabledGuiModuleDelegate;

	/// <summary>
	/// Rebuilt on each show: portraits of enabled modules in list order, then the default textures.
	/// </summary>
	private readonly List<Texture2D> availablePortraits = new List<Texture2D>();

	private List<GuiModule> enabledGuiModules = new List<GuiModule>();

	private string ModulePlaylistName
	{
		get;
		set;
	}

	private string ModulePlaylistDescription
	{
		get;
		set;
	}

	private Texture2D ModulePlaylistPortrait
	{
		get;
		set;
	}

	private int currentPlaylistPortraitIndex;

	private int CurrentPlaylistPortraitIndex
	{
		get
		{
			return this.currentPlaylistPortraitIndex;
		}
		// Wraps at both ends. With 20 portraits, setting any negative value gives 19, and setting
		// 20 or more gives 0.
		set
		{
			this.currentPlaylistPortraitIndex = value;
			if (this.currentPlaylistPortraitIndex < 0)
			{
				this.currentPlaylistPortraitIndex = this.availablePortraits.Count - 1;
			}
			else if (this.currentPlaylistPortraitIndex >= this.availablePortraits.Count)
			{
				this.currentPlaylistPortraitIndex = 0;
			}
		}
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		this.setupEnabledGuiModuleDelegate = ((AgeTransform tableItem, GuiModule guiModule, int index) => this.SetupEnabledGuiModule(tableItem, guiModule, index));
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);

		if (parameters.Length == 2)
		{
			this.enabledGuiModules = (parameters[0] as List<GuiModule>);
			ModulePlaylist modulePlaylist = parameters[1] as ModulePlaylist;
			// The table is zeroed, one line is reserved per module, the lines are filled and
			// arranged, and then the scroll view recomputes for the new content.
			this.EnabledModuleNamesTable.Height = 0f;
			this.EnabledModuleNamesTable.ReserveChildren(this.enabledGuiModules.Count, this.ModuleNameLinePrefab, "EnabledModuleName");
			this.EnabledModuleNamesTable.RefreshChildrenIList(this.enabledGuiModules, this.setupEnabledGuiModuleDelegate, true, false);
			this.EnabledModuleNamesTable.ArrangeChildren();
			this.EnabledModuleNamesScrollView.OnPositionRecomputed();
			// A new playlist starts with the localized placeholder. An existing one shows its
			// saved name. Focus moves to the name field.
			this.ModulePlaylistName = ((modulePlaylist == null) ? AgeLocalizer.Instance.LocalizeString("%ModPlaylistNamePlaceholder") : modulePlaylist.Name);
			this.ModulePlaylistNameTextField.AgePrimitiveLabel.Text = this.ModulePlaylistName;
			AgeManager.Instance.FocusedControl = this.ModulePlaylistNameTextField;
			this.ModulePlaylistDescription = ((modulePlaylist == null) ? AgeLocalizer.Instance.LocalizeString("%ModPlaylistDescriptionPlaceholder") : modulePlaylist.Description);
			this.ModulePlaylistDescriptionTextField.AgePrimitiveLabel.Text = this.ModulePlaylistDescription;
			this.availablePortraits.Clear();
			// Set after Clear. With an empty list, 0 >= Count maps back to 0.
			this.CurrentPlaylistPortraitIndex = 0;
			for (int i = 0; i < this.enabledGuiModules.Count; i++)
			{
				Texture2D portrait = this.enabledGuiModules[i].Portrait;
				if (portrait != null)
				{
					// Renames the module's portrait texture object itself to the module name
					// before adding it.
					portrait.name = this.enabledGuiModules[i].Name;
					this.availablePortraits.Add(portrait);
				}
			}
			for (int i = 0; i < CreateModulePlaylistModalPanel.DefaultPlaylistPortraitCount; i++)
			{
				this.availablePortraits.Add(AgeManager.Instance.FindDynamicTexture("GUI/DynamicBitmaps/Mods/ModPlaylistPortrait" + i, false));
			}
			// Preselects the saved portrait by reference comparison. If none matches, the index
			// stays 0.
			if (modulePlaylist != null && modulePlaylist.Portrait != null)
			{
				for (int i = 0; i < this.availablePortraits.Count; i++)
				{
					if (this.availablePortraits[i] == modulePlaylist.Portrait)
					{
						this.CurrentPlaylistPortraitIndex = i;
						break;
					}
				}
			}
			Texture2D image = this.availablePortraits[this.CurrentPlaylistPortraitIndex];
			this.ModulePlaylistPortraitImage.Image = image;
			this.ModulePlaylistPortrait = image;
			// A non-blank name enables Validate, and the placeholder text counts as non-blank.
			this.ValidateButton.Enable = (this.ModulePlaylistNameTextField.AgePrimitiveLabel.Text.Trim().Length > 0);
		}
		else
		{
			base.Hide(false);
		}
		yield break;
	}

	protected override void OnUnload()
	{
		this.setupEnabledGuiModuleDelegate = null;
		base.OnUnload();
	}

	private void OnCancelCB(GameObject obj)
	{
		this.HandleCancelRequest();
	}

	private void OnCreateModulePlaylistCB(GameObject obj)
	{
		// A description still equal to the placeholder is sent as empty. The name gets no such
		// treatment.
		if (this.ModulePlaylistDescription == AgeLocalizer.Instance.LocalizeString("%ModPlaylistDescriptionPlaceholder"))
		{
			this.ModulePlaylistDescription = string.Empty;
		}
		base.GuiService.GetGuiPanel<MenuModuleSetupScreen>().OnConfirmCreateModulePlaylist(this.ModulePlaylistName, this.ModulePlaylistDescription, this.ModulePlaylistPortrait, this.enabledGuiModules);
	}

	private void OnDescriptionChangedCB(GameObject obj)
	{
		this.ModulePlaylistDescription = this.ModulePlaylistDescriptionTextField.AgePrimitiveLabel.Text;
	}

	private void OnDescriptionFocusGainedCB(GameObject obj)
	{
		// The placeholder is cleared when focus arrives, so the user types into an empty field.
		if (this.ModulePlaylistDescriptionTextField.AgePrimitiveLabel.Text == AgeLocalizer.Instance.LocalizeString("%ModPlaylistDescriptionPlaceholder"))
		{
			this.ModulePlaylistDescriptionTextField.ReplaceInputText(string.Empty);
		}
	}

	private void OnDescriptionFocusLostCB(GameObject obj)
	{
		// An empty field gets the placeholder back when focus leaves.
		if (this.ModulePlaylistDescriptionTextField.AgePrimitiveLabel.Text == string.Empty)
		{
			this.ModulePlaylistDescriptionTextField.ReplaceInputText(AgeLocalizer.Instance.LocalizeString("%ModPlaylistDescriptionPlaceholder"));
		}
	}

	private void OnDescriptionValidatedCB(GameObject gameObject)
	{
		AgeManager.Instance.FocusedControl = null;
	}

	private void OnNameChangedCB(GameObject obj)
	{
		this.ModulePlaylistName = this.ModulePlaylistNameTextField.AgePrimitiveLabel.Text;
		this.ValidateButton.Enable = (this.ModulePlaylistNameTextField.AgePrimitiveLabel.Text.Trim().Length > 0);
		// These two exact names keep Validate disabled even when non-blank.
		if (this.ModulePlaylistName == "AnonymousModulePlaylist" || this.ModulePlaylistName == "VanillaModulePlaylist")
		{
			this.ValidateButton.Enable = false;
		}
	}

	private void OnNameFocusGainedCB(GameObject obj)
	{
		if (this.ModulePlaylistNameTextField.AgePrimitiveLabel.Text == AgeLocalizer.Instance.LocalizeString("%ModPlaylistNamePlaceholder"))
		{
			this.ModulePlaylistNameTextField.ReplaceInputText(string.Empty);
		}
	}

	private void OnNameFocusLostCB(GameObject obj)
	{
		if (this.ModulePlaylistNameTextField.AgePrimitiveLabel.Text == string.Empty)
		{
			this.ModulePlaylistNameTextField.ReplaceInputText(AgeLocalizer.Instance.LocalizeString("%ModPlaylistNamePlaceholder"));
		}
	}

	private void OnNameValidatedCB(GameObject gameObject)
	{
		AgeManager.Instance.FocusedControl = null;
	}

	private void OnPortraitNextCB(GameObject obj)
	{
		// The property wraps the index, so going past the last portrait returns to the first.
		this.CurrentPlaylistPortraitIndex++;
		Texture2D image = this.availablePortraits[this.CurrentPlaylistPortraitIndex];
		this.ModulePlaylistPortraitImage.Image = image;
		this.ModulePlaylistPortrait = image;
	}

	private void OnPortraitPreviousCB(GameObject obj)
	{
		// Going below 0 wraps to the last portrait.
		this.CurrentPlaylistPortraitIndex--;
		Texture2D image = this.availablePortraits[this.CurrentPlaylistPortraitIndex];
		this.ModulePlaylistPortraitImage.Image = image;
		this.ModulePlaylistPortrait = image;
	}

	private void SetupEnabledGuiModule(AgeTransform tableItem, GuiModule guiModule, int index)
	{
		AgePrimitiveLabel componentInChildren = tableItem.GetComponentInChildren<AgePrimitiveLabel>();
		AgeTooltip ageTooltip = tableItem.AgeTooltip;
		// Every 20th line, at indices 0, 20, 40 and so on, starts a new mesh.
		if (index % 20 == 0)
		{
			tableItem.StartNewMesh = true;
		}
		componentInChildren.Text = guiModule.Title;
		ageTooltip.Content = guiModule.Description;
	}
}
