/*
 * Shows a medium-priority, sorted notification for a quest-driven global event and exposes the
 * effect name, whether the effect is being added, and the empire concerned.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class GuiNotificationQuestWorldEvent : GuiNotification
{
	public StaticString GlobalEffectName { get; private set; }

	public bool AddEffect { get; private set; }

	public global::Cyrotor.Unity.Game.Empire Empire { get; private set; }

	public GuiNotificationQuestWorldEvent()
	{
		base.GuiNotificationPanelType = typeof(NotificationPanelGlobalEvent);
		autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationQuestWorldEvent;
		base.Priority = GuiNotificationPriority.Medium;
		base.SortNotifications = true;
	}

	public override bool LoadEvent(Cyrotor.Unity.Event.Event notification)
	{
		// Silent events are dropped; an event of any other type skips this block and goes straight
		// to the base loader with the properties unchanged.
		if (notification is EventQuestGlobalEvent eventQuestGlobalEvent)
		{
			if (eventQuestGlobalEvent.Silent)
			{
				return false;
			}
			GlobalEffectName = eventQuestGlobalEvent.QuestWorldEffectName;
			AddEffect = eventQuestGlobalEvent.AddEffect;
			Empire = eventQuestGlobalEvent.Empire;
		}
		return base.LoadEvent(notification);
	}
}
