/*
 * Shows one module playlist as a selectable card with a title, a portrait, a description tooltip,
 * a delete button and a warning for missing modules. RefreshContent stores the playlist, rewrites
 * each missing module name into a localized line naming its source folder, and joins these lines
 * into the warning tooltip. The select toggle and the delete button both report to the client with
 * this card as data.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ModulePlaylistCard : MonoBehaviour
{
	public AgeTransform Name;

	public AgeTransform Portrait;

	public AgeControlToggle CardSelect;

	public AgeControlButton DeletePlaylistButton;

	public AgeTransform MissingModsWarningIcon;

	public GuiModulePlaylist GuiModulePlaylist
	{
		get;
		set;
	}

	protected AgeTransform AgeTransform
	{
		get
		{
			AgeTransform component = base.GetComponent<AgeTransform>();
			if (component == null)
			{
				Diagnostics.Assert(component != null, "The ModulePlaylistCard does not contain a AgeTransform component");
			}
			return component;
		}
	}

	public virtual void RefreshContent(GuiModulePlaylist guiModulePlaylist, GameObject client)
	{
		this.GuiModulePlaylist = guiModulePlaylist;
		this.Name.GetComponent<AgePrimitiveLabel>().Text = (this.Name.GetComponent<AgeTooltip>().Content = this.GuiModulePlaylist.Title);
		this.Portrait.GetComponent<AgePrimitiveImage>().Image = this.GuiModulePlaylist.Portrait;
		this.Portrait.GetComponent<AgeTooltip>().Content = this.GuiModulePlaylist.Description;
		// The warning icon only shows when at least one module is missing, but the tooltip is
		// still rebuilt when the list is empty.
		this.MissingModsWarningIcon.Visible = (this.GuiModulePlaylist.ModulePlaylist.MissingModules.Count > 0);
		string[] missingModules = this.GuiModulePlaylist.ModulePlaylist.MissingModules.ToArray();
		// The Workshop affix is checked first, then UGC, and a name with neither is labelled
		// Community and left unchanged. A matched affix is removed from the shown name.
		for (int i = 0; i < missingModules.Length; i++)
		{
			if (missingModules[i].Contains(RuntimeManager.Folders.Workshop.Affix))
			{
				string moduleName = missingModules[i].Replace(RuntimeManager.Folders.Workshop.Affix, string.Empty);
				missingModules[i] = AgeLocalizer.Instance.LocalizeString("%MissingModuleTitle").Replace("$ModuleFolder", "Workshop").Replace("$ModuleName", moduleName);
			}
			else if (missingModules[i].Contains(RuntimeManager.Folders.UGC.Affix))
			{
				string moduleName = missingModules[i].Replace(RuntimeManager.Folders.UGC.Affix, string.Empty);
				missingModules[i] = AgeLocalizer.Instance.LocalizeString("%MissingModuleTitle").Replace("$ModuleFolder", "UGC").Replace("$ModuleName", moduleName);
			}
			else
			{
				missingModules[i] = AgeLocalizer.Instance.LocalizeString("%MissingModuleTitle").Replace("$ModuleFolder", "Community").Replace("$ModuleName", missingModules[i]);
			}
		}
		// Join puts the separator only between names, so missing modules A and B give A, a line
		// break, " - " and B; any bullet before the first name must come from the template.
		this.MissingModsWarningIcon.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString("%MissingModInPlaylistWarningDescription").Replace("$ModuleNames", string.Join("\n - ", missingModules));
		this.CardSelect.OnSwitchObject = client;
		this.CardSelect.OnSwitchDataObject = this;
		this.DeletePlaylistButton.OnActivateObject = client;
		this.DeletePlaylistButton.OnActivateDataObject = this;
		// Vanilla playlists cannot be deleted from the card, so the button is hidden for them.
		this.DeletePlaylistButton.AgeTransform.Visible = !this.GuiModulePlaylist.ModulePlaylist.IsVanilla;
	}
}
