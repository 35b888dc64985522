/*
 * Fills one list row for a minor faction. The row shows the faction's name and portrait from its
 * GUI element, or its raw name with no portrait, along with its converted or pacified village
 * count and its assimilation status. A faction assimilated in a different slot is disabled and
 * dimmed. The toggle is wired to call "OnSelectItemCB" on the client with the faction as data, and
 * OnDestroy clears those references.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class MinorFactionItem : MonoBehaviour
{
	public MinorFaction MinorFaction { get; set; }

	public AgeTransform AgeTransform;

	public AgePrimitiveImage FactionPortrait;

	public AgePrimitiveLabel FactionName;

	public AgeTransform VillagesCountGroup;

	public AgePrimitiveLabel VillagesCountLabel;

	public AgeControlToggle Toggle;

	public AgeTransform StatusGroup;

	public AgePrimitiveLabel StatusName;

	public AgePrimitiveImage DisabledForeground;

	public bool IsAssimilated { get; private set; }

	public void SetupFactionItem(MinorFaction minorFaction, bool assimilated, int originSlot, int assimilationSlot, DepartmentOfTheInterior departmentOfTheInterior, GameObject client)
	{
		this.MinorFaction = minorFaction;
		IGuiService service = Cyrotor.Unity.Framework.Services.GetService<IGuiService>();
		Diagnostics.Assert(service != null);
		IGuiPanelHelper guiPanelHelper = service.GuiPanelHelper;
		Diagnostics.Assert(guiPanelHelper != null, "Unable to access GuiPanelHelper");
		Diagnostics.Assert(this.FactionName != null);
		Diagnostics.Assert(this.FactionPortrait != null);
		Cyrotor.Unity.Gui.GuiElement guiElement;
		// Without a GUI element the raw faction name is shown and the portrait is cleared.
		if (guiPanelHelper.TryGetGuiElement(this.MinorFaction.Name, out guiElement))
		{
			this.FactionName.Text = guiElement.Title;
			Texture2D image;
			if (guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Large, out image))
			{
				this.FactionPortrait.Image = image;
			}
			else
			{
				this.FactionPortrait.Image = null;
			}
		}
		else
		{
			this.FactionName.Text = (string)this.MinorFaction.Name;
			this.FactionPortrait.Image = null;
		}
		int numberOfConvertedOrPacifiedVillage = departmentOfTheInterior.GetNumberOfConvertedOrPacifiedVillage(this.MinorFaction, true);
		this.VillagesCountLabel.Text = GuiFormater.FormatGui(numberOfConvertedOrPacifiedVillage);
		this.IsAssimilated = assimilated;
		this.StatusGroup.Visible = this.IsAssimilated;
		if (this.IsAssimilated)
		{
			// Equal slots mean the faction is assimilated in this very slot, so the row stays
			// enabled with no overlay.
			if (originSlot == assimilationSlot)
			{
				this.StatusName.Text = "%MinorRaceCurrentlyAssimilatedTitle";
				this.AgeTransform.Enable = true;
				this.DisabledForeground.AgeTransform.Alpha = 0f;
			}
			else
			{
				// The slot is shown one-based: assimilationSlot 2 replaces "$Slot" with "3".
				this.StatusName.Text = AgeLocalizer.Instance.LocalizeString("%MinorRaceAssignedToSlotFormat").Replace("$Slot", (assimilationSlot + 1).ToString());
				this.AgeTransform.Enable = false;
				this.DisabledForeground.AgeTransform.Alpha = 0.5f;
			}
		}
		else
		{
			// A faction that is not assimilated has its status hidden and its row enabled.
			this.AgeTransform.Enable = true;
			this.DisabledForeground.AgeTransform.Alpha = 0f;
		}
		// When the toggle switches, it calls the method named OnSelectItemCB on client, with
		// MinorFaction as its data object.
		this.Toggle.OnSwitchObject = client;
		this.Toggle.OnSwitchMethod = "OnSelectItemCB";
		this.Toggle.OnSwitchDataObject = this.MinorFaction;
	}

	protected void OnDestroy()
	{
		// Clearing these leaves the toggle holding no reference to the client or the faction once
		// this row is destroyed.
		this.Toggle.OnSwitchObject = null;
		this.Toggle.OnSwitchDataObject = null;
	}
}
