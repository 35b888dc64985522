/*
 * Fills one slot of a minor faction list, either with an assimilated faction or as an empty
 * placeholder. SetupFactionSlot shows the active group. It gets the faction's title and portrait
 * through the GUI panel helper, the empire's count of converted or pacified villages, and the unit
 * body whose affinity matches the faction's. It also loads the faction's simulation effects into
 * the effect mapper. SetupEmptySlot shows the empty group instead. Both wire the visible button to
 * call OnSelectMinorFactionSlotCB on the client with the slot index, and Cleanup, also run from
 * OnDestroy, drops those client links and unloads the effects.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.Simulation;
using Cyrotor.Unity.Gui.SimulationEffect;
using Cyrotor.Unity.Localization;
using System;
using System.Collections.Generic;
using UnityEngine;

public class MinorFactionSlot : MonoBehaviour
{
	public AgePrimitiveImage FactionPortrait;

	public AgePrimitiveLabel FactionName;

	public AgeTransform VillagesCountGroup;

	public AgePrimitiveLabel VillagesCountLabel;

	public AgePrimitiveImage UnlockPortrait;

	public AgePrimitiveLabel UnlockName;

	public AgePrimitiveLabel UnlockClass;

	public AgeControlButton ActiveSlotGroup;

	public AgeControlButton EmptySlotGroup;

	public AgeControlScrollView EffectsScrollview;

	public AgeTransform EffectsTransform;

	public GuiEffectMapper GuiEffectMapper;

	/// <summary>
	/// Faction currently shown; set by SetupFactionSlot and reset to null by SetupEmptySlot.
	/// </summary>
	public Faction AssimilatedFaction
	{
		get;
		private set;
	}

	/// <summary>
	/// Reused buffer that the simulation parser fills and GuiEffectMapper reads; it is cleared
	/// before each parse and in Cleanup.
	/// </summary>
	private List<EffectDescription> effectDescriptions = new List<EffectDescription>();

	/// <summary>
	/// Detaches both buttons from their client so a destroyed or reused slot no longer calls back
	/// into it, then empties the effect list. GuiEffectMapper is used without a null check here, so
	/// it must be assigned.
	/// </summary>
	public void Cleanup()
	{
		if (this.EmptySlotGroup != null)
		{
			this.EmptySlotGroup.OnActivateObject = null;
		}
		if (this.ActiveSlotGroup != null)
		{
			this.ActiveSlotGroup.OnActivateObject = null;
		}
		this.effectDescriptions.Clear();
		this.GuiEffectMapper.UnloadEffects();
	}

	public void SetupFactionSlot(Faction faction, int slot, GameObject client, Empire empire)
	{
		this.AssimilatedFaction = faction;
		IGuiService service = Services.GetService<IGuiService>();
		Diagnostics.Assert(service != null);
		IGuiPanelHelper guiPanelHelper = service.GuiPanelHelper;
		Diagnostics.Assert(guiPanelHelper != null, "Unable to access GuiPanelHelper");
		IDatabase<UnitBodyDefinition> database = Databases.GetDatabase<UnitBodyDefinition>(false);
		Diagnostics.Assert(database != null);
		// Fetched up front, but only used below when the faction has a GUI element.
		UnitBodyDefinition[] values = database.GetValues();
		if (this.ActiveSlotGroup != null)
		{
			this.ActiveSlotGroup.AgeTransform.Visible = true;
		}
		if (this.EmptySlotGroup != null)
		{
			this.EmptySlotGroup.AgeTransform.Visible = false;
		}
		Diagnostics.Assert(this.FactionName != null);
		Diagnostics.Assert(this.FactionPortrait != null);
		GuiElement guiElement;
		// Without a GUI element for the faction, only the raw name is shown, and the village count
		// and unlock fields keep whatever they held before.
		if (guiPanelHelper.TryGetGuiElement(faction.Name, out guiElement))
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
			// The village count is only touched when an empire and both widgets exist; otherwise
			// it keeps its previous state. A count of 0 hides the group, while for example 3 shows
			// the group with 3 formatted by GuiFormater.
			if (empire != null && this.VillagesCountGroup != null && this.VillagesCountLabel != null)
			{
				DepartmentOfTheInterior agency = empire.GetAgency<DepartmentOfTheInterior>();
				if (agency != null)
				{
					int numberOfConvertedOrPacifiedVillage = agency.GetNumberOfConvertedOrPacifiedVillage(faction as MinorFaction, true);
					if (numberOfConvertedOrPacifiedVillage > 0)
					{
						this.VillagesCountGroup.Visible = true;
						this.VillagesCountLabel.Text = GuiFormater.FormatGui(numberOfConvertedOrPacifiedVillage);
					}
					else
					{
						this.VillagesCountGroup.Visible = false;
					}
				}
			}
			UnitBodyDefinition unitBodyDefinition = null;
			if (values != null)
			{
				Diagnostics.Assert(faction.Affinity != null);
				// Array.Find returns the first body whose affinity name equals the faction's, or
				// null when none matches, which leads to the "-" fallback below.
				unitBodyDefinition = Array.Find<UnitBodyDefinition>(values, (UnitBodyDefinition definition) => definition.Affinity != null && definition.Affinity.Name == faction.Affinity.Name);
			}
			Diagnostics.Assert(this.UnlockName != null);
			Diagnostics.Assert(this.UnlockPortrait != null);
			// The portrait and class label are only overwritten when their texture or subcategory
			// element is found, so a miss leaves the previous image or text in place.
			if (unitBodyDefinition != null && guiPanelHelper.TryGetGuiElement(unitBodyDefinition.Name, out guiElement))
			{
				this.UnlockName.Text = guiElement.Title;
				if (guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Large, out image))
				{
					this.UnlockPortrait.Image = image;
				}
				if (guiPanelHelper.TryGetGuiElement(unitBodyDefinition.SubCategory, out guiElement))
				{
					this.UnlockClass.Text = guiElement.Title;
				}
				AgeTooltip ageTooltip = this.UnlockPortrait.AgeTransform.AgeTooltip;
				if (ageTooltip != null)
				{
					ageTooltip.Class = unitBodyDefinition.TooltipClass;
					ageTooltip.Content = unitBodyDefinition.Name;
					ageTooltip.ClientData = unitBodyDefinition;
				}
			}
			else
			{
				// Reached when no unit body matches the affinity or the matched body has no GUI
				// element.
				this.UnlockName.Text = "-";
				this.UnlockClass.Text = string.Empty;
				this.UnlockPortrait.Image = null;
			}
		}
		else
		{
			this.FactionName.Text = faction.Name;
			this.FactionPortrait.Image = null;
		}
		this.effectDescriptions.Clear();
		if (faction is IDescriptorEffectProvider)
		{
			service.GuiSimulationParser.ParseSimulationDescriptor(faction, this.effectDescriptions, null, false, false);
			this.GuiEffectMapper.LoadEffects(this.effectDescriptions, true);
			// Content height is the effect list height plus its top margin, e.g. 240 + 8 gives
			// 248. The scroll view is then reset to the top so an earlier scroll offset does not
			// carry over.
			this.EffectsTransform.Height = this.GuiEffectMapper.EffectsList.Height + this.GuiEffectMapper.EffectsList.PixelMarginTop;
			this.EffectsScrollview.ResetUp();
		}
		else
		{
			this.GuiEffectMapper.UnloadEffects();
		}
		if (this.ActiveSlotGroup != null)
		{
			// The slot index travels as a string in OnActivateData, so the client gets text rather
			// than an int.
			this.ActiveSlotGroup.OnActivateMethod = "OnSelectMinorFactionSlotCB";
			this.ActiveSlotGroup.OnActivateObject = client;
			this.ActiveSlotGroup.OnActivateData = slot.ToString();
		}
	}

	public void SetupEmptySlot(int slot, GameObject client)
	{
		this.AssimilatedFaction = null;
		if (this.ActiveSlotGroup != null)
		{
			this.ActiveSlotGroup.AgeTransform.Visible = false;
		}
		if (this.EmptySlotGroup != null)
		{
			this.EmptySlotGroup.AgeTransform.Visible = true;
			this.EmptySlotGroup.OnActivateMethod = "OnSelectMinorFactionSlotCB";
			this.EmptySlotGroup.OnActivateObject = client;
			this.EmptySlotGroup.OnActivateData = slot.ToString();
		}
	}

	/// <summary>
	/// Initializes the effect mapper once at startup; if no GUI service exists at that point, the
	/// mapper is left uninitialized.
	/// </summary>
	protected virtual void Awake()
	{
		IGuiService service = Services.GetService<IGuiService>();
		if (service != null)
		{
			this.GuiEffectMapper.Initialize(service, true);
		}
	}

	protected virtual void OnDestroy()
	{
		this.Cleanup();
	}
}
