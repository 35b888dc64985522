using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using UnityEngine;

public class MetaPanelArmy : MetaPanel
{
	protected bool IsOtherEmpire { get; set; }

	private DepartmentOfDefense DepartmentOfDefense
	{
		get { return this.departmentOfDefense; }
		set
		{
			if (this.departmentOfDefense != null)
			{
				this.departmentOfDefense.ArmiesCollectionChange -= new CollectionChangeEventHandler(this.DepartmentOfDefense_ArmiesCollectionChange);
			}
			this.departmentOfDefense = value;
			if (this.departmentOfDefense != null)
			{
				this.departmentOfDefense.ArmiesCollectionChange += new CollectionChangeEventHandler(this.DepartmentOfDefense_ArmiesCollectionChange);
			}
		}
	}

	public Army Army { get; private set; }

	public ArmyCommanderPanel ArmyCommanderPanel;

	public ArmyControlPanel ArmyControlPanel;

	public ArmyContentPanel ArmyContentPanel;

	public Transform SpecialActionsPanelPrefab;

	public AgeTransform SpecialActionsFrame;

	private SpecialActionsPanel specialActionsPanel;

	private UnityCoroutine binding;

	private Army bindingArmy;

	private float defaultArmyContentOffset;

	private DepartmentOfDefense departmentOfDefense;

	private bool specialActionsPanelEnabled;

	public override void Bind(params object[] parameters)
	{
		base.Bind(parameters);

		if (this.Army != null)
		{
			this.Unbind();
		}

		if (parameters.Length == 0)
		{
			return;
		}

		Army army = (parameters[0] as Army);
		if (army == null)
		{
			Diagnostics.LogWarning("Army selection is null.");
			return;
		}

		if (army.IsEmpty)
		{
			return;
		}

		if (base.Game == null)
		{
			// no game service, can't proceed, attempt async binding
			if (binding == null)
			{
				bindingArmy = army;
				binding = UnityCoroutine.StartCoroutine(this, BindAsync());
				if (binding.IsFinished) binding = null;
			}
			return;
		}

		this.Army = army;

		this.DepartmentOfDefense = this.Army.Empire.GetAgency<DepartmentOfDefense>();

		IPlayerControllerRepositoryService playerControllerRepositoryService = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
		this.IsOtherEmpire = !(playerControllerRepositoryService.ActivePlayerController.Empire == this.Army.Empire);

		// bind panels
		this.ArmyCommanderPanel.Bind(this.Army);
		this.ArmyContentPanel.Bind(this.Army);

		specialActionsPanelEnabled = false;

		if (!this.IsOtherEmpire)
		{
			// bind army control panel
#if true
			this.ArmyContentPanel.GetComponent<AgeTransform>().PixelMarginLeft = this.defaultArmyContentOffset;
#endif
			this.ArmyControlPanel.Bind(this.Army);
			if (!this.ArmyControlPanel.IsVisible)
			{
				this.ArmyControlPanel.Show();
			}
		}
		else 
		{
			// is possible to manage the catspaw actions
			if (this.specialActionsPanel != null && playerControllerRepositoryService.ActivePlayerController.Empire.SimulationObject.Tags.Contains(DownloadableContent16.FactionTraitCatspaw))
			{
				if (this.Army.Empire is MinorEmpire || this.Army.Empire is NavalEmpire)
				{
					specialActionsPanelEnabled = true;
					this.specialActionsPanel.Bind(this.Army, this.OnCatspawArmy);
				}
			}

			if (this.specialActionsPanelEnabled)
			{
				this.ArmyContentPanel.GetComponent<AgeTransform>().PixelMarginLeft = this.defaultArmyContentOffset;
				this.SpecialActionsFrame.Visible = true;
			}
			else
			{
				this.ArmyContentPanel.GetComponent<AgeTransform>().PixelMarginLeft = this.ArmyControlPanel.GetComponent<AgeTransform>().PixelMarginLeft;
				this.SpecialActionsFrame.Visible = false;
			}

			
			if (this.ArmyControlPanel.IsVisible) {
				this.ArmyControlPanel.Hide(true);
			}
		}

		if (this.specialActionsPanel != null && this.specialActionsPanelEnabled != this.specialActionsPanel.IsVisible)
		{
			if (this.specialActionsPanelEnabled)
			{
				this.specialActionsPanel.Show();
			}
			else
			{
				this.specialActionsPanel.Hide(true);
			}
		}

		// event subscription
		this.Army.Refreshed += new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.Army_Refreshed);
	}

	public override AgeTransform GetTooltipAnchor()
	{
		return this.ArmyCommanderPanel.GetComponent<AgeTransform>();
	}

	public override AgeTooltipAnchorMode GetTooltipAnchorMode()
	{
		return AgeTooltipAnchorMode.RIGHT;
	}

	public override void Unbind()
	{
		if (this.Army != null)
		{
			// unsubscribe event
			this.Army.Refreshed -= new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.Army_Refreshed);

			// panel unbinding
			this.ArmyContentPanel.Unbind();
			this.ArmyControlPanel.Unbind();
			this.ArmyCommanderPanel.Unbind();

			if (this.specialActionsPanel != null) {
				this.specialActionsPanel.Unbind();
				this.specialActionsPanelEnabled = false;
			}

			// clear army reference
			this.Army = null;
		}
		
		this.DepartmentOfDefense = null;

		base.Unbind();
	}

	public override void RefreshContent() {
		base.RefreshContent();

		Garrison.IsAcceptingHeroAssignmentReasonsEnum reasons;
		if (this.Army != null && this.Army.IsAcceptingHeroAssignments(out reasons))
		{
			// enable commander panel
			this.ArmyCommanderPanel.AgeTransform.Visible = true;
			this.ArmyCommanderPanel.RefreshContent();
		}
		else
		{
			// disable commander panel only
			this.ArmyCommanderPanel.AgeTransform.Visible = false;
		}

		this.ArmyContentPanel.RefreshContent();
		if (!this.IsOtherEmpire) {
			this.ArmyControlPanel.RefreshContent();
		}

		if (this.specialActionsPanel != null && this.specialActionsPanel.IsVisible) {
			this.specialActionsPanel.RefreshContent();
		}
	}

	protected override IEnumerator OnShow(params object[] parameters) {
		yield return base.OnShow(parameters);
		this.GuiService.Show(typeof(CurrentQuestPanel));
		this.GuiService.Show(typeof(CityLabelLayerPanel));
		this.GuiService.Show(typeof(CampLabelLayerPanel));
		this.GuiService.Show(typeof(ArmyLabelLayerPanel));
		this.GuiService.Show(typeof(VillageLabelLayerPanel));
		this.GuiService.Show(typeof(FortressLabelLayerPanel));
		this.GuiService.Show(typeof(PointOfInterestLayerPanel));
		this.GuiService.Show(typeof(DeviceLayerPanel));

		// show panels
		this.ArmyCommanderPanel.Show(parameters);
		this.ArmyContentPanel.Show(parameters);

		if (!this.IsOtherEmpire)
		{
			this.ArmyControlPanel.Show(parameters);
#if true
			this.ArmyContentPanel.GetComponent<AgeTransform>().PixelMarginLeft = this.defaultArmyContentOffset;
#endif
			this.SpecialActionsFrame.Visible = false;
		}
		else {
			if (this.specialActionsPanelEnabled) {
				this.ArmyContentPanel.GetComponent<AgeTransform>().PixelMarginLeft = this.defaultArmyContentOffset;
				this.SpecialActionsFrame.Visible = true;
			}
			else {
				this.ArmyContentPanel.GetComponent<AgeTransform>().PixelMarginLeft = this.ArmyControlPanel.GetComponent<AgeTransform>().PixelMarginLeft;
				this.SpecialActionsFrame.Visible = false;
			}

			if (this.ArmyControlPanel.IsVisible) {
				this.ArmyControlPanel.Hide(true);
			}
		}

		if (this.specialActionsPanelEnabled && this.specialActionsPanel != null && !this.specialActionsPanel.IsVisible)
		{
			this.specialActionsPanel.Show();
		}

		this.RefreshContent();
	}

	protected override IEnumerator OnHide(bool instant)
	{
		this.ArmyCommanderPanel.Hide(false);
		this.ArmyControlPanel.Hide(false);
		this.ArmyContentPanel.Hide(false);

		if (this.specialActionsPanel != null && this.specialActionsPanel.IsVisible) {
			this.specialActionsPanel.Hide(instant);
		}

		this.Unbind();
		yield return base.OnHide(instant);
		yield break;
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		yield break;
	}

	protected override void OnUnloadGame(IGame game)
	{
		if (base.IsVisible)
		{
			this.Hide(true);
		}
		base.OnUnloadGame(game);
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		this.defaultArmyContentOffset = this.ArmyContentPanel.GetComponent<AgeTransform>().PixelMarginLeft;

		this.ArmyControlPanel.UnitListPanel = this.ArmyContentPanel;

		// panel loads
		this.ArmyCommanderPanel.Load();
		this.ArmyControlPanel.Load();
		this.ArmyContentPanel.Load();

		// load special actions panel elements (catspaw)
		if (this.SpecialActionsPanelPrefab != null && this.SpecialActionsFrame != null) {
			this.specialActionsPanel = GuiPanel.Instanciate<SpecialActionsPanel>(this.SpecialActionsFrame, this.SpecialActionsPanelPrefab, null);
			this.specialActionsPanel.Load();
		}
	}

	protected override void OnUnload()
	{
		this.Unbind();

		// panel unloads
		this.ArmyCommanderPanel.Unload();
		this.ArmyControlPanel.Unload();
		this.ArmyContentPanel.Unload();

		if (this.specialActionsPanel != null) {
			this.specialActionsPanel.Unload();
		}

		base.OnUnload();
	}


	private void DepartmentOfDefense_ArmiesCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		if (e.Action == CollectionChangeAction.Remove && e.Element is Army && e.Element == this.Army)
		{
			ICursorService service = Services.GetService<ICursorService>();
			service.ChangeCursorBack(typeof(WorldCursor));
			return;
		}
	}

	private IEnumerator BindAsync() {
		// waits for game service to be available
		while (base.Game == null) {
			yield return null;
		}

		binding = null;
		if (bindingArmy != null) {
			this.Bind(bindingArmy);
			bindingArmy = null;
		}

		yield break;
	}

	private void Army_Refreshed(object sender)
	{
		if (this.Army == sender)
		{
			EmpireBannerPanel guiPanel = base.GuiService.GetGuiPanel<EmpireBannerPanel>();
			if (guiPanel != null && guiPanel.IsVisible)
			{
				this.Army.Empire.Refresh(true);
				guiPanel.RefreshContent();
			}

			IPlayerControllerRepositoryService playerControllerRepositoryService = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
			if (specialActionsPanelEnabled)
			{
				if (playerControllerRepositoryService.ActivePlayerController.Empire == this.Army.Empire)
				{
					// empire is back to player, switch menu
					this.SwitchSpecialActionsPanel(false);
					return;
				}

				if (!(this.Army.Empire is MinorEmpire) && !(this.Army.Empire is NavalEmpire))
				{
					// army does not belong to a MinorEmpire or NavalEmpire anymore, hide panel
					this.SwitchSpecialActionsPanel(false);
					return;
				}
			}
			else if (this.specialActionsPanel != null && playerControllerRepositoryService.ActivePlayerController.Empire.SimulationObject.Tags.Contains(DownloadableContent16.FactionTraitCatspaw))
			{
				if (this.Army.Empire is MinorEmpire || this.Army.Empire is NavalEmpire)
				{
					this.SwitchSpecialActionsPanel(true);
					return;
				}
			}
		}
	}

	private void OnApplyHighDefinition(float scale) {
		this.defaultArmyContentOffset = Mathf.Round(scale * this.defaultArmyContentOffset);
	}

	// handle catspaw command
	private void OnCatspawArmy(object sender) {
		if (this.Army != null && !this.Army.IsInEncounter) {
			IPlayerControllerRepositoryService playerControllerRepositoryService = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
			if (playerControllerRepositoryService != null && playerControllerRepositoryService.ActivePlayerController != null && playerControllerRepositoryService.ActivePlayerController.Empire.SimulationObject.Tags.Contains(DownloadableContent16.FactionTraitCatspaw)) {
				Empire empire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;

				IVisibilityService visibilityService = base.Game.Services.GetService<IVisibilityService>();
				if (visibilityService == null || !visibilityService.IsWorldPositionVisibleFor(this.Army.WorldPosition, empire) || !visibilityService.IsWorldPositionDetectedFor(this.Army.WorldPosition, empire) && this.Army.IsCamouflaged) {
					// army is not visible or detected
					this.Hide(false);
					return;
				}

				OrderToggleCatspaw orderToggleCatspaw = new OrderToggleCatspaw(empire.Index, this.Army.GUID, true);
				Ticket ticket;
				playerControllerRepositoryService.ActivePlayerController.PostOrder(orderToggleCatspaw, out ticket, this.OnToggleCatspaw);
			}
		}
		else if (this.Army != null && this.Army.IsInEncounter) {
			// army cannot be controlled, refresh panel content
			this.RefreshContent();
		}
	}

	private void OnToggleCatspaw(object sender, TicketRaisedEventArgs e) {
		OrderToggleCatspaw orderToggleCatspaw = e.Order as OrderToggleCatspaw;
		if (orderToggleCatspaw == null) {
			return;
		}

		IPlayerControllerRepositoryService playerControllerRepositoryService = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
		if (playerControllerRepositoryService == null || playerControllerRepositoryService.ActivePlayerController == null || playerControllerRepositoryService.ActivePlayerController.Empire == null || playerControllerRepositoryService.ActivePlayerController.Empire.Index != orderToggleCatspaw.EmpireIndex) {
			return;
		}

		IGameEntityRepositoryService gameEntityRepositoryService = base.GameService.Game.Services.GetService<IGameEntityRepositoryService>();
		Diagnostics.Assert(gameEntityRepositoryService != null);

		IGameEntity gameEntity;
		if (!gameEntityRepositoryService.TryGetValue(orderToggleCatspaw.ArmyGuid, out gameEntity)) {
			Diagnostics.LogError("Fail getting entity with GUID " + orderToggleCatspaw.ArmyGuid);
			return;
		}

		Army army = gameEntity as Army;
		if (army == null) {
			Diagnostics.LogWarning("GameEntity is not an instance of Army.");
			return;
		}

		IViewService viewService = Services.GetService<IViewService>();
		if (viewService != null) {
			viewService.SelectAndCenter(army, true);
		}
	}

	private void SwitchSpecialActionsPanel(bool enableSpecialActionsPanel) {
		if (enableSpecialActionsPanel) {
			if (!this.specialActionsPanelEnabled) {
				this.ArmyControlPanel.Unbind();
				if (this.ArmyControlPanel.IsVisible) {
					this.ArmyControlPanel.Hide(true);
				}

				if (this.specialActionsPanel != null) {
					this.specialActionsPanel.Bind(this.Army, this.OnCatspawArmy);
					this.specialActionsPanel.Show();
				}

				this.ArmyContentPanel.GetComponent<AgeTransform>().PixelMarginLeft = this.ArmyControlPanel.GetComponent<AgeTransform>().PixelMarginLeft;
			}
		}
		else {
			if (this.specialActionsPanelEnabled) {
				this.ArmyControlPanel.Bind(this.Army);
				if (!this.ArmyControlPanel.IsVisible) {
					this.ArmyControlPanel.Show();
				}

				if (this.specialActionsPanel != null) {
					this.specialActionsPanel.Unbind();
					this.specialActionsPanel.Hide(true);
				}

				this.ArmyContentPanel.GetComponent<AgeTransform>().PixelMarginLeft = this.defaultArmyContentOffset;
			}
		}
		this.specialActionsPanelEnabled = enableSpecialActionsPanel;
	}

}
