/*
 * Fills one row of a saved-game list from a GameSaveDescriptor and wires the row back to the panel
 * that owns it. RefreshContent writes the title, date, session-mode key and DLC text. When the
 * save lists runtime modules, it asks the subscription service for their state, colours the mod
 * label and appends one tooltip line per module. The read-only Game* properties expose label text
 * and the save date so SortedLine.CompareTo can order rows by property name. The row index travels
 * as toggle data so the client's OnSelectSaveLineCB can tell which line was picked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;
using Cyrotor.Unity.Runtime;

public class SaveLineSlot : SortedLine
{
	public AgePrimitiveLabel Title;
	public AgePrimitiveLabel Type;
	public AgePrimitiveLabel Mod;
	public AgePrimitiveLabel Dlc;
	public DlcIconEnumerator DlcEnumerator;
	public AgePrimitiveLabel Date;
	public AgePrimitiveImage CloudSymbol;
	public AgePrimitiveImage WarningSymbol;
	public AgeControlToggle HighlightToggle;
	public AgeControlButton DoubleClickButton;

	/// <summary>
	/// Tint colours for the mod label, picked by the Green, Yellow and Red configuration states
	/// respectively.
	/// </summary>
	public Color OkColor = Color.green;
	public Color WarningColor = Color.yellow;
	public Color ErrorColor = Color.red;

	/// <summary>
	/// Position of this row as given by the caller; it is also sent as a string through
	/// HighlightToggle.OnSwitchData.
	/// </summary>
	public int Index;
	/// <summary>
	/// Scratch buffer filled through the out parameters of TruncateString and
	/// RefreshContentSaveLine before being copied into a label.
	/// </summary>
	private string temp = string.Empty;

	public GameSaveDescriptor GameSaveDescriptor { get; private set; }
	public RuntimeModuleConfigurationState GameSaveRuntimeConfigurationState { get; private set; }
	/// <summary>
	/// Each Game* property can back a sortable column: SortedLine.CompareTo looks it up by name
	/// through reflection and compares the values as IComparable. They return string.Empty or
	/// DateTime.MinValue when the label or descriptor is missing.
	/// </summary>
	public string GameName { get { return this.Title == null ? string.Empty : this.Title.Text; } }
	public string GameType { get { return this.Title == null ? string.Empty : this.Type.Text; } }
	public string GameMod { get { return this.Mod == null ? string.Empty : this.Mod.Text; } }
	public string GameContent { get { return this.Dlc == null ? string.Empty : this.Dlc.Text; } }
	/// <summary>
	/// Reads the descriptor rather than the Date label, so sorting by date compares real timestamps
	/// instead of formatted text.
	/// </summary>
	public DateTime GameDate { get { return this.GameSaveDescriptor == null ? DateTime.MinValue : this.GameSaveDescriptor.DateTime; } }

	/// <summary>
	/// Needs a non-null descriptor. Title, Date, Type, Mod, Dlc, CloudSymbol, HighlightToggle and
	/// DlcEnumerator are dereferenced without checks, while DoubleClickButton is optional.
	/// </summary>
	public void RefreshContent(int index, GameSaveDescriptor gameSaveDescriptor, GameObject client)
	{
		this.Index = index;
		this.GameSaveDescriptor = gameSaveDescriptor;

		// Shortens the title-with-turn text to fit the Title label, passing '.' as the character
		// argument, and writes the result into temp.
		AgeUtils.TruncateString(gameSaveDescriptor.TitleWithTurn, this.Title, out this.temp, '.');
		this.Title.Text = this.temp;
		this.Date.Text = gameSaveDescriptor.DateTime.ToShortDateString() + " - " + gameSaveDescriptor.DateTime.ToShortTimeString();
		// Builds a key string rather than localized text: a session mode named X gives
		// "%SessionModeXTitle".
		this.Type.Text = "%SessionMode" + gameSaveDescriptor.GameSaveSessionDescriptor.SessionMode.ToString() + "Title";

		// Cleared first so a reused row shows no stale mod status when the save lists no modules.
		this.Mod.Text = string.Empty;
		if (gameSaveDescriptor.RuntimeModules != null)
		{
			// Check the incompatibility of the GameSave
			List<string> runtimeModuleNames = gameSaveDescriptor.RuntimeModules.ToList();
			IRuntimeService runtimeService = Services.GetService<IRuntimeService>();
			// An empty module list skips the status and the tooltip entirely, leaving Mod blank.
			if (runtimeService != null && runtimeModuleNames.Count > 0)
			{
				IRuntimeModuleSubscriptionService runtimeModuleSubscriptionService = Services.GetService<IRuntimeModuleSubscriptionService>();
				// Start as empty arrays so the Contains checks below still work when the
				// subscription service is unavailable.
				string[] closedRuntimeModuleNames = new string[0];
				string[] suspendedRuntimeModuleNames = new string[0];
				if (runtimeModuleSubscriptionService != null)
				{
					this.GameSaveRuntimeConfigurationState = runtimeModuleSubscriptionService.GetRuntimeModuleListState(runtimeModuleNames, out closedRuntimeModuleNames, out suspendedRuntimeModuleNames);
				}

				// Only the three listed states set the label; any other value leaves the Mod text
				// empty.
				switch (this.GameSaveRuntimeConfigurationState)
				{
					case RuntimeModuleConfigurationState.Green:
						this.Mod.Text = AgeLocalizer.Instance.LocalizeString("%ValidRuntimeModulesTitle");
						this.Mod.TintColor = this.OkColor;
						this.Mod.AgeTransform.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString("%ValidRuntimeModulesDescription") + "\n \n - ";
						break;

					case RuntimeModuleConfigurationState.Yellow:
						this.Mod.Text = AgeLocalizer.Instance.LocalizeString("%CanBeFixedRuntimeModulesTitle");
						this.Mod.TintColor = this.WarningColor;
						this.Mod.AgeTransform.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString("%CanBeFixedRuntimeModulesDescription") + "\n \n - ";
						break;

					case RuntimeModuleConfigurationState.Red:
						this.Mod.Text = AgeLocalizer.Instance.LocalizeString("%InvalidRuntimeModulesTitle");
						this.Mod.TintColor = this.ErrorColor;
						this.Mod.AgeTransform.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString("%InvalidRuntimeModulesDescription") + "\n \n - ";
						break;
				}

				// Retrieve the RuntimeModules
				var runtimeModuleDatabase = Databases.GetDatabase<RuntimeModule>(true);
				List<string> runtimeModuleContentList = new List<string>();
				// A closed or suspended module gets a localized missing-module line: $ModuleFolder
				// is chosen from the name's affix and $ModuleName has that affix removed. An
				// available module is listed by its localized title.
				for (int i = 0, iCount = runtimeModuleNames.Count; i < iCount; i++)
				{
					// The module is not available
					if (closedRuntimeModuleNames.Contains(runtimeModuleNames[i]) || suspendedRuntimeModuleNames.Contains(runtimeModuleNames[i]))
					{
						// The Workshop affix is tested before the UGC affix; a name carrying
						// neither is reported under Community with its full name.
						if (runtimeModuleNames[i].Contains(RuntimeManager.Folders.Workshop.Affix))
						{
							string RuntimeModuleName = runtimeModuleNames[i].Replace(RuntimeManager.Folders.Workshop.Affix, string.Empty);
							runtimeModuleContentList.Add(AgeLocalizer.Instance.LocalizeString("%MissingModuleTitle").Replace("$ModuleFolder", "Workshop").Replace("$ModuleName", RuntimeModuleName));
						}
						else if(runtimeModuleNames[i].Contains(RuntimeManager.Folders.UGC.Affix))
						{
							string RuntimeModuleName = runtimeModuleNames[i].Replace(RuntimeManager.Folders.UGC.Affix, string.Empty);
							runtimeModuleContentList.Add(AgeLocalizer.Instance.LocalizeString("%MissingModuleTitle").Replace("$ModuleFolder", "UGC").Replace("$ModuleName", RuntimeModuleName));
						}
						else
						{
							runtimeModuleContentList.Add(AgeLocalizer.Instance.LocalizeString("%MissingModuleTitle").Replace("$ModuleFolder", "Community").Replace("$ModuleName", runtimeModuleNames[i]));
						}
					}
					else
					{
						// Looks the module up by name in the RuntimeModule database; a module not
						// found there adds no line to the tooltip.
						RuntimeModule runtimeModule = runtimeModuleDatabase.FirstOrDefault(module => module.Name == (StaticString)runtimeModuleNames[i]);
						if (runtimeModule != null)
						{
							runtimeModuleContentList.Add(AgeLocalizer.Instance.LocalizeString(runtimeModule.Title));
						}
					}
				}
				// Each state description ends with "\n \n - ", and the entries are joined with "\n
				// - ". Modules A and B therefore append "A\n - B", giving one dash bullet per
				// module.
				this.Mod.AgeTransform.AgeTooltip.Content += string.Join("\n - ", runtimeModuleContentList.ToArray<string>());
			}
		}

		// Cloud icon visibility follows the registry flag for remote storage, not anything stored
		// in the save.
		if (Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(Application.Registers.SteamCloudRemoteStorage))
		{
			this.CloudSymbol.AgeTransform.Visible = true;
		}
		else
		{
			this.CloudSymbol.AgeTransform.Visible = false;
		}

		// When the toggle switches, the client receives OnSelectSaveLineCB with this row's index
		// as a string, e.g. "3" for index 3.
		this.HighlightToggle.OnSwitchObject = client;
		this.HighlightToggle.OnSwitchMethod = "OnSelectSaveLineCB";
		this.HighlightToggle.OnSwitchData = index.ToString();

		if (this.DoubleClickButton != null)
		{
			this.DoubleClickButton.OnDoubleClickObject = client;
		}

		// Cleared first; the DLC text stays empty if the service or the session descriptor is
		// missing.
		this.Dlc.Text = string.Empty;
		IDownloadableContentService downloadableContentService = Services.GetService<IDownloadableContentService>();
		if (downloadableContentService != null && this.GameSaveDescriptor.GameSaveSessionDescriptor != null)
		{
			// DlcEnumerator refreshes itself for the session and hands back the DLC text through
			// temp.
			this.DlcEnumerator.RefreshContentSaveLine(downloadableContentService, this.GameSaveDescriptor.GameSaveSessionDescriptor, out this.temp);
			this.Dlc.Text = this.temp;
		}
	}
}
