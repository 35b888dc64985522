/*
 * Lists the cities named by an idle-city notification that still have nothing queued, and lets the
 * player jump to one. RefreshContent resolves the notification's city GUIDs, keeps cities whose
 * construction queue is empty, and fills table rows through a delegate created in OnLoad. OnShow
 * subscribes to the active empire's city collection changes so the list rebuilds when cities are
 * gained or lost, and OnHide unsubscribes. OnLoad creates the list and delegate, and OnLoadGame
 * stores the player controller repository, so both must run before the panel is shown.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;

public class NotificationPanelCityIdle : NotificationPanelBase
{
	public AgeControlScrollView ContentScrollView;
	public AgePrimitiveLabel Description;
	public AgeTransform IdleCitiesTable;
	public Transform IdleCityPrefab;
	/// <summary>
	/// Created in OnLoad, cleared on every refresh and set to null in OnUnload.
	/// </summary>
	private List<City> idleCities;
	private IPlayerControllerRepositoryService playerControllerRepository;
	/// <summary>
	/// Cached in OnLoad so each refresh reuses one delegate instance.
	/// </summary>
	private AgeTransform.RefreshTableItem<City> refreshIdleCityDelegate;

	public NotificationPanelCityIdle()
	{
	}

	[Service]
	private ICursorService CursorService { get; set; }

	[Service]
	private ICursorTargetService CursorTargetService { get; set; }

	[Service]
	private IWorldViewCameraController WorldViewCameraController { get; set; }

	public override void RefreshContent()
	{
		GuiElement guiElement;
		base.RefreshContent();
		if (this.guiNotification != null && this.notificationItem != null)
		{
			this.SetHeader();
			// The description comes from the GUI element named by the notification's GUI element
			// name, not the raised event's name.
			if (base.GuiService.GuiPanelHelper.TryGetGuiElement(this.guiNotification.GetGuiElementName(), out guiElement))
			{
				this.Description.Text = guiElement.Description;
			}
			GuiNotificationCityIdle guiNotification = this.guiNotification as GuiNotificationCityIdle;
			this.idleCities.Clear();
			IGameEntityRepositoryService entityRepositoryService = base.Game.Services.GetService<IGameEntityRepositoryService>();
			IGameEntity gameEntity = null;
			// GUIDs that no longer resolve, or that resolve to something other than a city, are
			// skipped.
			for (int i = 0; i < guiNotification.IdleCities.Count; i++)
			{
				GameEntityGUID cityGUID = guiNotification.IdleCities[i];
				if (entityRepositoryService.TryGetValue(cityGUID, out gameEntity))
				{
					City city = gameEntity as City;
					// A city is listed only while Peek on its construction queue returns null, so
					// a city that has started building again drops out on the next refresh.
					if (city != null && city.Empire.GetAgency<DepartmentOfIndustry>().GetConstructionQueue(city).Peek() == null)
					{
						this.idleCities.Add(city);
					}
				}
			}
			// Height is reset before the rows are reserved, refreshed and arranged, so the table
			// is laid out again from zero for the new row count.
			this.IdleCitiesTable.Height = 0f;
			this.IdleCitiesTable.ReserveChildren(this.idleCities.Count, this.IdleCityPrefab, "Item");
			this.IdleCitiesTable.RefreshChildrenIList<City>(this.idleCities, this.refreshIdleCityDelegate, true, false);
			this.IdleCitiesTable.ArrangeChildren();
			// Scrolls the content back to the top after each rebuild.
			this.ContentScrollView.ResetUp();
		}
	}

	protected override void DefineAutoPopupStatus()
	{
		base.DefineAutoPopupStatus();
		this.autoPopupToggle.State = this.guiNotificationSettingsService.AutoPopupNotificationCityIdle;
	}

	protected override System.Collections.IEnumerator OnHide(bool instant)
	{
		// Removes the handler added in OnShow.
		this.playerControllerRepository.ActivePlayerController.Empire.GetAgency<DepartmentOfTheInterior>().CitiesCollectionChanged -= new CollectionChangeEventHandler(this.NotificationPanelConstructionComplete_CitiesCollectionChanged);
		yield return base.OnHide(instant);
	}

	protected override System.Collections.IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		this.idleCities = new List<City>();
		// The delegate passed to RefreshChildrenIList for each row.
		this.refreshIdleCityDelegate = new AgeTransform.RefreshTableItem<City>(this.RefreshIdleCityLine);
		this.CursorService = Services.GetService<ICursorService>();
		this.CursorTargetService = Services.GetService<ICursorTargetService>();
		Cyrotor.Unity.View.IViewService viewService = Services.GetService<Cyrotor.Unity.View.IViewService>();
		// Camera controller of the current view, kept only when that controller is a world view
		// camera controller.
		this.WorldViewCameraController = viewService.CurrentView.CameraController as IWorldViewCameraController;
	}

	protected override System.Collections.IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		this.playerControllerRepository = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
	}

	protected override System.Collections.IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		// Rebuilds on every change to the empire's city collection, then refreshes at once so the
		// list is current on show.
		this.playerControllerRepository.ActivePlayerController.Empire.GetAgency<DepartmentOfTheInterior>().CitiesCollectionChanged += new System.ComponentModel.CollectionChangeEventHandler(this.NotificationPanelConstructionComplete_CitiesCollectionChanged);
		this.RefreshContent();
	}

	protected override void OnSwitchAutoPopupCB(GameObject obj)
	{
		// Stores the toggle state as the new setting, then reapplies the base auto-popup status.
		this.guiNotificationSettingsService.AutoPopupNotificationCityIdle = this.autoPopupToggle.State;
		base.DefineAutoPopupStatus();
	}

	protected override void OnUnload()
	{
		this.WorldViewCameraController = null;
		this.CursorTargetService = null;
		this.CursorService = null;
		// Releases the list and delegate; RefreshContent must not run after this until OnLoad
		// creates them again.
		this.idleCities.Clear();
		this.idleCities = null;
		this.refreshIdleCityDelegate = null;
		base.OnUnload();
	}

	protected override void OnUnloadGame(Cyrotor.Unity.Game.IGame game)
	{
		this.playerControllerRepository = null;
		this.IdleCitiesTable.DestroyAllChildren();
		base.OnUnloadGame(game);
	}

	/// <summary>
	/// Opens the game world screen if another screen is showing, selects and centres the clicked
	/// row's city, then closes the notification.
	/// </summary>
	private void OnSelectCB(GameObject obj)
	{
		City selectedCity = obj.GetComponent<AgeControlButton>().OnActivateDataObject as City;
		if (!(GuiScreen.CurrentScreen is GameWorldScreen))
		{
			base.GuiService.GetGuiPanel<GameWorldScreen>().Show(new object[0]);
		}
		IViewService viewService = Services.GetService<IViewService>();
		if (viewService != null)
		{
			viewService.SelectAndCenter(selectedCity, true);
		}
		if (this.guiNotification != null)
		{
			this.guiNotification.Open = false;
		}
	}

	private void NotificationPanelConstructionComplete_CitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		this.RefreshContent();
	}

	private void RefreshIdleCityLine(AgeTransform tableItem, City city, int index)
	{
		CityIdleLine cityIdleLine = tableItem.GetComponent<CityIdleLine>();
		// The panel's game object is handed to the line along with the city.
		cityIdleLine.RefreshContent(city, base.gameObject);
	}
}
