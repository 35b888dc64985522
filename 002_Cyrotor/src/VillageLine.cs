/*
 * Drives one sortable row of a village list. Bind attaches the row to a village and hooks the
 * village, garrison and converter refresh events, each of which reruns RefreshContent. It also
 * prepares the FIDS tooltips and caches the active player controller and the world positioning
 * service that ShowMinorFaction needs. RefreshContent fills the region title, minor faction, FIDS
 * outputs, leeched resource table, garrison count and turns until the next unit. Unbind removes
 * every hook and also runs from OnDestroy. Clicks store the row's village in the shared
 * CurrentVillage and send a named message to the client given to Bind.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class VillageLine : SortedLine
{
	/// <summary>
	/// Shared by every row: the village picked last through a click, a double click or the garrison
	/// shortcut.
	/// </summary>
	public static Village	CurrentVillage			= null;

	public AgePrimitiveLabel	RegionTitle;
	public AgePrimitiveImage	MinorFaction;
	public AgePrimitiveLabel	MinorFactionName;

	/// <summary>
	/// Shared prefab handed to VillageInfoPanel.RefreshResources; it has to be set before any row
	/// refreshes.
	/// </summary>
	public static Transform		ResourceLeechPrefab;

	/// <summary>
	/// Indexed in step with FidsTypes and FidsColors: output i shows property FidsTypes[i], tinted
	/// FidsColors[i].
	/// </summary>
	public AgePrimitiveLabel[]	FidsOutputs;
	public AgeTransform			ResourcesGroup;
	public AgeTransform			ResourcesTable;

	public AgePrimitiveLabel	GarrisonSize;
	public AgeControlButton		GarrisonShortcutButton;
	public AgePrimitiveLabel	NextUnitLabel;

	public AgeControlToggle		SelectionToggle;
	public AgeControlButton		DoubleClickButton;

	public Village				Village				{ get; private set; }
	public System.IComparable 	Comparable			{ get; set; }

	public string				RegionName
	{
		get
		{
			if (this.Village != null)
			{
				return this.Village.Region.LocalizedName;
			}

			// With no bound village this returns a run of Z letters, which sorts after names that
			// start with earlier letters.
			return "ZZZZZZZ";
		}
	}

	public string				VillageFaction
	{
		get
		{
			if (this.Village != null)
			{
				// Reads the label rather than the faction, so the value matches what the row
				// shows, whether truncated or replaced by the unknown-faction entry.
				return MinorFactionName.Text;
			}

			return "ZZZZZZZ";
		}
	}

	public float				VillageFood
	{
		get
		{
			if (this.Village != null)
			{
				return this.Village.PointOfInterest.GetPropertyValue(SimulationProperties.DistrictFood);
			}

			return 0f;
		}
	}

	public float				VillageIndustry
	{
		get
		{
			if (this.Village != null)
			{
				return this.Village.PointOfInterest.GetPropertyValue(SimulationProperties.DistrictIndustry);
			}

			return 0f;
		}
	}

	public float				VillageScience
	{
		get
		{
			if (this.Village != null)
			{
				return this.Village.PointOfInterest.GetPropertyValue(SimulationProperties.DistrictScience);
			}

			return 0f;
		}
	}

	public float				VillageDust
	{
		get
		{
			if (this.Village != null)
			{
				return this.Village.PointOfInterest.GetPropertyValue(SimulationProperties.DistrictDust);
			}

			return 0f;
		}
	}

	public float				VillageEmpirePoint
	{
		get
		{
			if (this.Village != null)
			{
				return this.Village.PointOfInterest.GetPropertyValue(SimulationProperties.DistrictCityPoint);
			}

			return 0f;
		}
	}

	public int					VillageResources
	{
		get
		{
			if (this.Village != null)
			{
				// Counts only resources whose visibility technology the village's empire has
				// researched.
				List<PointOfInterest> visibleResources = this.GetVisibleResources();

				return visibleResources.Count;
			}

			return 0;
		}
	}

	public float				VillageGarrison
	{
		get
		{
			if (this.Village != null)
			{
				return this.Village.CurrentUnitSlot;
			}

			return 0f;
		}
	}

	/// Property exposed to UI

	public float				UnitSpawn
	{
		get
		{
			if (this.Village != null)
			{
				Cyrotor.Unity.Game.IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();

				// Turns left before the village spawns its next unit, measured from the game's
				// current turn.
				return this.Village.GetRemainingTurnBeforeUnitSpawn((gameService.Game as Game).Turn);
			}

			return 0f;
		}
	}

	/// <summary>
	/// Parallel lists: definition i pairs with value i. Both are created in Bind and dropped in
	/// Unbind.
	/// </summary>
	private System.Collections.Generic.List<ResourceDefinition> leechedResourceDefinitions;
	private System.Collections.Generic.List<float>				leechedResourceValues;

	/// <summary>
	/// Per-row callback for the resource table. It is created in Bind and passed to
	/// VillageInfoPanel.RefreshResources.
	/// </summary>
	private AgeTransform.RefreshTableItem<ResourceDefinition>	updateResourceDelegate;

	public ConstructionQueue	ConstructionQueue			{ get; private set; }
	public PlayerController		PlayerController			{ get; private set; }
	public IWorldPositionningService	WorldPositionningService	{ get; set; }

	/// <summary>
	/// Receives the messages sent by the three click callbacks.
	/// </summary>
	private GameObject						selectionClient				= null;

	/// <summary>
	/// Scratch buffer that receives the truncated faction title.
	/// </summary>
	private string							temp						= string.Empty;

	/// <summary>
	/// Shared property names for the FIDS outputs. Bind and RefreshContent both index it without a
	/// null check, so it must be filled first.
	/// </summary>
	static public List<string>				FidsTypes					= null;
	public static List<Color>				FidsColors					= null;

	public void Bind(Village village, GameObject client)
	{
		// Rebinding releases the old village first; otherwise its events would keep refreshing
		// this row.
		if (this.Village != null)
		{
			this.Unbind();
		}

		this.Village							= village;
		this.Village.Refreshed					+= this.Village_Refreshed;
		((IGarrison)this.Village).StandardUnitCollectionChange	+= this.Garrison_Refreshed;

		// Only villages that have a converter get this extra hook, and Unbind tests the same
		// condition before unhooking.
		if (this.Village.Converter != null)
		{
			this.Village.Converter.Refreshed	+= this.Simulation_Refreshed;
		}

		// Save GUI client
		this.selectionClient				= client;

		// Set OnActivateObject on button and toggle
		if (this.GarrisonShortcutButton != null)
		{
			this.GarrisonShortcutButton.OnActivateObject	= this.gameObject;
		}

		// Tooltips
		for (int i = 0; i < this.FidsOutputs.Length; ++i)
		{
			// Stops at the first output that has no tooltip, so every output after it is left
			// untouched.
			if (this.FidsOutputs[i].AgeTransform.AgeTooltip == null)
			{
				break;
			}

			SimulationPropertyTooltipData simulationPropertyTooltipData = this.FidsOutputs[i].AgeTransform.AgeTooltip.ClientData as SimulationPropertyTooltipData;
			// Tooltip data is created once per output and reused: later binds only point its
			// Context at the new point of interest.
			if (simulationPropertyTooltipData == null)
			{
				this.FidsOutputs[i].AgeTransform.AgeTooltip.Class	= "FIDS";
				this.FidsOutputs[i].AgeTransform.AgeTooltip.Content	= FidsTypes[i];
				simulationPropertyTooltipData						= new SimulationPropertyTooltipData(FidsTypes[i], GuiSimulation.Instance.FIMSTooltipTotal[i], this.Village.PointOfInterest);
				this.FidsOutputs[i].AgeTransform.AgeTooltip.ClientData	= simulationPropertyTooltipData;
			}
			else
			{
				simulationPropertyTooltipData.Context					= this.Village.PointOfInterest;
			}
		}

		Cyrotor.Unity.Game.IGameService gameService	= Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();
		// Cached for ShowMinorFaction, which tests exploration against this player's empire bits.
		this.PlayerController							= gameService.Game.Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
		this.WorldPositionningService					= gameService.Game.Services.GetService<IWorldPositionningService>();

		this.leechedResourceDefinitions	= new System.Collections.Generic.List<ResourceDefinition>();
		this.leechedResourceValues		= new System.Collections.Generic.List<float>();

		this.updateResourceDelegate		= new AgeTransform.RefreshTableItem<ResourceDefinition>(this.UpdateResource);
	}

	public void Unbind()
	{
		// These lines run whether or not a village is bound; the village teardown below is skipped
		// when none is.
		this.PlayerController			= null;
		this.WorldPositionningService	= null;

		if (this.Village != null)
		{
			// Delete resource list
			this.updateResourceDelegate = null;

			this.leechedResourceDefinitions.Clear();
			this.leechedResourceValues.Clear();

			this.leechedResourceDefinitions	= null;
			this.leechedResourceValues		= null;

			// Unhooking happens before Village is cleared, because every hook is reached through
			// it.
			if (this.Village.Converter != null)
			{
				this.Village.Converter.Refreshed		-= this.Simulation_Refreshed;
			}

			((IGarrison)this.Village).StandardUnitCollectionChange	-= this.Garrison_Refreshed;
			this.Village.Refreshed				-= this.Village_Refreshed;
			this.Village						= null;
		}

		// Reset OnActivateObject on button and toggle
		this.selectionClient				= null;

		if (this.GarrisonShortcutButton != null)
		{
			this.GarrisonShortcutButton.OnActivateObject		= null;
		}

		SimulationPropertyTooltipData tooltipData;
		// Detaches each tooltip's data from the released village's point of interest.
		for (int i = 0; i < this.FidsOutputs.Length; ++i)
		{
			if (this.FidsOutputs[i].AgeTransform.AgeTooltip == null)
			{
				continue;
			}

			tooltipData = this.FidsOutputs[i].AgeTransform.AgeTooltip.ClientData as SimulationPropertyTooltipData;
			if (tooltipData != null)
			{
				tooltipData.Context	= null;
			}
		}

		// Reset table
		this.ResourcesTable.DestroyAllChildren();

		// The resource rows are destroyed just above, and then the shared GuiSimulation instance
		// is cleared as well.
		GuiSimulation.Instance.Clear();
	}

	public void DisableIfGarrisonIsInEncounter()
	{
		// A garrison locked in battle disables the whole row and explains why in its tooltip.
		// Otherwise only the tooltip text is cleared, and Enable is not touched.
		if (this.Village.IsInEncounter)
		{
			this.AgeTransform.Enable		= false;

			AgeTooltip ageTooltip			= this.AgeTransform.AgeTooltip;
			if (ageTooltip != null)
			{
				ageTooltip.Content			= AgeLocalizer.Instance.LocalizeString("%CityLockedInBattleDescription");
			}
		}
		else
		{
			AgeTooltip ageTooltip			= this.AgeTransform.AgeTooltip;
			if (ageTooltip != null)
			{
				ageTooltip.Content			= null;
			}
		}
	}

	public void DisableIfNoSlotLeft()
	{
		// The village counts as full once current slots reach the maximum, for example 4 of 4: the
		// count turns red and the shortcut tooltip says the village is full. Otherwise the count
		// goes back to white, and Enable is not touched.
		if (this.Village.CurrentUnitSlot >= this.Village.MaximumUnitSlot)
		{
			this.AgeTransform.Enable		= false;

			this.GarrisonSize.TintColor		= Color.red;

			AgeTooltip ageTooltip			= this.GarrisonShortcutButton.AgeTransform.AgeTooltip;
			if (ageTooltip != null)
			{
				ageTooltip.Content			= AgeLocalizer.Instance.LocalizeString("%VillageFullDescription");
			}
		}
		else
		{
			this.GarrisonSize.TintColor		= Color.white;

			AgeTooltip ageTooltip			= this.GarrisonShortcutButton.AgeTransform.AgeTooltip;
			if (ageTooltip != null)
			{
				ageTooltip.Content			= null;
			}
		}
	}

	public void RefreshContent()
	{
		// Nothing is drawn until a village that has a region is bound.
		if (this.Village != null && this.Village.Region != null)
		{
			IGuiService guiService					= Cyrotor.Unity.Framework.Services.GetService<IGuiService>();
			Cyrotor.Unity.Gui.IGuiPanelHelper guiPanelHelper	= guiService.GuiPanelHelper;
			Cyrotor.Diagnostics.Assert(guiPanelHelper != null, "Unable to access GuiPanelHelper");

			this.RegionTitle.Text										= this.Village.Region.LocalizedName;

			this.ShowMinorFaction();

			// Walks FidsTypes but writes only as many outputs as exist, so extra types are
			// skipped.
			for (int i = 0; i < VillageLine.FidsTypes.Count; ++i)
			{
				if (i < this.FidsOutputs.Length)
				{
					float fimsValue									= this.Village.PointOfInterest.GetPropertyValue(VillageLine.FidsTypes[i]);
					this.FidsOutputs[i].Text						= GuiFormater.FormatGui(fimsValue, false, false, false, 0);
					this.FidsOutputs[i].TintColor					= VillageLine.FidsColors[i];
				}
			}

			VillageInfoPanel.RefreshResources(this.Village, this.leechedResourceDefinitions, this.leechedResourceValues, this.ResourcesTable, VillageLine.ResourceLeechPrefab, null, this.updateResourceDelegate);

			// Shows current over maximum unit slots, for example 2/4.
			this.GarrisonSize.Text						= GuiFormater.FormatGui(this.Village.CurrentUnitSlot) + "/" + GuiFormater.FormatGui(this.Village.MaximumUnitSlot);

			Cyrotor.Unity.Game.IGameService gameService	= Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();
			float gap										= this.Village.GetRemainingTurnBeforeUnitSpawn((gameService.Game as Game).Turn);
			// A gap above one turn, such as 3, takes the plural text; a gap of 1, 0 or a fraction
			// takes the singular text.
			if (gap > 1f)
			{
				this.NextUnitLabel.Text						= string.Format(AgeLocalizer.Instance.LocalizeString("%VillageNextUnitFormatPlural"), gap.ToString());
			}
			else
			{
				this.NextUnitLabel.Text						= string.Format(AgeLocalizer.Instance.LocalizeString("%VillageNextUnitFormatSingle"), gap.ToString());
			}
		}
	}

	protected virtual void OnDestroy()
	{
		this.Unbind();
	}

	private void Village_Refreshed(object sender)
	{
		this.RefreshContent();
	}

	private void Garrison_Refreshed(object sender, System.ComponentModel.CollectionChangeEventArgs e)
	{
		this.RefreshContent();
	}

	/// <summary>
	/// Resources without a VisibilityTechnology entry are never listed. The technology is checked
	/// against the village's own empire, not the active player's.
	/// </summary>
	private List<PointOfInterest> GetVisibleResources()
	{
		System.Collections.Generic.List<PointOfInterest> visibleResources	= new System.Collections.Generic.List<PointOfInterest>();

		// #GuiVisibility
		DepartmentOfScience doScience										= this.Village.Empire.GetAgency<DepartmentOfScience>();

		System.Collections.ObjectModel.ReadOnlyCollection<PointOfInterest> resources	= GuiSimulation.Instance.FilterRegionResources(this.Village.Region);
		for (int i = 0; i < resources.Count; ++i)
		{
			string visibilityTechnology										= string.Empty;
			if (resources[i].PointOfInterestDefinition.TryGetValue("VisibilityTechnology", out visibilityTechnology) && (doScience.GetTechnologyState(visibilityTechnology) == DepartmentOfScience.ConstructibleElement.State.Researched))
			{
				visibleResources.Add(resources[i]);
			}
		}

		return visibleResources;
	}

	private void OnDoubleClickLineCB(GameObject obj)
	{
		// All three callbacks follow the same steps: store the village globally, switch this row's
		// toggle on, then notify the client by message name.
		VillageLine.CurrentVillage				= this.Village;

		this.SelectionToggle.State				= true;

		if (this.selectionClient != null)
		{
			this.selectionClient.SendMessage("OnDoubleClickVillageLine");
		}
	}

	private void OnSwitchLine(GameObject obj)
	{
		VillageLine.CurrentVillage				= this.Village;

		this.SelectionToggle.State				= true;

		if (this.selectionClient != null)
		{
			this.selectionClient.SendMessage("OnSelectVillage");
		}
	}

	private void OnGarrisonShortcutCB(GameObject obj)
	{
		VillageLine.CurrentVillage				= this.Village;

		this.SelectionToggle.State				= true;

		if (this.selectionClient != null)
		{
			this.selectionClient.SendMessage("OnVillageGarrisonShortcut");
		}
	}

	private void RefreshMinorFaction(Cyrotor.StaticString factionName)
	{
		// Get gui service
		Cyrotor.Unity.Gui.IGuiService guiService				= Cyrotor.Unity.Framework.Services.GetService<IGuiService>();
		Cyrotor.Unity.Gui.IGuiPanelHelper guiPanelHelper		= guiService.GuiPanelHelper;
		Cyrotor.Diagnostics.Assert(guiPanelHelper != null, "Unable to access GuiPanelHelper");

		Cyrotor.Unity.Gui.GuiElement guiElement;

		if (guiPanelHelper.TryGetGuiElement(factionName, out guiElement))
		{
			// The localized title is truncated with '.' to fit the label, and the result goes into
			// the temp field.
			AgeUtils.TruncateString(AgeLocalizer.Instance.LocalizeString(guiElement.Title), this.MinorFactionName, out this.temp, '.');
			this.MinorFactionName.Text						= this.temp;
			this.MinorFactionName.AgeTransform.AgeTooltip.Class	= string.Empty;
			this.MinorFactionName.AgeTransform.AgeTooltip.Content	= guiElement.Description;

			UnityEngine.Texture2D texture;
			if (guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out texture))
			{
				this.MinorFaction.Image		= texture;
				this.MinorFaction.AgeTransform.AgeTooltip.Copy(this.MinorFactionName.AgeTransform.AgeTooltip);
			}
		}
	}

	private void ShowMinorFaction()
	{
		// Cleared first, so a region with no minor empire, or a failed lookup, leaves the faction
		// blank.
		this.MinorFaction.Image				= null;
		this.MinorFactionName.Text			= string.Empty;

		if (this.Village.Region.MinorEmpire != null)
		{
			BarbarianCouncil barbarianCouncil	= this.Village.Region.MinorEmpire.GetAgency<BarbarianCouncil>();

			bool isExplored						= false;
			// The faction counts as explored once any of the minor empire's villages stands on a
			// tile whose exploration bits overlap the active player's empire bits.
			for (int i = 0; i < barbarianCouncil.Villages.Count; ++i)
			{
				if ((this.WorldPositionningService.GetExplorationBits(barbarianCouncil.Villages[i].WorldPosition) & this.PlayerController.Empire.Bits) > 0)
				{
					isExplored					= true;
					break;
				}
			}

			if (isExplored)
			{
				if (this.Village.Region.MinorEmpire.Faction != null)
				{
					this.RefreshMinorFaction(this.Village.Region.MinorEmpire.Faction.Name);
				}
			}
			else
			{
				// An unexplored faction shows the generic unknown-faction entry instead of its
				// real name.
				this.RefreshMinorFaction("MinorFactionUnknown");
			}
		}
	}

	private void Simulation_Refreshed(object sender)
	{
		this.RefreshContent();
	}

	/// <summary>
	/// The table calls this for each row. The index addresses both leech lists, so they need at
	/// least as many entries as the table has rows.
	/// </summary>
	private void UpdateResource(AgeTransform tableitem, ResourceDefinition resourcePoint, int index)
	{
		ResourceLeech resourceLeech						= tableitem.GetComponent<ResourceLeech>();
		if (resourceLeech != null)
		{
			resourceLeech.RefreshContent(this.leechedResourceDefinitions[index], this.leechedResourceValues[index], this.Village.Converter);
			// Anchors the resource tooltip to the whole table rather than to the small row.
			resourceLeech.AgeTransform.AgeTooltip.Anchor	= this.ResourcesTable;
		}
	}
}
