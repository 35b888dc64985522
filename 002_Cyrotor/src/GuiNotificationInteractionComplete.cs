/*
 * Turns an EventInteractionComplete into a notification for NotificationPanelInteractionComplete,
 * exposing through Droppables only those drops that carry a reward allocation.
 */
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class GuiNotificationInteractionComplete : GuiNotification
{
	public IDroppable[] Droppables { get; private set; }

	public GuiNotificationInteractionComplete()
	{
		autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationInteractionComplete;
		base.GuiNotificationPanelType = typeof(NotificationPanelInteractionComplete);
	}

	public override bool LoadEvent(Cyrotor.Unity.Event.Event notification)
	{
		if (notification is EventInteractionComplete)
		{
			IDroppable[] droppables = null;
			bool isSuccessEvent = false;
			if (notification is EventInteractionSucceeded)
			{
				droppables = (notification as EventInteractionSucceeded).Droppables;
				isSuccessEvent = true;
			}
			else if (notification is EventDiplomacyClaimSucceeded)
			{
				droppables = (notification as EventDiplomacyClaimSucceeded).Droppables;
				isSuccessEvent = true;
			}
			// Success events (EventInteractionSucceeded or EventDiplomacyClaimSucceeded) are
			// dropped when they carry no droppables, or none of the IDroppableWithRewardAllocation
			// kind; other completion events skip this filter and do not touch Droppables.
			if (isSuccessEvent)
			{
				if (droppables == null || droppables.Length == 0)
				{
					return false;
				}
				// For example, three drops of which one allocates rewards leave a one-element
				// array.
				Droppables = droppables.Where((IDroppable iterator) => iterator is IDroppableWithRewardAllocation).ToArray();
				if (Droppables == null || Droppables.Length == 0)
				{
					return false;
				}
			}
			return base.LoadEvent(notification);
		}
		return false;
	}
}
