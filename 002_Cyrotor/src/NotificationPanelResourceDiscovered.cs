/*
 * Lists the resources found near an empire's cities, one table row per resource, from the
 * notification's per-city resource map. Cursor and camera services are fetched in OnLoad and
 * released in OnUnload. The player repository and resource database are fetched in OnLoadGame and
 * released in OnUnloadGame, and OnShow uses the repository, so it needs a loaded game. While
 * shown, the panel listens for changes to the active player's city collection, rebuilds the rows
 * on each change, and stops listening in OnHide.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using UnityEngine;

public class NotificationPanelResourceDiscovered : NotificationPanelBase
{
	public AgeControlScrollView ContentScrollView;

	public AgeTransform ResourceDiscoveredTable;

	public Transform ResourceDiscoveredPrefab;

	private IPlayerControllerRepositoryService playerControllerRepository;

	private IDatabase<ResourceDefinition> resourceDefinitionDatabase;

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
		if (this.guiNotification != null && this.notificationItem != null)
		{
			this.SetHeader();
			GuiNotificationResourceDiscovered guiNotificationResourceDiscovered = this.guiNotification as GuiNotificationResourceDiscovered;
			int i = 0;
			// Cities come from the empire carried by the event; a city with no entry in
			// ResourcesByContext, keyed by its GUID, adds no rows.
			ReadOnlyCollection<City> cities = (guiNotificationResourceDiscovered.RaisedEvent as EventResourceDiscovered).Empire.GetAgency<DepartmentOfTheInterior>().Cities;
			// The first pass counts rows so the table can reserve them all at once; for example,
			// two listed cities with 3 and 1 resources give 4.
			for (int j = 0; j < cities.Count; j++)
			{
				if (guiNotificationResourceDiscovered.ResourcesByContext.ContainsKey(cities[j].GUID))
				{
					i += guiNotificationResourceDiscovered.ResourcesByContext[cities[j].GUID].Count;
				}
			}
			this.ResourceDiscoveredTable.Height = 0f;
			this.ResourceDiscoveredTable.ReserveChildren(i, this.ResourceDiscoveredPrefab, "Item");
			// The second pass walks the cities in the same order, so i steps through the reserved
			// children exactly as counted above.
			i = 0;
			for (int k = 0; k < cities.Count; k++)
			{
				City city = cities[k];
				if (guiNotificationResourceDiscovered.ResourcesByContext.ContainsKey(city.GUID))
				{
					for (int l = 0; l < guiNotificationResourceDiscovered.ResourcesByContext[city.GUID].Count; l++)
					{
						AgeTransform ageTransform = this.ResourceDiscoveredTable.GetChildren()[i];
						// Alpha and Enable are set explicitly because a reused row may have been
						// made transparent by the loop below in an earlier refresh.
						ageTransform.Alpha = 1f;
						ageTransform.Enable = true;
						ResourceDiscoveredLine resourceDiscoveredLine = ageTransform.GetComponent<ResourceDiscoveredLine>();
						resourceDiscoveredLine.RefreshContent(city, guiNotificationResourceDiscovered.ResourcesByContext[city.GUID][l], base.gameObject, this.resourceDefinitionDatabase);
						i++;
					}
				}
			}
			// Children past the last filled row are made transparent, not removed; with 4 rows
			// filled and 6 children, children 4 and 5 are hidden.
			for (int m = i; m < this.ResourceDiscoveredTable.GetChildren().Count; m++)
			{
				this.ResourceDiscoveredTable.GetChildren()[m].Alpha = 0f;
			}
			this.ResourceDiscoveredTable.ArrangeChildren();
			this.ContentScrollView.ResetUp();
		}
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		this.CursorService = Services.GetService<ICursorService>();
		this.CursorTargetService = Services.GetService<ICursorTargetService>();
		Cyrotor.Unity.View.IViewService viewService = Services.GetService<Cyrotor.Unity.View.IViewService>();
		this.WorldViewCameraController = (viewService.CurrentView.CameraController as IWorldViewCameraController);
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		this.playerControllerRepository = base.Game.Services.GetService<global::IPlayerControllerRepositoryService>();
		this.resourceDefinitionDatabase = Databases.GetDatabase<ResourceDefinition>(false);
	}

	protected override IEnumerator OnHide(bool instant)
	{
		this.playerControllerRepository.ActivePlayerController.Empire.GetAgency<DepartmentOfTheInterior>().CitiesCollectionChanged -= this.NotificationPanelConstructionComplete_CitiesCollectionChanged;
		yield return base.OnHide(instant);
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		// The handler added here is removed in OnHide; it rebuilds the rows whenever the active
		// player's city list changes.
		this.playerControllerRepository.ActivePlayerController.Empire.GetAgency<DepartmentOfTheInterior>().CitiesCollectionChanged += new CollectionChangeEventHandler(this.NotificationPanelConstructionComplete_CitiesCollectionChanged);
		this.RefreshContent();
	}

	protected override void OnUnloadGame(IGame game)
	{
		this.resourceDefinitionDatabase = null;
		this.playerControllerRepository = null;
		base.OnUnloadGame(game);
	}

	protected override void OnUnload()
	{
		this.WorldViewCameraController = null;
		this.CursorTargetService = null;
		this.CursorService = null;
		base.OnUnload();
	}

	private void OnSelectCB(GameObject obj)
	{
		AgeControlButton button = obj.GetComponent<AgeControlButton>();
		// The clicked button carries the point of interest it was set up with; after the view is
		// centered on it, the notification is closed by clearing Open.
		PointOfInterest pointOfInterest = button.OnActivateDataObject as PointOfInterest;
		IViewService viewService = Services.GetService<IViewService>();
		if (viewService != null)
		{
			viewService.SelectAndCenter(pointOfInterest, true);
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
