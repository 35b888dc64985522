/*
 * Stacks unit level-up events and keeps the GUIDs of the units involved, without duplicates, so
 * one notification can list several units. The constructor gets the entity repository from the
 * running game. AddEvent uses it to reject GUIDs that do not resolve to a Unit, and ReleaseEvent
 * empties the list.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class GuiNotificationUnitLevelUp : GuiStackableNotification
{
	private IGameEntityRepositoryService gameEntityRepositoryService;

	public List<GameEntityGUID> UnitLevelUp { get; private set; }

	public GuiNotificationUnitLevelUp()
	{
		IGameService service = Services.GetService<IGameService>();
		Diagnostics.Assert(service != null);
		this.gameEntityRepositoryService = service.Game.Services.GetService<IGameEntityRepositoryService>();
		Diagnostics.Assert(this.gameEntityRepositoryService != null);
		base.GuiNotificationPanelType = typeof(NotificationPanelUnitLevelUp);
		this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationUnitLevelUp;
		this.UnitLevelUp = new List<GameEntityGUID>();
	}

	public override bool LoadEvent(Event notification)
	{
		return this.AddEvent(notification);
	}

	public override bool AddEvent(Event notification)
	{
		if (notification is EventUnitLevelUp)
		{
			EventUnitLevelUp eventUnitLevelUp = notification as EventUnitLevelUp;
			// Silent level-ups are dropped before any lookup.
			if (eventUnitLevelUp.Silent)
			{
				return false;
			}
			IGameEntity gameEntity;
			// Unknown GUIDs and non-unit entities are logged as warnings and rejected.
			if (!this.gameEntityRepositoryService.TryGetValue(eventUnitLevelUp.UnitGuid, out gameEntity))
			{
				Diagnostics.LogWarning("GuiNotificationHeroLevelUp.AddEvent failed because the target game entity is not valid.");
				return false;
			}
			if (!(gameEntity is Unit))
			{
				Diagnostics.LogWarning("GuiNotificationHeroLevelUp.AddEvent failed because the target game entity is not a unit.");
				return false;
			}
			// A unit already in the list returns false, so a second level-up of the same unit is
			// not stacked again. A new GUID is added before the base call decides the result.
			if (!this.UnitLevelUp.Contains(eventUnitLevelUp.UnitGuid))
			{
				this.UnitLevelUp.Add(eventUnitLevelUp.UnitGuid);
				return base.AddEvent(notification);
			}
		}
		return false;
	}

	public override void ReleaseEvent()
	{
		base.ReleaseEvent();
		// Clearing after the base release lets the same instance collect a fresh set of units.
		this.UnitLevelUp.Clear();
	}
}
