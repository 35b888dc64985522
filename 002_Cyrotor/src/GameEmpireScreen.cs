/*
 * Shows an empire overview screen for one bound empire: money and empire points with their net
 * change, an approval gauge and status, minor faction assimilation slots, resource and booster
 * lists, the empire plan, trade route income and one merged list of bonus effects. Bind attaches
 * the screen to the empire's departments and services through property setters that move event
 * handlers. Those handlers only set NeedRefresh, so all drawing happens in RefreshContent, driven
 * by the base refresh loop that OnLoad turns on. OnLoad runs first and sets up delegates and
 * tooltips, OnLoadGame reads the plan period and creates the minor faction list, then Bind, OnShow
 * and OnHide follow, and OnUnloadGame undoes the binding. Small layout helpers resize and move
 * panels depending on which optional counters apply to the empire.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.Simulation;
using Cyrotor.Unity.Gui.SimulationEffect;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class GameEmpireScreen : GuiPlayerControllerScreen
{
	/// <summary>
	/// Height of the overview panel before any optional counter rows are added;
	/// CalculatePanelHeight multiplies it by the high definition factor when that mode is on.
	/// </summary>
	private const float EmpireOverviewPanelBaseHeight = 212f;

	/// <summary>
	/// Default Y of the lavapool container; CalculateLavapoolStockPosition subtracts
	/// CountersOffsetY from it when none of the siege, affinity resource or cadaver counters apply.
	/// </summary>
	private const float LavapoolStockDefaultYPos = 232f;

	private const float CountersOffsetY = 22f;

	/// <summary>
	/// Normal minor faction container height; the smaller MinorFactionPanelModifiedHeight replaces
	/// it when lavaformation comes together with siege boosts or cadaver recycling.
	/// </summary>
	private const float MinorFactionPanelBaseHeight = 360f;

	private const float MinorFactionPanelModifiedHeight = 345f;

	public AgeTransform EmpireOverviewPanel;

	public FactionGuiDescription FactionGuiDescription;

	public AgePrimitiveLabel EmpirePointsValue;

	public AgePrimitiveLabel BankAccountValue;

	public AgeTransform ApprovalValueGroup;

	public AgeTransform ApprovalGaugeBackground;

	public AgeTransform ApprovalGauge;

	public AgePrimitiveLabel ApprovalGaugeValue;

	public AgeTransform ApprovalStatusGroup;

	public AgePrimitiveLabel ApprovalStatusValue;

	public Transform MinorFactionSlotPrefab;

	public AgeTransform MinorFactionsContainer;

	public AgeTransform MinorFactionsTable;

	public AgePrimitiveLabel NoMinorFactionLabel;

	public ResourceEnumerator StrategicResourcesEnumerator;

	public AgeTransform AffinityStrategicResourceGroup;

	public AgePrimitiveLabel ChooseYourStratLabel;

	public AgePrimitiveLabel ChoosenStratLabel;

	public CadaversCounter AffinityCadaversCounter;

	public ResourceEnumerator LuxuryResourcesEnumerator;

	public BoosterEnumerator BoostersEnumerator;

	public EmpirePlanPanel EmpirePlanPanel;

	public AgeTransform NoPlanGroup;

	public AgePrimitiveLabel NoPlanLabel;

	public TradeRoutesIncomeEnumerator TradeRoutesIncomeEnumerator;

	public AgePrimitiveLabel NoTradeRoutesLabel;

	public GuiEffectMapper BonusEffectsMapper;

	public SiegeDamageCounter SiegeDamageCounter;

	public AgeTransform LavapoolStockContainer;

	public LavapoolStockCounter LavapoolStockCounter;

	/// <summary>
	/// Number of minor faction slots, read from MinorFactionSlotCount and rounded; it is only
	/// updated in RefreshContent when at least one assimilable faction exists.
	/// </summary>
	private int maxAssimilableFactions;

	/// <summary>
	/// Created in OnLoadGame and set to null in OnUnloadGame; RefreshContent clears and refills it,
	/// so it needs OnLoadGame to have run before any refresh.
	/// </summary>
	private List<MinorFaction> availableMinorFactions;

	private DepartmentOfTheInterior departmentOfTheInterior;

	private DepartmentOfPlanificationAndDevelopment departmentOfPlanificationAndDevelopment;

	private DepartmentOfTheTreasury departmentOfTheTreasury;

	/// <summary>
	/// Turn read from the EmpirePlanPeriod registry value, or 0 when that value is missing or not
	/// an integer; OnShow compares the current turn with it.
	/// </summary>
	private int initialPlanTurn;

	private IEndTurnService endTurnService;

	/// <summary>
	/// Last known result of CanSendOrders; the game state handler compares against it so the
	/// enumerators are only toggled when the value really changes.
	/// </summary>
	private bool interactionsAllowed = true;

	/// <summary>
	/// Delegate to SetupFactionSlot, created once in OnLoad so that RefreshContent passes the same
	/// instance on every refresh; it is null after OnUnload.
	/// </summary>
	private AgeTransform.RefreshTableItem<Faction> setupFactionSlotDelegate;

	private List<EffectDescription> effectDescriptions = new List<EffectDescription>();

	/// <summary>
	/// Filled in RefreshContent with exactly maxAssimilableFactions entries, with null standing for
	/// an empty slot.
	/// </summary>
	private List<Faction> factionList = new List<Faction>();

	/// <summary>
	/// The setter removes the handler from the previous department before storing the new one, so
	/// rebinding or assigning null never leaves this screen listening to an old department; the two
	/// other department properties and EndTurnService follow the same pattern.
	/// </summary>
	private DepartmentOfTheInterior DepartmentOfTheInterior
	{
		get
		{
			return departmentOfTheInterior;
		}
		set
		{
			if (departmentOfTheInterior != null)
			{
				departmentOfTheInterior.AssimilatedFactionsCollectionChanged -= DepartmentOfTheInterior_AssimilatedFactionsCollectionChanged;
			}
			departmentOfTheInterior = value;
			if (departmentOfTheInterior != null)
			{
				departmentOfTheInterior.AssimilatedFactionsCollectionChanged += DepartmentOfTheInterior_AssimilatedFactionsCollectionChanged;
			}
		}
	}

	private DepartmentOfPlanificationAndDevelopment DepartmentOfPlanificationAndDevelopment
	{
		get
		{
			return departmentOfPlanificationAndDevelopment;
		}
		set
		{
			if (departmentOfPlanificationAndDevelopment != null)
			{
				departmentOfPlanificationAndDevelopment.BoosterCollectionChange -= DepartmentOfPlanificationAndDevelopment_BoosterCollectionChange;
			}
			departmentOfPlanificationAndDevelopment = value;
			if (departmentOfPlanificationAndDevelopment != null)
			{
				departmentOfPlanificationAndDevelopment.BoosterCollectionChange += DepartmentOfPlanificationAndDevelopment_BoosterCollectionChange;
			}
		}
	}

	private DepartmentOfTheTreasury DepartmentOfTheTreasury
	{
		get
		{
			return departmentOfTheTreasury;
		}
		set
		{
			if (departmentOfTheTreasury != null)
			{
				departmentOfTheTreasury.ResourcePropertyChange -= DepartmentOfTheTreasury_ResourcePropertyChange;
			}
			departmentOfTheTreasury = value;
			if (departmentOfTheTreasury != null)
			{
				departmentOfTheTreasury.ResourcePropertyChange += DepartmentOfTheTreasury_ResourcePropertyChange;
			}
		}
	}

	private DepartmentOfScience DepartmentOfScience { get; set; }

	/// <summary>
	/// Set in OnLoadGame and cleared in OnUnloadGame, not in Bind, so the game state handler stays
	/// attached across rebinding to another empire.
	/// </summary>
	private IEndTurnService EndTurnService
	{
		get
		{
			return endTurnService;
		}
		set
		{
			if (endTurnService != null)
			{
				endTurnService.GameClientStateChange -= EndTurnService_GameClientStateChange;
			}
			endTurnService = value;
			if (endTurnService != null)
			{
				endTurnService.GameClientStateChange += EndTurnService_GameClientStateChange;
			}
		}
	}

	public GameEmpireScreen()
	{
		base.EnableCaptureBackgroundOnShow = true;
		base.EnableMenuAudioLayer = true;
		base.EnableNavigation = true;
	}

	/// <summary>
	/// Throws on a null empire, binds the child panels, assigns the departments, which subscribes
	/// their events, and points the tooltips at the empire. The show/hide and layout helpers run
	/// only after base.Bind because every one of them reads base.Empire.
	/// </summary>
	public override void Bind(Empire empire)
	{
		if (empire == null)
		{
			throw new ArgumentNullException("empire");
		}
		base.Bind(empire);
		FactionGuiDescription.Bind(base.Empire.Faction, false);
		EmpirePlanPanel.Bind(base.Empire);
		DepartmentOfTheInterior = base.Empire.GetAgency<DepartmentOfTheInterior>();
		DepartmentOfPlanificationAndDevelopment = base.Empire.GetAgency<DepartmentOfPlanificationAndDevelopment>();
		DepartmentOfTheTreasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
		DepartmentOfScience = base.Empire.GetAgency<DepartmentOfScience>();
		// The game interface subscription is made only when a player controller exists; Unbind
		// checks the same condition before unsubscribing.
		if (base.PlayerController != null)
		{
			base.PlayerController.GameInterface.StateChange += GameInterface_StateChange;
		}
		IEventService eventService = Services.GetService<IEventService>();
		if (eventService != null)
		{
			eventService.EventRaise += EventService_EventRaise;
		}
		// OnLoad set this tooltip's ClientData from base.Empire at load time; here it is replaced
		// with the empire being bound.
		if (ApprovalStatusGroup.AgeTooltip != null)
		{
			ApprovalStatusGroup.AgeTooltip.ClientData = empire;
		}
		// The tooltip data objects created in OnLoad are reused here; only their Context and
		// StockName are changed.
		if (BankAccountValue.AgeTransform.AgeTooltip != null)
		{
			SimulationPropertyTooltipData moneyTooltipData = BankAccountValue.AgeTransform.AgeTooltip.ClientData as SimulationPropertyTooltipData;
			if (moneyTooltipData != null)
			{
				moneyTooltipData.Context = empire;
				moneyTooltipData.StockName = SimulationProperties.EmpireMoney;
			}
		}
		if (EmpirePointsValue.AgeTransform.AgeTooltip != null)
		{
			SimulationPropertyTooltipData empirePointsTooltipData = EmpirePointsValue.AgeTransform.AgeTooltip.ClientData as SimulationPropertyTooltipData;
			if (empirePointsTooltipData != null)
			{
				empirePointsTooltipData.Context = empire;
				empirePointsTooltipData.StockName = SimulationProperties.EmpirePoint;
			}
		}
		TradeRoutesIncomeEnumerator.Bind(empire);
		ShowHideAffinityStrategicResource();
		ShowHideAffinityCadaversCounter();
		ShowHideSiegeDamageCounter();
		ShowHideLavapoolStockCounter();
		CalculatePanelHeight();
		CalculateLavapoolStockPosition();
		CalculateMinorFactionPanelHeight();
		base.NeedRefresh = true;
	}

	/// <summary>
	/// Undoes Bind: event handlers are removed, child panels unbound, and the department setters
	/// given null, which detaches their handlers. The tooltip contexts are cleared so they no
	/// longer refer to the empire.
	/// </summary>
	public override void Unbind()
	{
		IEventService eventService = Services.GetService<IEventService>();
		if (eventService != null)
		{
			eventService.EventRaise -= EventService_EventRaise;
		}
		if (base.PlayerController != null)
		{
			base.PlayerController.GameInterface.StateChange -= GameInterface_StateChange;
		}
		TradeRoutesIncomeEnumerator.Unbind();
		EmpirePlanPanel.Unbind();
		FactionGuiDescription.Unbind();
		DepartmentOfTheTreasury = null;
		DepartmentOfPlanificationAndDevelopment = null;
		DepartmentOfTheInterior = null;
		if (ApprovalStatusGroup.AgeTooltip != null)
		{
			ApprovalStatusGroup.AgeTooltip.ClientData = null;
		}
		if (BankAccountValue.AgeTransform.AgeTooltip != null)
		{
			SimulationPropertyTooltipData moneyTooltipData = BankAccountValue.AgeTransform.AgeTooltip.ClientData as SimulationPropertyTooltipData;
			if (moneyTooltipData != null)
			{
				moneyTooltipData.Context = null;
			}
		}
		if (EmpirePointsValue.AgeTransform.AgeTooltip != null)
		{
			SimulationPropertyTooltipData empirePointsTooltipData = EmpirePointsValue.AgeTransform.AgeTooltip.ClientData as SimulationPropertyTooltipData;
			if (empirePointsTooltipData != null)
			{
				empirePointsTooltipData.Context = null;
			}
		}
		base.Unbind();
	}

	/// <summary>
	/// Rebuilds every section from the bound empire's current state and returns without doing
	/// anything while no empire is bound.
	/// </summary>
	public override void RefreshContent()
	{
		if (base.Empire == null)
		{
			return;
		}
		FactionGuiDescription.RefreshContent();
		RefreshBankAccount();
		RefreshEmpirePoints();
		float netApproval = base.Empire.GetPropertyValue(SimulationProperties.NetEmpireApproval);
		// The gauge is clamped to 0..100 while the text is formatted from the raw value divided by
		// 100: a net approval of 130 fills the gauge at 100 but formats 1.3, and 75 gives a gauge
		// of 75 and text from 0.75.
		ApprovalGauge.PercentRight = Mathf.Clamp(netApproval, 0f, 100f);
		ApprovalGaugeValue.Text = GuiFormater.FormatGui(netApproval * 0.01f, true, false, false, 1);
		SimulationDescriptor approvalStatusDescriptor = base.Empire.GetDescriptorFromType("ApprovalStatus");
		// The status text comes from the GUI element named after the ApprovalStatus descriptor.
		// Colors change only when that element is an ExtendedGuiElement, and a missing descriptor,
		// empty name or unknown element shows "-".
		if (approvalStatusDescriptor != null && !StaticString.IsNullOrEmpty(approvalStatusDescriptor.Name) && base.GuiService.GuiPanelHelper.TryGetGuiElement(approvalStatusDescriptor.Name, out var guiElement))
		{
			ApprovalStatusValue.Text = guiElement.Title;
			if (guiElement is ExtendedGuiElement extendedGuiElement)
			{
				ApprovalGauge.AgePrimitive.TintColor = extendedGuiElement.Color;
				ApprovalStatusValue.TintColor = extendedGuiElement.Color;
			}
		}
		else
		{
			ApprovalStatusValue.Text = "-";
		}
		// The tooltip gets the descriptor name even when no GUI element matched it, and an empty
		// string when no descriptor exists.
		if (ApprovalStatusGroup.AgeTooltip != null && approvalStatusDescriptor != null)
		{
			ApprovalStatusGroup.AgeTooltip.Content = approvalStatusDescriptor.Name.ToString();
		}
		else if (ApprovalStatusGroup.AgeTooltip != null)
		{
			ApprovalStatusGroup.AgeTooltip.Content = string.Empty;
		}
		availableMinorFactions.Clear();
		DepartmentOfTheInterior.GetAssimilableMinorFactions(ref availableMinorFactions);
		if (availableMinorFactions.Count > 0)
		{
			NoMinorFactionLabel.AgeTransform.Visible = false;
			MinorFactionsTable.Visible = true;
			// Example: 3 slots with one assimilated faction A gives factionList [A, null, null].
			// The loop stops at the slot count, so assimilated factions beyond it are not listed.
			maxAssimilableFactions = Mathf.RoundToInt(base.Empire.GetPropertyValue(SimulationProperties.MinorFactionSlotCount));
			ReadOnlyCollection<Faction> assimilatedFactions = DepartmentOfTheInterior.AssimilatedFactions;
			factionList.Clear();
			for (int i = 0; i < maxAssimilableFactions; i++)
			{
				if (i < assimilatedFactions.Count)
				{
					factionList.Add(assimilatedFactions[i]);
				}
				else
				{
					factionList.Add(null);
				}
			}
			// Reserving the children from the prefab first makes sure a table item exists for
			// every slot before RefreshChildrenIList calls the delegate for each entry.
			MinorFactionsTable.ReserveChildren(maxAssimilableFactions, MinorFactionSlotPrefab, "Item");
			MinorFactionsTable.RefreshChildrenIList(factionList, setupFactionSlotDelegate, true, false);
		}
		else
		{
			NoMinorFactionLabel.AgeTransform.Visible = true;
			MinorFactionsTable.Visible = false;
		}
		StrategicResourcesEnumerator.RefreshContent();
		LuxuryResourcesEnumerator.RefreshContent();
		BoostersEnumerator.RefreshContent();
		EmpirePlanPanel.RefreshContent();
		// Stops at the first city with at least one trade route; with no cities, or no routes
		// anywhere, the "no trade routes" label is shown.
		DepartmentOfTheInterior agency = base.Empire.GetAgency<DepartmentOfTheInterior>();
		bool hasTradeRoutes = false;
		foreach (City city in agency.Cities)
		{
			if (city.TradeRoutes.Count > 0)
			{
				hasTradeRoutes = true;
				break;
			}
		}
		if (!hasTradeRoutes)
		{
			TradeRoutesIncomeEnumerator.AgeTransform.Visible = false;
			NoTradeRoutesLabel.AgeTransform.Visible = true;
		}
		else
		{
			TradeRoutesIncomeEnumerator.AgeTransform.Visible = true;
			NoTradeRoutesLabel.AgeTransform.Visible = false;
			TradeRoutesIncomeEnumerator.ShowAllTradeRoutesIncome();
		}
		IGuiService guiService = Services.GetService<IGuiService>();
		effectDescriptions.Clear();
		// Effects are gathered from several sources into one shared list: the empire itself,
		// empire-targeted boosters, the empire plan descriptors, and quest world effect children.
		// The list is cleared first so a refresh never shows effects from an earlier pass twice.
		guiService.GuiSimulationParser.ParseSimulationDescriptor(base.Empire, effectDescriptions, base.Empire, true, false);
		Booster[] activeBoosters = DepartmentOfPlanificationAndDevelopment.GetActiveBoosters();
		for (int j = 0; j < activeBoosters.Length; j++)
		{
			// Only boosters aimed at the empire are listed here; boosters with other targets are
			// left out of this panel.
			if (activeBoosters[j].BoosterDefinition.Target == BoosterDefinition.TargetType.Empire)
			{
				guiService.GuiSimulationParser.ParseSimulationDescriptor(activeBoosters[j], effectDescriptions, activeBoosters[j], true, false);
			}
		}
		// Empire plan descriptors are parsed with "ClassEmpire" and the plan's own simulation
		// object as context, not the empire.
		for (int k = 0; k < DepartmentOfPlanificationAndDevelopment.EmpirePlanSimulationWrapper.SimulationObject.DescriptorHolders.Count; k++)
		{
			SimulationDescriptor descriptor = DepartmentOfPlanificationAndDevelopment.EmpirePlanSimulationWrapper.SimulationObject.DescriptorHolders[k].Descriptor;
			guiService.GuiSimulationParser.ParseSimulationDescriptor(descriptor, effectDescriptions, "ClassEmpire", false, DepartmentOfPlanificationAndDevelopment.EmpirePlanSimulationWrapper.SimulationObject, true, true, false);
		}
		// Only child simulation objects whose name starts with "QuestWorldEffect" add effects to
		// the list.
		for (int l = 0; l < base.Empire.SimulationObject.Children.Count; l++)
		{
			SimulationObject simulationObject = base.Empire.SimulationObject.Children[l];
			if (simulationObject.Name.ToString().StartsWith("QuestWorldEffect"))
			{
				guiService.GuiSimulationParser.ParseSimulationDescriptor(simulationObject.Name, effectDescriptions, "ClassEmpire", simulationObject, true, true, false);
			}
		}
		// With no effects the mapper is unloaded, so effects from an earlier refresh do not stay
		// on screen.
		if (effectDescriptions.Count > 0)
		{
			BonusEffectsMapper.LoadEffects(effectDescriptions, true);
		}
		else
		{
			BonusEffectsMapper.UnloadEffects();
		}
		// Each optional counter is refreshed only when the empire qualifies; the same checks
		// decide whether the counter is visible at all.
		if (global::DepartmentOfTheInterior.CanUseAffinityStrategicResource(base.Empire))
		{
			RefreshAffinityStrategicResource();
		}
		if (global::DepartmentOfTheInterior.CanRecycleCadavers(base.Empire))
		{
			AffinityCadaversCounter.RefreshContent(base.Empire);
		}
		if (global::DepartmentOfTheInterior.CanGetBoostsFromSiegeDamage(base.Empire))
		{
			SiegeDamageCounter.RefreshContent(base.Empire);
		}
		if (global::DepartmentOfTheInterior.CanPerformLavaformation(base.Empire))
		{
			LavapoolStockCounter.RefreshContent(base.Empire);
		}
		base.RefreshContent();
	}

	/// <summary>
	/// After the base show, notifies the control banner, enables the interactive lists only if
	/// orders can be sent, shows the child panels and the full empire banner, and recomputes the
	/// layout. It then decides whether the "no plan yet" notice is visible before asking for a
	/// refresh.
	/// </summary>
	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		base.GuiService.GetGuiPanel<ControlBanner>().OnShowScreen(GameScreenType.Empire);
		interactionsAllowed = base.PlayerController.CanSendOrders();
		StrategicResourcesEnumerator.AgeTransform.Enable = interactionsAllowed;
		LuxuryResourcesEnumerator.AgeTransform.Enable = interactionsAllowed;
		BoostersEnumerator.AgeTransform.Enable = interactionsAllowed;
		StrategicResourcesEnumerator.Show();
		LuxuryResourcesEnumerator.Show();
		BoostersEnumerator.Show();
		EmpirePlanPanel.Show();
		base.GuiService.Show(typeof(EmpireBannerPanel), EmpireBannerPanel.Full);
		CalculatePanelHeight();
		CalculateLavapoolStockPosition();
		CalculateMinorFactionPanelHeight();
		ShowHideSiegeDamageCounter();
		int turn = Services.GetService<IEndTurnService>().Turn;
		// Example: with initialPlanTurn 10, the notice shows on turn 5 with 10 put into the
		// format, and from turn 9 on it is hidden. With initialPlanTurn 0 the limit is -1, so any
		// turn of -1 or more hides it.
		if (turn >= initialPlanTurn - 1)
		{
			NoPlanGroup.Visible = false;
		}
		else
		{
			NoPlanGroup.Visible = true;
			NoPlanLabel.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%NoPlanFormat"), initialPlanTurn.ToString());
		}
		base.NeedRefresh = true;
	}

	/// <summary>
	/// Refreshing stops first so that no refresh runs while the child panels hide; the base hide is
	/// awaited last.
	/// </summary>
	protected override IEnumerator OnHide(bool instant)
	{
		base.NeedRefresh = false;
		EmpirePlanPanel.Hide(instant);
		StrategicResourcesEnumerator.Hide(instant);
		LuxuryResourcesEnumerator.Hide(instant);
		BoostersEnumerator.Hide(instant);
		base.GuiService.GetGuiPanel<ControlBanner>().OnHideScreen(GameScreenType.Empire);
		yield return base.OnHide(instant);
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		// Assigning the property subscribes the game state handler for the whole loaded game.
		EndTurnService = Services.GetService<IEndTurnService>();
		availableMinorFactions = new List<MinorFaction>();
		initialPlanTurn = 0;
		string empirePlanPeriodString = Runtime.Registry.GetValue("Gameplay/Agencies/DepartmentOfPlanificationAndDevelopment/EmpirePlanPeriod");
		if (int.TryParse(empirePlanPeriodString, out var result))
		{
			initialPlanTurn = result;
		}
	}

	/// <summary>
	/// Hides instantly and unbinds before the minor faction list is set to null, so event handlers
	/// are detached first. The slot children are destroyed, and the next game rebuilds them through
	/// ReserveChildren.
	/// </summary>
	protected override void OnUnloadGame(IGame game)
	{
		Hide(instant: true);
		Unbind();
		availableMinorFactions.Clear();
		availableMinorFactions = null;
		MinorFactionsTable.DestroyAllChildren();
		EndTurnService = null;
		base.OnUnloadGame(game);
	}

	/// <summary>
	/// Turning on the refresh loop lets the NeedRefresh flag set by the event handlers lead to
	/// RefreshContent calls. The strategic and luxury enumerators share one type and are told here
	/// which resource type each lists.
	/// </summary>
	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		base.UseRefreshLoop = true;
		setupFactionSlotDelegate = SetupFactionSlot;
		StrategicResourcesEnumerator.ResourceType = ResourceDefinition.Type.Strategic;
		LuxuryResourcesEnumerator.ResourceType = ResourceDefinition.Type.Luxury;
		EmpirePlanPanel.Load();
		base.GuiService.GetGuiPanel<MinorFactionChoiceModalPanel>().Load();
		BonusEffectsMapper.Initialize(base.GuiService, true);
		if (ApprovalStatusGroup.AgeTooltip != null)
		{
			ApprovalStatusGroup.AgeTooltip.Class = "Descriptor";
			ApprovalStatusGroup.AgeTooltip.ClientData = base.Empire;
		}
		if (BankAccountValue.AgeTransform.AgeTooltip != null)
		{
			BankAccountValue.AgeTransform.AgeTooltip.Class = "FIDS";
			BankAccountValue.AgeTransform.AgeTooltip.Content = "none";
			// The tooltip data pairs NetEmpireMoney with a comma-separated list of property names,
			// one of them prefixed with "!", and is built with base.Empire at load time; Bind
			// later replaces its Context.
			BankAccountValue.AgeTransform.AgeTooltip.ClientData = new SimulationPropertyTooltipData(SimulationProperties.NetEmpireMoney, $"{SimulationProperties.NetCityMoney},{SimulationProperties.NetFortressMoney},{SimulationProperties.EmpireMoney},{SimulationProperties.NetEmpireMoney},!{SimulationProperties.EmpireMoneyUpkeep}", base.Empire);
		}
		if (EmpirePointsValue.AgeTransform.AgeTooltip != null)
		{
			EmpirePointsValue.AgeTransform.AgeTooltip.Class = "FIDS";
			EmpirePointsValue.AgeTransform.AgeTooltip.Content = "none";
			EmpirePointsValue.AgeTransform.AgeTooltip.ClientData = new SimulationPropertyTooltipData(SimulationProperties.NetEmpirePoint, $"{SimulationProperties.NetCityEmpirePoint},{SimulationProperties.NetFortressEmpirePoint},{SimulationProperties.EmpirePoint},{SimulationProperties.NetEmpirePoint},!{SimulationProperties.EmpirePointUpkeep}", base.Empire);
		}
	}

	/// <summary>
	/// Reverses OnLoad for the plan panel and the choice modal, and drops the cached slot delegate.
	/// </summary>
	protected override void OnUnload()
	{
		EmpirePlanPanel.Unload();
		base.GuiService.GetGuiPanel<MinorFactionChoiceModalPanel>().Unload();
		setupFactionSlotDelegate = null;
		base.OnUnload();
	}

	/// <summary>
	/// This handler and the next two only mark the screen for refresh; the actual redraw waits for
	/// the refresh loop.
	/// </summary>
	private void DepartmentOfPlanificationAndDevelopment_BoosterCollectionChange(object sender, BoosterCollectionChangeEventArgs e)
	{
		base.NeedRefresh = true;
	}

	private void DepartmentOfTheInterior_AssimilatedFactionsCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		base.NeedRefresh = true;
	}

	private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
	{
		base.NeedRefresh = true;
	}

	/// <summary>
	/// Refreshes only while visible, and only for affinity resource changes of this screen's own
	/// empire.
	/// </summary>
	private void EventService_EventRaise(object sender, EventRaiseEventArgs e)
	{
		if (base.IsVisible && e.RaisedEvent is EventAffinityStrategicResourceChanged && ((EventAffinityStrategicResourceChanged)e.RaisedEvent).Empire == base.Empire)
		{
			base.NeedRefresh = true;
		}
	}

	/// <summary>
	/// Acts only while visible and only when CanSendOrders changed. Losing the right to send orders
	/// disables the lists and hides a visible MessagePanel.
	/// </summary>
	private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		if (base.IsVisible && base.PlayerController != null)
		{
			bool canSendOrders = base.PlayerController.CanSendOrders();
			if (interactionsAllowed != canSendOrders)
			{
				interactionsAllowed = canSendOrders;
				StrategicResourcesEnumerator.AgeTransform.Enable = interactionsAllowed;
				LuxuryResourcesEnumerator.AgeTransform.Enable = interactionsAllowed;
				BoostersEnumerator.AgeTransform.Enable = interactionsAllowed;
				if (!interactionsAllowed && MessagePanel.Instance.IsVisible)
				{
					MessagePanel.Instance.Hide();
				}
			}
		}
	}

	private void GameInterface_StateChange(object sender, FiniteStateChangeEventArgs e)
	{
		base.NeedRefresh = true;
	}

	private void OnShowTradeRoutesCB(GameObject obj)
	{
		base.GuiService.GetGuiPanel<TradeRoutesModalPanel>().Show();
	}

	private void OnCloseCB(GameObject obj)
	{
		if (base.IsVisible)
		{
			HandleCancelRequest();
		}
	}

	/// <summary>
	/// Hides this screen instantly before showing the status screen.
	/// </summary>
	private void OnStatusScreenCB(GameObject obj)
	{
		Hide(instant: true);
		base.GuiService.GetGuiPanel<GameStatusScreen>().Show();
	}

	/// <summary>
	/// The slot index is parsed from the button's OnActivateData, and int.Parse throws if that text
	/// is not an integer. The modal's selection is reset, then filled with the slot's current
	/// faction if the index is inside the table and that slot holds one; the `as` cast yields null
	/// for a faction that is not a MinorFaction.
	/// </summary>
	private void OnSelectMinorFactionSlotCB(GameObject obj)
	{
		int slotIndex = int.Parse(obj.GetComponent<AgeControlButton>().OnActivateData);
		MinorFactionChoiceModalPanel minorFactionChoiceModalPanel = base.GuiService.GetGuiPanel<MinorFactionChoiceModalPanel>();
		minorFactionChoiceModalPanel.OriginSlot = slotIndex;
		minorFactionChoiceModalPanel.SelectedMinorFaction = null;
		minorFactionChoiceModalPanel.CurrentlyAssimilatedInSlot = null;
		List<MinorFactionSlot> children = MinorFactionsTable.GetChildren<MinorFactionSlot>(true);
		if (slotIndex < children.Count && children[slotIndex].AssimilatedFaction != null)
		{
			minorFactionChoiceModalPanel.CurrentlyAssimilatedInSlot = children[slotIndex].AssimilatedFaction as MinorFaction;
		}
		minorFactionChoiceModalPanel.Show();
	}

	/// <summary>
	/// Called once per factionList entry; null entries become empty slots with their index.
	/// </summary>
	private void SetupFactionSlot(AgeTransform tableitem, Faction faction, int index)
	{
		MinorFactionSlot minorFactionSlot = tableitem.GetComponent<MinorFactionSlot>();
		if (faction != null)
		{
			minorFactionSlot.SetupFactionSlot(faction, index, base.gameObject, base.Empire);
		}
		else
		{
			minorFactionSlot.SetupEmptySlot(index, base.gameObject);
		}
	}

	/// <summary>
	/// Returns the localized title, prefixed with a color key, the symbol and "#REVERT# " when the
	/// element is an ExtendedGuiElement, or an empty string when no GUI element matches the
	/// resource name.
	/// </summary>
	private string GetStrategicResourceIconAndTitle(ResourceDefinition strategicResourceDefinition, SimulationObject context)
	{
		if (base.GuiService.GuiPanelHelper.TryGetGuiElement(strategicResourceDefinition.GetName(context), out var guiElement))
		{
			string text = AgeLocalizer.Instance.LocalizeString(guiElement.Title);
			if (guiElement is ExtendedGuiElement extendedGuiElement)
			{
				AgeUtils.ColorToHexaKey(extendedGuiElement.Color, out var hexaKeyColor);
				text = hexaKeyColor + extendedGuiElement.SymbolString + "#REVERT# " + text;
			}
			return text;
		}
		return string.Empty;
	}

	/// <summary>
	/// If the stock cannot be read, an error is logged, yet the text is still formatted from
	/// whatever value came back; the result of the net lookup is not checked.
	/// </summary>
	private void RefreshBankAccount()
	{
		if (BankAccountValue != null)
		{
			if (!DepartmentOfTheTreasury.TryGetResourceStockValue(base.Empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, out var resourceStockValue, false))
			{
				Diagnostics.LogError("Can't get resource stock value {0} on simulation object {1}.", DepartmentOfTheTreasury.Resources.EmpireMoney, base.Empire.SimulationObject);
			}
			DepartmentOfTheTreasury.TryGetNetResourceValue(base.Empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, out var netMoney, false);
			BankAccountValue.Text = GuiFormater.FormatStockAndNet(resourceStockValue, netMoney, SimulationProperties.EmpireMoney, false);
		}
	}

	/// <summary>
	/// Works like RefreshBankAccount, for empire points instead of money.
	/// </summary>
	private void RefreshEmpirePoints()
	{
		if (EmpirePointsValue != null)
		{
			if (!DepartmentOfTheTreasury.TryGetResourceStockValue(base.Empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpirePoint, out var resourceStockValue, false))
			{
				Diagnostics.LogError("Can't get resource stock value {0} on simulation object {1}.", DepartmentOfTheTreasury.Resources.EmpirePoint, base.Empire.SimulationObject);
			}
			DepartmentOfTheTreasury.TryGetNetResourceValue(base.Empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpirePoint, out var netEmpirePoints, false);
			EmpirePointsValue.Text = GuiFormater.FormatStockAndNet(resourceStockValue, netEmpirePoints, SimulationProperties.EmpirePoint, false);
		}
	}

	/// <summary>
	/// A chosen resource shows the localized prefix followed by its icon and title; without one,
	/// only the prompt label is visible.
	/// </summary>
	private void RefreshAffinityStrategicResource()
	{
		ResourceDefinition affinityStrategicResource = DepartmentOfTheTreasury.GetAffinityStrategicResource();
		if (affinityStrategicResource != null)
		{
			ChoosenStratLabel.Text = AgeLocalizer.Instance.LocalizeString("%EmpireChosenAffinityStrategicResourceTitle") + GetStrategicResourceIconAndTitle(affinityStrategicResource, base.Empire);
			ChooseYourStratLabel.AgeTransform.Visible = false;
			ChoosenStratLabel.AgeTransform.Visible = true;
		}
		else
		{
			ChooseYourStratLabel.AgeTransform.Visible = true;
			ChoosenStratLabel.AgeTransform.Visible = false;
		}
	}

	private void ShowHideAffinityStrategicResource()
	{
		bool visible = global::DepartmentOfTheInterior.CanUseAffinityStrategicResource(base.Empire);
		AffinityStrategicResourceGroup.Visible = visible;
	}

	private void ShowHideAffinityCadaversCounter()
	{
		bool visible = global::DepartmentOfTheInterior.CanRecycleCadavers(base.Empire);
		AffinityCadaversCounter.AgeTransform.Visible = visible;
	}

	private void ShowHideSiegeDamageCounter()
	{
		bool visible = global::DepartmentOfTheInterior.CanGetBoostsFromSiegeDamage(base.Empire);
		SiegeDamageCounter.AgeTransform.Visible = visible;
	}

	private void ShowHideLavapoolStockCounter()
	{
		bool visible = global::DepartmentOfTheInterior.CanPerformLavaformation(base.Empire);
		LavapoolStockCounter.AgeTransform.Visible = visible;
	}

	/// <summary>
	/// Adds the height plus bottom margin of every counter that applies to the scaled base height.
	/// Example without high definition, with only cadavers at height 20 and margin 4: 212 + 24 =
	/// 236. The counter heights are taken from their transforms, not scaled here.
	/// </summary>
	private void CalculatePanelHeight()
	{
		bool canUseAffinityStrategicResource = global::DepartmentOfTheInterior.CanUseAffinityStrategicResource(base.Empire);
		bool canRecycleCadavers = global::DepartmentOfTheInterior.CanRecycleCadavers(base.Empire);
		bool canGetBoostsFromSiegeDamage = global::DepartmentOfTheInterior.CanGetBoostsFromSiegeDamage(base.Empire);
		bool canPerformLavaformation = global::DepartmentOfTheInterior.CanPerformLavaformation(base.Empire);
		float scaleFactor = ((!AgeUtils.HighDefinition) ? 1f : AgeUtils.HighDefinitionFactor);
		float panelHeight = EmpireOverviewPanelBaseHeight * scaleFactor;
		if (canUseAffinityStrategicResource)
		{
			panelHeight += AffinityStrategicResourceGroup.Height + AffinityStrategicResourceGroup.PixelMarginBottom;
		}
		if (canRecycleCadavers)
		{
			panelHeight += AffinityCadaversCounter.AgeTransform.Height + AffinityCadaversCounter.AgeTransform.PixelMarginBottom;
		}
		if (canGetBoostsFromSiegeDamage)
		{
			panelHeight += SiegeDamageCounter.AgeTransform.Height + SiegeDamageCounter.AgeTransform.PixelMarginBottom;
		}
		if (canPerformLavaformation)
		{
			panelHeight += LavapoolStockCounter.AgeTransform.Height + LavapoolStockCounter.AgeTransform.PixelMarginBottom;
		}
		EmpireOverviewPanel.Height = panelHeight;
	}

	/// <summary>
	/// Example without high definition and with none of siege, affinity resource or cadavers: Y =
	/// 232 - 22 = 210. The lavaformation check itself does not affect this position.
	/// </summary>
	private void CalculateLavapoolStockPosition()
	{
		float scaleFactor = ((!AgeUtils.HighDefinition) ? 1f : AgeUtils.HighDefinitionFactor);
		LavapoolStockContainer.Y = LavapoolStockDefaultYPos * scaleFactor;
		bool canGetBoostsFromSiegeDamage = global::DepartmentOfTheInterior.CanGetBoostsFromSiegeDamage(base.Empire);
		bool canUseAffinityStrategicResource = global::DepartmentOfTheInterior.CanUseAffinityStrategicResource(base.Empire);
		bool canRecycleCadavers = global::DepartmentOfTheInterior.CanRecycleCadavers(base.Empire);
		if (!canGetBoostsFromSiegeDamage && !canUseAffinityStrategicResource && !canRecycleCadavers)
		{
			LavapoolStockContainer.Y -= CountersOffsetY * scaleFactor;
		}
	}

	/// <summary>
	/// Example with scale factor f: siege boosts together with lavaformation give 345f,
	/// lavaformation alone gives 360f, and cadavers without lavaformation also give 360f.
	/// </summary>
	private void CalculateMinorFactionPanelHeight()
	{
		float scaleFactor = ((!AgeUtils.HighDefinition) ? 1f : AgeUtils.HighDefinitionFactor);
		MinorFactionsContainer.Height = MinorFactionPanelBaseHeight * scaleFactor;
		bool canGetBoostsFromSiegeDamage = global::DepartmentOfTheInterior.CanGetBoostsFromSiegeDamage(base.Empire);
		bool canRecycleCadavers = global::DepartmentOfTheInterior.CanRecycleCadavers(base.Empire);
		bool canPerformLavaformation = global::DepartmentOfTheInterior.CanPerformLavaformation(base.Empire);
		if ((canGetBoostsFromSiegeDamage && canPerformLavaformation) || (canRecycleCadavers && canPerformLavaformation))
		{
			MinorFactionsContainer.Height = MinorFactionPanelModifiedHeight * scaleFactor;
		}
	}
}
