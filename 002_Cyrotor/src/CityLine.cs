/*
 * A row in a sorted city list that shows one city's name, population growth, approval,
 * per-resource outputs, visible region resources, current construction, garrison and anti-spy
 * level, and forwards the row's button actions. Bind attaches the row to a city, subscribes to
 * city, empire, garrison, construction-queue and treasury events, and prepares tooltips. Each of
 * those events calls RefreshContent, which rewrites the widgets from the city's simulation
 * properties. Unbind detaches the same handlers and clears tooltip contexts, and OnDestroy calls
 * it. The Disable* checks only hold if they run after RefreshContent, because each refresh
 * re-enables the row; the shortcut callbacks store the chosen city in the static CurrentCity
 * before messaging the selection client.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.WorldGenerator;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text.RegularExpressions;
using UnityEngine;

public class CityLine : SortedLine
{
	/// <summary>
	/// Prefab that ShowResources instantiates in ResourcesTable, one for each visible resource
	/// entry.
	/// </summary>
	public static Transform ResourceOccurencePrefab;
  /// <summary>
  /// Shared by every line: the shortcut, double-click and switch callbacks store their city here
  /// before messaging the selection client, so the receiver can read which city was picked.
  /// </summary>
  public static City CurrentCity = null;
	public AgePrimitiveLabel CityTitle;
	public AgeTransform PopulationSubGroup;
	public AgePrimitiveLabel PopulationValue;
  public AgeTransform PopulationGainImage;
  public AgeTransform PopulationStableImage;
  public AgeTransform PopulationLossImage;
  public AgeTransform PopulationTurnsHourglass;
  public AgeTransform GaugePopulationTooltip;
  public AgeControlButton PopulationBuyoutButton;
  public AgePrimitiveLabel PopulationTurnsValue;
	public AgeTransform ApprovalGaugeTooltip;
	public AgeTransform ApprovalGauge;
  public AgePrimitiveLabel ApprovalState;
  public AgeControlButton PopulationSacrificeButton;
	public HeroCard HeroCard;
	public AgePrimitiveImage MinorFaction;
	public AgePrimitiveLabel MinorFactionName;
  public AgeControlButton PopulationShortcutButton;
  /// <summary>
  /// Static lists indexed in parallel. In RefreshContent, entry i of FidsTypes, FidsPopulations and
  /// FidsColors feeds FidsOutputs[i] and FidsPopulation[i]. Bind also uses FidsTypes[i] as the
  /// tooltip content of output i.
  /// </summary>
  public static List<string> FidsTypes = null;
  public AgePrimitiveLabel[] FidsOutputs;
  public static List<string> FidsPopulations = null;
  public AgePrimitiveLabel[] FidsPopulation;
  public static List<Color> FidsColors = null;
  public AgeTransform ResourcesGroup;
  public AgeTransform ResourcesTable;
  public AgePrimitiveImage ConstructionImage;
	public AgePrimitiveLabel ConstructionName;
	public AgePrimitiveImage ConstructionTurnIcon;
	public AgePrimitiveLabel ConstructionTurns;
	public AgeControlButton ConstructionShortcutButton;
	public AgePrimitiveLabel GarrisonSize;
  public AgeControlButton GarrisonShortcutButton;
	public AIDropList AIDropList;
	public AgeControlToggle SelectionToggle;
	public AgeControlButton DoubleClickButton;
	public AgeTransform BuyoutIcon;
  public AgeTransform AntiSpyGaugeTooltip;
  public AgeTransform AntiSpyGauge;
  public AgePrimitiveLabel AntiSpyValue;
  public AgeControlButton BuyoutButton;
  public Color ColorIfBesieged;
  private DepartmentOfTheTreasury departmentOfTheTreasury;
  /// <summary>
  /// Scratch list shared by all instances; RefreshContent clears it before each pass to
  /// QueueGuiItem.GetConstructionTurnInfos.
  /// </summary>
  private static List<ConstructionResourceStock> emptyList = new List<ConstructionResourceStock>();
  private GuiHero guiHero;
  private GameObject selectionClient;
  /// <summary>
  /// Anti-spy tooltip data. Bind creates it only when the DLC check passes, RefreshContent
  /// retargets its context, and Unbind clears it.
  /// </summary>
  private SimulationPropertyTooltipData antiSpyData;
  /// <summary>
  /// Output buffer for AgeUtils.TruncateString in RefreshMinorFaction.
  /// </summary>
  private string temp = string.Empty;

	/// <summary>
	/// Looks up the component on each access. A missing component raises the assertion, and null is
	/// returned.
	/// </summary>
	public override AgeTransform AgeTransform
	{
		get
		{
			AgeTransform component = base.GetComponent<AgeTransform>();
			if (component == null)
				Diagnostics.Assert(component != null, "The CityLine does not contain a AgeTransform component");

			return component;
		}
	}
	public City City { get; private set; }

  public IComparable Comparable { get; set; }

  /// <summary>
  /// Strips every backslash-four-digits-backslash sequence from the title, so the value compares on
  /// the visible text only.
  /// </summary>
  public string CityName { get { return GetNoSymbolString(this.CityTitle.Text); } }
	/// <summary>
	/// These numeric keys return 0 when no city is bound.
	/// </summary>
	public float CityPop { get { if (this.City != null) return this.City.GetPropertyValue(SimulationProperties.Population); return 0f; } }
	public float CityApproval { get { if (this.City != null) return this.City.GetPropertyValue(SimulationProperties.NetCityApproval); return 0f; } }
	/// <summary>
	/// Returns the localized title of the governor's unit profile. With no hero card, no hero or no
	/// matching GUI element it yields a string of Z characters, which falls after most names in an
	/// alphabetical ordering.
	/// </summary>
	public string CityGovernor
	{
		get
		{
			if ((this.HeroCard != null) && (this.HeroCard.Hero != null))
			{
				GuiElement guiElement;
				UnitProfile profile = this.HeroCard.Hero.UnitDesign as UnitProfile;
				IGuiService guiService = Services.GetService<IGuiService>();

				if (guiService.GuiPanelHelper.TryGetGuiElement(profile.ProfileGuiElementName, out guiElement))
					return AgeLocalizer.Instance.LocalizeString(guiElement.Title);
			}
			return "ZZZZZZZ";
		}
	}
	/// <summary>
	/// Returns the minor faction label as RefreshContent last set it, which is empty when the
	/// region has none. Unbound lines get the Z placeholder.
	/// </summary>
	public string CityFaction
	{
		get
		{
			if (this.City != null)
				return this.MinorFactionName.Text;
			return "ZZZZZZZ";
		}
	}
	public float CityFood { get { if (this.City != null) return this.City.GetPropertyValue(SimulationProperties.NetCityGrowth); return 0f; } }
	public float CityIndustry { get { if (this.City != null) return this.City.GetPropertyValue(SimulationProperties.NetCityProduction); return 0f; } }
	public float CityScience { get { if (this.City != null) return this.City.GetPropertyValue(SimulationProperties.NetCityResearch); return 0f; } }
	public float CityDust { get { if (this.City != null) return this.City.GetPropertyValue(SimulationProperties.NetCityMoney); return 0f; } }
  public float CityEmpirePoint { get { if (this.City != null) return this.City.GetPropertyValue(SimulationProperties.NetCityEmpirePoint); return 0f; } }
	/// <summary>
	/// Counts only resources whose visibility technology the empire has researched, matching what
	/// ShowResources displays.
	/// </summary>
	public int CityResources { get { if (this.City != null) return GetVisibleResources().Count; return 0; } }
	public int CityAIGovernor { get { if (this.City != null) return this.AIDropList.AItype.SelectedItem; return 0; } }
	/// <summary>
	/// Read back from the label, so it reflects the last RefreshContent. An empty or non-numeric
	/// label, as when nothing is queued, gives 0.
	/// </summary>
	public int CityConstruction
	{
		get
		{
			int constructionTurns;
			if (int.TryParse(this.ConstructionTurns.Text, out constructionTurns))
				return constructionTurns;
			return 0;
		}
	}
	/// <summary>
	/// Adds the city's own slots and its militia's slots; for example, 3 + 2 gives 5.
	/// </summary>
	public float CityGarrison
	{
		get
		{
      if (this.City != null)
        return this.City.CurrentUnitSlot + this.City.Militia.CurrentUnitSlot;
			return 0f;
		}
	}
	public ConstructionQueue ConstructionQueue { get; private set; }
	public PlayerController PlayerController { get; private set; }
	public bool ReadOnly { get; set; }
	public IWorldPositionningService WorldPositionningService { get; set; }
  /// <summary>
  /// Setting this moves the ResourcePropertyChange subscription from the old treasury to the new
  /// one. Assigning null in Unbind therefore detaches the handler, and rebinding never leaves two
  /// subscriptions.
  /// </summary>
  private DepartmentOfTheTreasury DepartmentOfTheTreasury
  {
    get
    {
      return this.departmentOfTheTreasury;
    }
    set
    {
      if (this.departmentOfTheTreasury != null)
        this.departmentOfTheTreasury.ResourcePropertyChange -= new EventHandler<ResourcePropertyChangeEventArgs>(this.DepartmentOfTheTreasury_ResourcePropertyChange);
      this.departmentOfTheTreasury = value;
      if (this.departmentOfTheTreasury == null)
        return;
      this.departmentOfTheTreasury.ResourcePropertyChange += new EventHandler<ResourcePropertyChangeEventArgs>(this.DepartmentOfTheTreasury_ResourcePropertyChange);
    }
  }
  /// <summary>
  /// Attaches the line to a city, releasing any earlier binding first so handlers are not
  /// subscribed twice. The client is the object that later receives SendMessage calls from the
  /// shortcut and order callbacks.
  /// </summary>
  public void Bind(City city, GameObject client)
	{
		if (this.City != null)
			this.Unbind();
		IGameService gameService = Services.GetService<IGameService>();
		this.PlayerController = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
		WorldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
		this.City = city;
		// Each of these events leads to RefreshContent; Unbind removes them again.
		this.City.Refreshed += City_Refreshed;
		this.City.StandardUnitCollectionChange += Garrison_Refreshed;
		if (this.City.Empire != null)
			this.City.Empire.Refreshed += Simulation_Refreshed;
    this.DepartmentOfTheTreasury = this.City.Empire.GetAgency<DepartmentOfTheTreasury>();

    // Decides the buyout button's visibility once, at bind time. RefreshContent only refreshes the
    // button while it is visible.
    CityInfoPanel.ShowHidePopulationBuyoutButton(this.PlayerController.Empire, this.City, this.PopulationBuyoutButton.AgeTransform, null, this.PopulationTurnsValue.AgeTransform, this.PopulationTurnsHourglass, this.GaugePopulationTooltip);

    DepartmentOfIndustry departmentOfIndustry = this.City.Empire.GetAgency<DepartmentOfIndustry>();
		// Kept so Unbind can remove the CollectionChanged handler from the same queue it was added
		// to.
		this.ConstructionQueue = departmentOfIndustry.GetConstructionQueue(this.City);
		if (this.ConstructionQueue != null)
			this.ConstructionQueue.CollectionChanged += ConstructionQueue_CollectionChanged;
		if (this.HeroCard != null)
		{
			if (this.City.Hero != null)
			{
				// With a hero, the inspection button is always enabled. Without one, it is enabled
				// only while the city is not in an encounter, matching the tooltip text chosen
				// below.
				this.guiHero = new GuiHero(this.City.Hero, null);
				this.HeroCard.HeroInspectionButton.AgeTransform.Enable = true;
			}
			else
			{
				this.guiHero = null;
				this.HeroCard.HeroInspectionButton.AgeTransform.Enable = !this.City.IsInEncounter;
			}
			this.HeroCard.Bind(this.guiHero, this.City.Empire, this.gameObject);
			AgeTooltip agetooltip = this.HeroCard.HeroInspectionButton.AgeTransform.AgeTooltip;
			if (agetooltip != null)
			{
				if (this.guiHero != null)
				{
					agetooltip.Class = "Unit";
					agetooltip.ClientData = this.guiHero;
					agetooltip.Content = this.guiHero.Title;
				}
				else
				{
					agetooltip.Class = string.Empty;
					if (!this.City.IsInEncounter)
						agetooltip.Content = "%HeroAssignAsGovernorDescription";
					else
						agetooltip.Content = "%CityLockedInBattleDescription";
				}
			}
		}
		this.selectionClient = client;
		if (this.ConstructionShortcutButton != null)
			this.ConstructionShortcutButton.OnActivateObject = this.gameObject;
		if (this.GarrisonShortcutButton != null)
			this.GarrisonShortcutButton.OnActivateObject = this.gameObject;
    if (this.PopulationShortcutButton != null)
      this.PopulationShortcutButton.OnActivateObject = this.gameObject;
    this.AIDropList.Bind(this.City, this.selectionClient);
		// Tooltip data is created on the first bind of a slot and afterwards only retargeted to
		// the new city. The loop stops at the first output without a tooltip, leaving later
		// outputs untouched.
		for (int index = 0; index < FidsOutputs.Length; ++index)
		{
			if (FidsOutputs[index].AgeTransform.AgeTooltip == null)
				break;
			var data = FidsOutputs[index].AgeTransform.AgeTooltip.ClientData as SimulationPropertyTooltipData;
			if (data == null)
			{
				FidsOutputs[index].AgeTransform.AgeTooltip.Class = "FIDS";
				FidsOutputs[index].AgeTransform.AgeTooltip.Content = FidsTypes[index];
				data = new SimulationPropertyTooltipData(FidsTypes[index], GuiSimulation.Instance.FIMSTooltipTotal[index], this.City);
				FidsOutputs[index].AgeTransform.AgeTooltip.ClientData = data;
			}
			else
				data.Context = this.City;
		}

		// Refresh also Approval Tooltip
		if (this.ApprovalGaugeTooltip.AgeTooltip != null)
		{
			this.ApprovalGaugeTooltip.AgeTooltip.Class = "FIDS";
			this.ApprovalGaugeTooltip.AgeTooltip.Content = "none";
			// Builds a fresh data object on every bind. It lists the net, gross and upkeep
			// approval properties in one comma-separated string, with the upkeep entry prefixed by
			// '!'.
			this.ApprovalGaugeTooltip.AgeTooltip.ClientData = new SimulationPropertyTooltipData(SimulationProperties.NetCityApproval, string.Format("{0},{1},!{2}", SimulationProperties.NetCityApproval, SimulationProperties.CityApproval, SimulationProperties.CityApprovalUpkeep), this.City);
		}

		if (this.ApprovalState.AgeTransform.AgeTooltip != null)
		{
			this.ApprovalState.AgeTransform.AgeTooltip.Class = "Descriptor";
			this.ApprovalState.AgeTransform.AgeTooltip.ClientData = this.City;
		}

    if (this.ApprovalGaugeTooltip.AgeTooltip != null)
    {
      SimulationPropertyTooltipData data = this.ApprovalGaugeTooltip.AgeTooltip.ClientData as SimulationPropertyTooltipData;
      if (data != null)
        data.Context = this.City;
    }
    if (this.ApprovalState.AgeTransform.AgeTooltip != null)
		{
			this.ApprovalState.AgeTransform.AgeTooltip.ClientData = this.City;
		}

    DepartmentOfScience departmentOfScience = this.City.Empire.GetAgency<DepartmentOfScience>();
    // Shown or hidden based on the active player's empire and the science department of the city's
    // empire. RefreshContent refreshes it only while it is visible.
    CityInfoPanel.ShowHidePopulationSacrificeButton(this.PlayerController.Empire, departmentOfScience, this.PopulationSacrificeButton);

    IDownloadableContentService downloadableContentService = Services.GetService<IDownloadableContentService>();
    // Anti-spy tooltips are set up only when this DLC is shared. Otherwise antiSpyData stays null
    // and RefreshContent skips its context update.
    if (downloadableContentService != null)
      if (downloadableContentService.IsShared(DownloadableContent11.ReadOnlyName))
      {
        // Anti Spy Gauge
        this.antiSpyData = new SimulationPropertyTooltipData(SimulationProperties.NetCityAntiSpy, string.Format("{0},{1},!{2}", SimulationProperties.NetCityAntiSpy, SimulationProperties.CityAntiSpy, SimulationProperties.CityAntiSpyUpkeep));
        this.antiSpyData.StockName = SimulationProperties.NetCityAntiSpy;
        if (this.AntiSpyGaugeTooltip.AgeTooltip != null)
        {
          this.AntiSpyGaugeTooltip.AgeTooltip.Class = "AntiSpy";
          this.AntiSpyGaugeTooltip.AgeTooltip.Content = "%EspionageAntiSpyDescription";
          this.AntiSpyGaugeTooltip.AgeTooltip.ClientData = this.antiSpyData;
        }
        if (this.AntiSpyValue.AgeTransform.AgeTooltip != null)
        {
          this.AntiSpyValue.AgeTransform.AgeTooltip.Class = "AntiSpy";
          this.AntiSpyValue.AgeTransform.AgeTooltip.Content = "%EspionageAntiSpyDescription";
          this.AntiSpyValue.AgeTransform.AgeTooltip.ClientData = this.antiSpyData;
        }
      }
  }
	/// <summary>
	/// Clearing the treasury property first detaches its handler through the setter. Queue and city
	/// handlers are removed only when a queue or city is still held, so a second call finds nothing
	/// to detach there.
	/// </summary>
	public void Unbind()
	{
		this.DepartmentOfTheTreasury = null;
		this.PlayerController = null;
		WorldPositionningService = null;

		if (this.AIDropList != null)
		{
			this.AIDropList.Unbind();
		}
		if (this.HeroCard != null)
		{
			this.HeroCard.Unbind();
		}
		if (this.ConstructionQueue != null)
		{
			this.ConstructionQueue.CollectionChanged -= ConstructionQueue_CollectionChanged;
			this.ConstructionQueue = null;
		}
		if (this.City != null)
		{
			if (this.City.Empire != null)
				this.City.Empire.Refreshed -= Simulation_Refreshed;
			this.City.StandardUnitCollectionChange -= Garrison_Refreshed;
			this.City.Refreshed -= City_Refreshed;
			this.City = null;
		}
		this.selectionClient = null;
		if (this.GarrisonShortcutButton != null)
			this.GarrisonShortcutButton.OnActivateObject = null;
		if (this.ConstructionShortcutButton != null)
			this.ConstructionShortcutButton.OnActivateObject = null;
    if (this.ConstructionImage != null)
      this.ConstructionImage.AgeTransform.AgeTooltip.ClientData = null;

    if (this.ConstructionName != null)
			this.ConstructionName.AgeTransform.AgeTooltip.ClientData = null;
		// Unlike the loop in Bind, this one skips outputs without a tooltip and carries on. It
		// clears the context of the tooltip data that later binds reuse.
		for (int index = 0; index < FidsOutputs.Length; ++index)
		{
			if (FidsOutputs[index].AgeTransform.AgeTooltip == null)
				continue;
			var data = FidsOutputs[index].AgeTransform.AgeTooltip.ClientData as SimulationPropertyTooltipData;
			if (data != null)
				data.Context = null;
		}
		if (this.ApprovalGaugeTooltip.AgeTooltip != null)
		{
			var data = this.ApprovalGaugeTooltip.AgeTooltip.ClientData as SimulationPropertyTooltipData;
			if (data != null)
				data.Context = null;
		}
    if (this.ApprovalState.AgeTransform.AgeTooltip != null)
    {
      this.ApprovalState.AgeTransform.AgeTooltip.ClientData = null;
    }
    if (this.ApprovalGaugeTooltip.AgeTooltip != null)
    {
      this.ApprovalGaugeTooltip.AgeTooltip.ClientData = null;
    }

    if (this.antiSpyData != null)
    {
      this.antiSpyData.Context = null;
      this.antiSpyData = null;
    }

    // Removes the resource entries that ShowResources created.
    this.ResourcesTable.DestroyAllChildren();
    GuiSimulation.Instance.Clear();
  }
  /// <summary>
  /// Like the other Disable* methods, this must run after RefreshContent, which re-enables the line
  /// and clears its tooltip. The disabled state lasts only until the next refresh, including
  /// refreshes fired by city, empire, garrison or queue events.
  /// </summary>
  public void DisableIfGarrisonIsInEncounter()
  {
    if (this.City.IsInEncounter)
    {
      this.AgeTransform.Enable = false;
      this.AgeTransform.StopSearchingForTooltips = true;
      this.AgeTransform.AgeTooltip.Content = "%CityLockedInBattleDescription";
    }
  }
  public void DisableIfNoSlotLeft()
  {
    // For example, 4 of 4 slots used disables the line and tints the garrison count red;
    // RefreshContent resets the tint to white.
    if (this.City.CurrentUnitSlot >= this.City.MaximumUnitSlot)
    {
      this.AgeTransform.Enable = false;
      this.AgeTransform.StopSearchingForTooltips = true;
      this.AgeTransform.AgeTooltip.Content = "%CityFullDescription";
      this.GarrisonSize.TintColor = Color.red;
    }
  }
  public void DisableIfNoArmySpawnLocation()
  {
    // Disables the line when the city has no position where a new army could be created, whether
    // the call returns null or an empty list.
    List<WorldPosition> creationPositions = DepartmentOfDefense.GetAvailablePositionsForArmyCreation(this.City);
    if (creationPositions == null || creationPositions.Count == 0)
    {
      this.AgeTransform.Enable = false;
      this.AgeTransform.StopSearchingForTooltips = true;
      this.AgeTransform.AgeTooltip.Content = "%CityHasNoArmySpawnLocation";
    }
  }

  public void DisableIfNoSeafaringArmySpawnLocation()
  {
    List<WorldPosition> creationPositions = DepartmentOfDefense.GetAvailablePositionsForSeafaringArmyCreation(this.City);
    if (creationPositions == null || creationPositions.Count == 0)
    {
      this.AgeTransform.Enable = false;
      this.AgeTransform.StopSearchingForTooltips = true;
      this.AgeTransform.AgeTooltip.Content = "%CityHasNoSeafaringArmySpawnLocation";
    }
  }

  public void DisableIfHeroAssignmentImpossible()
  {
    // citySelectionModalPanel is checked for null once and then again in the else-if, so the second check is
    // always true there.
    CitySelectionModalPanel citySelectionModalPanel = this.selectionClient.GetComponent<CitySelectionModalPanel>();
    if (citySelectionModalPanel != null)
    {
      int lockedRemainingTurns = 0;
      if (this.City.Hero != null)
        lockedRemainingTurns = DepartmentOfEducation.LockedRemainingTurns(this.City.Hero);
      if (lockedRemainingTurns > 0)
      {
        this.AgeTransform.Enable = false;
        this.AgeTransform.StopSearchingForTooltips = true;
        this.AgeTransform.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString("%HeroAssignmentLockedTurnsDescription").Replace("$NumberOfTurns", lockedRemainingTurns.ToString());
        this.HeroCard.HeroPortrait.TintColor = new Color(1f, 0.5f, 0.5f, 1f);
      }
      else if (citySelectionModalPanel != null && citySelectionModalPanel.HeroToAssign != null && DepartmentOfEducation.CheckGarrisonAgainstSiege(citySelectionModalPanel.HeroToAssign, this.City))
      {
        this.AgeTransform.Enable = false;
        this.AgeTransform.StopSearchingForTooltips = true;
        this.AgeTransform.AgeTooltip.Content = "%HeroAssignImpossibleSiege";
      }
    }
  }

  /// <summary>
  /// Resets the enabled state, tooltip and tints first, then redraws the widgets when a city with a
  /// region is bound. The ReadOnly switches at the end apply even when nothing is bound.
  /// </summary>
  public void RefreshContent()
	{
		this.AgeTransform.Enable = true;
		this.AgeTransform.StopSearchingForTooltips = false;
		this.AgeTransform.AgeTooltip.Content = string.Empty;
		this.GarrisonSize.TintColor = Color.white;
		this.HeroCard.HeroPortrait.TintColor = Color.white;
    if (this.City != null && this.City.Region != null)
    {
			IGuiService guiService = Services.GetService<IGuiService>();
			IGuiPanelHelper guiPanelHelper = guiService.GuiPanelHelper;
			Diagnostics.Assert(guiPanelHelper != null, "Unable to access GuiPanelHelper");
      Region region = this.City.Region;
      DepartmentOfTheInterior departmentOfTheInterior = this.City.Empire.GetAgency<DepartmentOfTheInterior>();
      this.CityTitle.Text = region.LocalizedName;
      if (departmentOfTheInterior != null && departmentOfTheInterior.MainCityGUID == this.City.GUID)
        this.CityTitle.Text = AgeLocalizer.Instance.LocalizeString("%MainCitySymbol") + this.CityTitle.Text;
      if (this.City.BesiegingEmpire != null)
      {
        this.CityTitle.TintColor = this.ColorIfBesieged;
        this.CityTitle.AgeTransform.AgeTooltip.Content = "%CityUnderSiegeDescription";
      }
      else
      {
        this.CityTitle.TintColor = Color.white;
        this.CityTitle.AgeTransform.AgeTooltip.Content = string.Empty;
      }
      RefreshPopulationCount();
      float population = this.City.GetPropertyValue(SimulationProperties.Population);
      float growthStock = this.City.GetPropertyValue(SimulationProperties.CityGrowthStock);
      float netGrowth = this.City.GetPropertyValue(SimulationProperties.NetCityGrowth);
      float max;
      float min;
      // departmentOfTheInterior is used here without the null check applied before it for the main city test.
      departmentOfTheInterior.GetGrowthLimits(population, out min, out max);
      // Exactly one indicator is opaque: positive growth shows the gain image, negative growth the
      // loss image, and zero the stable image.
      this.PopulationGainImage.Alpha = (double) netGrowth <= 0.0 ? 0.0f : 1f;
      this.PopulationLossImage.Alpha = (double) netGrowth < 0.0 ? 1f : 0.0f;
      this.PopulationStableImage.Alpha = (double) netGrowth != 0.0 ? 0.0f : 1f;

      // Shows turns until the next population change, rounded up. Growing with max 50, stock 20
      // and net 7 gives ceil(30 / 7) = 5. Shrinking with stock 20, min 0 and net -6 gives ceil(20
      // / 6) = 4. No growth shows "-".
      if (netGrowth > 0f)
        this.PopulationTurnsValue.Text = GuiFormater.FormatGui(Mathf.CeilToInt((max - growthStock) / netGrowth));
      else if ((double) netGrowth < 0.0)
        this.PopulationTurnsValue.Text = GuiFormater.FormatGui(Mathf.CeilToInt((growthStock - min) / -netGrowth));
      else
        this.PopulationTurnsValue.Text = "-";

      if (this.PopulationBuyoutButton.AgeTransform.Visible)
        CityInfoPanel.RefreshPopulationBuyoutButton(this.PlayerController.Empire, this.City, this.PopulationBuyoutButton);

			// approval
			this.ApprovalGauge.PercentRight = this.City.GetPropertyValue(SimulationProperties.NetCityApproval);
			GuiElement approvalStatusElement;
			// The approval-status descriptor names a GUI element whose title labels the state and
			// whose color tints the gauge. The tooltip gets the descriptor name even when no
			// element is found.
			if (guiPanelHelper.TryGetGuiElement(this.City.GetDescriptorNameFromType((StaticString)"ApprovalStatus"), out approvalStatusElement))
			{
				this.ApprovalState.Text = approvalStatusElement.Title;
				ExtendedGuiElement extendedGuiElement = approvalStatusElement as ExtendedGuiElement;
				this.ApprovalGauge.GetComponent<AgePrimitiveImage>().TintColor = extendedGuiElement.Color;
			}
			if (this.ApprovalState.AgeTransform.AgeTooltip != null)
				this.ApprovalState.AgeTransform.AgeTooltip.Content = this.City.GetDescriptorNameFromType((StaticString)"ApprovalStatus").ToString();

      if (this.PopulationSacrificeButton.AgeTransform.Visible)
        CityInfoPanel.RefreshPopulationSacrificeButton(this.PlayerController.Empire, this.City, this.PopulationSacrificeButton);

      this.HeroCard.RefreshContent(false);
			this.ShowMinorFaction();

			// FIDS
			for (int index = 0; index < FidsTypes.Count; ++index)
			{
				if (index < this.FidsOutputs.Length && index < this.FidsPopulation.Length)
				{
					this.FidsOutputs[index].Text = GuiFormater.FormatGui(this.City.GetPropertyValue(FidsTypes[index]), false, false, false, 1);
					this.FidsOutputs[index].TintColor = FidsColors[index];
					this.FidsPopulation[index].Text = GuiFormater.FormatGui(this.City.GetPropertyValue(FidsPopulations[index]), false, false, false, 0);
				}
			}

			this.ShowResources();

			Construction construction = null;
			DepartmentOfIndustry departmentOfIndustry = this.City.Empire.GetAgency<DepartmentOfIndustry>();
			// Only the head of the queue is shown. A missing queue or no queued item falls to the
			// else branch, which hides the buyout icon and clears the construction widgets.
			ConstructionQueue constructionQueue = departmentOfIndustry.GetConstructionQueue(this.City);
			if (constructionQueue != null)
				construction = constructionQueue.Peek();
			if (construction != null)
			{
				this.ConstructionTurnIcon.AgeTransform.Alpha = 1f;
				// Units show a truncated design title and the small icon of their body definition;
				// other constructibles show their GUI element title and icon. When no icon is
				// found, the image stays null and its alpha keeps its earlier value.
				UnitDesign unitDesign = construction.ConstructibleElement as UnitDesign;
				if (unitDesign != null)
				{
					this.ConstructionName.Text = GuiUnitDesign.GetTruncatedTitle(unitDesign, this.ConstructionName);
					this.ConstructionImage.Image = null;
					GuiElement unitBodyElement;
					Texture2D texture2D;
					if (guiPanelHelper.TryGetGuiElement((StaticString)unitDesign.UnitBodyDefinitionReference, out unitBodyElement) && guiPanelHelper.TryGetTextureFromIcon(unitBodyElement, GuiPanel.IconSize.Small, out texture2D))
					{
						this.ConstructionImage.AgeTransform.Alpha = 1f;
						this.ConstructionImage.Image = texture2D;
					}
				}
				else
				{
					this.ConstructionName.Text = string.Empty;
					this.ConstructionImage.Image = null;
					GuiElement guiElement;
					Texture2D texture2D;
					if (guiPanelHelper.TryGetGuiElement(construction.ConstructibleElement.Name, out guiElement))
					{
						this.ConstructionName.Text = guiElement.Title;
						if (guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out texture2D))
						{
							this.ConstructionImage.AgeTransform.Alpha = 1f;
							this.ConstructionImage.Image = texture2D;
						}
					}
				}


				// These copies run before the image tooltip is rewritten below, so the name
				// tooltip receives what the image tooltip held from the previous refresh.
				this.ConstructionName.AgeTransform.AgeTooltip.Class = this.ConstructionImage.AgeTransform.AgeTooltip.Class;
				this.ConstructionName.AgeTransform.AgeTooltip.Content = this.ConstructionImage.AgeTransform.AgeTooltip.Content;
				this.ConstructionName.AgeTransform.AgeTooltip.ClientData = this.ConstructionImage.AgeTransform.AgeTooltip.ClientData;

				this.ConstructionImage.AgeTransform.AgeTooltip.Class = construction.ConstructibleElement.TooltipClass;
				this.ConstructionImage.AgeTransform.AgeTooltip.Content = construction.ConstructibleElement.Name;
				this.ConstructionImage.AgeTransform.AgeTooltip.ClientData = new ConstructibleTooltipData(this.City.Empire, this.City, construction.ConstructibleElement);
				int turnCount = -1;
				float productionPercent;
				float productionStock;
				bool buyoutMaintenanceSupported;
				CityLine.emptyList.Clear();
				QueueGuiItem.GetConstructionTurnInfos(this.City, construction, CityLine.emptyList, out turnCount, out productionPercent, out productionStock, out buyoutMaintenanceSupported);
				// At least one turn is displayed, so a turn count of 0 or -1 shows 1.
				int displayedTurnCount = Mathf.Max(1, turnCount);
				this.ConstructionTurns.Text = QueueGuiItem.FormatNumberOfTurns(displayedTurnCount);
				this.BuyoutIcon.Visible = true;
				// The buyout button calls OnBuyoutCurrentCB on this line, with the queued
				// construction as its data.
				this.BuyoutButton.OnActivateMethod = "OnBuyoutCurrentCB";
				this.BuyoutButton.OnActivateObject = this.gameObject;
				this.BuyoutButton.OnActivateDataObject = construction;
				// The buyout refresh gets the real turn count only when it is non-negative and not
				// int.MaxValue. Otherwise 0 is passed alongside the raw turnCount.
				int turns = 0;
				if (turnCount >= 0 && turnCount != int.MaxValue)
					turns += turnCount;
				QueueGuiItem.RefreshBuyout(this.BuyoutIcon, this.BuyoutButton, this.City, construction, turns, guiService, turnCount, buyoutMaintenanceSupported);
			}
			else
			{
				this.BuyoutIcon.Visible = false;
				this.BuyoutButton.AgeTransform.Enable = false;
				this.ConstructionImage.AgeTransform.Alpha = 0f;
				this.ConstructionTurnIcon.AgeTransform.Alpha = 0f;
				this.ConstructionTurns.Text = string.Empty;
				this.ConstructionName.Text = string.Empty;
			}

			this.GarrisonSize.Text = GuiFormater.FormatGui(this.City.CurrentUnitSlot) + "/" + GuiFormater.FormatGui(this.City.MaximumUnitSlot);

			// Anti Spy Gauge
			float antiSpyRatio = 0f;
			// The property is scaled by 0.01 into a ratio and back up for the gauge: 45 gives a
			// ratio of 0.45 and a gauge of 45 percent.
			antiSpyRatio = this.City.GetPropertyValue(SimulationProperties.CityAntiSpy) * 0.01f;
			this.AntiSpyValue.Text = GuiFormater.FormatGui(antiSpyRatio, true, true, false, 0);
			this.AntiSpyGauge.PercentRight = 100.0f * antiSpyRatio;
			if (this.antiSpyData != null)
			{
				this.antiSpyData.Context = this.City;
			}

      this.AIDropList.RefreshContent();
    }
    // Applied whether or not a city is bound, so a read-only line keeps its interactive parts
    // disabled.
    if (this.ConstructionShortcutButton != null)
      this.ConstructionShortcutButton.AgeTransform.Enable = !this.ReadOnly;
    if (this.GarrisonShortcutButton != null)
      this.GarrisonShortcutButton.AgeTransform.Enable = !this.ReadOnly;
    if (this.PopulationShortcutButton != null)
      this.PopulationShortcutButton.AgeTransform.Enable = !this.ReadOnly;
    if (this.HeroCard != null)
      this.HeroCard.AgeTransform.Enable = !this.ReadOnly;
    if (this.AIDropList != null)
      this.AIDropList.AItype.AgeTransform.Enable = !this.ReadOnly;
  }
  protected virtual void OnDestroy()
	{
		this.Unbind();
	}
	private void City_Refreshed(object sender)
	{
		// Rebinds the hero card with the city's current hero and a null empire and client, then
		// redraws the whole line.
		this.HeroCard.Bind(this.City.Hero, null, null);
		this.RefreshContent();
	}
	private void Garrison_Refreshed(object sender, CollectionChangeEventArgs e)
	{
		this.RefreshContent();
	}
	/// <summary>
	/// Keeps only the region resources from GuiSimulation whose definition has a
	/// VisibilityTechnology entry that the city's empire has researched. Resources without that
	/// entry are never included. A new list is returned on each call.
	/// </summary>
	private List<PointOfInterest> GetVisibleResources()
	{
		var visibleResources = new List<PointOfInterest>();
		DepartmentOfScience departmentOfScience = this.City.Empire.GetAgency<DepartmentOfScience>();
		ReadOnlyCollection<PointOfInterest> resources = GuiSimulation.Instance.FilterRegionResources(this.City.Region);
		for (int i = 0; i < resources.Count; i++)
		{
			string visibilityTechnology = string.Empty;
			if (resources[i].PointOfInterestDefinition.TryGetValue((StaticString)"VisibilityTechnology", out visibilityTechnology))
				if (departmentOfScience.GetTechnologyState(visibilityTechnology) == DepartmentOfScience.ConstructibleElement.State.Researched)
					visibleResources.Add(resources[i]);
		}
		return visibleResources;
	}
	private void ConstructionQueue_CollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		this.RefreshContent();
	}
  private void DepartmentOfScience_TechnologyUnlocked(object sender, ConstructibleElementEventArgs e)
  {
    // Reacts only to the one named technology, and only while the line is visible and bound, by
    // re-evaluating the sacrifice button.
    if (this.AgeTransform.Visible && this.City != null && e.ConstructibleElement.Name == (StaticString)"TechnologyDefinitionNecrophages8")
    {
      CityInfoPanel.ShowHidePopulationSacrificeButton(this.PlayerController.Empire, this.City.Empire.GetAgency<DepartmentOfScience>(), this.PopulationSacrificeButton);
      CityInfoPanel.RefreshPopulationSacrificeButton(this.PlayerController.Empire, this.City, this.PopulationSacrificeButton);
    }
  }
  private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
  {
    // Refreshes the population buyout button only when the bank account changes, the line is
    // visible and bound, and the button is shown.
    if (!this.AgeTransform.Visible || this.City == null || !(e.ResourcePropertyName == SimulationProperties.BankAccount) || !this.PopulationBuyoutButton.AgeTransform.Visible)
      return;
    CityInfoPanel.RefreshPopulationBuyoutButton(this.PlayerController.Empire, this.City, this.PopulationBuyoutButton);
  }
  private void OnAssignHeroCB(GameObject obj)
	{
		IGuiService guiService = Services.GetService<IGuiService>();
		if (guiService == null)
			return;
		// Opens the hero selection panel with this line's GameObject as its argument.
		guiService.Show(typeof(HeroSelectionModalPanel), new object[1]
		{
			this.gameObject
		});
	}
  private void OnBuyoutCurrentCB(GameObject obj)
  {
    AgeControlButton button = obj.GetComponent<AgeControlButton>();
    Construction construction = button.OnActivateDataObject as Construction;
    DepartmentOfTheTreasury treasury = this.City.Empire.GetAgency<DepartmentOfTheTreasury>();
    // The cost is negated into a withdrawal amount for the transfer check, which takes it by
    // reference. If the empire cannot pay, nothing happens.
    float resourceAmount = -DepartmentOfTheTreasury.GetBuyoutCostWithBonus(this.City, construction);
    if (!treasury.IsTransferOfResourcePossible(this.City.Empire, DepartmentOfTheTreasury.Resources.Buyout, ref resourceAmount))
      return;
    if (construction != null)
    {
      OrderBuyoutConstruction order = new OrderBuyoutConstruction(this.City.Empire.Index, this.City.GUID, construction.GUID);
      // The line stays disabled until OnOrderResponse re-enables it when the order's ticket is
      // raised.
      this.AgeTransform.Enable = false;
      Ticket ticket;
      this.PlayerController.PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnOrderResponse));
    }
  }
  private void OnConstructionShortcutCB(GameObject obj)
	{
		// The shortcut callbacks share one pattern: record the city in the static CurrentCity,
		// tick the selection toggle, then message the selection client if Bind was given one.
		CityLine.CurrentCity = this.City;
		this.SelectionToggle.State = true;
		if (this.selectionClient == null)
			return;
		this.selectionClient.SendMessage("OnConstructionShortcut");
	}
  private void OnDoubleClickLineCB(GameObject obj)
	{
		CityLine.CurrentCity = this.City;
		this.SelectionToggle.State = true;
		if (this.selectionClient == null)
			return;
		this.selectionClient.SendMessage("OnDoubleClickCityLine");
	}
  private void OnGarrisonShortcutCB(GameObject obj)
	{
		CityLine.CurrentCity = this.City;
		this.SelectionToggle.State = true;
		if (this.selectionClient == null)
			return;
		this.selectionClient.SendMessage("OnCityGarrisonShortcut");
	}
  /// <summary>
  /// Completion handler for the buyout and hero assignment orders. It re-enables the line and lets
  /// the selection client react.
  /// </summary>
  private void OnOrderResponse(object sender, TicketRaisedEventArgs args)
	{
		this.AgeTransform.Enable = true;
		if (this.selectionClient == null)
			return;
		this.selectionClient.SendMessage("OnOrderResponse");
	}
	/// <summary>
	/// Posted without a ticket handler, so unlike the construction buyout, the line is not disabled
	/// while the order is pending.
	/// </summary>
	private void OnPopulationBuyoutCB(GameObject obj)
	{
		OrderBuyOutPopulation order = new OrderBuyOutPopulation(this.City.Empire.Index, this.City.GUID);
		this.PlayerController.PostOrder(order);
	}
  private void OnPopulationSacrificeCB(GameObject obj)
  {
    OrderSacrificePopulation order = new OrderSacrificePopulation(this.City.Empire.Index, this.City.GUID);
    this.PlayerController.PostOrder(order);
  }
  private void OnPopulationShortcutCB(GameObject obj)
	{
    CityLine.CurrentCity = this.City;
    this.SelectionToggle.State = true;
		if (this.selectionClient == null)
			return;
		this.selectionClient.SendMessage("OnPopulationShortcut");
	}
	private void OnSwitchLine(GameObject obj)
	{
		CityLine.CurrentCity = this.City;
		this.SelectionToggle.State = true;
		if (this.selectionClient == null)
			return;
		this.selectionClient.SendMessage("OnSelectCity");
	}
	/// <summary>
	/// Writes population and bonus as "population + bonus" text, each with one decimal. It also
	/// points the population tooltip at the Workers property for this city.
	/// </summary>
	private void RefreshPopulationCount()
	{
    float population = this.City.GetPropertyValue(SimulationProperties.Population);
    float bonus = this.City.GetPropertyValue(SimulationProperties.PopulationBonus);

    this.PopulationValue.Text = GuiFormater.FormatGui(population, false, true, false, 1) + " + " + GuiFormater.FormatGui(bonus, false, true, false, 1);

    if (this.PopulationSubGroup != null && this.PopulationSubGroup.AgeTooltip != null)
    {
      this.PopulationSubGroup.AgeTooltip.Class = "Population";
      this.PopulationSubGroup.AgeTooltip.Content = "Population";
      this.PopulationSubGroup.AgeTooltip.ClientData = new SimulationPropertyTooltipData(SimulationProperties.Workers, SimulationProperties.Workers, this.City);
    }
  }
	/// <summary>
	/// Looks up the faction's GUI element. When found, the localized title is truncated to fit the
	/// label, the description becomes the tooltip, and the icon, if any, gets a copy of that
	/// tooltip. With no element, the cleared label stays empty.
	/// </summary>
	private void RefreshMinorFaction(StaticString factionName)
	{
		IGuiService guiService = Services.GetService<IGuiService>();
		IGuiPanelHelper guiPanelHelper = guiService.GuiPanelHelper;
		Diagnostics.Assert(guiPanelHelper != null, "Unable to access GuiPanelHelper");
		GuiElement guiElement;
		if (guiPanelHelper.TryGetGuiElement(factionName, out guiElement))
		{
			AgeUtils.TruncateString(AgeLocalizer.Instance.LocalizeString(guiElement.Title), this.MinorFactionName, out this.temp);
			this.MinorFactionName.Text = this.temp;
			this.MinorFactionName.AgeTransform.AgeTooltip.Class = string.Empty;
			this.MinorFactionName.AgeTransform.AgeTooltip.Content = guiElement.Description;
			Texture2D image;
			if (guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out image))
			{
				this.MinorFaction.Image = image;
				this.MinorFaction.AgeTransform.AgeTooltip.Copy(this.MinorFactionName.AgeTransform.AgeTooltip);
			}
		}
	}
	/// <summary>
	/// Clears the faction widgets, then tests the exploration bits at each village of the region's
	/// minor empire against the player's empire bit mask. If at least one village is explored, the
	/// faction is shown; otherwise the "MinorFactionUnknown" element is shown.
	/// </summary>
	private void ShowMinorFaction()
	{
		this.MinorFaction.Image = null;
		this.MinorFactionName.Text = string.Empty;
		if (this.City.Region.MinorEmpire != null)
		{
			bool isAnyVillageExplored = false;
			var barbarianCouncil = this.City.Region.MinorEmpire.GetAgency<global::BarbarianCouncil>();
			for (int i = 0; i < barbarianCouncil.Villages.Count; i++)
				if ((this.WorldPositionningService.GetExplorationBits(barbarianCouncil.Villages[i].WorldPosition) & this.PlayerController.Empire.Bits) > 0)
				{
					isAnyVillageExplored = true;
					break;
				}
			if (isAnyVillageExplored)
			{
				if (this.City.Region.MinorEmpire.Faction != null)
					this.RefreshMinorFaction(this.City.Region.MinorEmpire.Faction.Name);
			}
			else
				this.RefreshMinorFaction("MinorFactionUnknown");
		}
	}
	/// <summary>
	/// Sizes the table to the visible resources, fills each entry through UpdateResource and lays
	/// them out. It then shifts the table up by half its height to center it, so a height of 40
	/// gives an offset of -20. The height is zeroed first and read again after arranging.
	/// </summary>
	private void ShowResources()
	{
		List<PointOfInterest> visibleResources = this.GetVisibleResources();
		this.ResourcesTable.Height = 0f;
		this.ResourcesTable.ReserveChildren(visibleResources.Count, ResourceOccurencePrefab, "Resource");
		this.ResourcesTable.RefreshChildrenIList(visibleResources, this.UpdateResource, false, false);
		this.ResourcesTable.ArrangeChildren();
		this.ResourcesTable.PixelOffsetTop = -0.5f * this.ResourcesTable.Height;
	}
	private void Simulation_Refreshed(object sender)
	{
		this.RefreshContent();
	}
	/// <summary>
	/// Entries without a ResourceOccurence component are left as they are. The flag passed tells
	/// whether the point of interest has an improvement, and each tooltip anchors to
	/// ResourcesGroup.
	/// </summary>
	private void UpdateResource(AgeTransform tableitem, PointOfInterest resourcePoint, int index)
	{
		ResourceOccurence resourceOccurence = tableitem.GetComponent<ResourceOccurence>();
		if (resourceOccurence != null)
		{
			resourceOccurence.RefreshContent(resourcePoint, resourcePoint.PointOfInterestImprovement != null, this.City.Empire);
			resourceOccurence.AgeTransform.AgeTooltip.Anchor = this.ResourcesGroup;
		}
	}
	/// <summary>
	/// Posts a hero assignment order for this city through the active player controller and
	/// disables the line until OnOrderResponse.
	/// </summary>
	private void ValidateHeroChoice(Unit hero)
	{
		IGameService gameService = Services.GetService<IGameService>();
		IPlayerControllerRepositoryService service = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
		this.AgeTransform.Enable = false;
		Ticket ticket;
		OrderChangeHeroAssignment order = new OrderChangeHeroAssignment(this.City.Empire.Index, hero.GUID, this.City.GUID);
		service.ActivePlayerController.PostOrder(order, out ticket, this.OnOrderResponse);
	}
  /// <summary>
  /// The pattern matches a backslash, four digits and a backslash, so "\1234\Name" becomes "Name".
  /// </summary>
  private string GetNoSymbolString(string str)
  {
    string pattern = "\\\\\\d{4}\\\\";
    return Regex.Replace(str, pattern, string.Empty);
  }
}
