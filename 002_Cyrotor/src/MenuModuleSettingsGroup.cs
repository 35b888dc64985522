/*
 * Fills a settings panel that lists the active runtime modules. SetContent first sets the header
 * title, description and icon from a GUI element found under the component's runtime type name. It
 * then gathers modules in the current playlist's configured order, or only the standalone vanilla
 * module when there is no playlist. Next it builds one table row per module, and
 * SetupGuiModuleName fills each row's label and tooltip. Finally it sizes the panel to fit the
 * header and table, caps it at MaximumHeight, and tells the scroll view to recompute.
 */
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using System.Collections.Generic;
using System;
using System.Linq;
using Cyrotor.Unity.Framework;

public class MenuModuleSettingsGroup : MonoBehaviour
{
	public const float MaximumHeight = 400f;

	public AgeTransform AgeTransform;

	public AgeTransform HeaderGroup;
	public AgePrimitiveImage HeaderImage;
	public AgePrimitiveLabel HeaderLabel;

	public AgeTransform GuiModuleNamesTable;
	public AgeControlScrollView GuiModuleNamesScrollView;
	public Transform GuiModuleNameLinePrefab;


	public void SetContent()
	{
		// Header
		IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
		Diagnostics.Assert(guiPanelHelper != null, "Unable to access GuiPanelHelper");
		GuiElement guiElement;
		// Uses the runtime type name as the lookup key, so a subclass would look up its own name.
		// If nothing is found, the header is left as it was.
		if (guiPanelHelper.TryGetGuiElement(base.GetType().Name, out guiElement))
		{
			HeaderLabel.Text = AgeLocalizer.Instance.LocalizeString(guiElement.Title);
			HeaderLabel.AgeTransform.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString(guiElement.Description);
			Texture2D icon;
			// The header image is replaced only when a large icon can be found for the element.
			if (guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Large, out icon))
			{
				HeaderImage.Image = icon;
			}
		}

		IRuntimeService runtimeService = Services.GetService<IRuntimeService>();
		IRuntimeModulePlaylistService runtimeModulePlaylistService = Services.GetService<IRuntimeModulePlaylistService>();
		IDatabase<RuntimeModule> modules = Databases.GetDatabase<RuntimeModule>(true);

		// Get active modules
		List<RuntimeModule> runtimeModules = new List<RuntimeModule>();
		ModulePlaylist modulePlaylist = runtimeModulePlaylistService.CurrentModulePlaylist;
		if (modulePlaylist != null)
		{
			int i = 0;
			int l = modulePlaylist.Configuration.Length;
			// There is one entry per configured module found in the database, in playlist order.
			// FirstOrDefault runs inside each pass, so the captured i is still the current index.
			while (i < l)
			{
				// If several database modules share a name, the first one wins. A name listed
				// twice in the configuration adds the same module twice.
				RuntimeModule runtimeModule = modules.FirstOrDefault((RuntimeModule module) => module.Name == modulePlaylist.Configuration[i].ModuleName);
				if (runtimeModule != null)
				{
					runtimeModules.Add(runtimeModule);
				}
				i++;
			}
		}
		else
		{
			// Both conditions must match, and if no module does, the list stays empty and the
			// table gets no rows.
			RuntimeModule vanillaModule = modules.FirstOrDefault((RuntimeModule module) => module.Type == RuntimeModuleType.Standalone && module.Name == runtimeService.VanillaModuleName);
			if (vanillaModule != null)
			{
				runtimeModules.Add(vanillaModule);
			}
		}

		setupGuiModuleNameDelegate = new AgeTransform.RefreshTableItem<RuntimeModule>(this.SetupGuiModuleName);
		this.GuiModuleNamesTable.Height = 0f;
		// Reserves row objects from the prefab, fills each one through the delegate, and then
		// arranges them. The panel height below reads the table height only after this sequence.
		this.GuiModuleNamesTable.ReserveChildren(
			runtimeModules.Count, this.GuiModuleNameLinePrefab, "ModuleNameLine"
		);
		this.GuiModuleNamesTable.RefreshChildrenIList(
			runtimeModules,
			this.setupGuiModuleNameDelegate,
			true,
			false
		);
		this.GuiModuleNamesTable.ArrangeChildren();
		// With a 50 header, 10 + 10 margins and a 300 table, the panel is 370. With a 500 table it
		// would be 570, which is then clamped to 400.
		this.AgeTransform.Height = this.HeaderGroup.Height
			+ this.GuiModuleNamesTable.PixelMarginTop
			+ this.GuiModuleNamesTable.Height
			+ this.GuiModuleNamesTable.PixelMarginBottom;
		if (this.AgeTransform.Height > MenuModuleSettingsGroup.MaximumHeight)
		{
			this.AgeTransform.Height = MenuModuleSettingsGroup.MaximumHeight;
		}
		// Runs after the final height is set, so the scroll view works from the capped size.
		this.GuiModuleNamesScrollView.OnPositionRecomputed();
	}

	private AgeTransform.RefreshTableItem<RuntimeModule> setupGuiModuleNameDelegate;

	private void SetupGuiModuleName(AgeTransform tableItem, RuntimeModule runtimeModule, int index)
	{
		// Takes the first label found among the row's children.
		AgePrimitiveLabel guiModuleNameLabel = tableItem.GetComponentInChildren<AgePrimitiveLabel>();
		AgeTooltip guiModuleNameTooltip = tableItem.AgeTooltip;
		// Rows 0, 20, 40 and so on set StartNewMesh, which splits the rows into runs of twenty.
		if(index % 20 == 0)
		  tableItem.StartNewMesh = true;
		guiModuleNameLabel.Text = runtimeModule.Title;
		guiModuleNameTooltip.Content = runtimeModule.Description;
	}
}
