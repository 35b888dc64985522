/*
 * Lays out one table row per constructible element that a construction notification lists for each
 * city, and lets the player jump to an owned city. RefreshContent makes two passes over the
 * notification's city-to-elements map: one to count rows and one to fill them through the virtual
 * SetLine that subclasses supply. Rows for cities the active empire no longer owns are dimmed and
 * disabled. OnShow caches the active empire's interior department and subscribes to its city
 * changes, and OnHide unsubscribes and clears the cache. Ownership checks therefore only hold
 * while the panel is shown.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using UnityEngine;

public class NotificationPanelConstructionStatus : NotificationPanelBase
{
	public AgeControlScrollView ContentScrollView;
	public AgeTransform ConstructionStatusTable;
	public Transform ConstructionStatusPrefab;
	private IPlayerControllerRepositoryService playerControllerRepository;
	/// <summary>
	/// Set in OnShow and cleared in OnHide; while null, every row counts as not owned and selection
	/// is ignored.
	/// </summary>
	private DepartmentOfTheInterior departmentOfTheInterior;

	public NotificationPanelConstructionStatus()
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
			GuiNotificationConstructionStatus guiNotification = this.guiNotification as GuiNotificationConstructionStatus;
			int rowCount = 0;
			IGameEntityRepositoryService entityRepositoryService = base.Game.Services.GetService<IGameEntityRepositoryService>();
			IGameEntity gameEntity = null;
			// First pass only counts rows, so enough children can be reserved before any are
			// filled.
			foreach (KeyValuePair<GameEntityGUID, List<ConstructibleElement>> constructibleByContext in guiNotification.ConstructibleByContext)
			{
				if (!entityRepositoryService.TryGetValue(constructibleByContext.Key, out gameEntity))
				{
					continue;
				}
				City city = gameEntity as City;
				if (city == null)
				{
					continue;
				}
				// Adds every element queued for a city that still resolves; GUIDs that do not
				// resolve to a city add nothing.
				rowCount += constructibleByContext.Value.Count;
			}
			this.ConstructionStatusTable.Height = 0f;
			this.ConstructionStatusTable.ReserveChildren(rowCount, this.ConstructionStatusPrefab, "Item");
			// The count restarts and becomes the running row index for the second pass, which must
			// skip exactly the same entries as the first so the indexes stay inside the reserved
			// rows.
			rowCount = 0;
			foreach (KeyValuePair<GameEntityGUID, List<ConstructibleElement>> constructibleByContext in guiNotification.ConstructibleByContext)
			{
				if (!entityRepositoryService.TryGetValue(constructibleByContext.Key, out gameEntity))
				{
					continue;
				}
				City city = gameEntity as City;
				if (city == null)
				{
					continue;
				}
				bool isOwned = false;
				if (this.departmentOfTheInterior != null)
				{
					// Ownership is matched by GUID against the active empire's current cities.
					isOwned = this.departmentOfTheInterior.Cities.Any<City>((City c) => c.GUID == city.GUID);
				}
				for (int i = 0; i < constructibleByContext.Value.Count; i++)
				{
					// Rows are assigned in map order; for example, an owned city with 2 elements
					// and a lost city with 1 give rows 0 and 1 at full alpha and row 2 at half
					// alpha and disabled.
					AgeTransform lineTransform = this.ConstructionStatusTable.GetChildren()[rowCount];
					if (!isOwned)
					{
						lineTransform.Alpha = 0.5f;
						lineTransform.Enable = false;
					}
					else
					{
						lineTransform.Alpha = 1f;
						lineTransform.Enable = true;
					}
					// The rank passed on is the element's index within its own city, not the
					// global row index.
					this.SetLine(city, constructibleByContext.Value[i], guiNotification, i, lineTransform);
					rowCount++;
				}
			}
			// Rows left from an earlier, longer refresh are hidden.
			for (int j = rowCount; j < this.ConstructionStatusTable.GetChildren().Count; j++)
			{
				this.ConstructionStatusTable.GetChildren()[j].Alpha = 0f;
			}
			this.ConstructionStatusTable.ArrangeChildren();
			this.ContentScrollView.ResetUp();
			// When the table returns no children from this query, the notification is destroyed
			// and the panel hides instantly.
			if (this.ConstructionStatusTable.GetChildren<AgeTransform>(true).Count == 0)
			{
				base.guiEventService.DestroyNotification(this.guiNotification);
				base.Hide(true);
			}
		}
	}

	protected override System.Collections.IEnumerator OnHide(bool instant)
	{
		if (this.departmentOfTheInterior != null)
		{
			// Unsubscribes from the same department object that OnShow subscribed to, then drops
			// it.
			this.departmentOfTheInterior.CitiesCollectionChanged -= new CollectionChangeEventHandler(this.NotificationPanelConstructionStatus_CitiesCollectionChanged);
			this.departmentOfTheInterior = null;
		}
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
	}

	protected override System.Collections.IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		// The department is cached before the refresh so ownership checks in RefreshContent and
		// OnSelectCB can use it.
		this.departmentOfTheInterior = this.playerControllerRepository.ActivePlayerController.Empire.GetAgency<DepartmentOfTheInterior>();
		this.departmentOfTheInterior.CitiesCollectionChanged += new CollectionChangeEventHandler(this.NotificationPanelConstructionStatus_CitiesCollectionChanged);
		this.RefreshContent();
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
		this.ConstructionStatusTable.DestroyAllChildren();
		base.OnUnloadGame(game);
	}

	/// <summary>
	/// Does nothing here; subclasses fill the row's content for one city and element.
	/// </summary>
	protected virtual void SetLine(City city, ConstructibleElement constructibleElement, GuiNotificationConstructionStatus constructionNofitication, int rank, AgeTransform lineTransform)
	{
	}

	private void OnSelectCB(GameObject obj)
	{
		City selectedCity = obj.GetComponent<AgeControlButton>().OnActivateDataObject as City;
		if (this.departmentOfTheInterior == null || selectedCity == null)
		{
			return;
		}
		// Clicks on a city the active empire does not own are ignored, matching the disabled rows.
		bool isOwned = this.departmentOfTheInterior.Cities.Any<City>((City city) => city.GUID == selectedCity.GUID);
		if (!isOwned)
		{
			return;
		}
		// Opens the game world screen if needed, selects and centres the city, then closes the
		// notification.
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

	private void NotificationPanelConstructionStatus_CitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		this.RefreshContent();
	}
}
