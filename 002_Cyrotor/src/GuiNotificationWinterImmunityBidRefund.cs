/*
 * Notification telling the player that a winter-immunity bid was refunded. The refunded orb amount
 * is written into the description.
 */
using System;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class GuiNotificationWinterImmunityBidRefund : GuiNotification
{
	public GuiNotificationWinterImmunityBidRefund()
	{
		this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationWinterImmunityBidRefund;
		base.GuiNotificationPanelType = typeof(NotificationPanelWinterImmunityBidRefund);
	}

	public override string FormatDescription(string baseFormat, IGuiService guiService)
	{
		EventWinterImmunityBidRefund eventWinterImmunityBidRefund = base.RaisedEvent as EventWinterImmunityBidRefund;
		if (eventWinterImmunityBidRefund != null)
		{
			// $OrbAmount is replaced by the amount's plain ToString form. An event of another type
			// yields an empty description instead of the base text.
			return AgeLocalizer.Instance.LocalizeString(baseFormat).Replace("$OrbAmount", eventWinterImmunityBidRefund.OrbAmount.ToString());
		}
		return string.Empty;
	}

	public override bool LoadEvent(Event raisedEvent)
	{
		if (raisedEvent is EventWinterImmunityBidRefund && base.LoadEvent(raisedEvent))
		{
			EventWinterImmunityBidRefund eventWinterImmunityBidRefund = raisedEvent as EventWinterImmunityBidRefund;
			// A refund of zero or less is rejected after the base load, so only positive amounts
			// are notified.
			if (eventWinterImmunityBidRefund.OrbAmount > 0)
			{
				return true;
			}
		}
		return false;
	}
}
