/*
 * Notification for wonder events. It holds the wonder, event type, builder empire and dust refund
 * copied from the last accepted event, and the event type selects the GuiElement. Availability
 * notices go out once per wonder name for the life of the instance, because the list of names
 * already notified is never cleared in this class.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

public class GuiNotificationWonder : GuiNotification
{
	/// <summary>
	/// Names of wonders whose CanBuild notice was already accepted; entries are only ever added.
	/// </summary>
	private List<StaticString> wondersAvailabilityAlreadyNotified;

	public Empire BuilderEmpire { get; private set; }

	public float DustRefund { get; private set; }

	public EventWonder.EventWonderType Type { get; private set; }

	public ConstructibleElement Wonder { get; private set; }

	public GuiNotificationWonder()
	{
		this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationWonder;
		base.GuiNotificationPanelType = typeof(NotificationPanelWonder);
		base.Priority = GuiNotification.GuiNotificationPriority.Low;
		this.wondersAvailabilityAlreadyNotified = new List<StaticString>();
	}

	public override string GetGuiElementName()
	{
		if (base.RaisedEvent != null)
		{
			EventWonder eventWonder = base.RaisedEvent as EventWonder;
			if (eventWonder != null)
			{
				// The event type's name is appended to the base element name; for example,
				// CanBuild gives the base name followed by CanBuild.
				return base.GetGuiElementName() + eventWonder.Type;
			}
		}
		return base.GetGuiElementName();
	}

	public override bool LoadEvent(Event notification)
	{
		EventWonder eventWonder = notification as EventWonder;
		if (eventWonder != null && base.LoadEvent(notification))
		{
			// Free district improvements are rejected even though the base load has already
			// accepted the event.
			if (eventWonder.Wonder is FreeDistrictImprovementDefinition)
			{
				return false;
			}
			if (eventWonder.Type == EventWonder.EventWonderType.CanBuild)
			{
				// For CanBuild events, a wonder name already in the list is rejected. Otherwise
				// the name is recorded and the event continues.
				if (this.wondersAvailabilityAlreadyNotified.Contains(eventWonder.Wonder.Name))
				{
					return false;
				}
				this.wondersAvailabilityAlreadyNotified.Add(eventWonder.Wonder.Name);
			}
			this.Wonder = eventWonder.Wonder;
			this.Type = eventWonder.Type;
			this.BuilderEmpire = eventWonder.BuilderEmpire;
			this.DustRefund = eventWonder.DustRefund;
			return true;
		}
		return false;
	}
}
