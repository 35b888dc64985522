/*
 * Stacks events for units spawned by villages and keeps each spawned unit's GUID once. The
 * constructor gets the entity repository from the running game. AddEvent uses it to check that
 * each GUID names a Unit before recording it, and ReleaseEvent empties the list so the instance
 * can be reused.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class GuiNotificationVillageUnitSpawned : GuiStackableNotification
{
	private IGameEntityRepositoryService gameEntityRepositoryService;

	public List<GameEntityGUID> SpawnedUnits { get; private set; }

	public GuiNotificationVillageUnitSpawned()
	{
		IGameService service = Services.GetService<IGameService>();
		Diagnostics.Assert(service != null);
		this.gameEntityRepositoryService = service.Game.Services.GetService<IGameEntityRepositoryService>();
		Diagnostics.Assert(this.gameEntityRepositoryService != null);
		base.GuiNotificationPanelType = typeof(NotificationPanelVillageUnitSpawned);
		this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationVillageUnitSpawned;
		this.SpawnedUnits = new List<GameEntityGUID>();
	}

	public override bool LoadEvent(Event notification)
	{
		return this.AddEvent(notification);
	}

	public override bool AddEvent(Event notification)
	{
		if (notification is EventVillageUnitSpawned)
		{
			EventVillageUnitSpawned eventVillageUnitSpawned = notification as EventVillageUnitSpawned;
			IGameEntity gameEntity;
			// A GUID that no longer resolves, or resolves to something other than a Unit, is
			// logged as a warning and rejected.
			if (!this.gameEntityRepositoryService.TryGetValue(eventVillageUnitSpawned.UnitGuid, out gameEntity))
			{
				Diagnostics.LogWarning("GuiNotificationVillageUnitSpawned.AddEvent failed because the unit game entity is not valid.");
				return false;
			}
			if (!(gameEntity is Unit))
			{
				Diagnostics.LogWarning("GuiNotificationHeroLevelUp.AddEvent failed because the target game entity is not a unit.");
				return false;
			}
			// A repeated GUID returns false without reaching the base. A new GUID is recorded
			// before the base call decides the result.
			if (!this.SpawnedUnits.Contains(eventVillageUnitSpawned.UnitGuid))
			{
				this.SpawnedUnits.Add(eventVillageUnitSpawned.UnitGuid);
				return base.AddEvent(notification);
			}
		}
		return false;
	}

	public override void ReleaseEvent()
	{
		base.ReleaseEvent();
		this.SpawnedUnits.Clear();
	}
}
