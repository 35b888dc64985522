/*
 * Mid-priority notification about a besieged city that selects and centers the view on that city
 * when clicked. LoadEvent keeps the city GUID and listens to the owning empire's city collection.
 * When the city leaves that collection, the notification destroys itself, and ReleaseEvent removes
 * the listener. Auto-popup is not set here.
 */
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;

public class GuiNotificationCitySiegeUpdate : GuiNotification
{
	private IGameEntityRepositoryService gameEntityRepositoryService;

	private DepartmentOfTheInterior departmentOfTheInterior;

	public GuiNotificationCitySiegeUpdate()
	{
		base.Priority = GuiNotification.GuiNotificationPriority.Mid;
		// The panel type is the game world screen rather than a dedicated notification panel.
		base.GuiNotificationPanelType = typeof(GameWorldScreen);
		global::Cyrotor.Unity.Game.IGameService service = Cyrotor.Unity.Framework.Services.GetService<global::Cyrotor.Unity.Game.IGameService>();
		Diagnostics.Assert(service != null);
		this.gameEntityRepositoryService = service.Game.Services.GetService<IGameEntityRepositoryService>();
		Diagnostics.Assert(this.gameEntityRepositoryService != null);
	}

	public GameEntityGUID CityGuid { get; private set; }

	public override bool LoadEvent(global::Cyrotor.Unity.Event.Event raisedEvent)
	{
		if (raisedEvent is EventCitySiegeUpdate && base.LoadEvent(raisedEvent))
		{
			EventCitySiegeUpdate eventCitySiegeUpdate = raisedEvent as EventCitySiegeUpdate;
			// A city with no BesiegingEmpire is rejected after the base check, and no listener is
			// attached.
			if (eventCitySiegeUpdate.City.BesiegingEmpire != null)
			{
				this.CityGuid = eventCitySiegeUpdate.City.GUID;
				// The department comes from the event's empire, so ownership is checked against
				// that empire's cities.
				this.departmentOfTheInterior = eventCitySiegeUpdate.Empire.GetAgency<DepartmentOfTheInterior>();
				this.departmentOfTheInterior.CitiesCollectionChanged += new CollectionChangeEventHandler(this.CitiesCollectionChanged);
				return true;
			}
			return false;
		}
		return false;
	}

	public override void OnItemClick(object itemData)
	{
		IGameEntity gameEntity;
		// The city may be gone by the time of the click; the error is logged and nothing is
		// selected.
		if (!this.gameEntityRepositoryService.TryGetValue(this.CityGuid, out gameEntity))
		{
			Diagnostics.LogError("GuiNotificationCitySiegeUpdate.OnItemClick failed because the target game entity is not valid.");
			return;
		}
		if (!(gameEntity is City))
		{
			Diagnostics.LogError("GuiNotificationCitySiegeUpdate.OnItemClick failed because the target game entity is not a city.");
			return;
		}
		IViewService service = Cyrotor.Unity.Framework.Services.GetService<IViewService>();
		// Without a view service, the click does nothing.
		if (service != null)
		{
			service.SelectAndCenter(gameEntity as City, true);
		}
	}

	public override void ReleaseEvent()
	{
		base.ReleaseEvent();
		// The null check makes a release after a rejected load, or a second release, do nothing.
		if (this.departmentOfTheInterior != null)
		{
			this.departmentOfTheInterior.CitiesCollectionChanged -= new CollectionChangeEventHandler(this.CitiesCollectionChanged);
			this.departmentOfTheInterior = null;
		}
	}

	private void CitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		// This is a linear scan of the empire's cities by GUID. It runs on every collection
		// change, including additions.
		bool cityStillOwned = false;
		for (int i = 0; i < this.departmentOfTheInterior.Cities.Count; i++)
		{
			if (this.departmentOfTheInterior.Cities[i].GUID == this.CityGuid)
			{
				cityStillOwned = true;
				break;
			}
		}
		if (!cityStillOwned)
		{
			// Once the city is no longer owned, the notification removes itself.
			base.GuiNotificationService.DestroyNotification(this);
		}
	}
}
