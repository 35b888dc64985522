/*
 * Lists the cities whose population changed in a population-modified notification, one
 * PopulationModifiedLine per city with its old and new values. RefreshContent rebuilds the list.
 * It runs on show and again whenever the active empire's city collection changes, through a
 * handler that OnShow subscribes and OnHide removes. The city list and the player repository exist
 * only between OnLoadGame and OnUnloadGame. Clicking a row centers the view on its city and closes
 * the notification.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.View;
using UnityEngine;

public class NotificationPanelPopulationModified : NotificationPanelBase
{
	public AgeControlScrollView ContentScrollView;

	public AgeTransform PopulationModifiedTable;

	public Transform PopulationModifiedPrefab;

	private IPlayerControllerRepositoryService playerControllerRepository;

	/// <summary>
	/// Holds the cities kept by the last RefreshContent, in the order the dictionary enumerates
	/// them. It is created in OnLoadGame, so RefreshContent must not run before that.
	/// </summary>
	private List<City> validCities;

	[Service]
	private ICursorService CursorService
	{
		get;
		set;
	}

	[Service]
	private ICursorTargetService CursorTargetService
	{
		get;
		set;
	}

	[Service]
	private IWorldViewCameraController WorldViewCameraController
	{
		get;
		set;
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		if (guiNotification != null && notificationItem != null)
		{
			SetHeader();
			GuiNotificationPopulationModified guiNotificationPopulationModified = guiNotification as GuiNotificationPopulationModified;
			validCities.Clear();
			IGameEntityRepositoryService service = base.Game.Services.GetService<IGameEntityRepositoryService>();
			IGameEntity entity = null;
			// A city is kept only if its GUID resolves to a City entity and its new population
			// differs from the old. A change from 4 to 4 is dropped, 4 to 5 is kept, and GUIDs of
			// other entity types are skipped.
			Dictionary<GameEntityGUID, GuiNotificationPopulationModified.PopulationEvolution>.Enumerator enumerator = guiNotificationPopulationModified.EvolutionByContext.GetEnumerator();
			try
			{
				KeyValuePair<GameEntityGUID, GuiNotificationPopulationModified.PopulationEvolution> current;
				while (enumerator.MoveNext())
				{
					current = enumerator.Current;
					if (service.TryGetValue(current.Key, out entity))
					{
						City city = entity as City;
						if (city != null && current.Value.NewValue != current.Value.OldValue)
						{
							validCities.Add(city);
						}
					}
				}
			}
			finally
			{
				((IDisposable)enumerator).Dispose();
			}
			// The table height is reset to zero and children are reserved for the kept cities.
			// Rows past the kept count are hidden with zero alpha rather than removed. A refresh
			// listing 2 cities after one listing 5 shows rows 0 and 1 and hides rows 2 to 4.
			PopulationModifiedTable.Height = 0f;
			PopulationModifiedTable.ReserveChildren(validCities.Count, PopulationModifiedPrefab, "Item");
			for (int i = 0; i < validCities.Count; i++)
			{
				AgeTransform ageTransform = PopulationModifiedTable.GetChildren()[i];
				ageTransform.Alpha = 1f;
				PopulationModifiedLine populationModifiedLine = ageTransform.GetComponent<PopulationModifiedLine>();
				populationModifiedLine.RefreshContent(validCities[i], guiNotificationPopulationModified.EvolutionByContext[validCities[i].GUID].OldValue, guiNotificationPopulationModified.EvolutionByContext[validCities[i].GUID].NewValue, base.gameObject);
			}
			for (int j = validCities.Count; j < PopulationModifiedTable.GetChildren().Count; j++)
			{
				PopulationModifiedTable.GetChildren()[j].Alpha = 0f;
			}
			// Rows are laid out after their alpha is set, and the scroll view then returns to the
			// top.
			PopulationModifiedTable.ArrangeChildren();
			ContentScrollView.ResetUp();
		}
	}

	protected override void DefineAutoPopupStatus()
	{
		base.DefineAutoPopupStatus();
		autoPopupToggle.State = guiNotificationSettingsService.AutoPopupNotificationPopulationModified;
	}

	protected override void OnSwitchAutoPopupCB(GameObject obj)
	{
		guiNotificationSettingsService.AutoPopupNotificationPopulationModified = autoPopupToggle.State;
		base.DefineAutoPopupStatus();
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		CursorService = Services.GetService<ICursorService>();
		CursorTargetService = Services.GetService<ICursorTargetService>();
		Cyrotor.Unity.View.IViewService service = Services.GetService<Cyrotor.Unity.View.IViewService>();
		WorldViewCameraController = (service.CurrentView.CameraController as IWorldViewCameraController);
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		playerControllerRepository = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
		validCities = new List<City>();
	}

	protected override IEnumerator OnHide(bool instant)
	{
		// Removes the handler added in OnShow, so a hidden panel stops refreshing when cities
		// change.
		playerControllerRepository.ActivePlayerController.Empire.GetAgency<DepartmentOfTheInterior>().CitiesCollectionChanged -= NotificationPanelConstructionComplete_CitiesCollectionChanged;
		yield return base.OnHide(instant);
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		playerControllerRepository.ActivePlayerController.Empire.GetAgency<DepartmentOfTheInterior>().CitiesCollectionChanged += NotificationPanelConstructionComplete_CitiesCollectionChanged;
		RefreshContent();
	}

	protected override void OnUnloadGame(IGame game)
	{
		playerControllerRepository = null;
		validCities = null;
		base.OnUnloadGame(game);
	}

	protected override void OnUnload()
	{
		WorldViewCameraController = null;
		CursorTargetService = null;
		CursorService = null;
		base.OnUnload();
	}

	/// <summary>
	/// The clicked row's button carries its City as activation data. The view centers on that city,
	/// and the notification is closed even if no view service is found.
	/// </summary>
	private void OnSelectCB(GameObject obj)
	{
		AgeControlButton component = obj.GetComponent<AgeControlButton>();
		City city = component.OnActivateDataObject as City;
		IViewService service = Services.GetService<IViewService>();
		if (service != null)
		{
			service.SelectAndCenter(city, true);
		}
		if (guiNotification != null)
		{
			guiNotification.Open = false;
		}
	}

	private void NotificationPanelConstructionComplete_CitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		RefreshContent();
	}
}
