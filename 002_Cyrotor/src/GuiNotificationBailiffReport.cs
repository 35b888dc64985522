/*
 * Mid-priority notification that carries the bailiff's auction instructions. LoadEvent takes the
 * event's instruction list and sorts it by ascending priority before the base check runs.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework;

public class GuiNotificationBailiffReport : GuiNotification
{
	public GuiNotificationBailiffReport()
	{
		base.Priority = GuiNotification.GuiNotificationPriority.Mid;
		this.autoshow = Cyrotor.Unity.Framework.Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationBailiffReport;
		this.GuiNotificationPanelType = typeof(NotificationPanelBailiffReport);
	}

	public List<AuctionInstruction> Instructions { get; private set; }

	public override bool LoadEvent(global::Cyrotor.Unity.Event.Event notification)
	{
		if (notification is EventBailiffReport)
		{
			EventBailiffReport eventBailiffReport = notification as EventBailiffReport;
			// Only the list reference is copied, so the sort below also reorders the event's own
			// list.
			this.Instructions = eventBailiffReport.AuctionInstructions;
			// This compares the integer values of Priority, so 0 comes before 2. List.Sort is
			// unstable, so entries with equal priority may change order.
			Instructions.Sort((AuctionInstruction left, AuctionInstruction right) => {
				return ((int) left.Priority).CompareTo((int) right.Priority);
			});
			return base.LoadEvent(notification);
		}
		return false;
	}
}
