/*
 * Stackable notification that tracks cities with nothing queued for construction. It keeps the
 * GUIDs of idle cities and listens to each city's construction queue and to the empire's city
 * collection. A city is dropped once its queue gets an item or the empire no longer holds it. When
 * the list empties, the notification destroys itself through the notification service, and
 * ReleaseEvent removes every handler. LoadEvent must run before AddEvent because it sets the
 * department AddEvent uses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework;

public class GuiNotificationCityIdle : GuiStackableNotification
{
	/// <summary>
	/// This is set in LoadEvent; its city-collection event removes cities the empire loses.
	/// </summary>
	private DepartmentOfTheInterior departmentOfTheInterior;

	/// <summary>
	/// Source of the per-city construction queues; ReleaseEvent sets it back to null.
	/// </summary>
	private DepartmentOfIndustry departmentOfIndustry;

	private IGameEntityRepositoryService gameEntityRepositoryService;

	/// <summary>
	/// City GUIDs with no duplicates, because AddEvent checks Contains before adding.
	/// </summary>
	private List<GameEntityGUID> idleCities = new List<GameEntityGUID>();

	public GuiNotificationCityIdle()
	{
		this.autoshow = Cyrotor.Unity.Framework.Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationCityIdle;
		base.GuiNotificationPanelType = typeof(NotificationPanelCityIdle);
		base.Priority = GuiNotification.GuiNotificationPriority.Mid;
		global::Cyrotor.Unity.Game.IGameService service = Cyrotor.Unity.Framework.Services.GetService<global::Cyrotor.Unity.Game.IGameService>();
		Diagnostics.Assert(service != null);
		this.gameEntityRepositoryService = service.Game.Services.GetService<IGameEntityRepositoryService>();
		Diagnostics.Assert(this.gameEntityRepositoryService != null);
	}

	public List<GameEntityGUID> IdleCities
	{
		get
		{
			return this.idleCities;
		}
	}

	public override bool CanProcessEndTurn()
	{
		// End of turn is held back only while the notification is unread and still lists idle
		// cities. For example, read gives true, unread with 2 cities gives false, and unread with
		// 0 gives true.
		return !base.Unread || this.idleCities.Count == 0;
	}

	public override bool LoadEvent(global::Cyrotor.Unity.Event.Event notification)
	{
		if (notification is EventCityIdle)
		{
			EventCityIdle eventCityIdle = notification as EventCityIdle;
			this.departmentOfTheInterior = eventCityIdle.Empire.GetAgency<DepartmentOfTheInterior>();
			// ReleaseEvent removes this subscription.
			this.departmentOfTheInterior.CitiesCollectionChanged += this.DepartmentOfTheInterior_CitiesCollectionChanged;
			this.departmentOfIndustry = eventCityIdle.Empire.GetAgency<DepartmentOfIndustry>();
			return this.AddEvent(notification);
		}
		return false;
	}

	public override bool AddEvent(global::Cyrotor.Unity.Event.Event notification)
	{
		if (notification is EventCityIdle)
		{
			EventCityIdle eventCityIdle = notification as EventCityIdle;
			// A city already listed is not subscribed again, so each queue holds at most one
			// handler from this notification. base.AddEvent still runs for the repeated event.
			if (!this.idleCities.Contains(eventCityIdle.City.GUID))
			{
				this.idleCities.Add(eventCityIdle.City.GUID);
				ConstructionQueue constructionQueue = this.departmentOfIndustry.GetConstructionQueue(eventCityIdle.City);
				// Any change in this queue re-checks every tracked city, not just this one.
				constructionQueue.CollectionChanged += new CollectionChangeEventHandler(this.Queue_CollectionChanged);
			}
			return base.AddEvent(notification);
		}
		return false;
	}

	public override void ReleaseEvent()
	{
		// The handlers are removed while the GUIDs are still in the list, which is why the list is
		// cleared last.
		base.ReleaseEvent();
		if (this.departmentOfIndustry != null)
		{
			for (int i = 0; i < this.IdleCities.Count; i++)
			{
				ConstructionQueue constructionQueue = this.departmentOfIndustry.GetConstructionQueue(this.IdleCities[i]);
				// Removing a new delegate instance works because C# delegates compare equal by
				// target and method.
				constructionQueue.CollectionChanged -= new CollectionChangeEventHandler(this.Queue_CollectionChanged);
			}
			this.departmentOfIndustry = null;
		}
		if (this.departmentOfTheInterior != null)
		{
			this.departmentOfTheInterior.CitiesCollectionChanged -= new CollectionChangeEventHandler(this.DepartmentOfTheInterior_CitiesCollectionChanged);
			this.departmentOfTheInterior = null;
		}
		this.IdleCities.Clear();
	}

	private void DepartmentOfTheInterior_CitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		// Only removals matter here; the element is treated as a City.
		if (e.Action == CollectionChangeAction.Remove)
		{
			City item = e.Element as City;
			if (this.IdleCities.Remove(item.GUID))
			{
				ConstructionQueue constructionQueue = this.departmentOfIndustry.GetConstructionQueue(item.GUID);
				constructionQueue.CollectionChanged -= new CollectionChangeEventHandler(this.Queue_CollectionChanged);
			}
		}
		// This runs on every collection change, including additions, so an empty list triggers
		// destruction then as well.
		if (this.idleCities.Count == 0)
		{
			base.GuiNotificationService.DestroyNotification(this);
		}
	}

	private void Queue_CollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		// The loop runs backwards so RemoveAt does not shift entries not yet visited. With [A, B,
		// C] and only B's queue non-empty: i=2 keeps C, i=1 removes B, i=0 keeps A.
		for (int i = this.IdleCities.Count - 1; i >= 0; i--)
		{
			ConstructionQueue constructionQueue = this.departmentOfIndustry.GetConstructionQueue(this.IdleCities[i]);
			// A non-zero Length means the city has something queued and is no longer idle; its
			// handler is removed with it.
			if (constructionQueue.Length != 0)
			{
				constructionQueue.CollectionChanged -= new CollectionChangeEventHandler(this.Queue_CollectionChanged);
				this.idleCities.RemoveAt(i);
			}
		}
		if (this.idleCities.Count == 0)
		{
			base.GuiNotificationService.DestroyNotification(this);
		}
	}
}
