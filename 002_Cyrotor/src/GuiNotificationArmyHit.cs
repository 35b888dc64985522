/*
 * Stackable notification that gathers the hit info of damaged armies. The first event and each
 * stacked event both go through AddEvent, which appends one ArmyHitInfo per accepted hit.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework;

public class GuiNotificationArmyHit : GuiStackableNotification
{
	private List<ArmyHitInfo> armyHitList = new List<ArmyHitInfo>();

	public GuiNotificationArmyHit()
	{
		this.autoshow = Cyrotor.Unity.Framework.Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationArmyHit;
		this.GuiNotificationPanelType = typeof(NotificationPanelArmyHit);
	}

	public List<ArmyHitInfo> ArmyHitList
	{
		get
		{
			return this.armyHitList;
		}
	}

	public override bool AddEvent(global::Cyrotor.Unity.Event.Event notification)
	{
		if (notification is EventArmyHit)
		{
			EventArmyHit eventArmyHit = notification as EventArmyHit;
			// The is test also rejects a null ArmyInfo. Silent hits are skipped, so they never
			// reach the list or the base.
			if (eventArmyHit.ArmyInfo is ArmyHitInfo && !eventArmyHit.Silent)
			{
				ArmyHitInfo item = eventArmyHit.ArmyInfo;
				// The append happens before base.AddEvent, so the entry stays even if the base
				// rejects the event.
				this.ArmyHitList.Add(item);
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
