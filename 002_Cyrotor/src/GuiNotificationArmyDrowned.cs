/*
 * Stackable notification that collects the hit info of drowned armies for its panel. LoadEvent and
 * AddEvent share one path, so the first event and later stacked events are handled the same way.
 * Each accepted drowning appends its ArmyHitInfo to the list.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework;

public class GuiNotificationArmyDrowned : GuiStackableNotification
{
	private List<ArmyHitInfo> armyDrownedList = new List<ArmyHitInfo>();

	public GuiNotificationArmyDrowned()
	{
		this.autoshow = Cyrotor.Unity.Framework.Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationArmyDrowned;
		this.GuiNotificationPanelType = typeof(NotificationPanelArmyDrowned);
	}

	public List<ArmyHitInfo> ArmyDrownedList
	{
		get
		{
			return this.armyDrownedList;
		}
	}

	public override bool AddEvent(global::Cyrotor.Unity.Event.Event notification)
	{
		if (notification is EventArmyDrowned)
		{
			EventArmyDrowned eventArmyDrowned = notification as EventArmyDrowned;
			// The is test fails on a null ArmyInfo, so both silent events and events without info
			// are rejected before anything is added.
			if (eventArmyDrowned.ArmyInfo is ArmyHitInfo && !eventArmyDrowned.Silent)
			{
				ArmyHitInfo item = eventArmyDrowned.ArmyInfo;
				// There is no duplicate check; the same army reported twice appears twice.
				this.ArmyDrownedList.Add(item);
				return base.AddEvent(notification);
			}
		}
		return false;
	}

	public override bool LoadEvent(global::Cyrotor.Unity.Event.Event notification)
	{
		return this.AddEvent(notification);
	}
}
