/*
 * Shows a medium-priority NotificationPanelNewEra for an EventNewEra and exposes the era
 * definition the event carries.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class GuiNotificationNewEra : GuiNotification
{
	public TechnologyEraDefinition TechnologyEraDefinition { get; private set; }

	public GuiNotificationNewEra()
	{
		this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationNewEra;
		base.GuiNotificationPanelType = typeof(NotificationPanelNewEra);
		base.Priority = GuiNotificationPriority.Medium;
	}

	public override bool LoadEvent(Cyrotor.Unity.Event.Event raisedEvent)
	{
		// The definition is copied only after the base loader accepts the event; a rejected event
		// leaves the previous value in place.
		if (raisedEvent is EventNewEra && base.LoadEvent(raisedEvent))
		{
			EventNewEra eventNewEra = raisedEvent as EventNewEra;
			TechnologyEraDefinition = eventNewEra.TechnologyEraDefinition;
			return true;
		}
		return false;
	}
}
