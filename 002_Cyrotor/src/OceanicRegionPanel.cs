/*
 * Shows one ocean region's name, a rename button and, when the required downloadable content is
 * shared, a table of the region's fortresses. Binding a fortress also binds its region and owning
 * empire. Each property setter moves its event subscriptions from the old object to the new one,
 * so rebinding never leaves stale handlers behind. Most events only set NeedRefresh, and the
 * refresh loop enabled in OnLoad then calls RefreshContent. The end-turn service's state change
 * decides whether the active player may send orders. That permission drives the rename button and
 * closes related dialogs when it is lost.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using UnityEngine;

public class OceanicRegionPanel : GuiPanel
{
	public AgeControlButton NavigateNext;

	public AgeControlButton NavigatePrevious;

	public AgePrimitiveLabel RegionName;

	public AgeControlButton RenameButton;

	public AgeTransform FortressesTable;

	public Transform FortressLinePrefab;

	/// <summary>
	/// Caches whether the active player can send orders. It is recomputed in OnShow and compared on
	/// each game client state change.
	/// </summary>
	private bool interactionsAllowed = true;

	private bool readOnly;

	private Empire empire;

	private Fortress fortress;

	private Region region;

	private IEndTurnService endTurnService;

	private AgeTransform.RefreshTableItem<Fortress> updateFortressDelegate;

	public Region Region
	{
		get
		{
			return this.region;
		}
		// Detaching before reassigning ensures name change events from a previously bound region
		// no longer refresh this panel.
		private set
		{
			if (this.region != null)
			{
				this.region.UserDefinedNameChange -= new EventHandler(this.Region_UserDefinedNameChange);
			}
			this.region = value;
			if (this.region != null)
			{
				this.region.UserDefinedNameChange += new EventHandler(this.Region_UserDefinedNameChange);
			}
		}
	}

	public Fortress Fortress
	{
		get
		{
			return this.fortress;
		}
		private set
		{
			if (this.fortress != null)
			{
				this.fortress.Refreshed -= new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.Fortress_Refreshed);
				this.fortress.DescriptorCollectionChanged -= new CollectionChangeEventHandler(this.Collection_Refreshed);
			}
			this.fortress = value;
			if (this.fortress != null)
			{
				this.fortress.Refreshed += new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.Fortress_Refreshed);
				this.fortress.DescriptorCollectionChanged += new CollectionChangeEventHandler(this.Collection_Refreshed);
			}
		}
	}

	public Empire Empire
	{
		get
		{
			return this.empire;
		}
		// GuiEmpire is recreated for each new empire and cleared along with the old one, so the
		// two stay paired.
		private set
		{
			if (this.empire != null)
			{
				this.empire.Refreshed -= new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.Empire_Refreshed);
				this.GuiEmpire = null;
			}
			this.empire = value;
			if (this.empire != null)
			{
				this.empire.Refreshed += new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.Empire_Refreshed);
				this.GuiEmpire = new GuiEmpire(this.empire);
			}
		}
	}

	public GuiEmpire GuiEmpire
	{
		get;
		private set;
	}

	public bool ReadOnly
	{
		get
		{
			return this.readOnly;
		}
		set
		{
			this.readOnly = value;
			if (base.IsVisible)
			{
				this.RefreshContent();
			}
		}
	}

	private IEndTurnService EndTurnService
	{
		get
		{
			return this.endTurnService;
		}
		// Swapping services moves the state change subscription. Setting null, as OnUnloadGame
		// does, only detaches.
		set
		{
			if (this.endTurnService != null)
			{
				this.endTurnService.GameClientStateChange -= new EventHandler<GameClientStateChangeEventArgs>(this.EndTurnService_GameClientStateChange);
			}
			this.endTurnService = value;
			if (this.endTurnService != null)
			{
				this.endTurnService.GameClientStateChange += new EventHandler<GameClientStateChangeEventArgs>(this.EndTurnService_GameClientStateChange);
			}
		}
	}

	private IWorldPositionningService WorldPositionningService
	{
		get;
		set;
	}

	/// <summary>
	/// Only the fortress row equal to MetaPanelFortress.CurrentFortress keeps its toggle checked.
	/// </summary>
	public void EnforceRadio()
	{
		for (int i = 0; i < this.FortressesTable.GetChildren().Count; i++)
		{
			FortressLine fortressLine = this.FortressesTable.GetChildren()[i].GetComponent<FortressLine>();
			fortressLine.SelectionToggle.State = (fortressLine.Fortress == MetaPanelFortress.CurrentFortress);
		}
	}

	/// <summary>
	/// A previous binding is cleared only when a fortress was bound. Passing null after that leaves
	/// the panel unbound. Empire is assigned only when the fortress has an owner, so after an
	/// unbind an ownerless fortress leaves Empire null.
	/// </summary>
	public void Bind(Fortress fortress)
	{
		if (this.Fortress != null)
		{
			this.Unbind();
		}
		if (fortress != null)
		{
			this.Fortress = fortress;
			this.Region = this.Fortress.Region;
			if (this.Fortress.Empire != null)
			{
				this.Empire = this.Fortress.Empire;
			}
		}
	}

	/// <summary>
	/// Binds the fortress given among the parameters (as the meta panel passes its own).
	/// </summary>
	public void Bind(params object[] parameters)
	{
		// Takes the first Fortress found among the parameters. Null or no Fortress ends up in
		// Bind(null).
		this.Bind((parameters != null) ? parameters.OfType<Fortress>().FirstOrDefault() : null);
	}

	public void Unbind()
	{
		this.Empire = null;
		this.Region = null;
		this.Fortress = null;
	}

	/// <summary>
	/// Needs both a fortress and a region; otherwise only the base refresh runs.
	/// </summary>
	public override void RefreshContent()
	{
		base.RefreshContent();
		if (this.Fortress == null || this.Region == null)
		{
			return;
		}
		this.RefreshRegionName();
		// Fortress rows are filled only when the content is shared and the region's naval empire
		// has a PirateCouncil agency. Otherwise the table keeps whatever rows it held before.
		if (Services.GetService<IDownloadableContentService>().IsShared(DownloadableContent16.ReadOnlyName))
		{
			PirateCouncil agency = this.Region.NavalEmpire.GetAgency<PirateCouncil>();
			if (agency != null)
			{
				List<Fortress> regionFortresses = agency.GetRegionFortresses(this.Region);
				this.FortressesTable.ReserveChildren(regionFortresses.Count, this.FortressLinePrefab, "Fortress");
				this.FortressesTable.RefreshChildrenIList(regionFortresses, this.updateFortressDelegate, false, false);
			}
		}
		this.EnforceRadio();
		this.RefreshButtons();
		// Applied last so the changes made above to the label, rows and buttons are laid out in
		// one pass.
		base.AgeTransform.ApplyDirtyStructure();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		IPlayerControllerRepositoryService service = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
		global::Cyrotor.Diagnostics.Assert(service != null);
		// Read on every show, because permission can change while the panel is hidden.
		this.interactionsAllowed = service.ActivePlayerController.CanSendOrders();
		base.NeedRefresh = true;
		yield break;
	}

	protected override IEnumerator OnHide(bool instant)
	{
		// Cleared before hiding so the refresh loop does not rebuild a panel that is going away.
		base.NeedRefresh = false;
		return base.OnHide(instant);
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		this.EndTurnService = global::Cyrotor.Unity.Framework.Services.GetService<IEndTurnService>();
		this.WorldPositionningService = base.Game.Services.GetService<IWorldPositionningService>();
		// The shared GuiSimulation is cleared both when a game loads and when it unloads.
		GuiSimulation.Instance.Clear();
		this.updateFortressDelegate = new AgeTransform.RefreshTableItem<Fortress>(this.UpdateFortress);
		yield break;
	}

	protected override void OnUnloadGame(IGame game)
	{
		// Unbinding first detaches the fortress, region and empire handlers before services and
		// delegates are dropped.
		this.Unbind();
		this.Hide(true);
		this.updateFortressDelegate = null;
		this.WorldPositionningService = null;
		this.EndTurnService = null;
		GuiSimulation.Instance.Clear();
		base.OnUnloadGame(game);
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		// Turns on the loop that acts on NeedRefresh, which the event handlers below rely on.
		base.UseRefreshLoop = true;
		yield break;
	}

	protected override void OnUnload()
	{
		base.OnUnload();
	}

	private void OnSelectFortress()
	{
		this.EnforceRadio();
	}

	private void RefreshRegionName()
	{
		this.RegionName.Text = this.Region.LocalizedName;
	}

	private void Region_UserDefinedNameChange(object sender, EventArgs e)
	{
		this.RefreshRegionName();
	}

	/// <summary>
	/// Binds one fortress row with this panel as its owner object, forces its garrison shortcut
	/// visible if it has one, and refreshes it last.
	/// </summary>
	private void UpdateFortress(AgeTransform tableitem, Fortress fortress, int index)
	{
		tableitem.StartNewMesh = true;
		FortressLine fortressLine = tableitem.GetComponent<FortressLine>();
		fortressLine.Bind(fortress, this.Empire, base.gameObject, false);
		fortressLine.AgeTransform.Enable = true;
		if (fortressLine.GarrisonShortcutButton != null)
		{
			fortressLine.GarrisonShortcutButton.AgeTransform.Visible = true;
		}
		fortressLine.RefreshContent();
	}

	private void Fortress_Refreshed(object sender)
	{
		base.NeedRefresh = true;
	}

	private void Collection_Refreshed(object sender, CollectionChangeEventArgs args)
	{
		base.NeedRefresh = true;
	}

	private void Empire_Refreshed(object sender)
	{
		base.NeedRefresh = true;
	}

	/// <summary>
	/// Acts only when the permission actually flips. Losing it hides the message panel and the
	/// rename dialog if they are open, so no order can be confirmed through them.
	/// </summary>
	private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		if (base.IsVisible && this.Fortress != null)
		{
			IPlayerControllerRepositoryService service = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
			global::Cyrotor.Diagnostics.Assert(service != null);
			bool canSendOrders = service.ActivePlayerController.CanSendOrders();
			if (this.interactionsAllowed != canSendOrders)
			{
				this.interactionsAllowed = canSendOrders;
				base.NeedRefresh = true;
				if (!this.interactionsAllowed && MessagePanel.Instance.IsVisible)
				{
					MessagePanel.Instance.Hide(false);
				}
				OceanicRegionNameModalPanel guiPanel = global::Cyrotor.Unity.Framework.Services.GetService<IGuiService>().GetGuiPanel<OceanicRegionNameModalPanel>();
				if (!this.interactionsAllowed && guiPanel.IsVisible)
				{
					guiPanel.Hide(false);
				}
			}
		}
	}

	/// <summary>
	/// Centers the view on the static FortressLine.CurrentFortress, not on this panel's Fortress.
	/// </summary>
	private void OnFortressLocationShortcut()
	{
		Fortress currentFortress = FortressLine.CurrentFortress;
		IViewService service = global::Cyrotor.Unity.Framework.Services.GetService<IViewService>();
		if (service != null)
		{
			service.SelectAndCenter(currentFortress, false);
		}
	}

	private void OnRenameOceanicRegionCB(GameObject obj)
	{
		// The rename dialog receives the bound fortress rather than the region.
		base.GuiService.GetGuiPanel<OceanicRegionNameModalPanel>().Show(new object[]
		{
			this.Fortress
		});
	}

	private void RefreshButtons()
	{
		// Overridden right below in both branches: ownership of the region and the interactions
		// flag decide the final state.
		this.RenameButton.AgeTransform.Enable = this.interactionsAllowed;
		IPlayerControllerRepositoryService service = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
		global::Cyrotor.Diagnostics.Assert(service != null);
		// The owner test uses the active player's empire, not the bound Empire, so viewing another
		// empire's fortress still counts as not owned.
		if (this.Region.BelongToEmpire(service.ActivePlayerController.Empire as Empire))
		{
			this.RenameButton.AgeTransform.Enable = this.interactionsAllowed;
			this.RenameButton.AgeTransform.AgeTooltip.Content = "%OceanicRegionRenameDescription";
			return;
		}
		this.RenameButton.AgeTransform.Enable = false;
		this.RenameButton.AgeTransform.AgeTooltip.Content = "%OceanicRegionRenameUnavailableDescription";
		// Non-owned regions get their name tinted with the label's hover color.
		this.RegionName.TintColor = this.RegionName.GetComponent<AgeModifierColorSwitch>().HoverColor;
	}
}
