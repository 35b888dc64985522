/*
 * Lists the cities named by a city-starvation notification and lets the player jump to one.
 * RefreshContent resolves each starving-city GUID to a city, fills one row per city, and hides any
 * extra rows. OnShow subscribes to the active empire's city collection changes so the table
 * rebuilds when cities come or go, and OnHide unsubscribes. OnLoadGame creates the city list and
 * stores the player controller repository, and OnUnloadGame clears both, so refreshing only works
 * between those two calls.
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

public class NotificationPanelCityStarvation : NotificationPanelBase
{
	public AgeControlScrollView ContentScrollView;
	public AgeTransform CityStarvationTable;
	public Transform CityStarvationPrefab;
	private IPlayerControllerRepositoryService playerControllerRepository;
	/// <summary>
	/// Created in OnLoadGame, cleared on every refresh and set to null in OnUnloadGame.
	/// </summary>
	private List<City> validCities;

	public NotificationPanelCityStarvation()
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
		base.RefreshContent();
		if (this.guiNotification != null && this.notificationItem != null)
		{
			this.SetHeader();
			GuiNotificationCityStarvation guiNotification = this.guiNotification as GuiNotificationCityStarvation;
			this.validCities.Clear();
			IGameEntityRepositoryService gameEntityRepositoryService = base.Game.Services.GetService<IGameEntityRepositoryService>();
			IGameEntity gameEntity = null;
			// Unlike the idle-city panel, there is no further filter; every GUID that still
			// resolves to a city is listed.
			foreach (GameEntityGUID starvingCity in guiNotification.StarvingCities)
			{
				if (!gameEntityRepositoryService.TryGetValue(starvingCity, out gameEntity))
				{
					continue;
				}
				City city = gameEntity as City;
				if (city == null)
				{
					continue;
				}
				this.validCities.Add(city);
			}
			// Height is reset before rows are reserved and arranged, so the layout is rebuilt from
			// zero.
			this.CityStarvationTable.Height = 0f;
			this.CityStarvationTable.ReserveChildren(this.validCities.Count, this.CityStarvationPrefab, "Item");
			// Rows are filled by position and made visible again; row i shows the city at index i
			// of the list.
			for (int i = 0; i < this.validCities.Count; i++)
			{
				this.CityStarvationTable.GetChildren()[i].Alpha = 1f;
				CityStarvationLine cityStarvationLine = this.CityStarvationTable.GetChildren()[i].GetComponent<CityStarvationLine>();
				cityStarvationLine.RefreshContent(this.validCities[i], base.gameObject);
			}
			// Rows beyond the city count stay in the table but are hidden; for example, 2 cities
			// in a 4-row table hide rows 2 and 3.
			for (int j = this.validCities.Count; j < this.CityStarvationTable.GetChildren().Count; j++)
			{
				this.CityStarvationTable.GetChildren()[j].Alpha = 0f;
			}
			this.CityStarvationTable.ArrangeChildren();
			this.ContentScrollView.ResetUp();
		}
	}

	protected override void DefineAutoPopupStatus()
	{
		base.DefineAutoPopupStatus();
		this.autoPopupToggle.State = this.guiNotificationSettingsService.AutoPopupNotificationCityStarvation;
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
		this.validCities = new List<City>();
	}

	protected override System.Collections.IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		// Subscribed before the first refresh so later city changes also rebuild the list.
		this.playerControllerRepository.ActivePlayerController.Empire.GetAgency<DepartmentOfTheInterior>().CitiesCollectionChanged += new System.ComponentModel.CollectionChangeEventHandler(this.NotificationPanelConstructionComplete_CitiesCollectionChanged);
		this.RefreshContent();
	}

	protected override void OnSwitchAutoPopupCB(GameObject obj)
	{
		// Stores the toggle state as the new setting, then reapplies the base auto-popup status.
		this.guiNotificationSettingsService.AutoPopupNotificationCityStarvation = this.autoPopupToggle.State;
		base.DefineAutoPopupStatus();
	}

	protected override void OnUnload()
	{
		this.WorldViewCameraController = null;
		this.CursorTargetService = null;
		this.CursorService = null;
		base.OnUnload();
	}

	protected override void OnUnloadGame(Cyrotor.Unity.Game.IGame game)
	{
		this.playerControllerRepository = null;
		// RefreshContent must not run after this until OnLoadGame creates the list again.
		this.validCities = null;
		base.OnUnloadGame(game);
	}

	/// <summary>
	/// Opens the game world screen if needed, selects and centres the clicked city, then closes the
	/// notification.
	/// </summary>
	private void OnSelectCB(GameObject obj)
	{
		City onActivateDataObject = obj.GetComponent<AgeControlButton>().OnActivateDataObject as City;
		if (!(GuiScreen.CurrentScreen is GameWorldScreen))
		{
			base.GuiService.GetGuiPanel<GameWorldScreen>().Show(new object[0]);
		}
		IViewService viewService = Services.GetService<IViewService>();
		if (viewService != null)
		{
			viewService.SelectAndCenter(onActivateDataObject, true);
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
}
